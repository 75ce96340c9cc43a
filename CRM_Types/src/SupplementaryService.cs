/*
 * Holds a free-text comment for a supplementary service.
 */
namespace CRM_Types
{
    public class SupplementaryService
    {
        public string Comments { get; set; }
    }
}
