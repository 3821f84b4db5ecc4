/*
 * Reads SQL Server catalog metadata and builds T-SQL scripts for schemas, linked servers,
 * existence checks and tables. Catalog reads send a query through ExecuteReader and turn rows into
 * Schema or LinkedServer objects. Script methods append text to a StringBuilder, either by hand or
 * through a writer that GetWriter creates over that builder. Table helpers share one
 * StringBuilder, and table creation writes the CREATE TABLE header, then the body, then indexes,
 * then constraints. Regex scans of a definition's text produce the dependency objects named in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using TELLAVEL.Databases.Interfaces;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Databases.Objects.Expression;
using TELLAVEL.Databases.Service;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.GoodSql.Objects;
using MisaZo;
using MisaZo.Enums;
using MisaZo.Types;
using MisaZo.Types.Expression;

using View = TELLAVEL.GoodSql.Objects.View;
using Trigger = TELLAVEL.GoodSql.Objects.Trigger;
using CheckConstraint = TELLAVEL.GoodSql.Objects.CheckConstraint;
using Table = TELLAVEL.Databases.Objects.Table;
using Column = TELLAVEL.Databases.Objects.Column;
using ICodeWriter = TELLAVEL.GoodSql.Data.Interfaces.ICodeWriter;
using IWriter = TELLAVEL.Databases.Service.IWriter;
using Expr = TELLAVEL.Databases.Objects.Expression;

namespace TELLAVEL.GoodSql.Data.Sql
{
    public partial class SqlServerEditor : Base, IDatabaseEditor
    {
        /// <summary>
        /// Lazily scans a program object's definition text; no regex runs until the caller
        /// enumerates the result. Each table-or-view match yields two objects, a Table and a View
        /// with the same name and schema, because the match alone does not say which kind it is.
        /// Table-function matches are yielded afterwards as StoredProc objects.
        /// </summary>
        private IEnumerable<ObjectBase> GetProgObjectDependencies(string definition)
        {
            //NOTE: Table and View Dependencies
            MatchCollection mclTablesAndViews = _rgxProgObjectTablesAndViews.Matches(definition);
            foreach (Match m in mclTablesAndViews)
            {
                string name = m.Groups["Name"].Value;
                string schema = m.Groups["Schema"].Value;

                //NOTE: Skip local objects
                if (name.StartsWith("@") || name.ToUpper().In("INSERTED", "DELETED")) continue;

                yield return new Table(name, schema);

                yield return new View()
                {
                    Name = name,
                    Schema = schema
                };
            }

            //NOTE: Table Function Dependencies
            MatchCollection mclTableFunctions = _rgxProgObjectTableFunctions.Matches(definition);
            foreach (Match m in mclTableFunctions)
            {
                // A table-valued function is represented here as a StoredProc, not as a separate
                // function type.
                yield return new StoredProc(m.Groups["Name"].Value, m.Groups["Schema"].Value);
            }
        }

        /// <summary>
        /// Yields everything GetProgObjectDependencies finds first (tables, views and table
        /// functions), then one StoredProc for each EXEC match, so procedure dependencies always
        /// come last in the sequence.
        /// </summary>
        private IEnumerable<ObjectBase> GetProgObjectProcDependencies(string definition)
        {
            //NOTE: Get all table and view dependencies
            foreach (ObjectBase x in GetProgObjectDependencies(definition)) yield return x;

            //NOTE: Exec Proc Dependencies
            MatchCollection mclExecProc = _rgxProgObjectExecProc.Matches(definition);
            foreach (Match m in mclExecProc)
            {
                yield return new StoredProc(m.Groups["Name"].Value, m.Groups["Schema"].Value);
            }
        }

        #region Objects

        #region Schemas

        /// <summary>
        /// Passes true for the same flag that GetTableCreateScript fills from
        /// options.PrefixDatabase.
        /// </summary>
        public string GetSchemaQualifiedName(SecureObjectBase obj) => Sql.SchemaQualifiedName(obj, true);

        public IEnumerable<Schema> GetSchemas(ConnectionString connectionString, Database database, LinkedServer server = null)
        {
            List<Schema> res = new List<Schema>();
            // With a linked server, no database is handed to ExecuteReader and the query uses a
            // four-part name instead; each ']' in the names is doubled so it cannot close the
            // bracket early, e.g. server a]b becomes [a]]b].
            ExecuteReader(connectionString, server != null ? null : database, $@"SELECT * 
					FROM {(server != null ? $@"[{server.Name?.Replace("]", "]]")}].[{database.Name?.Replace("]", "]]")}]." : "")}sys.schemas", dr =>
            {
                while (dr.Read())
                {
                    string nm = dr.GC<string>("name");
                    res.Add(new Schema()
                    {
                        Id = dr.G<int>("schema_id").Value,
                        Name = nm,
                        Database = database,
                        System = _systemSchemaNames.Contains(nm)
                    });
                }
            });
            return res;
        }

        public string GetSchemaDropScript(Schema schema) => $"DROP SCHEMA {schema.Name};";

        public string GetSchemaCreateScript(Schema schema) => $"CREATE SCHEMA {schema.Name};";

        /// <summary>
        /// Editing a schema produces no script, so callers receive an empty string for any pair of
        /// schemas.
        /// </summary>
        public string GetSchemaSaveScript(Schema original, Schema edited) => "";

        #endregion

        #region Procs/Function/Views/Triggers

        /// <summary>
        /// The rename text comes entirely from GetScript_AppendRename, which is given null for its
        /// third argument.
        /// </summary>
        public string GetRenameScript(SecureObjectBase obj, string newName)
        {
            StringBuilder sb = new StringBuilder();
            GetScript_AppendRename(sb, obj, null, newName);
            return sb.ToString();
        }

        public string GetIfObjectExistsScript(SecureObjectBase obj, Action<IWriter> thenAction)
        {
            StringBuilder sb = new StringBuilder();
            ICodeWriter writer = GetWriter<ICodeWriter>(sb);

            IExpression<bool> expr;
            // A trigger whose text contains ON DATABASE, in any casing, is looked up by name in
            // sys.triggers through EXISTS rather than by a schema-qualified name.
            if (obj is Trigger t && t.Text.Contains("ON DATABASE", StringComparison.InvariantCultureIgnoreCase))
            {
                Query q = new Query()
                {
                    SelectList = new List<AliasedItem>()
                    {
                        new AliasedItem(new Expr.Column("*"), null)
                    },
                    From = new AliasedItem(new Expr.Table(new Table("triggers", "sys")), null),
                    Where = new Equals(new Expr.Column("name"), new Literal<object>(t.Name), true)
                };
                expr = new Exists(q);
            }
            else
            {
                // Every other object is tested as OBJECT_ID('schema.name') IS NOT NULL, with the
                // name taken from GetSchemaQualifiedName.
                FunctionCall fn = new FunctionCall("OBJECT_ID");
                fn.Add(new Literal<object>(GetSchemaQualifiedName(obj)));
                expr = new IsNotNull(fn);
            }

            // thenAction receives the same writer, so whatever it writes lands inside the IF block
            // in sb; no else branch is written.
            writer.If(expr, () => thenAction.Invoke(writer), null);

            return sb.ToString();
        }

        #endregion

        #endregion

        #region Linked Servers

        public IEnumerable<LinkedServer> GetLinkedServers(ConnectionString connectionString)
        {
            // "." is replaced by the machine name so that the server's own row in sys.servers can
            // be recognised and left out below.
            string serverName = connectionString.Server == "." ? Environment.MachineName : connectionString.Server;

            List<LinkedServer> res = new List<LinkedServer>();
            // One batch returns two result sets: servers first, then login mappings, which are
            // read only after NextResult.
            ExecuteReader(connectionString, "SELECT * FROM sys.servers;SELECT * FROM sys.linked_logins;", reader =>
            {
                while (reader.Read())
                {
                    string nm = reader.GC<string>("name");
                    // The name comparison ignores case. With server "." on a machine named DEVBOX,
                    // the row named devbox is skipped.
                    if (!nm.Equals(serverName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        res.Add(new LinkedServer()
                        {
                            Id = reader.G<int>("server_id").Value,
                            Name = nm,
                            Provider = reader.GC<string>("provider"),
                            DataSource = reader.GC<string>("data_source"),
                            DatabaseName = reader.GC<string>("catalog"),
                            RpcOutEnabled = reader.G<bool>("is_rpc_out_enabled").Value,
                            RpcEnabled = reader.G<bool>("is_remote_login_enabled").Value
                        });
                    }
                }
                reader.NextResult();
                while (reader.Read())
                {
                    // Logins are matched by server_id. Rows for the skipped local server or an
                    // unknown id are ignored, and when a server has several mappings the last row
                    // read sets Username.
                    LinkedServer ls = res.Find(x => x.Id == reader.G<int>("server_id").Value);
                    if (ls != null)
                    {
                        ls.Username = reader.GC<string>("remote_name");
                    }
                }
            });
            return res;
        }

        public string GetLinkedServerCreateScript(LinkedServer linkedServer)
        {
            StringBuilder sb = new StringBuilder();
            ICodeWriter writer = GetWriter<ICodeWriter>(sb);
            // The server is created through master.dbo.sp_addlinkedserver, with srvproduct passed
            // as an empty string.
            writer.Execute(new StoredProc("sp_addlinkedserver", new Schema("dbo", new Database("master"))), new AliasedItem[]
            {
                new AliasedItem(new Literal<object>(linkedServer.Name), "server"),
                new AliasedItem(new Literal<object>(linkedServer.Provider), "provider"),
                new AliasedItem(new Literal<object>(linkedServer.DataSource), "datasrc"),
                new AliasedItem(new Literal<object>(linkedServer.DatabaseName), "catalog"),
                new AliasedItem(new Literal<object>(""), "srvproduct")
            });

            // With useself False and locallogin NULL, the mapping to rmtuser applies to every
            // local login. When Password is null, the fixed literal shown is scripted as
            // rmtpassword.
            writer.Execute(new StoredProc("sp_addlinkedsrvlogin", new Schema("dbo", new Database("master"))), new AliasedItem[]
            {
                new AliasedItem(new Literal<object>(linkedServer.Name), "rmtsrvname"),
                new AliasedItem(new Literal<object>("False"), "useself"),
                new AliasedItem(new Literal<object>((object)null), "locallogin"),
                new AliasedItem(new Literal<object>(linkedServer.Username), "rmtuser"),
                new AliasedItem(new Literal<object>(linkedServer.Password ?? "########"), "rmtpassword")
            });


            // RpcEnabled, read from is_remote_login_enabled, turns on the 'rpc' option; nothing is
            // scripted when it is false.
            if (linkedServer.RpcEnabled)
            {
                writer.Execute(new StoredProc("sp_serveroption", new Schema("dbo", new Database("master"))), new AliasedItem[]
                {
                    new AliasedItem(new Literal<object>(linkedServer.Name), "server"),
                    new AliasedItem(new Literal<object>("rpc"), "optname"),
                    new AliasedItem(new Literal<object>("true"), "optvalue")
                });
            }

            // RpcOutEnabled turns on the 'rpc out' option, again only when true.
            if (linkedServer.RpcOutEnabled)
            {
                writer.Execute(new StoredProc("sp_serveroption", new Schema("dbo", new Database("master"))), new AliasedItem[]
                {
                    new AliasedItem(new Literal<object>(linkedServer.Name), "server"),
                    new AliasedItem(new Literal<object>("rpc out"), "optname"),
                    new AliasedItem(new Literal<object>("true"), "optvalue")
                });
            }

            return sb.ToString();
        }

        public string GetLinkedServerDropScript(LinkedServer linkedServer)
        {
            StringBuilder sb = new StringBuilder();
            ICodeWriter writer = GetWriter<ICodeWriter>(sb);
            // The droplogins argument makes sp_dropserver also remove the server's login mappings,
            // which would otherwise block the drop.
            writer.Execute(new StoredProc("sp_dropserver", new Schema("dbo", new Database("master"))), new AliasedItem[]
            {
                new AliasedItem(new Literal<object>(linkedServer.Name), "server"),
                new AliasedItem(new Literal<object>("droplogins"), "droplogins")
            });

            return sb.ToString();
        }

        #endregion

        #region Services

        public IJobs GetJobs() => new Jobs();

        /// <summary>
        /// Matches T exactly against four interfaces. Asking for a concrete writer class or any
        /// other type throws ArgumentException with the text "T". The cast through object is needed
        /// because a concrete class cannot be converted straight to the type parameter.
        /// </summary>
        public T GetWriter<T>(StringBuilder stringBuilder) where T : IWriter
        {
            if (typeof(T) == typeof(ICodeWriter)) return (T)(object)new CodeWriter(stringBuilder);
            if (typeof(T) == typeof(IStoredProcWriter)) return (T)(object)new StoredProcWriter(stringBuilder);
            if (typeof(T) == typeof(IViewWriter)) return (T)(object)new ViewWriter(stringBuilder);
            if (typeof(T) == typeof(ITriggerWriter)) return (T)(object)new TriggerWriter(stringBuilder);
            throw new ArgumentException(nameof(T));
        }

        /// <summary>
        /// Same mapping as the StringBuilder overload, but each writer is constructed from an
        /// existing IWriter.
        /// </summary>
        public T GetWriter<T>(IWriter writer) where T : IWriter
        {
            if (typeof(T) == typeof(ICodeWriter)) return (T)(object)new CodeWriter(writer);
            if (typeof(T) == typeof(IStoredProcWriter)) return (T)(object)new StoredProcWriter(writer);
            if (typeof(T) == typeof(IViewWriter)) return (T)(object)new ViewWriter(writer);
            if (typeof(T) == typeof(ITriggerWriter)) return (T)(object)new TriggerWriter(writer);
            throw new ArgumentException(nameof(T));
        }

        public IQueryParser GetQueryParser() => new QueryParser();

        #endregion

        #region Tables

        /// <summary>
        /// Foreign keys that reference this table are dropped first, each from its own referencing
        /// table (fk.Table), because SQL Server refuses to drop a table that a foreign key still
        /// references.
        /// </summary>
        public string GetTableDropScript(Table table)
        {
            StringBuilder sb = new StringBuilder();
            foreach (ForeignKeyConstraint fk in table.IncomingForeignKeys)
            {
                GetTableScript_Constraints_Drop(sb, fk.Table, fk);
            }

            // The doubled braces in this interpolated string leave {table} for AppendFormatEx to
            // fill in, so the text becomes DROP TABLE followed by the schema-qualified name with
            // no database prefix.
            sb.AppendFormatEx($@"
DROP TABLE {{{nameof(table)}}};", new Dictionary<string, object>()
            {
                [nameof(table)] = Sql.SchemaQualifiedName(table, false)
            });

            return sb.ToString();
        }

        /// <summary>
        /// Only the first foreign key that uses the column is checked. The column can be removed
        /// when no key uses it or that key has a single column pair; a composite key returns false.
        /// </summary>
        public bool CanRemoveColumn(Table table, Column column)
        {
            ForeignKeyConstraint fkc = table
                .Constraints
                .OfType<ForeignKeyConstraint>()
                .FirstOrDefault(f => f.ColumnPairs.Any(c => c.Local.Equals(column)));
            if (fkc != null)
            {
                if (fkc.ColumnPairs.Count == 1) return true;
                else return false;
            }
            else return true;
        }

        /// <summary>
        /// Removes the first foreign key that uses the column, the same key CanRemoveColumn
        /// examines, and removes the column itself only when removeColumn is true.
        /// </summary>
        public void RemoveColumn(Table table, Column column, bool removeColumn)
        {
            ForeignKeyConstraint fkc = table
                .Constraints
                .OfType<ForeignKeyConstraint>()
                .FirstOrDefault(f => f.ColumnPairs.Any(c => c.Local.Equals(column)));
            table.Constraints.Remove(fkc);
            if (removeColumn)
            {
                table.Columns.Remove(column);
            }
        }

        #region Script Helper Methods

        private void GetTableScript_Indexes_New(Table table, StringBuilder sb, Index index)
        {
            // Non-ascending columns get a DESC suffix: Id ascending plus Date descending gives
            // "Id, Date DESC".
            string cols = index.Columns.ToDelimitedString(", ", false, ic => ic.Column.Name + (ic.Direction == Direction.Ascending ? "" : " DESC"));
            string inc = index.IncludedColumns.ToDelimitedString(", ", false, ic => ic.Column.Name);

            // UNIQUE is set only for the two unique types. Any type that is not a NonClustered one
            // falls through to CLUSTERED.
            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                ["new"] = index.Name,
                [nameof(table)] = Sql.SchemaQualifiedName(table, false),
                ["columns"] = cols,
                ["unique"] = (index.Type == IndexType.ClusteredUnique || index.Type == IndexType.NonClusteredUnique) ? "UNIQUE" : "",
                ["type"] = (index.Type == IndexType.NonClusteredNonUnique || index.Type == IndexType.NonClusteredUnique) ? "NONCLUSTERED" : "CLUSTERED"
            };
            // Generic indexes become CREATE INDEX with optional INCLUDE and WHERE clauses.
            // PrimaryKey and Constraint styles become ALTER TABLE ADD CONSTRAINT, where the unique
            // value, included columns and filter are not used. Any other style writes only the
            // closing semicolon.
            switch (index.Style)
            {
                case IndexStyle.Generic:
                    sb.AppendFormatEx($@"
CREATE {{unique}} {{type}} INDEX {{new}} ON {{{nameof(table)}}}
	(
		{{columns}}
	)", parameters);
                    if (index.IncludedColumns.Count > 0)
                    {
                        // {{0}} inside the interpolated string becomes the composite-format slot
                        // {0}, which AppendFormat fills with the included column list.
                        sb.AppendFormat($@"
		INCLUDE
		(
			{{0}}
		)"
, inc);
                    }
                    if (!string.IsNullOrEmpty(index.Filter))
                    {
                        sb.AppendFormat($@"
		WHERE {{0}}", index.Filter);
                    }
                    break;
                case IndexStyle.PrimaryKey:
                    sb.AppendFormatEx($@"
ALTER TABLE {{{nameof(table)}}}
	ADD CONSTRAINT {{new}} 
		PRIMARY KEY {{type}} 
			(
				{{columns}}
			)", parameters);
                    break;
                case IndexStyle.Constraint:
                    sb.AppendFormatEx($@"
ALTER TABLE {{{nameof(table)}}}
	ADD CONSTRAINT {{new}} 
		UNIQUE {{type}} 
			(
				{{columns}}
			)", parameters);
                    break;
            }
            sb.Append(";");
        }

        /// <summary>
        /// Writes the ALTER TABLE ... ADD CONSTRAINT header, lets body append the type-specific
        /// clause, then disables the constraint if it is inactive. Disabling has to come after
        /// creation, because NOCHECK CONSTRAINT needs the constraint to exist already.
        /// </summary>
        private void GetTableScript_Constraints_New(Table table, StringBuilder sb, ConstraintBase constraint, Action body)
        {
            sb.AppendFormatEx($@"
ALTER TABLE {{table}} {{withnocheck}}
	ADD CONSTRAINT {{name}}", new Dictionary<string, object>()
            {
                ["table"] = Sql.SchemaQualifiedName(table, false),
                ["withnocheck"] = (!constraint.CheckedWhenCreated || !constraint.Active) ? "WITH NOCHECK" : "",
                ["name"] = constraint.Name
            });
            body();
            if (!constraint.Active)
            {
                GetTableScript_Constraints_Alter_Active(table, sb, constraint);
            }
        }

        /// <summary>
        /// Writes CHECK CONSTRAINT for an active constraint and NOCHECK CONSTRAINT otherwise. The
        /// only call shown passes an inactive one, which always produces NOCHECK.
        /// </summary>
        private void GetTableScript_Constraints_Alter_Active(Table table, StringBuilder sb, ConstraintBase constraint)
        {
            sb.AppendFormatEx($@"
ALTER TABLE {{table}} 
	{{status}} CONSTRAINT {{name}};", new Dictionary<string, object>()
            {
                ["table"] = Sql.SchemaQualifiedName(table, false),
                ["name"] = constraint.Name,
                ["status"] = constraint.Active ? "CHECK" : "NOCHECK"
            });
        }

        private void GetTableScript_Constraints_ForeignKey_New(Table table, StringBuilder sb, ForeignKeyConstraint foreignKey)
        {
            GetTableScript_Constraints_New(table, sb, foreignKey, () =>
            {
                sb.Append(@"
		FOREIGN KEY (");
                // Local and referenced column lists come from the same ColumnPairs in the same
                // order, so the nth local column lines up with the nth referenced column.
                sb.AppendDelimited<ForeignKeyConstraint.ColumnPair>(foreignKey.ColumnPairs, ", ", cp => sb.Append(cp.Local.Name));
                sb.AppendFormatEx($@")
			REFERENCES {{referencedTable}} (", new Dictionary<string, object>()
                {
                    ["referencedTable"] = Sql.SchemaQualifiedName(foreignKey.ReferencedTable, false)
                });
                sb.AppendDelimited<ForeignKeyConstraint.ColumnPair>(foreignKey.ColumnPairs, ", ", cp => sb.Append(cp.Referenced.Name));

                sb.Append(")");
                // NoAction writes no clause because it is SQL Server's default behaviour; the same
                // rule applies to ON DELETE below.
                if (foreignKey.UpdateAction != ForeignKeyConstraint.ActionType.NoAction)
                {
                    sb.Append(" ON UPDATE ");
                    switch (foreignKey.UpdateAction)
                    {
                        case ForeignKeyConstraint.ActionType.Cascade:
                            sb.Append("CASCADE");
                            break;
                        case ForeignKeyConstraint.ActionType.SetNull:
                            sb.Append("SET NULL");
                            break;
                        case ForeignKeyConstraint.ActionType.SetDefault:
                            sb.Append("SET DEFAULT");
                            break;
                    }
                }
                if (foreignKey.DeleteAction != ForeignKeyConstraint.ActionType.NoAction)
                {
                    sb.Append(" ON DELETE ");
                    switch (foreignKey.DeleteAction)
                    {
                        case ForeignKeyConstraint.ActionType.Cascade:
                            sb.Append("CASCADE");
                            break;
                        case ForeignKeyConstraint.ActionType.SetNull:
                            sb.Append("SET NULL");
                            break;
                        case ForeignKeyConstraint.ActionType.SetDefault:
                            sb.Append("SET DEFAULT");
                            break;
                    }
                }
                sb.Append(@";
");
            });
        }

        private void GetTableScript_Constraints_Default_New(Table table, StringBuilder sb, DefaultConstraint defaultCon)
        {
            GetTableScript_Constraints_New(table, sb, defaultCon, () =>
            {
                // Produces DEFAULT <definition> FOR <column>; the definition text is inserted
                // exactly as stored.
                sb.AppendFormatEx($@"
		DEFAULT {{definition}} FOR {{column}};", new Dictionary<string, object>()
                {
                    ["definition"] = defaultCon.Definition,
                    ["column"] = defaultCon.Column.Name
                });
            });
        }

        private void GetTableScript_Constraints_Check_New(Table table, StringBuilder sb, CheckConstraint checkCon)
        {
            GetTableScript_Constraints_New(table, sb, checkCon, () =>
            {
                // The check definition is wrapped in parentheses exactly as stored, without
                // further processing.
                sb.AppendFormatEx($@"
		CHECK ({{definition}});", new Dictionary<string, object>()
                {
                    ["definition"] = checkCon.Definition
                });
            });
        }

        private void GetTableScript_Constraints_Drop(StringBuilder sb, Table table, ConstraintBase constraint)
        {
            sb.AppendFormatEx($@"
ALTER TABLE {{table}}
	DROP CONSTRAINT {{constraint}};
", new Dictionary<string, object>()
            {
                ["table"] = Sql.SchemaQualifiedName(table, false),
                ["constraint"] = constraint.Name
            });
        }
        #endregion

        public string GetTableCreateScript(Table table, TableCreateOptions options)
        {
            // Constraint names are ensured on the incoming table before the context is built from
            // it.
            ForeignKeyHelper.EnsureConstraintNames(table, false);

            TCContext context = new TCContext()
            {
                Table = new Table(table),
                Options = options
            };
            // Only the CREATE TABLE name honours options.PrefixDatabase; index and constraint
            // helpers in this part qualify names without a database.
            context.StringBuilder.AppendFormatEx($@"
CREATE TABLE {{table}}", new Dictionary<string, object>() { [nameof(table)] = Sql.SchemaQualifiedName(table, options.PrefixDatabase) });

            TableWriter tw = new TableWriter(context.StringBuilder);
            tw.Body(context.Table, context.Options);
            // The body must end with ';' before indexes and constraints are appended, because
            // those are written as separate statements on the same builder.
            context.StringBuilder.Append(";");
            GetTableCreateScript_Indexes(context);
            GetTableCreateScript_Constraints(context);

            return context.StringBuilder.ToString();
        }

        #endregion
    }
}
