/*
 * Fills a TreeView's child nodes only when they are needed, instead of loading the whole tree up
 * front. Expanding a node, or calling EnsurePopulated directly, attaches callbacks to the node's
 * NodeTag population. On the first request it runs NodesNeeded through Async.Call. The results are
 * posted back with BeginInvoke to the TreeView's thread. There they replace the node's children,
 * fire the callbacks and mark the node Populated. Children added with population mode Add are
 * populated and expanded straight away.
 */
using MisaZo.Events;
using MisaZo.Win.Forms.Enums;
using System;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Types
{
    public class TreeViewExpandLoader<TType> where TType : struct
    {
        private readonly TreeView _tv;

        public TreeViewExpandLoader(TreeView tv)
        {
            _tv = tv;
            _tv.BeforeExpand += _tv_BeforeExpand;
        }

        public TreeView TreeView { get { return _tv; } }
        /// <summary>
        /// Handlers get the node being populated as the parameter and set Value to its new child
        /// nodes.
        /// </summary>
        public event EventHandler<ParameterNeedValueEventArgs<TreeNode, TreeNode[]>> NodesNeeded;

        /// <summary>
        /// The child always goes into the tag's full Nodes list, but it is added to the visible
        /// tree collection only when its Visibility includes Tree. Nodes shown only in a list are
        /// still kept in the tag.
        /// </summary>
        public void AddChildNode(NodeTag<TType> tag, TreeNodeCollection nodes, TreeNode child)
        {
            tag.Nodes.Add(child);
            if (GetTag(child).Visibility.HasFlag(NodeVisibility.Tree))
            {
                nodes.Add(child);
                if (GetTag(child).IfNotNullStruct(x => x.PopulationMode) == NodePopulationMode.Add)
                {
                    // The Expand is posted with BeginInvoke, so it runs on the TreeView's thread
                    // after population is ensured.
                    EnsurePopulated(child, null, () =>
                        _tv.BeginInvoke((Action)(() =>
                        {
                            child.Expand();
                        })));
                }
            }
        }

        /// <summary>
        /// If the tag is null or already Populated, afterPopulatedEnsured runs at once and
        /// afterPopulated never runs. While a load is in flight, Population is non-null, so later
        /// callers only queue their callbacks on it and share that one load. Only the caller that
        /// finds Population null starts a new load.
        /// </summary>
        public void EnsurePopulated(TreeNode node, Action afterPopulated, Action afterPopulatedEnsured)
        {
            NodeTag<TType> tag = GetTag(node);
            if (tag != null && tag.PopulationMode != NodePopulationMode.Populated)
            {
                if (tag.Population != null)
                {
                    tag.Population.AfterPopulated += afterPopulated;
                    tag.Population.AfterPopulatedEnsured += afterPopulatedEnsured;
                }
                else
                {
                    tag.Population = new NodePopulation();
                    tag.Population.AfterPopulated += afterPopulated;
                    tag.Population.AfterPopulatedEnsured += afterPopulatedEnsured;
                    _tv.FindForm().Cursor = Cursors.AppStarting;
                    Async.Call(() => EnsurePopulated_Async(node, tag));
                }
            }
            else
                if (afterPopulatedEnsured != null)
                    afterPopulatedEnsured();
        }

        private void _tv_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Action == TreeViewAction.Expand)
            {
                // Only user-driven expands count. The expand goes ahead now, and Expand is called
                // again after loading so that the new children show.
                EnsurePopulated(e.Node, () => e.Node.Expand(), null);
            }
        }

        /// <summary>
        /// Both BeginInvoke calls target the same control, so they run in the order posted:
        /// children are applied first, then Population is cleared and the cursor reset. If
        /// NodesNeeded throws, the node stays unpopulated, its queued callbacks do not run, and a
        /// later request starts a new load.
        /// </summary>
        private void EnsurePopulated_Async(TreeNode node, NodeTag<TType> tag)
        {
            ParameterNeedValueEventArgs<TreeNode, TreeNode[]> ea = new ParameterNeedValueEventArgs<TreeNode, TreeNode[]>(node);
            try
            {
                NodesNeeded(this, ea);
                _tv.BeginInvoke((Action)(() =>
                {
                    node.Nodes.Clear();
                    foreach (TreeNode child in ea.Value)
                        AddChildNode(GetTag(node), node.Nodes, child);
                    tag.Population.OnAfterPopulated();
                    tag.Population.OnAfterPopulatedEnsured();
                    // Once marked Populated, later EnsurePopulated calls run afterPopulatedEnsured
                    // immediately.
                    tag.PopulationMode = NodePopulationMode.Populated;
                }));
            }
            catch
            {
            }
            finally
            {
                _tv.BeginInvoke((Action)(() =>
                {
                    tag.Population = null;
                    _tv.FindForm().Cursor = Cursors.Arrow;
                }));
            }
        }

        /// <summary>
        /// A hard cast: a null Tag gives null, and a Tag of another type throws.
        /// </summary>
        private NodeTag<TType> GetTag(TreeNode node)
        {
            return (NodeTag<TType>)node.Tag;
        }
    }
}
