// Stands in for the EF6 provider for Npgsql (package EntityFramework6.Npgsql, not served here): the provider
// manifest, i.e. the PostgreSQL store types and how they pair with the EDM types of the entities' properties
// (int, long, short, bool, string, DateTime, byte[], decimal, double, float).
using System;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;

namespace Npgsql
{
    internal sealed class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        internal const string Token = "PostgreSQL";
        internal static readonly NpgsqlProviderManifest Instance = new NpgsqlProviderManifest();

        private const string Manifest =
@"<ProviderManifest Namespace=""Npgsql"" xmlns=""http://schemas.microsoft.com/ado/2006/04/edm/providermanifest"">
  <Types>
    <Type Name=""bool"" PrimitiveTypeKind=""Boolean"" />
    <Type Name=""int2"" PrimitiveTypeKind=""Int16"" />
    <Type Name=""int4"" PrimitiveTypeKind=""Int32"" />
    <Type Name=""int8"" PrimitiveTypeKind=""Int64"" />
    <Type Name=""float4"" PrimitiveTypeKind=""Single"" />
    <Type Name=""float8"" PrimitiveTypeKind=""Double"" />
    <Type Name=""numeric"" PrimitiveTypeKind=""Decimal"">
      <FacetDescriptions>
        <Precision Minimum=""1"" Maximum=""1000"" DefaultValue=""18"" Constant=""false"" />
        <Scale Minimum=""0"" Maximum=""1000"" DefaultValue=""2"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""timestamp"" PrimitiveTypeKind=""DateTime"">
      <FacetDescriptions>
        <Precision Minimum=""0"" Maximum=""6"" DefaultValue=""6"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""date"" PrimitiveTypeKind=""DateTime"">
      <FacetDescriptions>
        <Precision DefaultValue=""0"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""bytea"" PrimitiveTypeKind=""Binary"">
      <FacetDescriptions>
        <MaxLength Minimum=""1"" Maximum=""1073741823"" Constant=""false"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""text"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength Minimum=""1"" Maximum=""1073741823"" Constant=""false"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""varchar"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength Minimum=""1"" Maximum=""10485760"" Constant=""false"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
  </Types>
</ProviderManifest>";

        private NpgsqlProviderManifest()
            : base(XmlReader.Create(new StringReader(Manifest)))
        {
        }

        /// <summary>
        /// This stub throws for every informationType. The package's provider instead returns the
        /// store schema definition and mapping for StoreSchemaDefinition and StoreSchemaMapping.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new ProviderIncompatibleException("No " + informationType + " for PostgreSQL.");
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            return TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind));
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            Facet facet;
            switch (((PrimitiveType)edmType.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return Store("bool");
                case PrimitiveTypeKind.Int16: return Store("int2");
                case PrimitiveTypeKind.Int32: return Store("int4");
                case PrimitiveTypeKind.Int64: return Store("int8");
                case PrimitiveTypeKind.Single: return Store("float4");
                case PrimitiveTypeKind.Double: return Store("float8");
                case PrimitiveTypeKind.DateTime: return Store("timestamp");
                case PrimitiveTypeKind.Binary: return Store("bytea");
                case PrimitiveTypeKind.Decimal:
                    Facet scale;
                    if (edmType.Facets.TryGetValue("Precision", false, out facet) && facet.Value != null
                        && edmType.Facets.TryGetValue("Scale", false, out scale) && scale.Value != null)
                        return TypeUsage.CreateDecimalTypeUsage(StoreTypeNameToStorePrimitiveType["numeric"], (byte)facet.Value, (byte)scale.Value);
                    return Store("numeric");
                case PrimitiveTypeKind.String:
                    // A string with a length becomes varchar(n), any other one text.
                    if (edmType.Facets.TryGetValue("MaxLength", false, out facet) && !facet.IsUnbounded && facet.Value != null)
                        return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["varchar"], true, false, (int)facet.Value);
                    return Store("text");
                // Guid, DateTimeOffset and Time land here and throw in this stub, whereas the
                // package's provider maps them to uuid, timestamptz and interval.
                default:
                    throw new NotSupportedException("No PostgreSQL type for " + edmType.EdmType.Name + ".");
            }
        }

        private TypeUsage Store(string name)
        {
            return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[name]);
        }
    }
}
