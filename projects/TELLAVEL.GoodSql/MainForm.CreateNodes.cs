/*
 * Turns database objects into tree nodes by passing each one to CreateNode. Some methods return
 * the bare node; others pair the node with its source object in a Tuple. In those tuples the
 * object is typed as ObjectBase<int>, or ObjectBase<Guid> for jobs. The file also declares two
 * small holder classes and a helper that reads the text selection from the active query control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TELLAVEL.GoodSql.Controls;
using MisaZo.Types;
using MisaZo.Win.Forms.Forms;
using Assembly = TELLAVEL.GoodSql.Objects.Assembly;
using Database = TELLAVEL.Databases.Objects.Database;
using Table = TELLAVEL.Databases.Objects.Table;
using StoredProc = TELLAVEL.Databases.Objects.StoredProc;
using Schema = TELLAVEL.Databases.Objects.Schema;
using LinkedServer = TELLAVEL.Databases.Objects.LinkedServer;
using View = TELLAVEL.GoodSql.Objects.View;
using Synonym = TELLAVEL.GoodSql.Objects.Synonym;
using User = TELLAVEL.GoodSql.Objects.User;
using Role = TELLAVEL.GoodSql.Objects.Role;
using Job = TELLAVEL.GoodSql.Objects.Job;

namespace TELLAVEL.GoodSql
{
    public partial class MainForm : FormBase
    {
        /// <summary>
        /// Plain data holder for a tree node, a search string and a set of selected indexes; it has
        /// no logic of its own.
        /// </summary>
        private class History
        {
            public TreeNode Node;
            public string Search;
            public IEnumerable<int> SelectedIndexes;
        }

        /// <summary>
        /// Plain data holder for a tree item and a sequence of integer indexes describing its
        /// position.
        /// </summary>
        private class DraggedNodeInfo
        {
            public TreeItemBase Item;
            public IEnumerable<int> IndexPath;
        }

        #region Create Node

        /// <summary>
        /// The object is stored as ObjectBase&lt;int&gt; rather than as Database, so this tuple has
        /// the same type as the ones built for stored procedures, functions and triggers and can
        /// sit in the same collection.
        /// </summary>
        private Tuple<TELLAVEL.Databases.Objects.ObjectBase<int>, TreeNode> CreateDatabaseTuple(Database d) => new Tuple<TELLAVEL.Databases.Objects.ObjectBase<int>, TreeNode>(d, CreateNode(d));

        private TreeNode CreateTableNode(Table t) => CreateNode(t);

        private TreeNode CreateTriggerNode(TELLAVEL.GoodSql.Objects.Trigger t) => CreateNode(t);

        private TreeNode CreateViewNode(View v) => CreateNode(v);

        private TreeNode CreateSynonymNode(Synonym s) => CreateNode(s);

        private Tuple<TELLAVEL.Databases.Objects.ObjectBase<int>, TreeNode> CreateStoredProcTuple(StoredProc sp) => new Tuple<TELLAVEL.Databases.Objects.ObjectBase<int>, TreeNode>(sp, CreateNode(sp));

        private Tuple<TELLAVEL.Databases.Objects.ObjectBase<int>, TreeNode> CreateTriggerTuple(TELLAVEL.GoodSql.Objects.Trigger tr) => new Tuple<TELLAVEL.Databases.Objects.ObjectBase<int>, TreeNode>(tr, CreateNode(tr));

        private Tuple<TELLAVEL.Databases.Objects.ObjectBase<int>, TreeNode> CreateFunctionTuple(TELLAVEL.Databases.Objects.Function f) => new Tuple<TELLAVEL.Databases.Objects.ObjectBase<int>, TreeNode>(f, CreateNode(f));

        /// <summary>
        /// Same body as CreateFunctionTuple; the two differ only by name.
        /// </summary>
        private Tuple<TELLAVEL.Databases.Objects.ObjectBase<int>, TreeNode> CreateScalarFunctionTuple(TELLAVEL.Databases.Objects.Function f) => new Tuple<TELLAVEL.Databases.Objects.ObjectBase<int>, TreeNode>(f, CreateNode(f));

        private TreeNode CreateAssemblyNode(Assembly s) => CreateNode(s);

        /// <summary>
        /// Same body as CreateTriggerTuple.
        /// </summary>
        private Tuple<TELLAVEL.Databases.Objects.ObjectBase<int>, TreeNode> CreateTriggerItemTuple(TELLAVEL.GoodSql.Objects.Trigger t) => new Tuple<TELLAVEL.Databases.Objects.ObjectBase<int>, TreeNode>(t, CreateNode(t));

        private TreeNode CreateSchemaNode(Schema s) => CreateNode(s);

        private TreeNode CreateLinkedServerNode(LinkedServer l) => CreateNode(l);

        private TreeNode CreateUserNode(User t) => CreateNode(t);

        private TreeNode CreateRoleNode(Role t) => CreateNode(t);

        /// <summary>
        /// Jobs are typed as ObjectBase&lt;Guid&gt;, so this tuple's type differs from the
        /// int-keyed tuples above and cannot be mixed with them.
        /// </summary>
        private Tuple<TELLAVEL.Databases.Objects.ObjectBase<Guid>, TreeNode> CreateJobTuple(Job j) => new Tuple<TELLAVEL.Databases.Objects.ObjectBase<Guid>, TreeNode>(j, CreateNode(j));

        #endregion

        private Range<int> GetSelectedQuerySelection()
        {
            // Falls back to new Range<int>(0) when the selected control is not a QueryUC, when its
            // QueryBox is null, or when GetSelection yields null.
            return (SelectedUserControl as QueryUC)?.QueryBox?.GetSelection() ?? new Range<int>(0);
        }
    }
}
