// Stands in for the EF6 provider for Npgsql (package EntityFramework6.Npgsql, not served here): the default
// connection factory that makes an NpgsqlConnection for a DbContext built from a connection string.
using System.Data.Common;
using System.Data.Entity.Infrastructure;

namespace Npgsql
{
    public class NpgsqlConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new NpgsqlConnection(nameOrConnectionString);
        }
    }
}
