/*
 * Extends the base T-SQL writer with EXECUTE, DROP, SET and DELETE. It also declares the writers
 * for procedures, views and triggers, and the parser contracts for queries and table definitions,
 * which take the text and a position passed by ref.
 */
using System.Collections.Generic;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Databases.Service;
using MisaZo.Enums;
using MisaZo.Types.Expression;
using AliasedItem = TELLAVEL.Databases.Objects.Expression.AliasedItem;
using Query = TELLAVEL.Databases.Objects.Expression.Query;

namespace TELLAVEL.GoodSql.Data.Interfaces;

/// <summary> The T-SQL writer with GoodSql's statements. </summary>
public interface ICodeWriter : TELLAVEL.Databases.Interfaces.ICodeWriter
{
    void Execute(StoredProc storedProc, IEnumerable<AliasedItem> parameters);

    void Drop(Table table);

    void Set(string variable, IExpression<object> expression);

    void Delete(AliasedItem it, IExpression<bool> where, params JoinedTable[] joinedTables);
}

/// <summary> Writes CREATE PROCEDURE: title, parameters, body. </summary>
public interface IStoredProcWriter : IWriter
{
    /// <summary>
    /// Moves from None through ParametersStart and Parameters to Body as the procedure is written.
    /// </summary>
    StoredProcState State { get; }

    /// <summary>
    /// Parameter calls belong inside the parameters callback given to Title; Body is called after
    /// Title.
    /// </summary>
    void Title(StoredProc storedProc, System.Action parameters);

    void Parameter(string name, TypeDefinition typeWithLength, Literal<object> defaultValue, Direction direction);

    void Body(System.Action body);
}

public interface IViewWriter : IWriter
{
}

public interface ITriggerWriter : IWriter
{
}

public interface IQueryParser
{
    Query ParseQuery(string query, ref int position);

    string GetStatement(string query, ref int position);

    IEnumerable<AliasedItem> ExpandStars(Query query, MisaZo.Types.ConnectionString connectionString, Database defaultDatabase);
}

public interface ITableParser
{
    /// <summary>
    /// Fills the given table from the definition found at the position.
    /// </summary>
    void Parse(string query, ref int position, Table table);
}
