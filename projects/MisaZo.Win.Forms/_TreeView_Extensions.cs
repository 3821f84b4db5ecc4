/*
 * Shows context menus on a tree view from three triggers: the Apps key, a right-click on a node,
 * and a right-click on empty space. Node menus receive a point in tree-view client coordinates
 * plus the node; the global menu receives a point only.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public static class _TreeView_Extensions
{
    public static void AttachContextMenu(this TreeView This, Action<Point> showMenuGlobal,
        Action<Point, TreeNode> showMenuNode)
    {
        This.KeyDown += (s, e) =>
        {
            switch (e.KeyCode)
            {
                case Keys.Apps:
                    // Places the menu three quarters into the node's bounds. Bounds at (20, 40)
                    // with size 80×16 give (80, 52).
                    if (This.SelectedNode != null)
                        showMenuNode(This.SelectedNode.Bounds.Location +
                                     new Size(This.SelectedNode.Bounds.Size.Width * 3 / 4,
                                         This.SelectedNode.Bounds.Size.Height * 3 / 4), This.SelectedNode);
                    else
                        showMenuGlobal(new Point(10, 10));

                    break;
            }
        };
        This.NodeMouseClick += (s, e) =>
        {
            if (e.Button == MouseButtons.Right)
            {
                // Selects the clicked node first, so the selection matches the node the menu is
                // for.
                This.SelectedNode = e.Node;
                showMenuNode(e.Location, e.Node);
            }
        };
        // A right-click on a node also raises MouseUp; the GetNodeAt check keeps the global menu
        // only for empty space.
        This.MouseUp += (s, e) =>
        {
            if (e.Button == MouseButtons.Right)
                if (This.GetNodeAt(e.Location) == null)
                {
                    This.SelectedNode = null;
                    showMenuGlobal(e.Location);
                }
        };
    }
}
