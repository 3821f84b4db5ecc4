using System.Collections.Generic;
using System.Linq;
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.GoodSql.Objects;
using MisaZo.Types;

namespace TELLAVEL.GoodSql.Data.Sql
{
    public partial class SqlServerEditor : Base, IDatabaseEditor
    {
        public IEnumerable<Column> GetProgObjectColumns(ConnectionString connectionString, Database database, ProgObjectBase progObject)
        {
            var types = GetSystemTypes(connectionString, database).ToDictionary(t => t.Id);
            var res = new List<Column>();
            ExecuteReader(connectionString, database, $@"
SELECT c.*
	FROM {ServerDatabasePrefix(database)}sys.columns AS c WITH (NOLOCK)
	WHERE c.object_id = OBJECT_ID('{ServerDatabasePrefix(database)}{Sql.SchemaQualifiedName(progObject, false).Replace("'", "''")}')
	ORDER BY c.column_id", dr =>
            {
                while (dr.Read())
                {
                    var type = types.TryGetValue(dr.G<int>("user_type_id").Value, out var t) ? t : types[dr.G<int>("system_type_id").Value];
                    res.Add(new Column
                    {
                        Id = dr.G<int>("column_id").Value,
                        Name = dr.GC<string>("name"),
                        TypeWithLength = new TypeDefinition
                        {
                            Type = type,
                            MaxLength = Sql.IsTypeVariableLength(type) ? Sql.MaxLengthForUI(dr.G<int>("max_length").Value, dr.G<int>("precision").Value, type) : 0,
                            Precision = Sql.IsTypeVariablePrecision(type) ? dr.G<int>("scale") : null,
                        },
                        Nullable = dr.G<bool>("is_nullable").Value,
                    });
                }
            });
            return res;
        }

        public string GetProgObjectDropScript(ProgObjectBase progObject)
        {
            var kind = progObject switch
            {
                StoredProc => "PROCEDURE",
                Function => "FUNCTION",
                View => "VIEW",
                Trigger => "TRIGGER",
                Synonym => "SYNONYM",
                _ => throw new System.NotImplementedException(),
            };
            var onDatabase = progObject is Trigger && progObject.Text != null && progObject.Text.Contains("ON DATABASE", System.StringComparison.InvariantCultureIgnoreCase);
            return $"DROP {kind} {Sql.SchemaQualifiedName(progObject, false)}{(onDatabase ? " ON DATABASE" : "")};";
        }
    }
}
