/*
 * Builds a T-SQL script that turns an existing SQL Server table into its edited definition.
 * GetTableSaveScript sets foreign key names on both tables and puts them, the options and one
 * shared StringBuilder into a TSContext. It then writes either a full rebuild, when identity or
 * column order changed in a way that cannot be altered in place, or a run of ALTER statements. The
 * alter path has a fixed order: schema transfer, table rename, identity reseed, an index and
 * constraint pass, the column changes, then a second index and constraint pass. Steps append to
 * the same builder, and context.Original is swapped for a copy with the edited schema and name so
 * later statements address the table by its new name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using TELLAVEL.Databases.Interfaces;
using TELLAVEL.Databases.Objects;
using ForeignKeyConstraint = TELLAVEL.Databases.Objects.ForeignKeyConstraint;
using TELLAVEL.Entities;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.GoodSql.Objects;
using MisaZo;
using MisaZo.Helpers;

namespace TELLAVEL.GoodSql.Data.Sql
{
  public partial class SqlServerEditor : Base, IDatabaseEditor
  {
    public string GetTableSaveScript(Table originalTable, Table editedTable, TableCompareOptions options)
    {
      // Done before the context is built, so every later step sees both tables with the constraint
      // names this helper sets.
      ForeignKeyHelper.EnsureConstraintNames(originalTable);
      ForeignKeyHelper.EnsureConstraintNames(editedTable);

      StringBuilder sb = new StringBuilder();
      // CodeWriter wraps the same builder the context holds, so text written through either one
      // ends up in a single script.
      TSContext context = new TSContext
      {
        Original = originalTable,
        Edited = editedTable,
        Options = options,
        StringBuilder = sb,
        CodeWriter = new CodeWriter(sb),
      };

      // A rebuild is chosen only when identity or column order differ in a way the alter path
      // cannot express; otherwise changes are scripted in place.
      bool rebuild = this.GetTableSaveScript_CheckRebuild(context);

      if (rebuild)
      {
        this.GetTableSaveScript_Rebuild(context);
      }
      else
      {
        // The tables and builder are passed again as separate arguments; they are the same objects
        // the context holds until Alter replaces context.Original.
        this.GetTableSaveScript_Alter(context, originalTable, editedTable, options, sb);
      }

      return sb.ToString();
    }

    private bool GetTableSaveScript_CheckRebuild(TSContext context)
    {
      // Short-circuits: the column order scan runs only when the identity check found no reason to
      // rebuild.
      return this.GetTableSaveScript_CheckRebuild_Identity(context)
        || this.GetTableSaveScript_CheckRebuild_ColumnOrder(context);
    }

    private bool GetTableSaveScript_CheckRebuild_Identity(TSContext context)
    {
      // XOR is true when exactly one side has an identity, meaning identity is being added or
      // removed.
      if (context.Original.Identity == null ^ context.Edited.Identity == null)
      {
        return true;
      }
      else if (context.Original.Identity != null && context.Edited.Identity != null)
      {
        // Moving identity to a column that does not correspond, or changing the step, forces a
        // rebuild; a changed seed alone does not, because Alter_Identity reseeds it.
        if (!this.GetTableSaveScript_Alter_Columns_AreCorresponding(context.Original.Columns, context.Original.Identity.Column, context.Edited.Identity.Column)
          || context.Original.Identity.Step != context.Edited.Identity.Step)
        {
          return true;
        }
      }

      return false;
    }

    private bool GetTableSaveScript_CheckRebuild_ColumnOrder(TSContext context)
    {
      if (context.Options.IgnoreColumnOrder) return false;

      // Counts original columns that are gone from the edited list and not read as in-place
      // replacements; each such gap lets later columns sit one position earlier.
      int comparatorShift = 0;

      for (int originalColIndex = 0; originalColIndex < context.Original.Columns.Count; originalColIndex++)
      {
        Column originalCol = context.Original.Columns[originalColIndex];
        // Exact, case-sensitive name match; -1 means the column was dropped or renamed.
        int editedColIndex = context.Edited.Columns.IndexWhere(c => c.Name == originalCol.Name);
        if (editedColIndex == -1)
        {
          // A missing column whose previous and next neighbours have the same names at the same
          // positions in both lists is taken as replaced in place: [A,B,C] to [A,X,C] adds no
          // shift and C stays at index 2.
          if (
            (originalColIndex == 0 || originalColIndex - 1 < context.Edited.Columns.Count && context.Original.Columns[originalColIndex - 1].Name == context.Edited.Columns[originalColIndex - 1].Name)
            && (originalColIndex == context.Original.Columns.Count - 1 || originalColIndex + 1 < context.Edited.Columns.Count && context.Original.Columns[originalColIndex + 1].Name == context.Edited.Columns[originalColIndex + 1].Name)
          )
          {
            continue;
          }

          // Otherwise it counts as removed: in [A,B,C] to [A,C] the next-neighbour test fails
          // because index 2 is past the edited count, shift becomes 1, and C at edited index 1
          // equals 2 - 1.
          comparatorShift++;
        }
        else if (editedColIndex != originalColIndex - comparatorShift)
        {
          // A surviving column at another position means reordering or a column inserted before
          // it, e.g. [A,B] to [A,N,B] puts B at 2 instead of 1. Columns appended after all
          // originals never trigger this, because only original columns are scanned.
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Appends an sp_rename for obj, or for subObject inside obj when one is given; nothing is
    /// written if the name is unchanged. The name check is ordinal, so a change of case alone is
    /// still renamed.
    /// </summary>
    private void GetScript_AppendRename(StringBuilder sb, ObjectBase obj, TableObjectBase subObject, string newName)
    {
      if (subObject != null && Equals(subObject.Name, newName) ||
        subObject == null && Equals(obj.Name, newName)) return;

      string objName, objType;

      Database database = obj as Database;
      SecureObjectBase secureObject = obj as SecureObjectBase;
      if (secureObject != null)
      {
        if (subObject != null)
        {
          if (subObject is Column)
          {
            objType = "COLUMN";
            objName = Sql.SchemaQualifiedName(secureObject, false); // sp_rename renames in the current database only
          }
          else if (subObject is ConstraintBase)
          {
            // True means the constraint helper already wrote its own statements, so no sp_rename
            // is appended.
            if (GetScript_AppendRename_Constraint(sb, obj, subObject, newName, secureObject, out objType, out objName)) return;
          }
          else if (subObject is Index index)
          {
            GetScript_AppendRename_Index(sb, obj, subObject, newName, secureObject, index, out objType, out objName);
          }
          else
          {
            // Only columns, constraints and indexes can be renamed as sub-objects; any other kind
            // throws.
            throw new NotImplementedException();
          }
        }
        else
        {
          // With no sub-object the table or other schema object itself is renamed, addressed by
          // its schema-qualified name.
          objType = "OBJECT";
          objName = Sql.SchemaQualifiedName(secureObject, false);
        }
      }
      else if (database != null)
      {
        objType = "DATABASE";
        objName = TELLAVEL.Databases.Service.Sql.EscapeName(database.Name);
      }
      else
      {
        throw new NotImplementedException();
      }

      // @objname becomes 'owner.sub' when an owner name is set, or just the sub-object name when
      // that owner name is empty; only the new name has its quotes doubled.
      sb.AppendFormatEx(@"
EXEC sp_rename
	@objname = '{object}{sub}', 
	@newname = '{new}', 
	@objtype = '{type}';
", new Dictionary<string, object>
{
  ["object"] = objName,
  ["sub"] = subObject != null ? (!string.IsNullOrEmpty(objName) ? "." : "") + subObject.Name : "",
  ["new"] = newName?.Replace("'", "''"),
  ["type"] = objType,
});
    }

    /// <summary>
    /// A default constraint is dropped and re-created under the new name with the same definition
    /// and column, and true tells the caller the script is complete. Other constraints fall through
    /// to sp_rename with objtype OBJECT.
    /// </summary>
    private bool GetScript_AppendRename_Constraint(StringBuilder sb, ObjectBase obj, TableObjectBase subObject, string newName, SecureObjectBase secureObject, out string objectType, out string oldName)
    {
      if (subObject is DefaultConstraint df)
      {
        sb.AppendFormatEx(@"
ALTER TABLE {table}
	DROP CONSTRAINT {object};

ALTER TABLE {table}
	ADD CONSTRAINT {new}
		DEFAULT {def} FOR {column};
", new Dictionary<string, object>
{
  ["table"] = Sql.SchemaQualifiedName(obj as SecureObjectBase, false),
  ["object"] = subObject.Name,
  ["new"] = newName,
  ["def"] = df.Definition,
  ["column"] = df.Column.Name,
});

        // Both out values are set to null only to meet the out contract; the caller returns as
        // soon as true comes back.
        oldName = null;
        objectType = null;
        return true;
      }
      else
      {
        GetScript_AppendRename_Constraint_Rename(secureObject, out objectType, out oldName);
        return false;
      }
    }

    /// <summary>
    /// Constraints are renamed as schema objects, so the owner part is only the escaped schema, or
    /// empty for dbo or no schema, and the caller appends the constraint name.
    /// </summary>
    private void GetScript_AppendRename_Constraint_Rename(SecureObjectBase secureObject, out string objectType, out string oldName)
    {
      objectType = "OBJECT";
      if (secureObject.Schema != null && secureObject.Schema.Name != "dbo")
      {
        oldName = TELLAVEL.Databases.Service.Sql.EscapeName(secureObject.Schema.Name);
      }
      else
      {
        oldName = "";
      }
    }

    private void GetScript_AppendRename_Index(StringBuilder sb, ObjectBase obj, TableObjectBase subObject, string newName, SecureObjectBase secureObject, Index index, out string objectType, out string oldName)
    {
      // Indexes with Style PrimaryKey or Constraint are renamed the way constraints are; other
      // indexes are named table.index with objtype INDEX.
      if (new[] { IndexStyle.PrimaryKey, IndexStyle.Constraint }.Contains(index.Style))
      {
        GetScript_AppendRename_Constraint_Rename(secureObject, out objectType, out oldName);
      }
      else
      {
        objectType = "INDEX";
        oldName = Sql.SchemaQualifiedName((SecureObjectBase)obj, false);
      }
    }

    private void GetScript_AppendSchemaChange(StringBuilder sb, SecureObjectBase original, Schema targetSchema)
    {
      // Static Equals handles a null schema on either side and otherwise uses Schema's own
      // equality; no statement is written when they match.
      if (!Equals(original.Schema, targetSchema))
      {
        sb.AppendFormatEx(@"
ALTER SCHEMA {schema} TRANSFER {original};", new Dictionary<string, object>
{
  ["schema"] = targetSchema.Name,
  ["original"] = Sql.SchemaQualifiedName(original),
});
      }
    }

    private void GetTableSaveScript_Alter(TSContext context, Table originalTable, Table editedTable, TableCompareOptions options, StringBuilder sb)
    {
      // The transfer must come before the rename, because the rename addresses the table in its
      // new schema.
      this.GetTableSaveScript_Alter_Schema(originalTable, editedTable, sb);
      // The rename gets a table with the original name in the edited schema, since after the
      // transfer above that is where the table lives.
      this.GetTableSaveScript_Alter_Name(new Table(originalTable.Name, editedTable.Schema), editedTable, sb);
      // From here on context.Original is a copy with the edited schema and name, so drops and
      // re-creates built from it address the table as it exists after the rename.
      context.Original = new Table(originalTable) { Schema = editedTable.Schema, Name = editedTable.Name };
      this.GetTableSaveScript_Alter_Identity(context);
      // A working copy of the edited constraints: the new-column step removes any constraint it
      // writes inline, and the later constraint pass gets this same list, so none is scripted
      // twice.
      List<ConstraintBase> constraints = new List<ConstraintBase>(editedTable.Constraints);
      List<Index> indexes = new List<Index>(editedTable.Indexes);
      // The first index and constraint passes run with columnsProcessed false, before any column
      // is changed; the second pair runs after the column changes.
      this.GetTableSaveScript_Alter_Indexes(context, columnsProcessed: false);
      this.GetTableSaveScript_Alter_Constraints(context, constraints, columnsProcessed: false);
      this.GetTableSaveScript_Alter_Columns(context, constraints);
      this.GetTableSaveScript_Alter_Indexes(context, columnsProcessed: true);
      this.GetTableSaveScript_Alter_Constraints(context, constraints, columnsProcessed: true);
    }

    private void GetTableSaveScript_Alter_Schema(Table originalTable, Table editedTable, StringBuilder sb)
    {
      this.GetScript_AppendSchemaChange(sb, originalTable, editedTable.Schema);
    }

    private void GetTableSaveScript_Alter_Name(Table originalTable, Table editedTable, StringBuilder sb)
    {
      this.GetScript_AppendRename(sb, originalTable, null, editedTable.Name);
    }

    private void GetTableSaveScript_Alter_Identity(TSContext context)
    {
      // Only a seed change is handled here; adding, removing or moving identity, or changing its
      // step, already forced a rebuild.
      if (context.Original.Identity != null && context.Edited.Identity != null && context.Original.Identity.Start != context.Edited.Identity.Start)
      {
        context.StringBuilder.AppendFormatEx(@"
DBCC CHECKIDENT ('{table}', RESEED, {start});", new Dictionary<string, object>
{
  ["table"] = Sql.SchemaQualifiedName(context.Edited, false),
  ["start"] = context.Edited.Identity.Start
});
      }
    }

    private Column GetTableSaveScript_Alter_Columns_FindCorresponding(IEnumerable<Column> sourceColumns, Column sourceColumn, IEnumerable<Column> targetColumns)
    {
      // Finds the edited column an original column became: first by name, ignoring case under the
      // current culture; failing that, by equal Id when that column's name matches no source
      // column exactly, which counts as a rename. Returns null when neither applies.
      Column targetColumn = targetColumns.FirstOrDefault(c => string.Equals(c.Name, sourceColumn.Name, StringComparison.CurrentCultureIgnoreCase));
      if (targetColumn == null)
      {
        targetColumn = targetColumns.FirstOrDefault(c => c.Id == sourceColumn.Id && !sourceColumns.Any(c2 => c2.Name == c.Name));
      }

      return targetColumn;
    }

    private bool GetTableSaveScript_Alter_Columns_AreCorresponding(IEnumerable<Column> sourceColumns, Column sourceColumn, Column targetColumn)
    {
      // Same rules as FindCorresponding for a given pair, except the fallback name check also
      // ignores case. E.g. original Id 5 'Price' and edited Id 5 'Cost' correspond when no
      // original column is named 'Cost'.
      if (string.Equals(sourceColumn.Name, targetColumn.Name, StringComparison.CurrentCultureIgnoreCase)) return true;
      if (targetColumn.Id == sourceColumn.Id && !sourceColumns.Any(c2 => string.Equals(c2.Name, targetColumn.Name, StringComparison.CurrentCultureIgnoreCase)))
      {
        return true;
      }

      return false;
    }

    private void GetTableSaveScript_Alter_Columns(TSContext context, List<ConstraintBase> editedConstraints)
    {
      // Pairs columns with FindCorresponding; the callbacks rename and then alter a matched pair,
      // drop an original column, or add an edited column.
      context.Original.Columns.CompareCollections(
        context.Edited.Columns,
        originalColumn => this.GetTableSaveScript_Alter_Columns_FindCorresponding(context.Original.Columns, originalColumn, context.Edited.Columns),
        (originalColumn, editedColumn) =>
        {
          // The rename runs before the type change because the type statements address the column
          // by its edited name.
          this.GetTableSaveScript_Alter_Columns_Alter_Name(context, originalColumn, editedColumn);
          this.GetTableSaveScript_Alter_Columns_Alter_Type(context, originalColumn, editedColumn);
        },
        originalColumn =>
        {
          this.GetTableSaveScript_Alter_Columns_Drop(context, originalColumn);
        },
        editedColumn =>
        {
          this.GetTableSaveScript_Alter_Columns_New(context, editedConstraints, editedColumn);
        });
    }

    private void GetTableSaveScript_Alter_Columns_Alter_Type(TSContext context, Column originalColumn, Column editedColumn)
    {
      bool typeChanged = !Equals(originalColumn.TypeWithLength, editedColumn.TypeWithLength);
      bool nullabilityChanged = originalColumn.Nullable != editedColumn.Nullable;
      // A convertible type change is altered in place; an inconvertible one drops and re-adds the
      // column below.
      bool typeConvertible = this.GetTableSaveScript_Alter_Columns_Alter_Type_IsConvertible(originalColumn.TypeWithLength.Type, editedColumn.TypeWithLength.Type);
      // Objects dropped to free the column are collected here and re-created after the column
      // statement.
      List<Index> indexesToRestore = new List<Index>();
      List<DefaultConstraint> constraintsToRestore = new List<DefaultConstraint>();
      if (typeChanged || nullabilityChanged)
      {
        // дропаем индексы
        foreach (Index index in context.Original.Indexes)
        {
          // Indexes already dropped earlier in this save are skipped, so they are neither dropped
          // twice nor restored here.
          if (context.DroppedOriginalIndexes.Contains(index)) continue;
          // Only indexes that use the column as a key or included column are dropped.
          if (!index.Columns.Any(c => c.Column.Name == originalColumn.Name) && !index.IncludedColumns.Any(c => c.Column.Name == originalColumn.Name)) continue;
          indexesToRestore.Add(index);
          this.GetTableSaveScript_Alter_Indexes_Drop(context, index);
        }
      }
      if (typeChanged)
      {
        // дропаем дефолтные констрейнты
        foreach (ConstraintBase constraint in context.Original.Constraints)
        {
          if (context.DroppedOriginalConstrains.Contains(constraint)) continue;
          if (constraint is DefaultConstraint df)
          {
            if (df.Column.Name == originalColumn.Name)
            {
              constraintsToRestore.Add(df);
              // The drop goes through context.Original, which already carries the edited table
              // name.
              this.GetTableScript_Constraints_Drop(context.StringBuilder, context.Original, df);
            }
          }
        }
      }

      // The column is altered in place when something changed and the type is either the same or
      // convertible; a change of nullability alone always takes this branch.
      if ((typeChanged || nullabilityChanged) && (!typeChanged || typeConvertible))
      {
        // the audit columns made NOT NULL get a value where they have none; other columns are altered as they are
        string defaultExpression = editedColumn.Name switch
        {
          "InsertDT" => "GETUTCDATE()",
          "InsertIP" => "0x7f000001",
          "InsertUserId" => "" + 1,
          "UpdateDT" => "GETUTCDATE()",
          "UpdateIP" => "0x7f000001",
          "UpdateUserId" => "" + 1,
          _ => "",
        };
        // Columns not listed above get no fill, so any NULL rows they hold would make the ALTER
        // below fail.
        if (originalColumn.Nullable && !editedColumn.Nullable && defaultExpression != "")
        {
          context.StringBuilder.AppendFormatEx(@"UPDATE {table}
	SET {column} = {defaultExpression}
	WHERE {column} IS NULL;
", new Dictionary<string, object>
{
  ["table"] = Sql.SchemaQualifiedName(context.Edited, false),
  ["column"] = editedColumn.Name,
  ["defaultExpression"] = defaultExpression,
});
        }

        context.StringBuilder.AppendFormatEx(@"ALTER TABLE {table}
	ALTER COLUMN {column} {type} {null};
", new Dictionary<string, object>
{
  ["table"] = Sql.SchemaQualifiedName(context.Edited, false),
  ["column"] = editedColumn.Name,
  ["type"] = Sql.Type(editedColumn.TypeWithLength),
  ["null"] = Sql.Nullable(editedColumn.Nullable),
});
      }
      else if (!Equals(originalColumn.TypeWithLength, editedColumn.TypeWithLength) && !this.GetTableSaveScript_Alter_Columns_Alter_Type_IsConvertible(originalColumn.TypeWithLength.Type, editedColumn.TypeWithLength.Type))
      {
        // Reached only for a change to an inconvertible type: the column is dropped and added with
        // the new type and nullability, so its values are not carried over.
        context.StringBuilder.AppendFormatEx(@"ALTER TABLE {table}
	DROP COLUMN {column};

ALTER TABLE {table}
	ADD {column} {type} {null};
", new Dictionary<string, object>
{
  ["table"] = Sql.SchemaQualifiedName(context.Edited, false),
  ["column"] = editedColumn.Name,
  ["type"] = Sql.Type(editedColumn.TypeWithLength),
  ["null"] = Sql.Nullable(editedColumn.Nullable),
});
      }

      // Restored indexes use the original definitions against the edited table; restored defaults
      // use the renamed copy of the original table.
      foreach (Index index in indexesToRestore)
      {
        this.GetTableScript_Indexes_New(context.Edited, context.StringBuilder, index);
      }
      foreach (DefaultConstraint constraint in constraintsToRestore)
      {
        this.GetTableScript_Constraints_Default_New(context.Original, context.StringBuilder, constraint);
      }
    }

    private bool GetTableSaveScript_Alter_Columns_Alter_Type_IsConvertible(SystemType fromType, SystemType toType)
    {
      // Two types convert when they are the same SystemType, or when one group in
      // _convertibelTypeGroups maps through GetSystemType to both names, compared in lower case. A
      // type found in no group converts only to itself.
      if (fromType == toType) return true;

      foreach (DbType[] types in _convertibelTypeGroups)
      {
        string[] typeNames = types.Select(t => GetSystemType(t).Type.Name.ToLower()).ToArray();

        if (typeNames.Contains(fromType.Name.ToLower()) && typeNames.Contains(toType.Name.ToLower()))
          return true;
      }

      return false;
    }

    private void GetTableSaveScript_Alter_Columns_Alter_Name(TSContext context, Column originalColumn, Column editedColumn)
    {
      // Uses context.Edited as the owner, which already has the final schema and name; nothing is
      // written when the name is unchanged.
      this.GetScript_AppendRename(context.StringBuilder, context.Edited, originalColumn, editedColumn.Name);
    }

    private void GetTableSaveScript_Alter_Columns_Drop(TSContext context, Column originalColumn)
    {
      context.StringBuilder.AppendFormatEx(@"ALTER TABLE {table}
	DROP COLUMN {column};
", new Dictionary<string, object>
{
  ["table"] = Sql.SchemaQualifiedName(context.Edited, false),
  ["column"] = originalColumn.Name
});
    }

    private void GetTableSaveScript_Alter_Columns_New(TSContext context, List<ConstraintBase> editedConstraints, Column editedColumn)
    {
      // Adds an edited column that has no original counterpart; depending on the options, a NOT
      // NULL column may be added as nullable first, filled, and then made NOT NULL.
      bool addAsNullable = editedColumn.Nullable;
      bool forceDefaultInline = false;
      DefaultConstraint defaultConstraint = editedConstraints.OfType<DefaultConstraint>().FirstOrDefault(df => df.Column.Name == editedColumn.Name);
      // A NOT NULL column whose default is written inline can be added directly, because SQL
      // Server fills existing rows from that default; in every other case the options decide.
      if (!editedColumn.Nullable && (defaultConstraint == null || context.Options.Defaults != TableObjectMode.Inline))
      {
        // With defaults otherwise scripted separately, this option still writes this column's
        // default inline so the NOT NULL add can succeed.
        if (defaultConstraint != null && context.Options.Defaults != TableObjectMode.Inline && context.Options.NotNullColumnForceInlineDefaultConstraint)
        {
          forceDefaultInline = true;
        }
        else
        {
          switch (context.Options.NotNullColumnAdd)
          {
            // Adds the column NOT NULL directly, which succeeds on a table with rows only if a
            // default is supplied.
            case NotNullColumnAddMode.Default:
              // do nothing
              break;
            // Empty and Nullable both add the column as nullable; they differ only in the fill
            // value DefaultValue returns.
            case NotNullColumnAddMode.Empty:
              addAsNullable = true;
              break;
            case NotNullColumnAddMode.Nullable:
              addAsNullable = true;
              break;
            case NotNullColumnAddMode.Medium:
              throw new NotImplementedException();
          }
        }
      }

      // The statement is left open so inline DEFAULT and REFERENCES clauses can be appended before
      // the semicolon.
      context.StringBuilder.AppendFormatEx(@"
ALTER TABLE {table}
	ADD {column} {type} {null}", new Dictionary<string, object>
{
  ["table"] = Sql.SchemaQualifiedName(context.Edited, false),
  ["column"] = editedColumn.Name,
  ["type"] = Sql.Type(editedColumn.TypeWithLength),
  ["null"] = Sql.Nullable(addAsNullable)
});

      this.GetTableSaveScript_Alter_Columns_New_InlineConstraints(context, editedConstraints, editedColumn, defaultConstraint, forceDefaultInline);

      // True only when a NOT NULL column was added as nullable: existing rows are filled, then the
      // column is made NOT NULL.
      if (editedColumn.Nullable != addAsNullable)
      {
        // EXEC compiles the UPDATE only when it runs, after the ADD has created the column; quotes
        // in the value are doubled for that string literal.
        context.StringBuilder.AppendFormatEx(@"
EXEC('
UPDATE {table}
	SET {column} = {value};
');

ALTER TABLE {table}
	ALTER COLUMN {column} {type} NOT NULL", new Dictionary<string, object>
{
  ["table"] = Sql.SchemaQualifiedName(context.Edited, false),
  ["column"] = editedColumn.Name,
  ["type"] = Sql.Type(editedColumn.TypeWithLength),
  ["value"] = this.GetTableSaveScript_Alter_Columns_New_DefaultValue(context, editedColumn).Replace("'", "''"),
});
      }
    }

    private string GetTableSaveScript_Alter_Columns_New_DefaultValue(TSContext context, Column editedColumn)
    {
      string value;
      // Empty mode gives an empty value; other modes pick a literal by type name, e.g. int gives
      // 0, xml a quoted empty element and datetime2 GETDATE(). Unlisted types throw
      // NotImplementedException.
      if (context.Options.NotNullColumnAdd == NotNullColumnAddMode.Empty) value = "";
      else
      {
        switch (editedColumn.TypeWithLength.Type.Name.ToLower())
        {
          case "bit":
          case "int":
          case "bigint":
          case "tinyint":
            value = "0";
            break;
          case "decimal":
            value = "0.0";
            break;
          case "xml":
            value = "'<Empty />'";
            break;
          case "date":
          case "datetime":
          case "datetime2":
            value = "GETDATE()";
            break;
          case "varbinary":
          case "binary":
            value = "0x";
            break;
          default:
            throw new NotImplementedException();
        }
      }

      return value;
    }

    private void GetTableSaveScript_Alter_Columns_New_InlineConstraints(TSContext context, List<ConstraintBase> editedConstraints, Column editedColumn, DefaultConstraint defaultConstraint, bool forceDefaultInline)
    {
      // Appends inline clauses to the open ADD statement and then ends it; each constraint written
      // here is removed from editedConstraints so the later constraint pass skips it.
      if (context.Options.Defaults == TableObjectMode.Inline || forceDefaultInline)
      {
        if (defaultConstraint != null)
        {
          editedConstraints.Remove(defaultConstraint);
          context.StringBuilder.Append(" CONSTRAINT ");
          context.StringBuilder.Append(defaultConstraint.Name);
          context.StringBuilder.Append(" DEFAULT ");
          context.StringBuilder.Append(defaultConstraint.Definition);
        }
      }

      if (context.Options.ForeignKeys == TableObjectMode.Inline)
      {
        // Only a single-column foreign key whose local column is this one is inlined; multi-column
        // keys stay in the list for the constraint pass.
        ForeignKeyConstraint foreignKeyConstraint = editedConstraints.OfType<ForeignKeyConstraint>().FirstOrDefault(fk => fk.ColumnPairs.Count == 1 && fk.ColumnPairs[0].Local.Name == editedColumn.Name);
        if (foreignKeyConstraint != null)
        {
          editedConstraints.Remove(foreignKeyConstraint);
          context.StringBuilder.Append(" CONSTRAINT ");
          context.StringBuilder.Append(foreignKeyConstraint.Name);
          context.StringBuilder.Append(" REFERENCES ");
          context.StringBuilder.Append(Sql.SchemaQualifiedName(foreignKeyConstraint.ReferencedTable));
          context.StringBuilder.Append(" (");
          context.StringBuilder.Append(foreignKeyConstraint.ColumnPairs[0].Referenced.Name);
          context.StringBuilder.Append(")");
        }
      }

      // The terminator is written whether or not any inline clause was appended.
      context.StringBuilder.Append(";\r\n");
    }
  }
}
