// Stands in for the EF6 provider for Npgsql (package EntityFramework6.Npgsql, not served here): writes the
// PostgreSQL text of the command trees EntityFramework 6 makes for the CRM models. Queries: scans, Where
// filters (comparisons, AND/OR/NOT, IS NULL, CASE, CAST, lower(), char_length(), strpos() for IndexOf, which
// is how EF asks string.Contains), NOT EXISTS over a UNION ALL of one-row selects (the
// new[] { ... }.Any(...) pattern), projections, LIMIT (Find) and ORDER BY. Each relational node becomes one
// SELECT whose columns are named as its element type's members, so a node nests in the next as
// (SELECT ...) AS "alias". Insert (RETURNING the new serial key), update and delete. Every constant goes in
// as an NpgsqlParameter; identifiers are quoted. Other shapes throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;

namespace Npgsql
{
    /// <summary>
    /// Turns one EF6 command tree into PostgreSQL text on the given command. Select walks the
    /// relational nodes and Sql walks the scalar ones, while a shared scope list maps each bound
    /// variable to its table alias. The real EntityFramework6.Npgsql generator also writes joins,
    /// grouping, OFFSET for Skip and many more canonical functions. This one covers only the shapes
    /// named above, so a LINQ query the real provider runs can throw NotSupportedException here.
    /// </summary>
    internal sealed class SqlGenerator
    {
        // The one column of a collection of scalars (the new[] { ... } pattern).
        private const string ScalarColumn = "X";

        private readonly NpgsqlCommand command;
        private readonly DbProviderManifest manifest;
        // Variables in scope, innermost last: variable name -> table alias (null: the DML target's columns).
        private readonly List<KeyValuePair<string, string>> scope = new List<KeyValuePair<string, string>>();
        private readonly HashSet<string> aliases = new HashSet<string>();

        private SqlGenerator(NpgsqlCommand command, DbProviderManifest manifest)
        {
            this.command = command;
            this.manifest = manifest;
        }

        public static void Generate(DbCommandTree tree, NpgsqlCommand command, DbProviderManifest manifest)
        {
            var generator = new SqlGenerator(command, manifest);
            foreach (var parameter in tree.Parameters)
                command.Parameters.Add(new NpgsqlParameter(parameter.Key, DbTypeOf(parameter.Value)));

            if (tree is DbQueryCommandTree query)
                command.CommandText = generator.Select(query.Query);
            else if (tree is DbInsertCommandTree insert)
                command.CommandText = generator.Insert(insert);
            else if (tree is DbUpdateCommandTree update)
                command.CommandText = generator.Update(update);
            else if (tree is DbDeleteCommandTree delete)
                command.CommandText = generator.Delete(delete);
            else
                throw new NotSupportedException(tree.CommandTreeKind + " command trees are not supported.");
        }

        #region DML

        private string Insert(DbInsertCommandTree tree)
        {
            var clauses = tree.SetClauses.Cast<DbSetClause>().ToList();
            return "INSERT INTO " + Target(tree.Target) + " (" + string.Join(", ", clauses.Select(c => Sql(c.Property)))
                + ") VALUES (" + string.Join(", ", clauses.Select(c => Sql(c.Value))) + ")" + Returning(tree.Returning);
        }

        private string Update(DbUpdateCommandTree tree)
        {
            string sql = "UPDATE " + Target(tree.Target) + " SET "
                + string.Join(", ", tree.SetClauses.Cast<DbSetClause>().Select(c => Sql(c.Property) + " = " + Sql(c.Value)));
            return sql + " WHERE " + Sql(tree.Predicate) + Returning(tree.Returning);
        }

        private string Delete(DbDeleteCommandTree tree)
        {
            return "DELETE FROM " + Target(tree.Target) + " WHERE " + Sql(tree.Predicate);
        }

        // The target table; its variable stays in scope for the rest of the statement, as bare column names.
        private string Target(DbExpressionBinding target)
        {
            scope.Add(new KeyValuePair<string, string>(target.VariableName, null));
            return Table(((DbScanExpression)target.Expression).Target);
        }

        private string Returning(DbExpression returning)
        {
            return returning == null ? "" : " RETURNING " + SelectList(returning);
        }

        #endregion

        #region Relational nodes: each one a SELECT statement

        private string Select(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression scan:
                    return "SELECT " + string.Join(", ", Members(scan.Target.ElementType).Select(Quote)) + " FROM " + Table(scan.Target);
                case DbFilterExpression filter:
                    return Bound(filter.Input, (from, alias) => "SELECT " + Columns(alias, filter.Input.VariableType) + " FROM " + from + " WHERE " + Sql(filter.Predicate));
                case DbProjectExpression project:
                    return Bound(project.Input, (from, alias) => "SELECT " + SelectList(project.Projection) + " FROM " + from);
                case DbSortExpression sort:
                    return Bound(sort.Input, (from, alias) => "SELECT " + Columns(alias, sort.Input.VariableType) + " FROM " + from + " ORDER BY " + OrderBy(sort.SortOrder));
                case DbLimitExpression limit:
                    return Select(limit.Argument) + " LIMIT " + Sql(limit.Limit);
                case DbUnionAllExpression union:
                    return "(" + Select(union.Left) + ") UNION ALL (" + Select(union.Right) + ")";
                case DbNewInstanceExpression collection when collection.ResultType.EdmType is CollectionType:
                    // new[] { a, b } : one row per element.
                    return string.Join(" UNION ALL ", collection.Arguments.Select(a => "SELECT " + Sql(a) + " AS " + Quote(ScalarColumn)));
                default:
                    // Skip, joins, GroupBy, Distinct and the other relational nodes end up here
                    // and throw, while the real provider writes SQL for them.
                    throw new NotSupportedException("Query node " + e.ExpressionKind + " is not supported.");
            }
        }

        // FROM source AS alias for the binding's input, then body(from, alias) with the binding's variable
        // in scope.
        private string Bound(DbExpressionBinding binding, Func<string, string, string> body)
        {
            string source = binding.Expression is DbScanExpression scan ? Table(scan.Target) : "(" + Select(binding.Expression) + ")";
            string alias = NewAlias(binding.VariableName);
            scope.Add(new KeyValuePair<string, string>(binding.VariableName, alias));
            try
            {
                return body(source + " AS " + Quote(alias), alias);
            }
            finally
            {
                scope.RemoveAt(scope.Count - 1);
            }
        }

        // The select list of a projection: a row's members under their names.
        private string SelectList(DbExpression projection)
        {
            if (projection is DbNewInstanceExpression row && row.ResultType.EdmType is StructuralType)
            {
                var members = Members(row.ResultType.EdmType);
                return string.Join(", ", row.Arguments.Select((a, i) => Sql(a) + " AS " + Quote(members[i])));
            }
            throw new NotSupportedException("Projection " + projection.ExpressionKind + " is not supported.");
        }

        private string Columns(string alias, TypeUsage type)
        {
            return string.Join(", ", Members(type.EdmType).Select(m => Column(alias, m)));
        }

        private string OrderBy(IEnumerable<DbSortClause> clauses)
        {
            return string.Join(", ", clauses.Select(c => Sql(c.Expression) + (c.Ascending ? " ASC" : " DESC")));
        }

        #endregion

        #region Scalar expressions

        private string Sql(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression constant:
                    return Constant(constant);
                case DbNullExpression _:
                    return "CAST(NULL AS " + StoreTypeName(e.ResultType) + ")";
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbPropertyExpression property when property.Instance is DbVariableReferenceExpression instance:
                    return Column(Lookup(instance.VariableName), property.Property.Name);
                case DbComparisonExpression comparison:
                    return "(" + Sql(comparison.Left) + " " + ComparisonOperator(comparison.ExpressionKind) + " " + Sql(comparison.Right) + ")";
                case DbAndExpression and:
                    return "(" + Sql(and.Left) + " AND " + Sql(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + Sql(or.Left) + " OR " + Sql(or.Right) + ")";
                case DbNotExpression not:
                    return "(NOT " + Sql(not.Argument) + ")";
                case DbIsNullExpression isNull:
                    return "(" + Sql(isNull.Argument) + " IS NULL)";
                case DbCastExpression cast:
                    return "CAST(" + Sql(cast.Argument) + " AS " + StoreTypeName(cast.ResultType) + ")";
                case DbCaseExpression caseExpression:
                    return "(CASE" + string.Concat(caseExpression.When.Select((w, i) => " WHEN " + Sql(w) + " THEN " + Sql(caseExpression.Then[i])))
                        + " ELSE " + Sql(caseExpression.Else) + " END)";
                case DbFunctionExpression function:
                    return Function(function);
                case DbIsEmptyExpression isEmpty:
                    return "(NOT EXISTS (" + Select(isEmpty.Argument) + "))";
                default:
                    throw new NotSupportedException("Expression " + e.ExpressionKind + " is not supported.");
            }
        }

        private string Constant(DbConstantExpression constant)
        {
            string name = "cp" + command.Parameters.Count;
            command.Parameters.Add(new NpgsqlParameter(name, DbTypeOf(constant.ResultType)) { Value = constant.Value });
            return "@" + name;
        }

        private string Function(DbFunctionExpression function)
        {
            var args = function.Arguments.Select(Sql).ToList();
            if (function.Function.NamespaceName == "Edm")
            {
                switch (function.Function.Name)
                {
                    case "ToLower": return "lower(" + args[0] + ")";
                    case "Length": return "char_length(" + args[0] + ")";
                    case "IndexOf": return "strpos(" + args[1] + ", " + args[0] + ")";
                }
            }
            // Only these three Edm canonical functions are mapped. Others such as ToUpper, Trim or
            // Substring, which the real provider translates, throw here.
            throw new NotSupportedException("Function " + function.Function.FullName + " is not supported.");
        }

        private static string ComparisonOperator(DbExpressionKind kind)
        {
            switch (kind)
            {
                case DbExpressionKind.Equals: return "=";
                case DbExpressionKind.NotEquals: return "<>";
                case DbExpressionKind.GreaterThan: return ">";
                case DbExpressionKind.GreaterThanOrEquals: return ">=";
                case DbExpressionKind.LessThan: return "<";
                case DbExpressionKind.LessThanOrEquals: return "<=";
                default: throw new NotSupportedException("Comparison " + kind + " is not supported.");
            }
        }

        #endregion

        #region Names and types

        private string Lookup(string variableName)
        {
            for (int i = scope.Count - 1; i >= 0; i--)
                if (scope[i].Key == variableName)
                    return scope[i].Value;
            throw new InvalidOperationException("Variable " + variableName + " is not in scope.");
        }

        private string NewAlias(string name)
        {
            string alias = name;
            for (int n = 1; !aliases.Add(alias); n++)
                alias = name + n;
            return alias;
        }

        // The columns of a row or entity type, in order (an entity's navigation members are no columns).
        private static List<string> Members(EdmType type)
        {
            var entity = type as EntityType;
            return (entity != null ? entity.Properties.Select(p => p.Name) : ((StructuralType)type).Members.Select(m => m.Name)).ToList();
        }

        private static string Table(EntitySetBase set)
        {
            var entitySet = (EntitySet)set;
            string table = Quote(entitySet.Table ?? entitySet.Name);
            return string.IsNullOrEmpty(entitySet.Schema) ? table : Quote(entitySet.Schema) + "." + table;
        }

        private static string Column(string alias, string column)
        {
            return alias == null ? Quote(column) : Quote(alias) + "." + Quote(column);
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private string StoreTypeName(TypeUsage type)
        {
            return manifest.GetStoreType(type).EdmType.Name;
        }

        private static DbType DbTypeOf(TypeUsage type)
        {
            switch (((PrimitiveType)type.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Binary: return DbType.Binary;
                case PrimitiveTypeKind.Boolean: return DbType.Boolean;
                case PrimitiveTypeKind.Byte: return DbType.Byte;
                case PrimitiveTypeKind.DateTime: return DbType.DateTime;
                case PrimitiveTypeKind.Decimal: return DbType.Decimal;
                case PrimitiveTypeKind.Double: return DbType.Double;
                case PrimitiveTypeKind.Single: return DbType.Single;
                case PrimitiveTypeKind.Int16: return DbType.Int16;
                case PrimitiveTypeKind.Int32: return DbType.Int32;
                case PrimitiveTypeKind.Int64: return DbType.Int64;
                case PrimitiveTypeKind.String: return DbType.String;
                // Guid, DateTimeOffset and Time values throw here, while the real provider gives
                // them parameters.
                default: throw new NotSupportedException("No parameter type for " + type.EdmType.Name + ".");
            }
        }

        #endregion
    }
}
