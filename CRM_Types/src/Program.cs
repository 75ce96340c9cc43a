/*
 * Gives the assembly an entry point whose Main has an empty body.
 */
namespace CRM_Types
{
    class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
