/*
 * Event handlers and tree helpers for the main form. Context-menu commands on table and
 * programmable-object nodes build SQL script text through the node's database editor and pass it
 * to DoOutputScriptTo. List view, tab control, tree view, menu and timer events are routed to
 * shared helpers such as ProcessCommand, OnDragOver, OnDragDrop and the label-edit handlers. The
 * list view and search box keep the current _objectsHistory entry's Search and SelectedIndexes in
 * step, and restore them when that entry changes. Tree nodes carry a NodeTag and load lazily:
 * EnsurePopulated runs PopulateNode at most once at a time per node, PopulateNode swaps in the
 * children produced for the node's type, and AddChildNode at once populates children that need
 * population but have no placeholder.
 */
#region Using

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using TELLAVEL.Databases.Interfaces;
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Controls;
using TELLAVEL.GoodSql.Enums;
using TELLAVEL.GoodSql.Objects;
using MisaZo;
using MisaZo.Delegates;
using MisaZo.Events;
using MisaZo.Helpers;
using MisaZo.Objects;
using MisaZo.Types;
using MisaZo.Win.Forms;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Enums;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Forms.Settings;
using MisaZo.Win.Forms.Types;
using MisaZo.Win.Settings;
using TELLAVEL.GoodSql.Data;

#endregion

namespace TELLAVEL.GoodSql
{
  public partial class MainForm : FormBase
  {
    #region Private methods

    /// <summary>
    /// Emits the object's drop script, then a line holding only GO, then the object's stored Text
    /// as the create part. For a procedure whose Text is "CREATE PROCEDURE p AS ..." the output is
    /// the drop statement, GO, then that CREATE text.
    /// </summary>
    void miProgObjectScriptDropCreate_Click<T>(ScriptTo scriptTo)
      where T : ProgObjectBase, new()
    {
      PerformForContextMenuNode(node =>
      {
        var progObject = GetNodeProgObject<T>(node);
        DoOutputScriptTo(GetNodeDatabaseEditor(node).GetProgObjectDropScript(progObject) + Environment.NewLine + "GO" + Environment.NewLine + progObject.Text, scriptTo, node);
      });
    }

    #region Tables

    private void miTablesNew_Click(object sender, EventArgs e)
    {
      PerformForContextMenuNode(node =>
      {
        // Passing null as the table opens the designer for a new table in the node's connection
        // and database.
        AddTab<TableDesignerUC>().Edit(GetNodeConnection(node), GetNodeDatabase(node), null);
      });
    }

    private void miTableEdit_Click(object sender, EventArgs e)
    {
      PerformForContextMenuNode(node =>
      {
        // Same designer as for a new table, but given the existing table object taken from the
        // node.
        AddTab<TableDesignerUC>().Edit(GetNodeConnection(node), GetNodeDatabase(node), GetNodeObject<Table>(node));
      });

    }

    private void miTableProperties_Click(object sender, EventArgs e)
    {
      // Properties has no separate view and opens the same table designer as Edit.
      miTableEdit_Click(sender, e);
    }

    private async void miTableRename_Click(object sender, EventArgs e)
    {
      await ProcessCommand(Command.Objects.Rename);
    }

    private async void miTableDelete_Click(object sender, EventArgs e)
    {
      await ProcessCommand(Command.Objects.Delete);
    }

    private void miTableScriptCreate_Click(ScriptTo scriptTo)
    {
      PerformForContextMenuNode(node =>
      {
        // How the create script is generated follows the user's TableCreateOptions setting.
        DoOutputScriptTo(GetNodeDatabaseEditor(node).GetTableCreateScript(GetNodeTable(node), UserSettings.TableCreateOptions), scriptTo, node);
      });
    }

    private void miTableScriptDrop_Click(ScriptTo scriptTo)
    {
      PerformForContextMenuNode(node =>
      {
        DoOutputScriptTo(GetNodeDatabaseEditor(node).GetTableDropScript(GetNodeTable(node)), scriptTo, node);
      });
    }

    private void miTableScriptDropCreate_Click(ScriptTo scriptTo)
    {
      PerformForContextMenuNode(node =>
      {
        var table = GetNodeTable(node);
        var editor = GetNodeDatabaseEditor(node);
        // GO separates the drop and the create so SQL Server tools run them as separate batches;
        // the drop script comes first so the create does not collide with the existing table.
        DoOutputScriptTo(editor.GetTableDropScript(table) + Environment.NewLine + "GO" + Environment.NewLine + editor.GetTableCreateScript(table, UserSettings.TableCreateOptions), scriptTo, node);
      });
    }

    private void miTableScriptInsert_Click(ScriptTo scriptTo)
    {
      PerformForContextMenuNode(node =>
      {
        var table = GetNodeTable(node);
        var editor = GetNodeDatabaseEditor(node);
        // Computed columns (Formula set) and the identity column, matched by name, are left out.
        // For a table with Id as identity, Name, and a computed Total, only Name appears. ToList
        // is used because the columns are enumerated twice below, once for names and once for
        // placeholders.
        var columns = table.Columns.Where(c => c.Formula == null && (table.Identity == null || table.Identity.Column.Name != c.Name)).ToList();
        // Each value is a placeholder of the form <column, type,> with an empty value part, in the
        // style of SQL Server Management Studio template parameters.
        DoOutputScriptTo($"INSERT INTO {editor.GetSchemaQualifiedName(table)}{Environment.NewLine}           ({string.Join(", ", columns.Select(c => c.Name))}){Environment.NewLine}     VALUES{Environment.NewLine}           ({string.Join(", ", columns.Select(c => $"<{c.Name}, {editor.GetTypeString(c.TypeWithLength)},>"))});", scriptTo, node);
      });
    }

    private void miTableScriptSelect_Click(ScriptTo scriptTo)
    {
      PerformForContextMenuNode(node =>
      {
        var table = GetNodeTable(node);
        // Unlike INSERT and UPDATE, SELECT lists every column, including computed and identity
        // columns.
        DoOutputScriptTo($"SELECT {string.Join(", ", table.Columns.Select(c => c.Name))}{Environment.NewLine}  FROM {GetNodeDatabaseEditor(node).GetSchemaQualifiedName(table)};", scriptTo, node);
      });
    }

    private void miTableScriptUpdate_Click(ScriptTo scriptTo)
    {
      PerformForContextMenuNode(node =>
      {
        var table = GetNodeTable(node);
        var editor = GetNodeDatabaseEditor(node);
        // Same filter as the INSERT script: computed and identity columns cannot be assigned, so
        // they are omitted from SET.
        var columns = table.Columns.Where(c => c.Formula == null && (table.Identity == null || table.Identity.Column.Name != c.Name));
        // Assignments are joined with a comma, a newline and six spaces so each one lines up under
        // the first after SET; the WHERE clause is left as a placeholder to fill in.
        DoOutputScriptTo($"UPDATE {editor.GetSchemaQualifiedName(table)}{Environment.NewLine}   SET {string.Join("," + Environment.NewLine + "      ", columns.Select(c => $"{c.Name} = <{c.Name}, {editor.GetTypeString(c.TypeWithLength)},>"))}{Environment.NewLine} WHERE <Search Conditions,,>;", scriptTo, node);
      });
    }

    private void miTableScriptDelete_Click(ScriptTo scriptTo)
    {
      // The WHERE clause is a placeholder, so the generated DELETE does nothing until the search
      // condition is filled in.
      PerformForContextMenuNode(node =>
        DoOutputScriptTo($"DELETE FROM {GetNodeDatabaseEditor(node).GetSchemaQualifiedName(GetNodeTable(node))}{Environment.NewLine}      WHERE <Search Conditions,,>;", scriptTo, node));
    }

    #endregion

    #region ListView events

    private async void lv_ItemActivate(object sender, EventArgs e)
    {
      // Activation with several items selected is ignored; only a single selected item navigates.
      if(lv.SelectedItems.Count == 1)
      {
        ListViewItem item = lv.SelectedItems[0];
        // Each list item's Tag holds the tree node it mirrors.
        TreeNode node = (TreeNode)item.Tag;
        // The node is populated first so that navigating to it lists its children rather than an
        // empty or placeholder list.
        await EnsurePopulated(node);
        ObjectsGoto(node);
      }
    }

    // for right-click (context menu) support
    private void lv_MouseClick(object sender, MouseEventArgs e)
    {
      if(e.Button.HasFlag(MouseButtons.Right))
      {
        var item = lv.GetItemAt(e.X, e.Y);
        if(item != null)
        {
          var node = (TreeNode)item.Tag;
          ShowNodeContextMenu(node, lv, e.Location);
        }
        else
        {
          // A right-click on empty space shows the menu for the node whose contents the list
          // currently shows.
          var node = _objectsHistory.Current.Node;
          ShowNodeContextMenu(node, lv, e.Location);
        }
      }
    }

    private void lv_KeyDown(object sender, KeyEventArgs e)
    {
      switch(e.KeyCode)
      {
        case Keys.Apps:
          // With several items selected, the menu is shown for the first one only.
          if(lv.SelectedItems.Count > 0)
          {
            var item = lv.SelectedItems[0];
            var node = (TreeNode)item.Tag;
            // The context-menu key has no pointer position, so the menu location is derived from
            // the item's bounds.
            ShowNodeContextMenu(node, lv, item.Bounds.Location + item.Bounds.Size.Multiply(0.75));
          }
          break;
      }
    }

    private void lv_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Stored on the current history entry so that _objectsHistory_CurrentChanged can reselect
      // these items on back and forward.
      _objectsHistory.Current.SelectedIndexes = lv.SelectedIndices.Cast<int>().ToArray();
      // only an item that can be renamed offers its label for editing: Mono's list fails (NullReferenceException) on a click on the selected item whose edit is refused
      lv.LabelEdit = lv.SelectedItems.Count == 1 && lv.SelectedItems[0].GetNode().GetTag() is NodeTag tag && tag.Type.CanBeRenamed();
    }

    private void lv_DragDrop(object sender, DragEventArgs e)
    {
      OnDragDrop(e);
    }

    private void lv_DragOver(object sender, DragEventArgs e)
    {
      OnDragOver(e);
    }

    private void lv_BeforeLabelEdit(object sender, LabelEditEventArgs e)
    {
      // CancelEdit is a property and cannot be passed by ref, so it is copied to a local, passed,
      // and written back.
      var tmp = e.CancelEdit;
      HandleBeforeLabelEdit((TreeNode)lv.Items[e.Item].Tag, ref tmp);
      e.CancelEdit = tmp;
    }

    private void lv_AfterLabelEdit(object sender, LabelEditEventArgs e)
    {
      HandleAfterLabelEdit(lv.Items[e.Item], e.Label, e.CancelEdit);
    }

    private async void btnBack_Click(object sender, EventArgs e)
    {
      await ProcessCommand(Command.Objects.GoBack);
    }

    private async void btnForward_Click(object sender, EventArgs e)
    {
      await ProcessCommand(Command.Objects.GoForward);
    }

    private async void btnRefresh_Click(object sender, EventArgs e)
    {
      await ProcessCommand(Command.Objects.Refresh);
    }

    private async void btnUp_Click(object sender, EventArgs e)
    {
      await ProcessCommand(Command.Objects.GoUp);
    }

    private void tbSearch_TextChanged(object sender, EventArgs e)
    {
      // Saves the text on the current history entry before refreshing, so the filter is restored
      // when navigating back to this entry.
      _objectsHistory.Current.Search = tbSearch.Text;
      RefreshListViewContents();
    }

    #endregion
    #region Tab control events

    private void tcTabs_SelectedIndexChanged(object sender, EventArgs e)
    {
      // A refresh that was skipped while the list was marked stale is done when the first tab
      // becomes selected.
      if(tcTabs.SelectedIndex == 0 && _listViewContentsStale)
      {
        RefreshListViewContents();
      }

      // If the tab has no control yet, focus is deferred until one is added;
      // SelectedTab_ControlAdded focuses it and unsubscribes itself.
      if(tcTabs.SelectedTab.Controls.Count > 0)
        tcTabs.SelectedTab.Controls[0].Focus();
      else tcTabs.SelectedTab.ControlAdded += SelectedTab_ControlAdded;
    }

    private void SelectedTab_ControlAdded(object sender, ControlEventArgs e)
    {
      var tab = (TabPage)sender;
      tab.Controls[0].Focus();
      tab.ControlAdded -= SelectedTab_ControlAdded;
    }

    private void tcTabs_TabMouseClick(object sender, TabControlMouseEventArgs e)
    {
      if(e.Button == MouseButtons.Right)
      {
        // Remembers the tab's user control for the tab menu's commands; Close is hidden for the
        // first tab, so that tab cannot be closed from here.
        _tabsContextMenuUC = tcTabs.TabPages[e.TabIndex].GetUserControl();
        miTabsClose.Visible = e.TabIndex > 0;
        cmTabs.Show(tcTabs, e.Location);
      }
    }

    private void tcTabs_TabMouseEnter(object sender, TabControlMouseEventArgs e)
    {
      // The first tab never shows a header tooltip.
      if(e.TabIndex == 0)
      {
        return;
      }
      // Entering again over the tab whose tooltip is already shown does nothing, so the tooltip is
      // not shown again.
      if(e.TabIndex == _currentTooltipTabIndex)
      {
        return;
      }

      var uc = tcTabs.TabPages[e.TabIndex].GetUserControl();
      var text = uc.GetToolTipText();
      if(text != null)
      {
        // Shown one pixel right and below the pointer for 3000 milliseconds.
        _ttTabHeader.Show(text, tcTabs, e.Location + new Size(1, 1), (int)TimeSpan.FromSeconds(3).TotalMilliseconds);
        _currentTooltipTabIndex = e.TabIndex;
      }
      else
      {
        // With no tooltip text the index is cleared, so a later entry checks the text again.
        _currentTooltipTabIndex = null;
      }
    }

    private void tcTabs_TabMouseLeave(object sender, ParameterEventArgs<int> e)
    {
      _ttTabHeader.Hide(tcTabs);
      // Clearing the index lets the tooltip show again the next time the pointer enters that tab.
      _currentTooltipTabIndex = null;
    }

    #endregion
    #region Child control events

    private void child_DragOver(object sender, DragEventArgs e)
    {
      OnDragOver(e);
    }

    private void child_DragDrop(object s, DragEventArgs e)
    {
      OnDragDrop(e);
    }

    #endregion

    private void _objectsHistory_CurrentChanged(object sender, EventArgs e)
    {
      // A null search is treated as empty, so it matches an empty text box.
      string s = _objectsHistory.Current.Search ?? "";

      // This if prevents re-refresh when a search string is clicked in the recent list.
      if(string.Equals(tbSearch.Text, s, StringComparison.InvariantCultureIgnoreCase))
      {
        RefreshListViewContents();
      }
      else
      {
        // The assignment raises tbSearch_TextChanged, which writes the search back and refreshes
        // the list, so no refresh is needed here.
        tbSearch.Text = s; // raises a change event
      }

      // Saved selection indexes are reapplied after the refresh, so they refer to the list's
      // positions after the search filter is applied.
      if(_objectsHistory.Current.SelectedIndexes != null)
      {
        foreach(int i in _objectsHistory.Current.SelectedIndexes)
        {
          lv.Items[i].Selected = true;
        }
      }
    }

    private void tmrAutoSave_Tick(object sender, EventArgs e)
    {
      // Saves at most once per ten seconds, however often the timer ticks; the time is updated
      // before saving, so a failed save is not retried on the very next tick.
      if(DateTime.Now - _lastStateSave >= TimeSpan.FromSeconds(10))
      {
        _lastStateSave = DateTime.Now;

        // Save state
        if(SaveTabsState()) SettingsProvider.Save();
      }
    }

    private void fileObjectUserControl_RecentFilePathsChanged(object sender, EventArgs e)
    {
      UpdateFilesMRU();
    }

    private void miFileOpen_Click(object sender, EventArgs e)
    {
      ProcessCommand(Command.Global.OpenFile);
    }

    private void miFileSave_Click(object sender, EventArgs e)
    {
      ProcessCommand(Command.Global.Save);
    }

    private void miFileSaveAs_Click(object sender, EventArgs e)
    {
      ProcessCommand(Command.Global.SaveAs);
    }

    private void miFileSaveAll_Click(object sender, EventArgs e)
    {
      ProcessCommand(Command.Global.SaveAll);
    }

    private void miFileRecentFilesItem_Click(object s, EventArgs e)
    {
      var mi = (ToolStripMenuItem)s;
      // The recent-file menu item's Tag holds the file path.
      string path = (string)mi.Tag;
      if(!File.Exists(path))
      {
        // Yes removes the missing path from the recent list, saves settings and rebuilds the menu;
        // any other answer leaves the list unchanged.
        var answer = MessageBox.Show($"The file '{path}' no longer exists.\r\nDo you want to remove it from the list?", "File not found", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        if(answer != DialogResult.Yes)
        {
          return;
        }

        SettingsProvider<FileSavingManagerUserSettings>.Settings.RecentFilePaths.Remove(path);
        SettingsProvider.Save();
        UpdateFilesMRU();
      }
      else
      {
        OpenFile(path);
      }
    }

    private void miNewConnection_Click(object sender, EventArgs e)
    {
      ShowNewConnectionForm(UserSettings.Items, tvConnections.Nodes);
    }

    private void miNewSchemaComparison_Click(object sender, EventArgs e)
    {
      var uc = AddTab<CompareSchemaUC>();
      uc.New();
    }

    private void miOptions_Click(object sender, EventArgs e)
    {
      // The settings object is passed by ref so the options form can replace it; it is stored and
      // saved only when Edit returns true.
      object options = SettingsProvider<Settings>.Settings;
      if(OptionsForm.Edit(ref options, typeof(Settings)))
      {
        SettingsProvider<Settings>.Settings = (Settings)options;
        SettingsProvider.Save();
      }
    }

    #endregion

    #region Event handlers

    private async void tv_AfterSelect(object sender, TreeViewEventArgs e)
    {
      try
      {
        // Population errors are shown, but the list still navigates to the node.
        await EnsurePopulated(e.Node);
      }
      catch(Exception ex)
      {
        ExceptionForm.One.ShowDialog(ex, "Error loading node contents");
      }
      ObjectsGoto(e.Node);
    }

    private async void tv_BeforeExpand(object sender, TreeViewCancelEventArgs e)
    {
      // Only real expand actions populate. The handler returns at its first await, so the
      // expansion itself is neither delayed nor cancelled, and the children replace the
      // placeholder when loading ends.
      if(e.Action == TreeViewAction.Expand)
      {
        await EnsurePopulated(e.Node);
      }
    }

    private void tv_KeyDown(object sender, KeyEventArgs e)
    {
      switch(e.KeyCode)
      {
        case Keys.Return:
          // Enter activates the selected node of whichever tree raised the event.
          tv_NodeActivate((TreeView)sender);
          break;
      }
    }

    // Handles tvConnections and tvServer
    private void tv_NodeActivate(TreeView treeView)
    {
      if(treeView == tvServer)
      {
        tvServer_NodeActivate(tvServer.SelectedNode);
      }
      else
      {
        tvConnections_NodeActivate(tvConnections.SelectedNode);
      }
    }

    private void tv_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
    {
      var tmp = e.CancelEdit;
      HandleBeforeLabelEdit(e.Node, ref tmp);
      e.CancelEdit = tmp;
    }

    private void tv_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
    {
      // Clears the flag before handling the edit result.
      _labelEditActive = false;
      HandleAfterLabelEdit(e.Node, e.Label, e.CancelEdit);
    }

    private async void tvConnections_NodeActivate(TreeNode node)
    {
      // Populates before acting; untagged nodes and the first root node then stop here.
      await EnsurePopulated(node);

      // Return after Populating.
      if(node.Tag == null || node == tvConnections.Nodes[0])
      {
        return;
      }

      // Setting _contextMenuNode makes the context-menu handlers below act on this node, so
      // activation does the same as the matching menu item: modify for functions and triggers,
      // execute for stored procedures, edit for tables.
      _contextMenuNode = node;
      switch(((NodeTag)node.Tag).Type)
      {
        case NodeType.FunctionScalar:
          miFunctionScalarModify_Click(miFunctionScalarModify, EventArgs.Empty);
          break;
        case NodeType.FunctionTable:
          miFunctionTableModify_Click(miFunctionTableModify, EventArgs.Empty);
          break;
        case NodeType.StoredProc:
          miStoredProcExecute_Click(this, EventArgs.Empty);
          break;
        case NodeType.Trigger:
          miTriggerModify_Click(miTriggerModify, EventArgs.Empty);
          break;
        case NodeType.Table:
          miTableEdit_Click(this, EventArgs.Empty);
          break;
        default:
          break;
      }
    }

    private void tvConnections_DragOver(object sender, DragEventArgs e)
    {
      // A drop is refused unless the checks below allow it.
      e.Effect = DragDropEffects.None;
      // Data formats starting with "TELLAVEL.GoodSql." mark items dragged from within this
      // program; any other data goes to the form's general drag handling.
      if(e.Data.GetFormats().Any(f => f.StartsWith("TELLAVEL.GoodSql.")))
      {
        // e.X and e.Y are screen coordinates; subtracting the tree's location relative to null
        // gives the point that GetNodeAt takes.
        var point = new Point(e.X, e.Y) - new Size(tvConnections.GetLocationRelativeTo(null));
        var node = tvConnections.GetNodeAt(point);
        // Internal items may be dropped only on empty space or on a folder node.
        if(node == null || node.GetTag()?.Type == NodeType.Folder)
        {
          // Bit 8 of KeyState is the Ctrl key: held means copy, otherwise move.
          e.Effect = (e.KeyState & 8) == 8 ? DragDropEffects.Copy : DragDropEffects.Move;
        }
      }
      else
      {
        OnDragOver(e);
      }
    }

    private void tvConnections_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      // Only nodes without children activate on double-click. Expandable nodes not yet loaded
      // still hold the "(loading ...)" placeholder, so they keep the normal expand and collapse
      // behaviour.
      if(e.Button == MouseButtons.Left && e.Clicks == 2 && e.Node != null && e.Node.Nodes.Count == 0)
      {
        tv_NodeActivate((TreeView)sender);
      }
    }
    private void tvServer_NodeActivate(TreeNode node)
    {
      // In the server tree, activation only expands or collapses the node.
      node.Toggle();
    }

    #endregion

    private void HandleAfterLabelEdit_Cancel(TreeNode node, ListViewItem listViewItem, NodeTag tag)
    {
    }

    /// <summary>
    /// Base factory: the node's NodeTag starts with NeedsPopulation false, and both icons use the
    /// image for its type. Nodes stay collapsed unless expanded is true.
    /// </summary>
    private TreeNode CreateNode(string text, NodeType type, object data = null, bool expanded = false)
    {
      var node = new TreeNode(text)
      {
        Tag = new NodeTag { NeedsPopulation = false, Type = type, Data = data },
        ImageIndex = GetIconImageIndex(type),
        SelectedImageIndex = GetIconImageIndex(type),
      };
      if(!expanded)
        node.Collapse();
      return node;
    }

    private TreeNode CreateExpandableNode(string text, NodeType type, object data = null)
    {
      var node = CreateNode(text, type, data);
      // The placeholder child makes the tree show an expander before any children are loaded;
      // PopulateNode clears it.
      node.GetTag().NeedsPopulation = true;
      node.Nodes.Add(new TreeNode("(loading ...)"));
      return node;
    }

    private TreeNode CreateExpandedNode(string text, NodeType type, object data = null)
    {
      // No placeholder is added, so AddChildNode finds NeedsPopulation set with zero children and
      // populates the node at once, as for the Databases node under a connection.
      var node = CreateNode(text, type, data, true);
      node.GetTag().NeedsPopulation = true;
      return node;
    }

    private int GetIconImageIndex(NodeType type)
    {
      // The image key is built from the type name: NodeType.Table looks up "IconTable.bmp"; a
      // missing image falls back to index 0.
      int idx = ilIcons.Images.IndexOfKey("Icon" + type + ".bmp");
      if(idx == -1) idx = 0;
      return idx;
    }

    private TreeNode CreateNode(TreeFolder folder)
    {
      TreeNode node = this.CreateNode(folder.Name, NodeType.Folder, folder);
      return node;
    }

    private TreeNode CreateNode(Connection connection, bool expandable)
    {
      if(expandable)
      {
        // Expandable connection nodes load their children on demand; the other form creates a
        // plain leaf node.
        return CreateExpandableNode(GetNodeText(connection), NodeType.Connection, connection);
      }
      else
      {
        return CreateNode(GetNodeText(connection), NodeType.Connection, connection);
      }
    }
    private TreeNode CreateNode(Database oneDB)
    {
      TreeNode node = CreateExpandableNode(oneDB.Name, NodeType.Database, oneDB);
      return node;
    }


    private TreeNode CreateNode(Table t)
    {
      TreeNode node = this.CreateExpandableNode(t.Name, NodeType.Table, t);
      return node;
    }


    private TreeNode CreateNode(Objects.View view)
    {
      TreeNode node = this.CreateExpandableNode(view.Name, NodeType.View, view);
      return node;
    }

    private TreeNode CreateNode(Synonym synonym)
    {
      TreeNode node = this.CreateExpandableNode(synonym.Name, NodeType.Synonym, synonym);
      return node;
    }

    private TreeNode CreateNode(StoredProc sp)
    {
      TreeNode node = this.CreateExpandableNode(sp.Name, NodeType.StoredProc, sp);
      return node;
    }

    private TreeNode CreateNode(Function function)
    {
      // The function's type decides between the scalar and table-valued node types, which select
      // different icons and activation handlers.
      TreeNode node = this.CreateExpandableNode(function.Name, function.Type == FunctionType.Scalar ? NodeType.FunctionScalar : NodeType.FunctionTable, function);
      return node;
    }

    private TreeNode CreateNode(Objects.Assembly assembly)
    {
      TreeNode node = this.CreateNode(assembly.Name, NodeType.Type, assembly);
      return node;
    }

    private TreeNode CreateNode(UserType userType)
    {
      var node = this.CreateExpandableNode(userType.Name, NodeType.Type, userType);
      return node;
    }

    private TreeNode CreateNode(SystemType systemType)
    {
      var node = this.CreateExpandableNode(systemType.Name, NodeType.Type, systemType);
      return node;
    }


    private TreeNode CreateNode(Trigger trigger)
    {
      TreeNode node = this.CreateExpandableNode(trigger.Name, NodeType.Trigger, trigger);
      return node;
    }

    private TreeNode CreateNode(Schema schema)
    {
      TreeNode node = this.CreateExpandableNode(schema.Name, NodeType.Schema, schema);
      return node;
    }

    private TreeNode CreateNode(User user)
    {
      TreeNode node = this.CreateExpandableNode(user.Name, NodeType.User, user);
      return node;
    }

    private TreeNode CreateNode(Role role)
    {
      TreeNode node = this.CreateExpandableNode(role.Name, NodeType.User, role);
      return node;
    }

    private TreeNode CreateNode(LinkedServer linkedServer)
    {
      TreeNode node = this.CreateExpandableNode(linkedServer.Name, NodeType.LinkedServer, linkedServer);
      return node;
    }

    private TreeNode CreateNode(Job job)
    {
      TreeNode node = this.CreateExpandableNode(job.Name, NodeType.Job, job);
      return node;
    }

    private string GetNodeText(Connection connection)
    {
      // For a connection named Prod on server sqlhost, the node reads "Prod (sqlhost)".
      return $"{connection.Name} ({connection.String.Server})";
    }

    private async Task EnsurePopulated(TreeNode node)
    {
      NodeTag tag = node.GetTag();
      // Nodes without a tag, or already populated, are left as they are.
      if(tag != null && tag.NeedsPopulation)
      {
        // A connection node in the connections tree that is not already loading has its existing
        // children removed before loading.
        if(tag.Type == NodeType.Connection && node.TreeView == tvConnections && tag.Population == null)
        {
          // For connections, we need to freshly retrieve the Database list whenever the connection node is expanded.
          node.Nodes.Clear();
          node.GetTag().Population = null;
        }
        {
          // If population is already running, this caller waits for that same run instead of
          // starting another.
          if(tag.Population != null)
          {
            // Wait.
            await tag.Population.Wait();
          }
          else
          {
            // The AppStarting cursor shows that loading is under way while the form stays usable.
            Cursor = Cursors.AppStarting;
            Task task = PopulateNode(node);
            // The running population is stored on the tag so that concurrent callers find it and
            // wait on it.
            tag.Population = new NodePopulation(task);
            try
            {
              await tag.Population.Wait();
              // NeedsPopulation is cleared only on success; after a failure it stays set, so a
              // later call tries again.
              node.GetTag().NeedsPopulation = false;
            }
            finally
            {
              ((NodeTag)node.Tag).Population = null;
              Cursor = Cursors.Arrow;
            }
          }
        }
      }
    }

    private async Task PopulateNode(TreeNode node)
    {
      NodeTag tag = (NodeTag)node.Tag;
      IEnumerable<TreeNode> nodes = null;

      // Dispatches on the node's type with the "PopulateNode_" prefix; the last argument supplies
      // an empty child list as the fallback.
      await FlowHelper.CallEnumMethodAsync<MainForm, NodeType, FuncAsync<TreeNode, IEnumerable<TreeNode>>>
      (this, "PopulateNode_", tag.Type,
       async action =>
      {
        nodes = await action.Invoke(node);
      },
       n => Task.FromResult(Enumerable.Empty<TreeNode>())
      );

      // Old children, including the placeholder, are removed only after the new list has been
      // produced.
      node.Nodes.Clear();
      foreach(var child in nodes)
      {
        // Children are added one after another; each add waits until any immediate population of
        // that child ends.
        await AddChildNode(node.Nodes, child);
      }
    }

    private async Task AddChildNode(TreeNodeCollection nodes, TreeNode child)
    {
      // The index returned by Add is not needed.
      var _ = nodes.Add(child);

      // Recursion, while loading and expanding.
      // Causes calls to PopulateNode, depending on the object's NeedsPopulation flag
      if(child.GetTag().IfNotNull(a => a.NeedsPopulation) == true && child.Nodes.Count == 0)
      {
        try
        {
          // Populating and then expanding lets nested nodes created expanded load in turn, depth
          // first.
          await EnsurePopulated(child);
          child.Expand();
        }
        catch(Exception ex)
        {
          // A failure is shown for this child only; the remaining siblings are still added.
          ExceptionForm.One.ShowDialog(ex, "Error adding node");
        }
      }
    }

    [Obsolete]
    private IEnumerable<TreeNode> PopulateNode_ObjectsWithSystemFolder<TObjectId>(Action<Action<ObjectBase<TObjectId>, TreeNode>> addNodes)
    where TObjectId : struct
    {
      // Gathers the object and node pairs that the callback reports, then groups them with the
      // overload below.
      List<Tuple<ObjectBase<TObjectId>, TreeNode>> res = new List<Tuple<ObjectBase<TObjectId>, TreeNode>>();
      addNodes(
      (ObjectBase<TObjectId> o, TreeNode n) =>
      {
        res.Add(new Tuple<ObjectBase<TObjectId>, TreeNode>(o, n));
      });
      return PopulateNode_ObjectsWithSystemFolder(res);
    }

    private IEnumerable<TreeNode> PopulateNode_ObjectsWithSystemFolder<TObjectId>(IEnumerable<Tuple<ObjectBase<TObjectId>, TreeNode>> objectsAndNodes)
    where TObjectId : struct
    {
      List<TreeNode> res = new List<TreeNode>();

      // The System folder is placed first in the result; system objects go under it and all others
      // follow at top level.
      var systemNode = new TreeNode("System")
      {
        ImageIndex = 0,
        SelectedImageIndex = 0,
        StateImageIndex = 0,
      };
      res.Add(systemNode);

      foreach(var or in objectsAndNodes)
      {
        if(or.Item1.System)
        {
          systemNode.Nodes.Add(or.Item2);
        }
        else
        {
          res.Add(or.Item2);
        }
      }

      // Remove the System folder if there are no system objects
      if(systemNode.Nodes.Count == 0)
      {
        res.Remove(systemNode);
      }

      return res;
    }

    Task<IEnumerable<TreeNode>> PopulateNode_Connection(TreeNode node)
    {
      var result = new List<TreeNode>();
      // Databases is created expanded, so AddChildNode loads the database list immediately; the
      // other folders load when opened.
      result.Add(CreateExpandedNode("Databases", NodeType.Databases));
      result.Add(CreateExpandableNode("Security", NodeType.ServerSecurity));
      result.Add(CreateExpandableNode("Server Objects", NodeType.ServerObjects));
      result.Add(CreateExpandableNode("Replication", NodeType.Replication));
      result.Add(CreateExpandableNode("Management", NodeType.Management));
      result.Add(CreateExpandableNode("SQL Agent", NodeType.Agent));
      // No work is awaited, so the list is wrapped in a completed task.
      return Task.FromResult<IEnumerable<TreeNode>>(result);
    }
  }
}
