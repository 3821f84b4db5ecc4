/*
 * Offers auto-completion of database objects in a code text box by reading up to three dotted
 * identifiers to the left of the edit point and working out whether they name a linked server, a
 * database or a schema. A caller-supplied callback then lists the objects in the resolved schema,
 * and these are merged with server, database, schema, keyword and other choices and sorted by
 * text. Every list is fetched through the AutoCompleteGetData overloads, which fold server and
 * database names into one scope string and pass it, with a key, to the base class's data lookup.
 * Nothing is offered unless DatabaseEditor, ConnectionString and Database are all set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.GoodSql.Objects;
using MisaZo;
using MisaZo.Types;
using MisaZo.Win.Forms.Controls;
using TELLAVEL.Databases.Objects;
using View = TELLAVEL.GoodSql.Objects.View;

namespace TELLAVEL.GoodSql.Win.Forms.Controls
{
    /// <summary>
    /// A <see cref="CodeRichTextBoxBase"/> that offers auto-completion of database objects
    /// in GoodSql code.
    /// </summary>
    public abstract class DBTextBoxBase : CodeRichTextBoxBase
    {
        #region CONSTANTS

        /// <summary>
        /// Keys passed to AutoCompleteGetData to tell apart the kinds of list fetched for one
        /// server and database; the single-object lookups below build their own keys from a prefix
        /// plus schema and object name instead.
        /// </summary>
        public const string AutoCompleteKeyTables = "Tables";
        public const string AutoCompleteKeyTable = "Table";
        public const string AutoCompleteKeyTriggers = "Triggers";
        public const string AutoCompleteKeySynonyms = "Synonyms";
        public const string AutoCompleteKeyViews = "Views";
        public const string AutoCompleteKeyView = "View";
        public const string AutoCompleteKeyViewColumns = "ViewColumns";
        public const string AutoCompleteKeyStoredProcs = "StoredProcs";
        public const string AutoCompleteKeyFunctionsScalar = "FunctionsScalar";
        public const string AutoCompleteKeyFunctionsTable = "FunctionsTable";
        public const string AutoCompleteKeyFunctionTable = "FunctionTable";
        public const string AutoCompleteKeyFunctionTableColumns = "FunctionTableColumns";
        public const string AutoCompleteKeyFunctionsAggregate = "FunctionsAggregate";
        public const string AutoCompleteKeySchemas = "Schemas";
        public const string AutoCompleteKeyDatabases = "Databases";
        public const string AutoCompleteKeyLinkedServers = "LinkedServers";
        public const string AutoCompleteKeyUserTypes = "UserTypes";

        #endregion



        #region PROPERTIES

        /// <summary>
        /// Supplied by subclasses. CheckAutoComplete_DBObjects_GetPreceding takes the text between
        /// the match end and the search position as the gap, so the match must lie before that
        /// position, and the regex must have a group named "Identifier".
        /// </summary>
        protected abstract Regex PrecedingIdentifierRegex { get; }
        

        /// <summary>
        /// Gets or sets the <see cref="IDatabaseEditor"/> to use to get database information.
        /// </summary>
        public IDatabaseEditor DatabaseEditor
        {
            // Only subclasses can read the editor; outside code can only assign it.
            protected get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the connection string to the database to get object information.
        /// </summary>
        public ConnectionString ConnectionString
        {
            protected get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the database to get object information.
        /// </summary>
        public Database Database { get; set; }

        /// <summary>
        /// Checked first by CheckAutoComplete_DBObjects, which returns an empty result when this is
        /// false, so the lookups below may use these three values without null checks.
        /// </summary>
        protected bool DatabaseAvailable => DatabaseEditor != null && ConnectionString != null && Database != null;

        #endregion
        
        
        
        #region UTIL

        /// <summary>
        /// Builds the choice list for a name being typed. getObjects receives the resolved database
        /// (with its Server set for a linked server), the schema and the preceding identifiers, and
        /// is only called once a schema is known. getOtherObjectsAfterPrefix runs only when
        /// identifiers precede and nothing else was found. getOtherChoicesNoPrefix and keywords are
        /// used only when no identifiers precede.
        /// </summary>
        protected AutoCompleteResult CheckAutoComplete_DBObjects(
            string text,
            Range<int> range,
            IEnumerable<string> keywords,
            Func<Database, Schema, IList<string>, IEnumerable<SecureObjectBase>> getObjects,
            Func<IEnumerable<AutoCompleteChoice>> getOtherChoicesNoPrefix = null,
            Func<IList<string>, IEnumerable<ObjectBase>> getOtherObjectsAfterPrefix = null)
        {
            if (DatabaseAvailable)
            {
                // Starts empty so that each case can add to it with Concat and the later Any check
                // works when nothing was added.
                IEnumerable<ObjectBase> objectChoices = new ObjectBase[0];

                // Identifiers come back in the order they are written, leftmost first, at most
                // three.
                string[] precedingIdentifiers = CheckAutoComplete_DBObjects_GetPreceding(text, range);

                if (getObjects != null)
                {
                    // A null here means the part was not named; the database falls back to the
                    // editor's Database later, and a null schema means getObjects is not called.
                    string
                        serverName = null,
                        databaseName = null,
                        schemaName = null;

                    switch (precedingIdentifiers.Length)
                    {
                        // With no qualifier the name is looked up in the current database's dbo
                        // schema, and linked servers, databases and local schemas are also offered
                        // since the user may be starting a qualified name.
                        case 0:
                            databaseName = Database.Name;
                            schemaName = "dbo";
                            objectChoices = objectChoices.Concat(AutoCompleteGetLinkedServers());
                            objectChoices = objectChoices.Concat(AutoCompleteGetDatabases());
                            objectChoices = objectChoices.Concat(AutoCompleteGetSchemas(null, Database));
                            break;
                        // One identifier is tried as a linked server, then a local database, then
                        // a local schema, with a thrown exception moving on to the next guess.
                        // Only the schema outcome sets schemaName; for "sales." naming a schema,
                        // objects come from sales in the editor's database, and if nothing
                        // matches, no objects are listed from getObjects.
                        case 1:
                            try
                            {
                                // Maybe this identifier is a linked server
                                LinkedServer linkedServerName = new LinkedServer(precedingIdentifiers[0]);
                                if (!AutoCompleteGetLinkedServers().Contains(linkedServerName)) throw new Exception();
                                objectChoices = objectChoices.Concat(AutoCompleteGetDatabases(linkedServerName));
                                serverName = precedingIdentifiers[0];
                            }
                            catch
                            {
                                try
                                {
                                    // Maybe this identifier is a local database
                                    Database databaseName_a = new Database(precedingIdentifiers[0]);
                                    if (!AutoCompleteGetDatabases().Contains(databaseName_a)) throw new Exception();
                                    objectChoices = objectChoices.Concat(AutoCompleteGetSchemas(null, databaseName_a));
                                    databaseName = precedingIdentifiers[0];
                                }
                                catch
                                {
                                    // Maybe this identifier is a local schema
                                    if (AutoCompleteGetSchemas(null, Database).Contains(new Schema(precedingIdentifiers[0], null)))
                                    {
                                        schemaName = precedingIdentifiers[0];
                                    }
                                }
                            }
                            break;
                        // Two identifiers are first read as server.database, offering that
                        // database's schemas without calling getObjects. Any exception from that
                        // lookup switches to database.schema, so "Sales.dbo." lists objects of dbo
                        // in Sales.
                        case 2:
                            try
                            {
                                // Maybe this is a linked server and database
                                objectChoices = objectChoices.Concat(AutoCompleteGetSchemas(new LinkedServer(precedingIdentifiers[0]), new Database(precedingIdentifiers[1])));
                                serverName = precedingIdentifiers[0];
                                databaseName = precedingIdentifiers[1];
                            }
                            catch
                            {
                                // If not, it's a database and schema
                                databaseName = precedingIdentifiers[0];
                                schemaName = precedingIdentifiers[1];
                            }
                            break;
                        // Three identifiers are taken as server.database.schema without checking
                        // any of them.
                        case 3:
                            serverName = precedingIdentifiers[0];
                            databaseName = precedingIdentifiers[1];
                            schemaName = precedingIdentifiers[2];
                            break;
                        default:
                            throw new Exception();
                    }
                    
                    // Objects whose Schema is null are kept; the rest must match schemaName,
                    // compared case-insensitively in the invariant culture.
                    if (schemaName != null)
                    {
                        // A schema given alone resolves against the editor's current database.
                        Database database = new Database(databaseName ?? Database.Name);
                        if (serverName != null)
                        {
                            database.Server = new LinkedServer(serverName);
                        }
                        // Filter object choices by schema
                        objectChoices = objectChoices.Concat(getObjects(
                            database,
                            new Schema(schemaName, null), precedingIdentifiers)
                            .Where(o => o.Schema == null || (o.Schema.Name.Equals(schemaName, StringComparison.InvariantCultureIgnoreCase))));
                    }
                }

                // Lastly, offer suggestions by prefix when nothing else was found
                if (!objectChoices.Any() && precedingIdentifiers.Length != 0 && getOtherObjectsAfterPrefix != null)
                {
                    // Gives the caller a last chance to list objects for a qualifier that matched
                    // nothing above.
                    objectChoices = objectChoices.Concat(getOtherObjectsAfterPrefix(precedingIdentifiers));
                }

                // Each object becomes a choice showing its name and its runtime type name, so a
                // Table object is labelled "Table".
                IEnumerable<AutoCompleteChoice> choices = objectChoices
                    .Select(o => new AutoCompleteChoice(o.Name, o.GetType().Name));

                if (precedingIdentifiers.Length == 0) // User is typing a name untethered to parents; give their other options
                {
                    if (getOtherChoicesNoPrefix != null)
                    {
                        choices = choices.Concat(getOtherChoicesNoPrefix());
                    }
                    
                    // Keyword choices are added only for unqualified names, since a keyword cannot
                    // follow a dotted prefix.
                    if (keywords != null) choices = choices.Concat(GetKeywordAutoCompleteChoices(keywords).Choices);
                }

                // Object, caller and keyword choices are merged into one list ordered by their
                // text.
                return new AutoCompleteResult()
                {
                    Choices = choices.OrderBy(s => s.Text).ToArray()
                };
            }
            else return new AutoCompleteResult();
        }

        /// <summary>
        /// Walks left from range.End, accepting one identifier per regex match. A match counts only
        /// when the gap between its end and the current position is empty, or has no trailing
        /// whitespace and, with a dot appended, is matched by the regex in full from its first
        /// character. The walk stops at the first rejected match or after three identifiers.
        /// </summary>
        private string[] CheckAutoComplete_DBObjects_GetPreceding(string text, Range<int> range)
        {
            int index = range.End;
            List<string> precedingIdentifiers = new List<string>();
            do
            {
                Match precedingMatch = PrecedingIdentifierRegex.Match(text, index);
                if (precedingMatch.Success)
                {
                    // The gap is the text between the end of the match and the current position.
                    string precedingBlank = text.Substring(precedingMatch.Index + precedingMatch.Length, index - precedingMatch.Index - precedingMatch.Length);
                    if ((precedingBlank.Length == 0) || (precedingBlank.Length == precedingBlank.TrimEnd().Length
                                                         && PrecedingIdentifierRegex.Match(precedingBlank + ".") is var match
                                                         && match.Success && match.Index == 0 && match.Length == precedingBlank.Length + 1))
                    {
                        // Inserting at the front keeps the array in written order while the scan
                        // moves leftward.
                        precedingIdentifiers.Insert(0, precedingMatch.Groups["Identifier"].Value);
                        // The next search continues from the start of this match, so each
                        // identifier is read once.
                        index = precedingMatch.Index;
                        continue;
                    }
                }
                break;
            } while (precedingIdentifiers.Count < 3);

            return precedingIdentifiers.ToArray();
        }
        
        /// <summary>
        /// Scopes the lookup to the database named in the connection string.
        /// </summary>
        protected virtual T AutoCompleteGetData<T>(string key, Func<T> getData)
        {
            return AutoCompleteGetData(ConnectionString.Database, key, () => getData());
        }
        /// <summary>
        /// Adds the connection string's server, so every lookup is tied to the server actually
        /// connected to.
        /// </summary>
        protected override T AutoCompleteGetData<T>(string databaseName, string key, Func<T> getData)
        {
            return AutoCompleteGetData(ConnectionString.Server, databaseName, key, getData);
        }
        /// <summary>
        /// Joins server and database into one scope; server "S1" and database "Sales" give
        /// "S1|Sales" for the base lookup.
        /// </summary>
        protected virtual T AutoCompleteGetData<T>(string serverName, string databaseName, string key, Func<T> getData)
        {
            return base.AutoCompleteGetData(serverName + "|" + databaseName, key, () => getData());
        }

        #endregion

        #region OBJECTS

        #region TABLE

        protected virtual IEnumerable<Table> AutoCompleteGetTables(Database database)
        {
            // The database argument already holds "linkedServer|database", so the final scope has
            // three parts; for connection server "S1", no linked server and database "Sales" it is
            // "S1||Sales".
            return AutoCompleteGetData(database?.Server?.Name + "|" + database.Name, AutoCompleteKeyTables, () => DatabaseEditor.GetTables(ConnectionString, database, false));
        }
        
        protected virtual Table AutoCompleteGetTable(Table name)
        {
            // A table given without schema or database defaults to dbo in the editor's current
            // database.
            Schema schema = name.Schema ?? new Schema { Name = "dbo" };
            Database database = schema.Database ?? Database;
            // The key holds the linked server name, schema and table name, so dbo.Orders with no
            // linked server uses "Table__dbo_Orders" and each table gets its own entry.
            return AutoCompleteGetData(database.Name, "Table_" + (database.Server?.Name) + "_" + schema.Name + "_" + name.Name,
                () => DatabaseEditor.GetTable(ConnectionString, database, name));
        }

        #endregion
        
        #region TRIGGER

        protected virtual IEnumerable<Trigger> AutoCompleteGetTriggers(Database database)
        {
            // Scoped by database name on the connection's server; the null argument is passed
            // straight to GetTriggers.
            return AutoCompleteGetData(database.Name, AutoCompleteKeyTriggers, () => DatabaseEditor.GetTriggers(ConnectionString, database, null, false));
        }

        #endregion

        #region SYNONYM

        protected virtual IEnumerable<Synonym> AutoCompleteGetSynonyms(Database database)
        {
            // Synonym lists are scoped by database name on the connection's server.
            return AutoCompleteGetData(database.Name, AutoCompleteKeySynonyms, () => DatabaseEditor.GetSynonyms(ConnectionString, database));
        }

        #endregion
        
        #region VIEW

        protected virtual IEnumerable<View> AutoCompleteGetViews(Database database)
        {
            // View lists are scoped by database name on the connection's server.
            return AutoCompleteGetData(database.Name, AutoCompleteKeyViews, () => DatabaseEditor.GetViews(ConnectionString, database, false));
        }
        
        protected virtual View AutoCompleteGetView(View name)
        {
            Schema schema = name.Schema ?? new Schema { Name = "dbo" };
            Database database = schema.Database ?? Database;
            // Same defaults as AutoCompleteGetTable; the key is built from schema and view name,
            // e.g. "View_dbo_Sales".
            return AutoCompleteGetData(database.Name, "View_" + schema.Name + "_" + name.Name, () => DatabaseEditor.GetProgObject<View>(ConnectionString, database, name));
        }

        protected virtual IEnumerable<Column> AutoCompleteGetViewColumns(View name)
        {
            Schema schema = name.Schema ?? new Schema { Name = "dbo" };
            Database database = schema.Database ?? Database;
            // Columns use their own key prefix, so the columns of a view are fetched apart from
            // the view object itself.
            return AutoCompleteGetData(database.Name, "ViewColumns_" + schema.Name + "_" + name.Name, () => DatabaseEditor.GetProgObjectColumns(ConnectionString, database, name));
        }

        #endregion
        
        #region STOREDPROC

        protected virtual IEnumerable<StoredProc> AutoCompleteGetStoredProcs(Database database)
        {
            // Stored procedure lists are scoped by database name on the connection's server.
            return AutoCompleteGetData(database.Name, AutoCompleteKeyStoredProcs, () => DatabaseEditor.GetStoredProcs(ConnectionString, database, false));
        }
        
        #endregion
        
        #region FUNCTION

        protected virtual IEnumerable<Function> AutoCompleteGetFunctionsScalar(Database database)
        {
            // Scalar function lists are scoped by database name on the connection's server.
            return AutoCompleteGetData(database.Name, AutoCompleteKeyFunctionsScalar, () => DatabaseEditor.GetFunctionsScalar(ConnectionString, database, false));
        }

        protected virtual IEnumerable<Function> AutoCompleteGetFunctionsTable(Database database)
        {
            // Table-valued function lists are scoped by database name on the connection's server.
            return AutoCompleteGetData(database.Name, AutoCompleteKeyFunctionsTable, () => DatabaseEditor.GetFunctionsTable(ConnectionString, database, false));
        }
        
        protected virtual Function AutoCompleteGetFunctionTable(Function name)
        {
            Schema schema = name.Schema ?? new Schema { Name = "dbo" };
            Database database = schema.Database ?? Database;
            // Same defaults as AutoCompleteGetTable; the key is built from schema and function
            // name, e.g. "FunctionTable_dbo_Split".
            return AutoCompleteGetData(database.Name, "FunctionTable_" + schema.Name + "_" + name.Name, () => DatabaseEditor.GetProgObject<Function>(ConnectionString, database, name));
        }

        protected virtual IEnumerable<Column> AutoCompleteGetFunctionTableColumns(Function name)
        {
            Schema schema = name.Schema ?? new Schema { Name = "dbo" };
            Database database = schema.Database ?? Database;
            // Columns returned by a table-valued function, kept under their own key apart from the
            // function object.
            return AutoCompleteGetData(database.Name, "FunctionTableColumns_" + schema.Name + "_" + name.Name, () => DatabaseEditor.GetProgObjectColumns(ConnectionString, database, name));
        }

        protected virtual IEnumerable<Function> AutoCompleteGetFunctionsAggregate(Database database)
        {
            // Aggregate function lists are scoped by database name on the connection's server.
            return AutoCompleteGetData(database.Name, AutoCompleteKeyFunctionsAggregate, () => DatabaseEditor.GetFunctionsAggregate(ConnectionString, database, false));
        }
        
        #endregion

        #region SERVER AND DATABASE

        protected virtual IEnumerable<Schema> AutoCompleteGetSchemas(LinkedServer server, Database database)
        {
            // The linked server part is empty for a local database, so schemas of Sales give
            // "|Sales" before the connection's server is added; the server object itself is also
            // passed to GetSchemas.
            return AutoCompleteGetData(server?.Name + "|" + database.Name, AutoCompleteKeySchemas, () => DatabaseEditor.GetSchemas(ConnectionString, database, server));
        }

        protected virtual IEnumerable<LinkedServer> AutoCompleteGetLinkedServers()
        {
            // Linked servers do not depend on a database, so an empty database name is used and
            // the scope becomes the connection's server followed by "|".
            return AutoCompleteGetData("", AutoCompleteKeyLinkedServers, () => DatabaseEditor.GetLinkedServers(ConnectionString));
        }
        
        protected virtual IEnumerable<Database> AutoCompleteGetDatabases(LinkedServer server = null)
        {
            // Databases are scoped by the linked server name, or by an empty name for the
            // connected server, so each server's list is fetched apart.
            return AutoCompleteGetData(server?.Name ?? "", AutoCompleteKeyDatabases, () => DatabaseEditor.GetDatabases(ConnectionString, server));
        }

        #endregion
        
        protected virtual IEnumerable<UserType> AutoCompleteGetUserTypes(Database database)
        {
            // User type lists are scoped by database name on the connection's server.
            return AutoCompleteGetData(database.Name, AutoCompleteKeyUserTypes, () => DatabaseEditor.GetUserTypes(ConnectionString, database));
        }

        #endregion
    }
}
