// Stands in for the EF6 provider for Npgsql (package EntityFramework6.Npgsql, not served here): the
// DbProviderServices that Core's NpgSqlConfiguration registers. It hands EntityFramework 6 the provider
// manifest, turns its command trees into PostgreSQL SQL run through Npgsql (SqlGenerator), and tells whether
// the database exists. Only what the four CRM models ask of it.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;

namespace Npgsql
{
    public sealed class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        private NpgsqlServices()
        {
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            SqlGenerator.Generate(commandTree, command, providerManifest);
            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return NpgsqlProviderManifest.Token;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return NpgsqlProviderManifest.Instance;
        }

        // The initializer asks this before it looks at the tables: a database that cannot be opened
        // because it is not there (3D000) does not exist; any other failure is passed on.
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            if (connection.State == ConnectionState.Open)
                return true;
            using (var probe = (DbConnection)((ICloneable)connection).Clone())
            {
                try
                {
                    probe.Open();
                    return true;
                }
                catch (PostgresException e) when (e.SqlState == "3D000")
                {
                    return false;
                }
            }
        }
    }
}
