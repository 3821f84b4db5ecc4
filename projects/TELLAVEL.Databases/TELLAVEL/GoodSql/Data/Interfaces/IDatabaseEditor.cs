/*
 * Declares what a server-specific editor offers. IBase runs a query and hands the open reader to a
 * callback. IDatabaseEditor builds on it with methods that read server objects into the object
 * model and methods that turn objects into script text. IJobs, reached through GetJobs, covers SQL
 * Server Agent jobs. Reading methods take a connection string and mostly a Database, while script
 * methods take only objects and return a string, so they need no connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Databases.Service;
using TELLAVEL.GoodSql.Objects;
using MisaZo.Delegates;
using MisaZo.Interfaces;
using MisaZo.Types;

namespace TELLAVEL.GoodSql.Data.Interfaces;

/// <summary> Runs commands on a server. </summary>
public interface IBase
{
    /// <summary>
    /// Results leave only through processReader: GetDatabases and GetSynonyms read every row inside
    /// the callback into a local list and return that list afterwards.
    /// </summary>
    void ExecuteReader(ConnectionString connectionString, Database database, string query, Action<IDataReader> processReader = null);

    /// <summary>
    /// Unlike the overload above, this one takes no Database, and its callback has no default.
    /// </summary>
    void ExecuteReader(ConnectionString connectionString, string query, Action<IDataReader> processReader);

    DbConnection CreateConnection(ConnectionString connectionString);

    /// <summary>
    /// The async overloads hand over a DbDataReader rather than an IDataReader, so the callback can
    /// use the reader's async methods.
    /// </summary>
    Task ExecuteReaderAsync(ConnectionString connectionString, Database database, string query, ActionAsync<DbDataReader> processReader);

    Task ExecuteReaderAsync(ConnectionString connectionString, string query, ActionAsync<DbDataReader> processReader);
}

/// <summary>
/// What GoodSql does with one kind of server: read its objects and write the scripts that create, change and drop them.
/// GoodSql finds the implementations in the assemblies beside it.
/// </summary>
public interface IDatabaseEditor : IBase
{
    string GetSchemaQualifiedName(SecureObjectBase obj);

    IEnumerable<Schema> GetSchemas(ConnectionString connectionString, Database database, LinkedServer server = null);

    string GetSchemaCreateScript(Schema schema);

    string GetSchemaDropScript(Schema schema);

    /// <summary>
    /// Save scripts are worked out from an original and an edited copy of the same object.
    /// </summary>
    string GetSchemaSaveScript(Schema original, Schema edited);

    string GetRenameScript(SecureObjectBase obj, string newName);

    string GetIfObjectExistsScript(SecureObjectBase obj, Action<IWriter> thenAction);

    IEnumerable<LinkedServer> GetLinkedServers(ConnectionString connectionString);

    string GetLinkedServerCreateScript(LinkedServer linkedServer);

    string GetLinkedServerDropScript(LinkedServer linkedServer);

    /// <summary>
    /// CompareLoader passes each table from this list to GetTable before using it.
    /// </summary>
    IEnumerable<Table> GetTables(ConnectionString connectionString, Database database, bool getContents = false);

    Table GetTable(ConnectionString connectionString, Database database, Table table);

    string GetTableCreateScript(Table table, TableCreateOptions options);

    string GetTableSaveScript(Table originalTable, Table editedTable, TableCompareOptions options);

    string GetTableDropScript(Table table);

    bool CanRemoveColumn(Table table, Column column);

    void RemoveColumn(Table table, Column column, bool removeColumn);

    /// <summary>
    /// In the SQL Server editor, a null server reads the connection's own sys.databases, while a
    /// linked server's list is read through its master database. Each Database returned keeps that
    /// server.
    /// </summary>
    IEnumerable<Database> GetDatabases(ConnectionString connectionString, LinkedServer server = null);

    IEnumerable<View> GetViews(ConnectionString connectionString, Database database, bool getText);

    IEnumerable<StoredProc> GetStoredProcs(ConnectionString connectionString, Database database, bool getText);

    IEnumerable<Function> GetFunctionsScalar(ConnectionString connectionString, Database database, bool getText);

    IEnumerable<Function> GetFunctionsTable(ConnectionString connectionString, Database database, bool getText);

    IEnumerable<Function> GetFunctionsAggregate(ConnectionString connectionString, Database database, bool getText);

    /// <summary>
    /// In the SQL Server editor, a null table gives every trigger, and a table gives only those
    /// whose header names it.
    /// </summary>
    IEnumerable<Trigger> GetTriggers(ConnectionString connectionString, Database database, Table table, bool getText);

    IEnumerable<Synonym> GetSynonyms(ConnectionString connectionString, Database database);

    /// <summary>
    /// progObject serves as the key: the SQL Server editor returns a new object read with its text,
    /// or null when no object has that id.
    /// </summary>
    T GetProgObject<T>(ConnectionString connectionString, Database database, T progObject) where T : ProgObjectBase, new();

    /// <summary>
    /// In the SQL Server editor, a null original gives the edited text as it is, and equal texts
    /// give an empty script.
    /// </summary>
    string GetProgObjectSaveScript(ProgObjectBase original, ProgObjectBase edited);

    IEnumerable<Column> GetProgObjectColumns(ConnectionString connectionString, Database database, ProgObjectBase progObject);

    string GetProgObjectDropScript(ProgObjectBase progObject);

    IEnumerable<SystemType> GetSystemTypes(ConnectionString connectionString, Database database);

    IEnumerable<UserType> GetUserTypes(ConnectionString connectionString, Database database);

    TypeDefinition GetSystemType(DbType builtinType);

    TypeDefinition GetSystemType(ConnectionString connectionString, Database database, DbType builtinType);

    string GetTypeString(TypeDefinition typeWithLength);

    bool IsTypeVariableLength(SystemType systemType);

    IEnumerable<Role> GetServerRoles(ConnectionString connectionString);

    IEnumerable<User> GetUsers(ConnectionString connectionString);

    User GetUser(ConnectionString connectionString, User user);

    string GetUserCreateScript(User user, bool enforcePasswordPolicy);

    string GetUserSaveScript(User original, User edited);

    string GetUserDropScript(User user);

    string GetRenameScript(User user, string newName);

    IJobs GetJobs();

    T GetWriter<T>(StringBuilder stringBuilder) where T : IWriter;

    T GetWriter<T>(IWriter writer) where T : IWriter;

    IQueryParser GetQueryParser();
}

/// <summary> SQL Server Agent jobs: read them, script them, run them. </summary>
public interface IJobs
{
    bool IsAgentRunning(ConnectionString connectionString);

    void AgentStart(ConnectionString connectionString);

    void AgentStop(ConnectionString connectionString);

    IEnumerable<Job> GetJobs(ConnectionString connectionString);

    Task<IEnumerable<Job>> GetJobsAsync(ConnectionString connectionString);

    Job GetJob(ConnectionString connectionString, Job name);

    string GetJobCreateScript(Job job, JobCompareOptions options = null);

    string GetJobSaveScript(Job original, Job edited, JobCompareOptions options);

    string GetJobStartScript(Job job, Job.Step step = null);

    string GetJobStopScript(Job job);

    /// <summary>
    /// referenceMode chooses whether the script names the job by its id or by its name.
    /// </summary>
    string GetJobDropScript(Job job, JobReferenceMode referenceMode);

    IReadList<JobExecution> GetJobExecutions(ConnectionString connectionString, Job job);
}
