/*
 * Keeps a ListView showing the children of the current tree node, and keeps a HistoryPath of the
 * nodes visited. Selecting a tree node, or activating a list item that is not yet populated, first
 * has the shared TreeViewExpandLoader ensure the node is populated. The node is then recorded in
 * the history. The history's CurrentChanged handler shows or hides the search box, rebuilds the
 * list and reselects saved indexes. Callers supply list items and search text through events.
 * While EnableFollowing is false, rebuilds are put off and done once when it is turned back on.
 */
using MisaZo.Events;
using MisaZo.Types;
using MisaZo.Win.Forms.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Types
{
    public class TreeViewFolllowingListViewManager<TType> where TType : struct
    {
        private readonly TreeViewExpandLoader<TType> _expandLoader;
        private readonly TreeView _treeView;
        private readonly ListView _listView;
        /// <summary>
        /// Stays null until the first navigation, and RefreshListViewContents reads its Current.
        /// </summary>
        private HistoryPath<History> _objectsHistory;
        private bool _enableFollowing;
        /// <summary>
        /// Set when a rebuild is skipped because following is off, so turning following back on
        /// does one catch-up rebuild.
        /// </summary>
        private bool _listViewContentsStale;

        public TreeViewFolllowingListViewManager(TreeViewExpandLoader<TType> expandLoader, ListView listView)
        {
            _expandLoader = expandLoader;
            _treeView = _expandLoader.TreeView;
            _listView = listView;
            _treeView.AfterSelect += treeView_AfterSelect;
            _listView.ItemActivate += listView_ItemActivate;
            // _listViewContentsStale is still false here, so no rebuild runs before the history
            // exists.
            EnableFollowing = true;
        }

        public event EventHandler<ParameterNeedValueEventArgs<TreeNode, string>> SearchTextNeeded;
        public event EventHandler<ParameterNeedValueEventArgs<TreeNode, ListViewItem>> ListViewItemNeeded;
        public event EventHandler<ParameterEventArgs<TreeNode>> ItemActivate;
        public TextBox SearchTextBox { get; set; }
        public TType[] SearchableNodeTypes { get; set; }

        public bool EnableFollowing
        {
            get { return _enableFollowing; }
            set
            {
                _enableFollowing = value;
                if (value && _listViewContentsStale)
                {
                    RefreshListViewContents();
                }
            }
        }

        /// <summary>
        /// On the first call the history is created and CurrentChanged is subscribed afterwards, so
        /// the handler is called by hand to show that first node. Later entries store the search
        /// text and list selection as they are at the moment of navigating.
        /// </summary>
        private void ObjectsGoto(TreeNode node)
        {
            if (_objectsHistory == null)
            {
                _objectsHistory = new HistoryPath<History>(new History()
                {
                    Node = node
                });
                _objectsHistory.CurrentChanged += _objectsHistory_CurrentChanged;
                _objectsHistory_CurrentChanged(_objectsHistory, EventArgs.Empty);
            }
            else
            {
                _objectsHistory.Goto(new History()
                {
                    Node = node,
                    Search = SearchTextBox != null ? SearchTextBox.Text : null,
                    SelectedIndexes = _listView.SelectedIndices.Cast<int>()
                }, true);
            }
        }

        private NodeTag<TType> GetTag(TreeNode node)
        {
            return (NodeTag<TType>)node.Tag;
        }

        private void RefreshListViewContents()
        {
            if (!EnableFollowing)
            {
                _listViewContentsStale = true; return;
            }
            _listViewContentsStale = false;
            // BeginUpdate and EndUpdate bracket the rebuild so the list is not redrawn for each
            // added item.
            _listView.BeginUpdate();
            _listView.Items.Clear();
            TreeNode node = _objectsHistory.Current.Node;
            // Filtering applies only when a search box exists, its text is not blank, and the
            // current node's type is listed in SearchableNodeTypes.
            bool searchable = SearchTextBox != null && !String.IsNullOrWhiteSpace(SearchTextBox.Text) && GetTag(node) != null && SearchableNodeTypes.Contains(GetTag(node).Type);
            if (GetTag(node) != null)
            {
                // This iterates the tag's full Nodes list, which includes children hidden from the
                // tree.
                foreach (TreeNode child in GetTag(node).Nodes)
                {
                    NodeTag<TType> tag = GetTag(child);
                    if (searchable && tag != null)
                    {
                        // The searchable text is cached on the tag and requested only once. If no
                        // handler sets it, the child is not filtered, and it is asked for again on
                        // the next rebuild.
                        if (tag.SearchedText == null)
                        {
                            ParameterNeedValueEventArgs<TreeNode, string> ea = new ParameterNeedValueEventArgs<TreeNode, string>(child);
                            if (SearchTextNeeded != null)
                                SearchTextNeeded(this, ea);
                            tag.SearchedText = ea.Value;
                        }
                        // Matching is a substring test that ignores case. For example, the search
                        // "abc" keeps a child whose text is "XABCY", while "abd" skips it.
                        if (tag.SearchedText != null && tag.SearchedText.IndexOf(SearchTextBox.Text, StringComparison.InvariantCultureIgnoreCase) == -1)
                        {
                            continue;
                        }
                    }
                    // Only children whose Visibility includes List get an item.
                    if (tag.Visibility.HasFlag(NodeVisibility.List))
                    {
                        ParameterNeedValueEventArgs<TreeNode, ListViewItem> ea = new ParameterNeedValueEventArgs<TreeNode, ListViewItem>(child);
                        if (ListViewItemNeeded != null)
                            ListViewItemNeeded(this, ea);
                        // Unless a handler marks the event Handled, Value is replaced by a default
                        // item. That item carries the node's text and image, with the node in Tag,
                        // which listView_ItemActivate casts back.
                        if (!ea.Handled)
                        {
                            ea.Value =
                                new ListViewItem(new String[] { child.Text })
                                {
                                    Tag = child,
                                    ImageIndex = child.ImageIndex
                                };
                        }
                        _listView.Items.Add(ea.Value);
                    }
                }
            }
            _listView.EndUpdate();
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Navigation waits until the node is populated; an already populated node navigates at
            // once.
            _expandLoader.EnsurePopulated(e.Node, null, () => ObjectsGoto(e.Node));
        }

        private void listView_ItemActivate(object sender, EventArgs e)
        {
            if (_listView.SelectedItems.Count == 1)
            {
                ListViewItem item = _listView.SelectedItems[0];
                // Items supplied through ListViewItemNeeded must also hold their TreeNode in Tag
                // for this cast.
                TreeNode node = (TreeNode)item.Tag;
                NodeTag<TType> tag = GetTag(node);
                // A populated node is handed to ItemActivate subscribers. Any other node is
                // populated and then navigated into, just like a tree selection.
                switch (tag.PopulationMode)
                {
                    case NodePopulationMode.Populated:
                        if (ItemActivate != null)
                            ItemActivate(this, new ParameterEventArgs<TreeNode>(node));
                        break;
                    default:
                        _expandLoader.EnsurePopulated(node, null, () => ObjectsGoto(node)); break;
                }
            }
        }

        private void _objectsHistory_CurrentChanged(object sender, EventArgs e)
        {
            if (SearchTextBox != null)
            {
                // The search box is shown only for searchable node types. For other nodes it is
                // hidden and the list is rebuilt unfiltered.
                if (GetTag(_objectsHistory.Current.Node) != null && SearchableNodeTypes.Contains(GetTag(_objectsHistory.Current.Node).Type))
                {
                    SearchTextBox.Visible = true;
                    String search = _objectsHistory.Current.Search != null ? _objectsHistory.Current.Search : "";
                    // A null saved search counts as "". If the box already holds it, for example
                    // empty against null, the list is rebuilt here. Otherwise this method only
                    // writes the saved text into the box.
                    if (String.Equals(SearchTextBox.Text, search, StringComparison.InvariantCultureIgnoreCase))
                    {
                        RefreshListViewContents();
                    }
                    else
                    {
                        SearchTextBox.Text = search;
                    }
                }
                else
                {
                    SearchTextBox.Visible = false;
                    RefreshListViewContents();
                }
            }
            else
            {
                RefreshListViewContents();
            }
            // The entry's saved indexes are reselected in the list.
            if (_objectsHistory.Current.SelectedIndexes != null)
                foreach (var index in _objectsHistory.Current.SelectedIndexes)
                {
                    _listView.Items[index].Selected = true;
                }
        }

        /// <summary>
        /// One history entry: the node shown, the search text and the selected list indexes.
        /// </summary>
        private class History
        {
            public TreeNode Node;
            public String Search;
            public IEnumerable<int> SelectedIndexes;
        }
    }
}
