/*
 * Finds typed data by walking up from a tree node, builds a node's index path from the root, and
 * assigns one image to all of a node's image slots.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

using MisaZo.Objects;
using MisaZo.Win.Forms.Types;
using MisaZo.Helpers;

public static class _TreeNode_Extensions
{
    #region Methods
    public static TData GetData<TData>(this TreeNode This) where TData : class
    {
        TreeNode node = This;
        TData data = null;

        // Climbs until a node's NodeTagBase holds Data of type TData. A Tag of any other type
        // makes the cast throw. If no ancestor matches, the TreeView's Tag is tried, and null
        // means no source had the type.
        while (node != null && (node.Tag == null || (data = ((NodeTagBase)node.Tag).Data as TData) == null))
        {
            node = node.Parent;
        }

        if (data == null && node == null)
        {
            data = This.TreeView.Tag as TData;
        }

        return data;
    }

    public static IEnumerable<int> GetIndexPath(this TreeNode This)
    {
        var indexPath = new List<int>();

        TreeNode node = This;
        do
        {
            // Inserting at the front gives root-first order. The third child of the second root
            // node yields 1, 2.
            indexPath.Insert(0, node.Index);

            node = node.Parent;
        } while (node != null);

        return indexPath;
    }

    public static void SetImageIndexes(this TreeNode This, ImageList imageList, string key)
    {
        int imageIndex = imageList.Images.IndexOfKey(key);
        if (imageIndex != -1)
        {
            This.ImageIndex = imageIndex;
            This.StateImageIndex = imageIndex;
            This.SelectedImageIndex = imageIndex;
        }
    }
    #endregion 
}
