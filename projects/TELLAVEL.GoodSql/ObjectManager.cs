/// <summary>
/// Extension helpers that read back the objects the tree and list code keep in Tag properties, and
/// the user control held by a tab page.
/// </summary>
public static class _GoodSqlTreeNode_Extensions
{
    public static TELLAVEL.GoodSql.NodeTag GetTag(this System.Windows.Forms.TreeNode This)
    {
        // This is a direct cast, so a Tag that is not a NodeTag throws InvalidCastException.
        return (TELLAVEL.GoodSql.NodeTag)This.Tag;
    }
}

public static class _ContextMenuStrip_Extensions
{
    public static System.Windows.Forms.TreeNode GetTreeNode(this System.Windows.Forms.ContextMenuStrip This)
    {
        return ((System.Windows.Forms.TreeNode)This.Tag);
    }
}

internal static class _ListViewItem_Extensions
{
    public static System.Windows.Forms.TreeNode GetNode(this System.Windows.Forms.ListViewItem This)
    {
        // Uses as, so a Tag of any other type gives null.
        return This.Tag as System.Windows.Forms.TreeNode;
    }
}

internal static class _TabPage_Extensions
{
    public static TELLAVEL.GoodSql.Controls.UserControlBase GetUserControl(this System.Windows.Forms.TabPage This)
    {
        // Throws if the tab page has no controls, and gives null if its first control is of
        // another type.
        return This.Controls[0] as TELLAVEL.GoodSql.Controls.UserControlBase;
    }
}
