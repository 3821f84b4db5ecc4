/*
 * Extension methods that decide whether a tree node type can be renamed, deleted, executed or
 * searched, by checking it against three fixed sets.
 */
using System.Collections.Generic;

using TELLAVEL.GoodSql;

internal static class _NodeType_Extensions
{
    /// <summary>
    /// Types that can be renamed; CanBeDeleted uses the same set.
    /// </summary>
    private static readonly HashSet<NodeType> _managableTypes = new HashSet<NodeType>
    {
        NodeType.Folder,
        NodeType.Connection,
        NodeType.Database,
        NodeType.Table,
        NodeType.Trigger,
        NodeType.View,
        NodeType.Synonym,
        NodeType.StoredProc,
        NodeType.FunctionScalar,
        NodeType.FunctionTable,
        NodeType.FunctionAggregate,
        NodeType.User,
        NodeType.Job,
    };

    /// <summary>
    /// Only stored procedures and the three function kinds can be executed.
    /// </summary>
    private static readonly HashSet<NodeType> _executableTypes = new HashSet<NodeType>
    {
        NodeType.StoredProc,
        NodeType.FunctionScalar,
        NodeType.FunctionTable,
        NodeType.FunctionAggregate,
    };

    /// <summary>
    /// Holds the container kinds, such as Tables and Views, rather than the single item kinds.
    /// </summary>
    private static readonly HashSet<NodeType> _searchableTypes = new HashSet<NodeType>
    {
        NodeType.StoredProcs,
        NodeType.Views,
        NodeType.FunctionsTable,
        NodeType.FunctionsScalar,
        NodeType.Synonyms,
        NodeType.Tables,
        NodeType.TableTriggers,
        NodeType.DBTriggers,
    };

    public static bool CanBeRenamed(this NodeType This)
    {
        return _managableTypes.Contains(This);
    }

    public static bool CanBeDeleted(this NodeType This)
    {
        // Schema is the one type that can be deleted but not renamed.
        return _managableTypes.Contains(This) || This == NodeType.Schema;
    }

    public static bool CanBeExecuted(this NodeType This)
    {
        return _executableTypes.Contains(This);
    }

    public static bool CanBeSearched(this NodeType This)
    {
        return _searchableTypes.Contains(This);
    }
}
