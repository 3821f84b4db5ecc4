/*
 * Builds the SQL Server script that saves an edited table, either by altering the existing table
 * in place or by rebuilding it as a copy. For indexes, foreign keys, defaults and checks, each
 * original object is paired with at most one edited object, first by name and then by a fallback
 * key. Paired objects are either recreated or renamed, unpaired originals are dropped, and edited
 * objects left over are created. The alter methods take a columnsProcessed flag: with false they
 * emit only drops, and with true they emit only creates, renames and state changes, so a caller
 * can run one pass before column changes and one after. The rebuild path creates a Tmp_-prefixed
 * copy, moves the rows, drops the original, renames everything back and re-adds foreign keys that
 * point at the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Databases.Service;
using TELLAVEL.GoodSql.Objects;
using MisaZo.Types;

namespace TELLAVEL.GoodSql.Data.Sql
{
    public partial class SqlServerEditor
    {
        #region GetTableEditScript - Alter - Indexes

        /// <summary>
        /// Pairs each original index with an edited one by case-insensitive name, then, for a
        /// primary key, with any edited primary key, then by equal Id. Each matched edited index is
        /// removed from the working list so it pairs once, and whatever is left at the end is new.
        /// A recreate is split across the two passes: the drop is emitted when columnsProcessed is
        /// false and the create when it is true. Between those two calls the index does not exist.
        /// </summary>
        private void GetTableSaveScript_Alter_Indexes(TSContext context, bool columnsProcessed)
        {
            if (!context.Options.Indexes)
                return;

            // The copy lets matched items be removed without touching context.Edited.Indexes.
            List<Index> editedIndexes = new List<Index>(context.Edited.Indexes);

            foreach (Index originalIndex in context.Original.Indexes)
            {
                Index editedIndex = editedIndexes.FirstOrDefault(i => string.Equals(i.Name, originalIndex.Name, StringComparison.InvariantCultureIgnoreCase));
                // This fallback catches a renamed primary key: with original PK_Old and edited
                // PK_New, the name lookup fails, and the edited primary key is taken instead.
                if (editedIndex == null && originalIndex.Style == IndexStyle.PrimaryKey)
                    editedIndex = editedIndexes.FirstOrDefault(i => i.Style == IndexStyle.PrimaryKey);
                if (editedIndex == null)
                    editedIndex = editedIndexes.FirstOrDefault(i => i.Id == originalIndex.Id);

                if (editedIndex != null)
                {
                    editedIndexes.Remove(editedIndex);

                    // Need to recreate?
                    if (GetTableSaveScript_Alter_Indexes_NeedRecreate(context, originalIndex, editedIndex))
                    {
                        // The first pass only drops and the second pass only creates, so each call
                        // emits half of the drop-and-create.
                        if (!columnsProcessed)
                            GetTableSaveScript_Alter_Indexes_Drop(context, originalIndex);
                        else
                            GetTableScript_Indexes_New(context.Edited, context.StringBuilder, editedIndex);
                    }
                    // Need to alter?
                    else
                    {
                        // Alter name
                        if (!context.Options.IgnoreIndexNames)
                            if (columnsProcessed)
                                GetTableSaveScript_Alter_Indexes_Alter_Name(context, originalIndex, editedIndex);
                    }
                }
                else
                {
                    // Drop
                    if (!columnsProcessed)
                        GetTableSaveScript_Alter_Indexes_Drop(context, originalIndex);
                }
            }

            // Add new indexes
            foreach (Index editedIndex in editedIndexes)
                // Create
                if (columnsProcessed)
                    GetTableScript_Indexes_New(context.Edited, context.StringBuilder, editedIndex);
        }

        /// <summary>
        /// Any difference in style, type, ordered key columns, ordered included columns or filter
        /// forces a drop and create. SequenceEqual makes column order significant. Filters are
        /// compared case-insensitively after spaces, tabs, CRLF, parentheses and brackets are
        /// removed, so "([Active]=(1))" and "Active = 1" both reduce to "Active=1" and count as
        /// equal.
        /// </summary>
        private bool GetTableSaveScript_Alter_Indexes_NeedRecreate(TSContext context, Index originalIndex, Index editedIndex)
        {
            // Style
            if (originalIndex.Style != editedIndex.Style)
                return true;

            // Index type
            if (originalIndex.Type != editedIndex.Type)
                return true;

            // Columns
            if (!originalIndex.Columns.SequenceEqual(editedIndex.Columns))
                return true;

            // Included columns
            if (!originalIndex.IncludedColumns.SequenceEqual(editedIndex.IncludedColumns))
                return true;

            // Filter
            if (!string.Equals((originalIndex.Filter ?? "").Replace(" ", "").Replace("\t", "").Replace("\r\n", "").Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", ""), (editedIndex.Filter ?? "").Replace(" ", "").Replace("\t", "").Replace("\r\n", "").Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", ""), StringComparison.InvariantCultureIgnoreCase))
                return true;

            // Reaching here means only a rename can still apply.
            return false;
        }

        private void GetTableSaveScript_Alter_Indexes_Alter_Name(TSContext context, Index originalIndex, Index editedIndex)
        {
            GetScript_AppendRename(context.StringBuilder, context.Original, originalIndex, editedIndex.Name);
        }

        /// <summary>
        /// Primary-key and constraint-style indexes belong to the table, so they are dropped with
        /// ALTER TABLE ... DROP CONSTRAINT. Every other index is dropped with DROP INDEX ... ON the
        /// table.
        /// </summary>
        private void GetTableSaveScript_Alter_Indexes_Drop(TSContext context, Index originalIndex)
        {
            if (new[] { IndexStyle.PrimaryKey, IndexStyle.Constraint }.Contains(originalIndex.Style))
            {
                context.StringBuilder.AppendFormatEx(@"
ALTER TABLE {table}
	DROP CONSTRAINT {old};
", new Dictionary<string, object>()
{
    {"table", Sql.SchemaQualifiedName(context.Edited, false)},
    {"old", originalIndex.Name}
});
            }
            else
            {
                context.StringBuilder.AppendFormatEx(@"
DROP INDEX {old} ON {table};
", new Dictionary<string, object>()
{
    {"old", originalIndex.Name},
    {"table", Sql.SchemaQualifiedName(context.Edited, false)}
});
            }

            // Records the drop in the context's DroppedOriginalIndexes list.
            context.DroppedOriginalIndexes.Add(originalIndex);
        }

        #endregion

        #region GetTableEditScript - Alter - Constraints

        /// <summary>
        /// Handles foreign keys, then defaults, then checks, skipping any kind whose option mode is
        /// None. Each kind gets only the constraints of its own type from both the original and the
        /// edited lists.
        /// </summary>
        private void GetTableSaveScript_Alter_Constraints(TSContext context, List<ConstraintBase> editedConstraints, bool columnsProcessed)
        {
            if (context.Options.ForeignKeys != TableObjectMode.None)
                GetTableSaveScript_Alter_Constraints_ForeignKeys(context, context.Original.Constraints.OfType<ForeignKeyConstraint>(), editedConstraints.OfType<ForeignKeyConstraint>(), columnsProcessed);
            if (context.Options.Defaults != TableObjectMode.None)
                GetTableSaveScript_Alter_Constraints_Defaults(context, context.Original.Constraints.OfType<DefaultConstraint>(), editedConstraints.OfType<DefaultConstraint>(), columnsProcessed);
            if (context.Options.Checks != TableObjectMode.None)
                GetTableSaveScript_Alter_Constraints_Checks(context, context.Original.Constraints.OfType<CheckConstraint>(), editedConstraints.OfType<CheckConstraint>(), columnsProcessed);
        }

        #region GetTableEditScript - Alter - ForeignKeys

        /// <summary>
        /// First looks for a case-insensitive name match. Failing that, it takes the first
        /// candidate with the same number of column pairs in which every source column has a
        /// corresponding column with the same name.
        /// </summary>
        private ForeignKeyConstraint GetTableSaveScript_Alter_Constraints_ForeignKeys_FindCorresponding(ForeignKeyConstraint sourceForeignKey, IEnumerable<ForeignKeyConstraint> targetForeignKeys)
        {
            ForeignKeyConstraint foreignKey = targetForeignKeys.FirstOrDefault(fk => string.Equals(fk.Name, sourceForeignKey.Name, StringComparison.InvariantCultureIgnoreCase));
            if (foreignKey == null)
                foreignKey = targetForeignKeys.FirstOrDefault(fk => fk.ColumnPairs.Count == sourceForeignKey.ColumnPairs.Count && sourceForeignKey.Columns.All(c => GetTableSaveScript_Alter_Columns_FindCorresponding(sourceForeignKey.Columns, c, fk.Columns)?.Name == c.Name));
            return foreignKey;
        }

        /// <summary>
        /// Follows the same pairing, split-pass recreate and leftover-create scheme as the indexes.
        /// When a key is unchanged, renames and enable/disable changes are emitted only in the
        /// second pass.
        /// </summary>
        private void GetTableSaveScript_Alter_Constraints_ForeignKeys(TSContext context, IEnumerable<ForeignKeyConstraint> originalForeignKeys, IEnumerable<ForeignKeyConstraint> editedForeignKeys, bool columnsProcessed)
        {
            List<ForeignKeyConstraint> editedForeignKeysList = editedForeignKeys.ToList();
            foreach (ForeignKeyConstraint originalForeignKey in originalForeignKeys)
            {
                ForeignKeyConstraint editedForeignKey = GetTableSaveScript_Alter_Constraints_ForeignKeys_FindCorresponding(originalForeignKey, editedForeignKeysList);
                if (editedForeignKey != null)
                {
                    editedForeignKeysList.Remove(editedForeignKey);

                    // Need to recreate?
                    if (GetTableSaveScript_Alter_Constraints_ForeignKeys_NeedRecreate(context, originalForeignKey, editedForeignKey))
                    {
                        if (!columnsProcessed)
                            GetTableScript_Constraints_Drop(context.StringBuilder, context.Edited, originalForeignKey);
                        else
                            GetTableScript_Constraints_ForeignKey_New(context.Edited, context.StringBuilder, editedForeignKey);
                    }
                    // Need to alter?
                    else
                    {
                        // A rename is emitted only when the names actually differ and constraint
                        // names are not ignored. A change in Active is written as a separate
                        // statement on the edited table.
                        if (columnsProcessed)
                        {
                            // Alter name
                            if (originalForeignKey.Name != editedForeignKey.Name && !context.Options.IgnoreConstraintNames)
                                GetTableSaveScript_Alter_Constraints_ForeignKeys_Alter_Name(context, originalForeignKey, editedForeignKey);

                            // Alter active state
                            if (originalForeignKey.Active != editedForeignKey.Active)
                                GetTableSaveScript_Alter_Constraints_ForeignKeys_Alter_Active(context, editedForeignKey);
                        }

                    }
                }
                else
                {
                    if (!columnsProcessed)
                    {
                        GetTableScript_Constraints_Drop(context.StringBuilder, context.Edited, originalForeignKey);
                        // Only an unmatched original key is recorded in DroppedOriginalConstrains.
                        context.DroppedOriginalConstrains.Add(originalForeignKey);
                    }
                }
            }

            // Add new foreign keys
            foreach (ForeignKeyConstraint editedForeignKey in editedForeignKeysList)
                // Create
                if (columnsProcessed)
                    GetTableScript_Constraints_ForeignKey_New(context.Edited, context.StringBuilder, editedForeignKey);
        }

        /// <summary>
        /// Returns true when the referenced table name, the pair count or, unless ignored, the
        /// delete or update action differs. It also returns true when, at any position i, the
        /// original local or referenced column maps to a different object than the edited pair
        /// holds at i. Because || short-circuits, the index loops run only when the counts are
        /// equal, so editedForeignKey.ColumnPairs[i] stays in range. Example: original pairs
        /// (A→X),(B→Y) and edited pairs (B→Y),(A→X); at i=0 the original A maps to the edited A,
        /// but the edited pair 0 holds B, so the key is recreated.
        /// </summary>
        private bool GetTableSaveScript_Alter_Constraints_ForeignKeys_NeedRecreate(TSContext context, ForeignKeyConstraint originalForeignKey, ForeignKeyConstraint editedForeignKey)
        {
            return
                originalForeignKey.ReferencedTable.Name != editedForeignKey.ReferencedTable.Name ||
                originalForeignKey.ColumnPairs.Count != editedForeignKey.ColumnPairs.Count ||
                (!context.Options.IgnoreForeignKeyActions && (originalForeignKey.DeleteAction != editedForeignKey.DeleteAction || originalForeignKey.UpdateAction != editedForeignKey.UpdateAction)) ||
                Enumerable.Range(0, originalForeignKey.ColumnPairs.Count).Any(i => !ReferenceEquals(GetTableSaveScript_Alter_Columns_FindCorresponding(originalForeignKey.Columns, originalForeignKey.ColumnPairs[i].Local, editedForeignKey.Columns), editedForeignKey.ColumnPairs[i].Local)) ||
                Enumerable.Range(0, originalForeignKey.ColumnPairs.Count).Any(i => !ReferenceEquals(GetTableSaveScript_Alter_Columns_FindCorresponding(originalForeignKey.ReferencedColumns, originalForeignKey.ColumnPairs[i].Referenced, editedForeignKey.ReferencedColumns), editedForeignKey.ColumnPairs[i].Referenced));
        }

        private void GetTableSaveScript_Alter_Constraints_ForeignKeys_Alter_Name(TSContext context, ForeignKeyConstraint originalForeignKey, ForeignKeyConstraint editedForeignKey)
        {
            GetScript_AppendRename(context.StringBuilder, context.Original, originalForeignKey, editedForeignKey.Name);
        }

        private void GetTableSaveScript_Alter_Constraints_ForeignKeys_Alter_Active(TSContext context, ForeignKeyConstraint oneEditedForeignKey)
        {
            GetTableScript_Constraints_Alter_Active(context.Edited, context.StringBuilder, oneEditedForeignKey);
        }

        #endregion

        #region GetTableEditScript - Alter - Defaults

        /// <summary>
        /// Matches by case-insensitive name, or else by the first edited default whose column
        /// corresponds to the source default's column in the source table.
        /// </summary>
        private DefaultConstraint GetTableSaveScript_Alter_Constraints_Defaults_FindCorresponding(DefaultConstraint sourceDefault, IEnumerable<DefaultConstraint> targetDefaults)
        {
            DefaultConstraint constraint = targetDefaults.FirstOrDefault(df => string.Equals(df.Name, sourceDefault.Name, StringComparison.InvariantCultureIgnoreCase));
            if (constraint == null)
                constraint = targetDefaults.FirstOrDefault(df => GetTableSaveScript_Alter_Columns_AreCorresponding(sourceDefault.Table.Columns, sourceDefault.Column, df.Column));
            return constraint;
        }

        /// <summary>
        /// Uses the same pairing and two-pass drop, create and rename scheme as foreign keys,
        /// applied to default constraints.
        /// </summary>
        private void GetTableSaveScript_Alter_Constraints_Defaults(TSContext context, IEnumerable<DefaultConstraint> originalDefaults, IEnumerable<DefaultConstraint> editedDefaults, bool columnsProcessed)
        {
            List<DefaultConstraint> editedDefaultsList = editedDefaults.ToList();
            foreach (DefaultConstraint originalDefault in originalDefaults)
            {
                DefaultConstraint editedConstraint = GetTableSaveScript_Alter_Constraints_Defaults_FindCorresponding(originalDefault, editedDefaultsList);
                if (editedConstraint != null)
                {
                    editedDefaultsList.Remove(editedConstraint);

                    // Need to recreate?
                    if (GetTableSaveScript_Alter_Constraints_Defaults_NeedRecreate(context, originalDefault, editedConstraint))
                    {
                        if (!columnsProcessed)
                            GetTableScript_Constraints_Drop(context.StringBuilder, context.Original, originalDefault);
                        else
                            GetTableScript_Constraints_Default_New(context.Edited, context.StringBuilder, editedConstraint);
                    }
                    // Need to alter?
                    else
                    {
                        // Alter name
                        if (!context.Options.IgnoreConstraintNames)
                            if (columnsProcessed)
                                GetTableSaveScript_Alter_Constraints_Defaults_Alter_Name(context, originalDefault, editedConstraint);
                    }
                }
                else
                {
                    if (!columnsProcessed)
                    {
                        GetTableScript_Constraints_Drop(context.StringBuilder, context.Original, originalDefault);
                        context.DroppedOriginalConstrains.Add(originalDefault);
                    }
                }
            }

            // Add new constraints
            foreach (DefaultConstraint editedConstraint in editedDefaultsList)
                if (columnsProcessed)
                    GetTableScript_Constraints_Default_New(context.Edited, context.StringBuilder, editedConstraint);
        }

        /// <summary>
        /// Compares the normalized definitions with a culture-aware, case-insensitive comparison,
        /// so "((0))" and "0" count as the same default.
        /// </summary>
        private bool GetTableSaveScript_Alter_Constraints_Defaults_NeedRecreate(TSContext context, DefaultConstraint originalDefault, DefaultConstraint editedDefault)
        {
            string originalDefinition = GetTableSaveScript_Alter_Constraints_Defaults_NeedRecreate_GetDefinition(originalDefault);
            string editedDefinition = GetTableSaveScript_Alter_Constraints_Defaults_NeedRecreate_GetDefinition(editedDefault);

            return !string.Equals(originalDefinition, editedDefinition, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Trims the definition, then strips one outer pair of parentheses per loop while the text
        /// both starts with "(" and ends with ")". Example: "((getdate()))" becomes "(getdate())",
        /// then "getdate()", and the loop stops there because the text now starts with "g".
        /// </summary>
        private string GetTableSaveScript_Alter_Constraints_Defaults_NeedRecreate_GetDefinition(DefaultConstraint defaultConstraint)
        {
            string definition = defaultConstraint.Definition.Trim();
            while (definition.StartsWith("(") && definition.EndsWith(")"))
                definition = definition.Substring(1, definition.Length - 2);
            return definition;
        }

        private void GetTableSaveScript_Alter_Constraints_Defaults_Alter_Name(TSContext context, DefaultConstraint originalDefault, DefaultConstraint editedDefault)
        {
            GetScript_AppendRename(context.StringBuilder, context.Original, originalDefault, editedDefault.Name);
        }

        #endregion

        #region GetTableEditScript - Alter - Checks

        /// <summary>
        /// Falls back to the first check whose definition, with spaces removed, matches the
        /// source's case-insensitively. This lets a renamed check with an unchanged body still pair
        /// up.
        /// </summary>
        private CheckConstraint GetTableSaveScript_Alter_Constraints_Checks_FindCorresponding(CheckConstraint sourceCheck, IEnumerable<CheckConstraint> targetChecks)
        {
            CheckConstraint constraint = targetChecks.FirstOrDefault(cf => string.Equals(cf.Name, sourceCheck.Name, StringComparison.InvariantCultureIgnoreCase));
            if (constraint == null)
                constraint = targetChecks.FirstOrDefault(cf => string.Equals(cf.Definition.Replace(" ", ""), sourceCheck.Definition.Replace(" ", ""), StringComparison.InvariantCultureIgnoreCase));
            return constraint;
        }

        /// <summary>
        /// Pairs checks the same way as defaults; an original check left unmatched is dropped in
        /// the first pass.
        /// </summary>
        private void GetTableSaveScript_Alter_Constraints_Checks(TSContext context, IEnumerable<CheckConstraint> originalChecks, IEnumerable<CheckConstraint> editedChecks, bool columnsProcessed)
        {
            List<CheckConstraint> editedChecksList = editedChecks.ToList();
            foreach (CheckConstraint originalCheck in originalChecks)
            {
                CheckConstraint editedCheck = GetTableSaveScript_Alter_Constraints_Checks_FindCorresponding(originalCheck, editedChecksList);
                if (editedCheck != null)
                {
                    editedChecksList.Remove(editedCheck);

                    // Need to recreate?
                    if (GetTableSaveScript_Alter_Constraints_Checks_NeedRecreate(context, originalCheck, editedCheck))
                    {
                        if (!columnsProcessed)
                            GetTableScript_Constraints_Drop(context.StringBuilder, context.Original, originalCheck);
                        else
                            GetTableScript_Constraints_Check_New(context.Edited, context.StringBuilder, editedCheck);
                    }
                    // Need to alter?
                    else
                    {
                        // Alter name
                        if (!context.Options.IgnoreConstraintNames)
                            if (columnsProcessed)
                                GetTableSaveScript_Alter_Constraints_Checks_Alter_Name(context, originalCheck, editedCheck);
                    }
                }
                else
                {
                    if (!columnsProcessed)
                        GetTableScript_Constraints_Drop(context.StringBuilder, context.Original, originalCheck);
                }
            }

            // Add new constraints
            foreach (CheckConstraint editedConstraint in editedChecksList)
                if (columnsProcessed)
                    GetTableScript_Constraints_Check_New(context.Edited, context.StringBuilder, editedConstraint);
        }

        /// <summary>
        /// Uses the same trim and outer-parentheses stripping as defaults before the
        /// case-insensitive comparison.
        /// </summary>
        private bool GetTableSaveScript_Alter_Constraints_Checks_NeedRecreate(TSContext context, CheckConstraint originalCheck, CheckConstraint editedCheck)
        {
            string originalDefinition = GetTableSaveScript_Alter_Constraints_Checks_NeedRecreate_GetDefinition(originalCheck);
            string editedDefinition = GetTableSaveScript_Alter_Constraints_Checks_NeedRecreate_GetDefinition(editedCheck);

            return !string.Equals(originalDefinition, editedDefinition, StringComparison.CurrentCultureIgnoreCase);
        }

        private string GetTableSaveScript_Alter_Constraints_Checks_NeedRecreate_GetDefinition(CheckConstraint defaultConstraint)
        {
            string definition = defaultConstraint.Definition.Trim();
            while (definition.StartsWith("(") && definition.EndsWith(")"))
                definition = definition.Substring(1, definition.Length - 2);
            return definition;
        }

        private void GetTableSaveScript_Alter_Constraints_Checks_Alter_Name(TSContext context, CheckConstraint originalCheck, CheckConstraint editedCheck)
        {
            GetScript_AppendRename(context.StringBuilder, context.Original, originalCheck, editedCheck.Name);
        }

        #endregion

        #endregion

        #region GetTableEditScript - Rebuild

        /// <summary>
        /// When RebuildTransaction is set, the whole rebuild is emitted inside the code writer's
        /// transacted try/catch; otherwise it is emitted bare.
        /// </summary>
        private void GetTableSaveScript_Rebuild(TSContext context)
        {
            if (context.Options.RebuildTransaction)
                context.CodeWriter.TransactedTryCatch(() => GetTableSaveScript_Rebuild_Do(context), false);
            else
                GetTableSaveScript_Rebuild_Do(context);
        }

        /// <summary>
        /// Works by mutating context.Edited: names get the Tmp_ prefix, the copy is created and
        /// filled, the original is dropped, and the names are then restored. The temporary prefix
        /// keeps the copy from clashing with the original's objects while both tables exist. The
        /// model ends with its original names and constraints.
        /// </summary>
        private void GetTableSaveScript_Rebuild_Do(TSContext context)
        {
            // Detach incoming foreign keys
            ForeignKeyConstraint[] foreignKeysReferencedTable = context.Edited.Constraints.OfType<ForeignKeyConstraint>().Where(fk => object.Equals(fk.ReferencedTable, context.Edited)).ToArray();
            // Self-referencing foreign keys, whose referenced table is the edited table itself,
            // are taken out before the copy is scripted. This also keeps them out of the rename
            // lists, and they are put back at the end.
            context.Edited.Constraints.RemoveRange(foreignKeysReferencedTable);

            // Rename identifiers to avoid conflicts
            context.Edited.Name = "Tmp_" + context.Edited.Name;

            // Only constraints with a non-empty name are prefixed, and this list remembers which
            // ones to rename back.
            List<ConstraintBase> constraintsToRename = new List<ConstraintBase>();
            foreach (ConstraintBase constraint in context.Edited.Constraints)
                if (!string.IsNullOrEmpty(constraint.Name))
                {
                    constraintsToRename.Add(constraint);
                    constraint.Name = "Tmp_" + constraint.Name;
                }

            List<Index> indexesToRename = new List<Index>();
            // Every index is prefixed, with no empty-name check.
            foreach (Index index in context.Edited.Indexes)
            {
                indexesToRename.Add(index);
                index.Name = "Tmp_" + index.Name;
            }

            // Create table copy
            context.StringBuilder.Append(GetTableCreateScript(context.Edited, context.Options.RebuildOptions).Replace("\r\n", "\r\n\t"));

            // Move data to copy
            GetTableSaveScript_Rebuild_MoveData(context);

            // Drop
            context.CodeWriter.Drop(context.Original);

            // Issue a rename query
            StringBuilder s = new StringBuilder();
            // Substring(4) removes the four-character "Tmp_" prefix, so "Tmp_Orders" becomes
            // "Orders". The table rename is written while the model still carries the Tmp_ name,
            // and only then is the model name restored.
            GetScript_AppendRename(s, context.Edited, null, context.Edited.Name.Substring(4));
            context.Edited.Name = context.Edited.Name.Substring(4);
            // Constraint and index renames are written after the table has its final name again,
            // so they target the renamed table.
            foreach (ConstraintBase constraint in constraintsToRename)
            {
                GetScript_AppendRename(s, context.Edited, constraint, constraint.Name.Substring(4));
                constraint.Name = constraint.Name.Substring(4);
            }

            foreach (Index index in indexesToRename)
            {
                GetScript_AppendRename(s, context.Edited, index, index.Name.Substring(4));
                index.Name = index.Name.Substring(4);
            }

            // The renames are collected in a separate builder and emitted through the code writer
            // after the drop, because the copy can take the original's names only once the
            // original is gone.
            context.CodeWriter.AppendRaw(s.ToString());

            // Foreign keys in other tables that point at the original are recreated to point at
            // the edited table.
            GetTableSaveScript_Rebuild_RecreateIncomingForeignKeys(context);

            // Reattach incoming foreign keys
            context.Edited.Constraints.AddRange(foreignKeysReferencedTable);
        }

        /// <summary>
        /// Emits INSERT INTO the copy (column list) SELECT (column list) FROM the original. Only
        /// edited columns that have a corresponding original column take part. The insert list uses
        /// the edited names and the select list uses the original names, position for position.
        /// Example: a rename from Name to FullName plus a new column Note yields INSERT (Id,
        /// FullName) SELECT Id, Name, and Note is left to its default. When the table has an
        /// identity, IDENTITY_INSERT is turned on around the copy so the existing identity values
        /// are kept.
        /// </summary>
        private void GetTableSaveScript_Rebuild_MoveData(TSContext context)
        {
            if (context.Edited.Identity != null)
                context.StringBuilder.AppendFormatEx(@"

	SET IDENTITY_INSERT {table} ON;", new Dictionary<string, object>()
    {
        {"table", Sql.SchemaQualifiedName(context.Edited, false)}
    });
            context.StringBuilder.AppendFormatEx(@"

	INSERT INTO {table} 
			(", new Dictionary<string, object>() { { "table", Sql.SchemaQualifiedName(context.Edited, false) } });

            // Holds the matched original columns in the same order as the names written to the
            // insert list.
            List<Column> columns = new List<Column>();
            // Suppresses the comma before the first name in each list.
            bool isFirst = true;
            foreach (Column column in context.Edited.Columns)
            {
                // A null result means the column is new and gets no data from the original.
                Column originalColumn = GetTableSaveScript_Alter_Columns_FindCorresponding(context.Edited.Columns, column, context.Original.Columns);
                if (originalColumn != null)
                {
                    columns.Add(originalColumn);
                    if (isFirst)
                        isFirst = false;
                    else
                        context.StringBuilder.Append(", ");
                    context.StringBuilder.Append(column.Name);
                }
            }

            context.StringBuilder.Append(@")
		SELECT
				");

            isFirst = true;
            foreach (Column column in columns)
            {
                if (isFirst)
                    isFirst = false;
                else
                    context.StringBuilder.Append(", ");
                context.StringBuilder.Append(column.Name);
            }

            context.StringBuilder.AppendFormatEx(@"
			FROM {table};", new Dictionary<string, object>() { { "table", Sql.SchemaQualifiedName(context.Original, false) } });
            if (context.Edited.Identity != null)
                context.StringBuilder.AppendFormatEx(@"

	SET IDENTITY_INSERT {table} OFF;", new Dictionary<string, object>()
    {
        {"table", Sql.SchemaQualifiedName(context.Edited, false)}
    });
        }

        /// <summary>
        /// Each incoming key is copied with ReferencedTable redirected to the edited table and is
        /// created on its own referencing table.
        /// </summary>
        private void GetTableSaveScript_Rebuild_RecreateIncomingForeignKeys(TSContext context)
        {
            foreach (ForeignKeyConstraint incomingForeignKey in context.Original.IncomingForeignKeys)
            {
                ForeignKeyConstraint tmp = new ForeignKeyConstraint(incomingForeignKey)
                {
                    ReferencedTable = context.Edited
                };
                GetTableScript_Constraints_ForeignKey_New(tmp.Table, context.StringBuilder, tmp);
            }
        }

        #endregion
    }
}
