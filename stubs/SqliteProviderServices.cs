// Stand-in for SQL Server and its EF6 provider (EntityFramework.SqlServer), which can't be had here:
// an EF6 provider over Mono's own ADO.NET provider Mono.Data.Sqlite. It turns the command trees of
// EasyLeave's queries and SaveChanges into SQLite SQL, and nothing more.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Xml;
using Mono.Data.Sqlite;

namespace Stubs
{
    public class SqliteProviderServices : DbProviderServices
    {
        public static readonly SqliteProviderServices Instance = new SqliteProviderServices();

        /// <summary>
        /// The token is fixed and the connection is never read, unlike the SQL Server provider,
        /// which derives its token from the server version.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "SQLite";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new SqliteManifest();
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree tree)
        {
            var command = new SqliteCommand();
            foreach (var p in tree.Parameters)
            {
                // Each parameter gets only its name, with no type or size taken from the tree,
                // unlike SQL Server's provider, which sets both.
                command.Parameters.Add(new SqliteParameter(p.Key));
            }
            command.CommandText = new SqlWriter { Command = command }.Write(tree);
            return CreateCommandDefinition(command);
        }
    }

    /// <summary>
    /// Declares only three store types and no functions, where the SQL Server manifest has many
    /// types and built-in functions.
    /// </summary>
    class SqliteManifest : DbXmlEnabledProviderManifest
    {
        const string Types = "<ProviderManifest Namespace='SQLite' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'><Types>"
            + "<Type Name='integer' PrimitiveTypeKind='Int32'/>"
            + "<Type Name='text' PrimitiveTypeKind='String'><FacetDescriptions><MaxLength Minimum='1' Maximum='2147483647' DefaultValue='2147483647' Constant='false'/>"
            + "<Unicode DefaultValue='true' Constant='true'/><FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>"
            + "<Type Name='datetime' PrimitiveTypeKind='DateTime'><FacetDescriptions><Precision DefaultValue='3' Constant='true'/></FacetDescriptions></Type>"
            + "</Types><Functions/></ProviderManifest>";

        public SqliteManifest() : base(XmlReader.Create(new StringReader(Types)))
        {
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            return TypeUsage.CreateDefaultTypeUsage(((PrimitiveType)storeType.EdmType).GetEdmPrimitiveType());
        }

        /// <summary>
        /// Facets such as a maximum length are not carried over: the first store type of the same
        /// primitive kind is returned with its defaults, unlike SQL Server's manifest, which maps
        /// these facets.
        /// </summary>
        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            return TypeUsage.CreateDefaultTypeUsage(GetStoreTypes().First(t => t.PrimitiveTypeKind == kind));
        }

        /// <summary>
        /// Gives null for every information type, where the SQL Server manifest supplies store
        /// schema readers.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            return null;
        }
    }

    class SqlWriter
    {
        static readonly Dictionary<DbExpressionKind, string> Operators = new Dictionary<DbExpressionKind, string>
        {
            { DbExpressionKind.And, "AND" }, { DbExpressionKind.Or, "OR" }, { DbExpressionKind.Equals, "=" },
            { DbExpressionKind.NotEquals, "<>" }, { DbExpressionKind.LessThan, "<" }, { DbExpressionKind.GreaterThan, ">" },
            { DbExpressionKind.LessThanOrEquals, "<=" }, { DbExpressionKind.GreaterThanOrEquals, ">=" }
        };

        public SqliteCommand Command;

        public string Write(DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            if (query != null)
            {
                return Sql(query.Query);
            }
            var target = ((DbModificationCommandTree)tree).Target;
            var table = Sql(target.Expression);
            var from = table + " AS " + Quote(target.VariableName);
            var insert = tree as DbInsertCommandTree;
            if (insert != null)
            {
                var clauses = insert.SetClauses.Cast<DbSetClause>();
                return "INSERT INTO " + table + " (" + string.Join(", ", clauses.Select(c => Column(c.Property)))
                    + ") VALUES (" + string.Join(", ", clauses.Select(c => Sql(c.Value))) + ")"
                    + (insert.Returning == null ? "" : "; SELECT " + Columns(insert.Returning) + " FROM " + from + " WHERE rowid = last_insert_rowid()");
            }
            var update = tree as DbUpdateCommandTree;
            if (update != null)
            {
                return "UPDATE " + from + " SET " + string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(c => Column(c.Property) + " = " + Sql(c.Value)))
                    + " WHERE " + Sql(update.Predicate);
            }
            return "DELETE FROM " + from + " WHERE " + Sql(((DbDeleteCommandTree)tree).Predicate);
        }

        string Sql(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    var set = ((DbScanExpression)e).Target;
                    return Quote(set.Table ?? set.Name);
                case DbExpressionKind.Filter:
                    var filter = (DbFilterExpression)e;
                    return "SELECT * FROM " + From(filter.Input) + " WHERE " + Sql(filter.Predicate);
                case DbExpressionKind.Project:
                    var project = (DbProjectExpression)e;
                    return "SELECT " + Columns(project.Projection) + " FROM " + From(project.Input);
                case DbExpressionKind.Limit:
                    var limit = (DbLimitExpression)e;
                    return "SELECT * FROM (" + Sql(limit.Argument) + ") LIMIT " + Sql(limit.Limit);
                case DbExpressionKind.Property:
                    var property = (DbPropertyExpression)e;
                    return Sql(property.Instance) + "." + Column(property);
                case DbExpressionKind.VariableReference:
                    return Quote(((DbVariableReferenceExpression)e).VariableName);
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.Constant:
                    var name = "c" + Command.Parameters.Count;
                    Command.Parameters.Add(new SqliteParameter(name, ((DbConstantExpression)e).Value));
                    return "@" + name;
                case DbExpressionKind.Null:
                    return "NULL";
                case DbExpressionKind.IsNull:
                    return "(" + Sql(((DbIsNullExpression)e).Argument) + " IS NULL)";
                case DbExpressionKind.Not:
                    return "(NOT " + Sql(((DbNotExpression)e).Argument) + ")";
                default:
                    // Expression kinds beyond those handled here throw, while SQL Server's
                    // provider translates joins, sorting, functions and the rest.
                    if (!Operators.ContainsKey(e.ExpressionKind))
                    {
                        throw new NotSupportedException(e.ExpressionKind.ToString());
                    }
                    var binary = (DbBinaryExpression)e;
                    return "(" + Sql(binary.Left) + " " + Operators[e.ExpressionKind] + " " + Sql(binary.Right) + ")";
            }
        }

        string From(DbExpressionBinding input)
        {
            var source = Sql(input.Expression);
            return (input.Expression is DbScanExpression ? source : "(" + source + ")") + " AS " + Quote(input.VariableName);
        }

        string Columns(DbExpression row)
        {
            var names = ((RowType)row.ResultType.EdmType).Properties;
            return string.Join(", ", ((DbNewInstanceExpression)row).Arguments.Select((a, i) => Sql(a) + " AS " + Quote(names[i].Name)));
        }

        static string Column(DbExpression property)
        {
            return Quote(((DbPropertyExpression)property).Property.Name);
        }

        static string Quote(string name)
        {
            return "\"" + name + "\"";
        }
    }
}
