/*
 * Extension helpers: one feeds a file's lines to a CSV reader and returns its rows, while the rest
 * walk or grow a tree of keyed subtrees, visiting each node before its children.
 */
using System;
using System.Collections.Generic;
using MisaZo.Helpers;
using MisaZo.Interfaces;
using MisaZo.Types;

public static class _ICsvReader_Extensions
{
    public static IEnumerable<IEnumerable<string>> Enumerate(
        this ICsvReader This,
        string filePath)
    {
        // Lines from FileHelper.EnumerateLines go to the reader's line-based overload, and only
        // the Rows of its result are returned.
        return This.Enumerate(
            FileHelper.EnumerateLines(filePath)).Rows;
    }
}

public static class _ITree_TKey_TValue_Extensions
{
    public static IEnumerable<TValue> SelectRecursive<TKey, TValue>(
        this ITree<TKey, TValue> This)
    {
        // Pre-order: for a root A with children B and C, the sequence is A, then all of B's
        // subtree, then all of C's subtree.
        yield return This.Value;

        foreach (var item in This)
        {
            foreach (var subEvalRes in item.Value.SelectRecursive())
            {
                yield return subEvalRes;
            }
        }
    }

    public static void SetValue<TKey, TValue>(
        this ITree<TKey, TValue> This,
        TKey key,
        TValue value)
    {
        // Because this goes through GetSubTreeOrAdd, setting a value under a missing key first
        // creates that child as a new Tree.
        This.GetSubTreeOrAdd(key).Value = value;
    }

    public static ITree<TKey, TValue> GetSubTreeOrAdd<TKey, TValue>(
        this ITree<TKey, TValue> This,
        TKey key)
    {
        return This.GetByKeyOrAdd(key, () => new Tree<TKey, TValue>());
    }


    public static void ForEachRecursive<TKey, TValue>(
        this ITree<TKey, TValue> This,
        Action<ITree<TKey, TValue>> action)
    {
        // The action runs on a node before any of its children, recursing through Values.
        action(This);

        foreach (var subItem in This.Values)
        {
            subItem.ForEachRecursive(action);
        }
    }
}
