/*
 * Walks every node depth-first, applying the action to each parent before its children.
 */
using System;
using System.Windows.Forms;

public static class _TreeNodeCollection_Extensions
{
    public static void ForEachRecursive(this TreeNodeCollection This, Action<TreeNode> action)
    {
        foreach (TreeNode node in This)
        {
            action(node);
            node.Nodes.ForEachRecursive(action);
        }
    }
}
