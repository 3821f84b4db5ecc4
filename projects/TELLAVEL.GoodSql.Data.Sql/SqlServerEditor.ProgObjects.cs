/*
 * Reads SQL Server's views, procedures, functions, triggers and synonyms, and writes their save
 * and drop scripts. The per-kind getters all go through GetProgObjects. It calls
 * DescribeCallableObjects once per type code, appending into one list, and then sets each new
 * function's kind from that code. Queries run through ExecuteReader with a callback that fills a
 * local list, with catalog views prefixed by ServerDatabasePrefix(database). Filtering triggers by
 * table and choosing the ON DATABASE form of DROP TRIGGER both work from the object's text.
 */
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
        public IEnumerable<Database> GetDatabases(ConnectionString connectionString, LinkedServer server = null)
        {
            var res = new List<Database>();
            // With a linked server, the catalog is read as server.master.sys.databases, with the
            // name escaped; without one, it is read from the connection's own server. Rows come
            // sorted by name, and System is set when the name is in _systemDBNames.
            ExecuteReader(connectionString, $"SELECT name, database_id FROM {(server != null ? TELLAVEL.Databases.Service.Sql.EscapeName(server.Name) + ".master." : "")}sys.databases ORDER BY name", dr =>
            {
                while (dr.Read())
                {
                    var name = dr.GC<string>("name");
                    res.Add(new Database(name) { Id = dr.G<int>("database_id").Value, System = _systemDBNames.Contains(name), Server = server });
                }
            });
            return res;
        }

        public IEnumerable<View> GetViews(ConnectionString connectionString, Database database, bool getText) => GetProgObjects<View>(connectionString, database, getText, "V");

        public IEnumerable<StoredProc> GetStoredProcs(ConnectionString connectionString, Database database, bool getText) => GetProgObjects<StoredProc>(connectionString, database, getText, "P");

        public IEnumerable<Function> GetFunctionsScalar(ConnectionString connectionString, Database database, bool getText) => GetProgObjects<Function>(connectionString, database, getText, "FN");

        /// <summary>
        /// Inline (IF) and multi-statement (TF) table functions are read together, and
        /// GetProgObjects gives both FunctionType.Table.
        /// </summary>
        public IEnumerable<Function> GetFunctionsTable(ConnectionString connectionString, Database database, bool getText) => GetProgObjects<Function>(connectionString, database, getText, "IF", "TF");

        public IEnumerable<Function> GetFunctionsAggregate(ConnectionString connectionString, Database database, bool getText) => GetProgObjects<Function>(connectionString, database, getText, "AF");

        /// <summary> The triggers of the database, or of the table (the table its header names). </summary>
        public IEnumerable<Trigger> GetTriggers(ConnectionString connectionString, Database database, Table table, bool getText)
        {
            // Filtering needs the text, so it is read whenever a table is given, even when getText
            // is false. A trigger is kept when its header matches and the Name group, with
            // brackets trimmed, equals the table name ignoring case: [Orders] matches a table
            // named orders. Only the name is compared, not the schema.
            var res = GetProgObjects<Trigger>(connectionString, database, getText || table != null, "TR");
            return table == null ? res : res.Where(t => _rgxTriggerHeader.Match(t.Text ?? "") is { Success: true } m
                && string.Equals(m.Groups["Name"].Value.Trim('[', ']'), table.Name, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
        }

        public IEnumerable<Synonym> GetSynonyms(ConnectionString connectionString, Database database)
        {
            var res = new List<Synonym>();
            ExecuteReader(connectionString, database, $@"SELECT sn.object_id, sn.name, s.schema_id, s.name AS schema_name, sn.base_object_name
	FROM {ServerDatabasePrefix(database)}sys.synonyms AS sn
		INNER JOIN {ServerDatabasePrefix(database)}sys.schemas AS s ON s.schema_id = sn.schema_id", dr =>
            {
                while (dr.Read())
                {
                    var synonym = new Synonym
                    {
                        Id = dr.G<int>("object_id").Value,
                        Name = dr.GC<string>("name"),
                        Schema = new Schema { Id = dr.G<int>("schema_id").Value, Name = dr.GC<string>("schema_name") },
                    };
                    // The text is built as a CREATE SYNONYM statement so that save and drop
                    // scripts can treat a synonym like the other objects. base_object_name is used
                    // as the server returns it.
                    synonym.Text = "CREATE SYNONYM " + Sql.SchemaQualifiedName(synonym, false) + " FOR " + dr.GC<string>("base_object_name");
                    res.Add(synonym);
                }
            });
            return res;
        }

        /// <summary> The object (found by its id, or by its name and schema) with its text. </summary>
        public T GetProgObject<T>(ConnectionString connectionString, Database database, T progObject) where T : ProgObjectBase, new()
        {
            // Chosen by runtime type: anything other than a view, procedure or trigger is looked
            // for among all four function codes.
            var codes = progObject is View ? new[] { "V" } : progObject is StoredProc ? new[] { "P" } : progObject is Trigger ? new[] { "TR" } : new[] { "FN", "IF", "TF", "AF" };
            EnsureObjectIdAndSchema(connectionString, database, progObject, codes);
            // Every object of those codes is read with its text, and the one with the resolved id
            // is picked. The result is therefore a new instance, or null when no id matches.
            return GetProgObjects<T>(connectionString, database, true, codes).FirstOrDefault(o => o.Id == progObject.Id);
        }

        private List<T> GetProgObjects<T>(ConnectionString connectionString, Database database, bool getText, params string[] typeCodes) where T : ProgObjectBase, new()
        {
            var res = new List<T>();
            foreach (var typeCode in typeCodes)
            {
                // before marks where this code's rows begin, so only the functions added by this
                // call get its kind: FN gives Scalar, AF gives Aggregate, and IF or TF give Table.
                var before = res.Count;
                DescribeCallableObjects(connectionString, database, typeCode, true, getText, res);
                foreach (var function in res.Skip(before).OfType<Function>())
                    function.Type = typeCode == "FN" ? FunctionType.Scalar : typeCode == "AF" ? FunctionType.Aggregate : FunctionType.Table;
            }
            return res;
        }

        /// <summary> The script that changes the original into the edited object: its text as ALTER (a synonym is dropped and created). </summary>
        public string GetProgObjectSaveScript(ProgObjectBase original, ProgObjectBase edited) =>
            original == null ? edited.Text
            : original.Text == edited.Text ? "" // unchanged, as a table's save script is
            : edited is Synonym ? GetProgObjectDropScript(original) + "\r\n" + edited.Text
            : _rgxCreateAlter.Replace(edited.Text, "ALTER", 1);

        public IEnumerable<Column> GetProgObjectColumns(ConnectionString connectionString, Database database, ProgObjectBase progObject)
        {
            // Types are keyed by id. A column's user_type_id is looked up first, and its
            // system_type_id is used when that is missing; if neither is in the dictionary, the
            // lookup throws.
            var types = GetSystemTypes(connectionString, database).ToDictionary(t => t.Id);
            var res = new List<Column>();
            // The schema-qualified name goes inside a string literal, so each quote is doubled:
            // a'b becomes a''b. Columns come in column_id order.
            ExecuteReader(connectionString, database, $@"
SELECT c.*
	FROM {ServerDatabasePrefix(database)}sys.columns AS c WITH (NOLOCK)
	WHERE c.object_id = OBJECT_ID('{ServerDatabasePrefix(database)}{Sql.SchemaQualifiedName(progObject, false).Replace("'", "''")}')
	ORDER BY c.column_id", dr =>
            {
                while (dr.Read())
                    res.Add(ReadColumn(dr, types.TryGetValue(dr.G<int>("user_type_id").Value, out var t) ? t : types[dr.G<int>("system_type_id").Value]));
            });
            return res;
        }

        /// <summary> A column as a row of sys.columns gives it, of the type given. </summary>
        private static Column ReadColumn(System.Data.IDataRecord dr, SystemType type) => new Column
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
        };

        public string GetProgObjectDropScript(ProgObjectBase progObject)
        {
            // Any other subclass of ProgObjectBase throws NotImplementedException.
            var kind = progObject switch
            {
                StoredProc => "PROCEDURE",
                Function => "FUNCTION",
                View => "VIEW",
                Trigger => "TRIGGER",
                Synonym => "SYNONYM",
                _ => throw new System.NotImplementedException(),
            };
            // A database-level trigger is dropped with ON DATABASE. It is recognised by that
            // phrase anywhere in its text, ignoring case, and a trigger without text gets the
            // plain form.
            var onDatabase = progObject is Trigger && progObject.Text != null && progObject.Text.Contains("ON DATABASE", System.StringComparison.InvariantCultureIgnoreCase);
            return $"DROP {kind} {Sql.SchemaQualifiedName(progObject, false)}{(onDatabase ? " ON DATABASE" : "")};";
        }
    }
}
