/*
 * Loads SQL Server table metadata into Table objects by building one batch of catalog queries and
 * reading its result sets in a fixed order. A filter of object ids, taken from the caller or
 * gathered by a preliminary query, is appended to every query in the batch so all result sets
 * cover the same tables. The first result set creates one Table per row in a dictionary keyed by
 * object id, and later result sets look their parents up in it. Each set depends on objects built
 * by earlier ones, so the query order and the reading order must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text;
using System.Data.SqlTypes;

using TELLAVEL.Databases.Interfaces;
using MisaZo.Exceptions;
using MisaZo.Types;


using TELLAVEL.GoodSql.Objects;
using TELLAVEL.GoodSql.Data.Interfaces;

using TELLAVEL.Databases.Objects;
using TELLAVEL.Entities;
using ForeignKeyConstraint = TELLAVEL.Databases.Objects.ForeignKeyConstraint;

using MisaZo;

using COM = System.Data.SqlClient;

namespace TELLAVEL.GoodSql.Data.Sql
{
	public partial class SqlServerEditor:Base, IDatabaseEditor
	{

		/// <summary>
		/// Builds the Table objects for the given ids, or for all user tables when ids is null.
		/// With getContents false, only names, schemas and create and modify times are filled; with
		/// true, columns, identity, indexes, constraints and both outgoing and incoming foreign
		/// keys are attached.
		/// </summary>
		private IEnumerable<Table> DoGetTables(ConnectionString connectionString,Database database,bool getContents,int[] ids)
		{
			// Holds the "IN (...)" fragment shared by every query below; every branch that follows
			// assigns it, so the null checks further down always append the filter.
			string additionToOrder;
			if(ids!=null)
			{
				// For ids {5, 9} this yields "IN (5, 9)". An empty array becomes "IN (0)" because
				// "IN ()" is not valid T-SQL. The ids are ints, so the text can only contain
				// digits and separators.
				additionToOrder=ids.Length>0?"IN ("+ids.ToDelimitedString(", ",(sb,x)=>sb.Append(x))+")":"IN (0)";
			}
			else
			{
				// With no ids given, the object ids of all tables except those named sysdiagrams
				// are collected first and then used as the filter.
				List<int> tableIds=new List<int>();
				ExecuteReader
				(
					connectionString,
					database, 
					$@"
SELECT t.object_id 
	FROM {ServerDatabasePrefix(database)}sys.tables AS t WITH (NOLOCK)
		INNER JOIN {ServerDatabasePrefix(database)}sys.schemas AS s WITH (NOLOCK) ON s.schema_id = t.schema_id
	WHERE t.name NOT IN ('sysdiagrams')",
					dr =>
					{
						while(dr.Read())
							tableIds.Add(dr.G<int>("object_id").Value);
					}
				);
				if(tableIds.Count>0)
				{
					additionToOrder="IN ("+tableIds.ToDelimitedString(", ",(sb,x)=>sb.Append(x))+")";
				}
				else
				{
					// No tables found gives the same "IN (0)" fallback as an empty ids array.
					additionToOrder="IN (0)";
				}
			}
			// The first query of the batch returns the table rows; its alias s supplies
			// schema_name. The NOLOCK hints read the catalog views without taking shared locks.
			StringBuilder commandText=new StringBuilder($@"SELECT 
		t.*,
		s.name AS schema_name
	FROM {ServerDatabasePrefix(database)}sys.tables AS t WITH (NOLOCK)
		JOIN {ServerDatabasePrefix(database)}sys.schemas AS s WITH (NOLOCK) ON s.schema_id = t.schema_id
");
			if(additionToOrder!=null)
			{
				commandText.Append(" WHERE t.object_id ");
				commandText.Append(additionToOrder);
			}
			// Each contents query ends in ";" and carries the same filter on its own table-id
			// column. The result sets then arrive in this order: columns, identities, indexes,
			// index columns, defaults, checks, foreign keys, their columns, incoming foreign keys,
			// their columns.
			if(getContents)
			{
				// The left join to sys.computed_columns leaves definition null for ordinary
				// columns, and that value becomes Column.Formula.
				commandText.Append($@"
-- columns
SELECT c.*, t.name AS type_name, cc.definition
	FROM {ServerDatabasePrefix(database)}sys.columns AS c WITH (NOLOCK)
		INNER JOIN {ServerDatabasePrefix(database)}sys.types AS t WITH (NOLOCK) ON t.system_type_id = c.system_type_id AND t.user_type_id = c.user_type_id
		LEFT JOIN {ServerDatabasePrefix(database)}sys.computed_columns AS cc WITH (NOLOCK) ON cc.object_id = c.object_id AND cc.column_id = c.column_id");
				if(additionToOrder!=null)
				{
					commandText.Append(" WHERE c.object_id ");
					commandText.Append(additionToOrder);
				}
				commandText.Append(" ORDER BY c.object_id, c.column_id");

				commandText.Append($@";

-- identities
SELECT c.*
	FROM {ServerDatabasePrefix(database)}sys.identity_columns AS c WITH (NOLOCK)");
				if(additionToOrder!=null)
				{
					commandText.Append(" WHERE c.object_id ");
					commandText.Append(additionToOrder);
				}
				commandText.Append(" ORDER BY c.object_id, c.column_id");

				// Rows with type 0 are excluded, so each index row read later has some other type
				// value.
				commandText.Append($@";

-- indexes
SELECT i.*
	FROM {ServerDatabasePrefix(database)}sys.indexes AS i WITH (NOLOCK)
	WHERE	
		i.type != 0");
				if(additionToOrder!=null)
				{
					commandText.Append(" AND i.object_id ");
					commandText.Append(additionToOrder);
				}
				commandText.Append(" ORDER BY i.object_id, i.index_id");

				commandText.Append($@";

-- index columns
SELECT ic.*
	FROM {ServerDatabasePrefix(database)}sys.index_columns AS ic WITH (NOLOCK)");
				if(additionToOrder!=null)
				{
					commandText.Append(" WHERE ic.object_id ");
					commandText.Append(additionToOrder);
				}
				commandText.Append(" ORDER BY ic.object_id, ic.index_id, ic.column_id");

				// Only defaults with a non-null definition are returned, and they are filtered by
				// parent_object_id, the id of the table that owns them.
				commandText.Append($@";

-- defaults
SELECT d.*
	FROM {ServerDatabasePrefix(database)}sys.default_constraints AS d WITH (NOLOCK)
	WHERE definition IS NOT NULL");
				if(additionToOrder!=null)
				{
					commandText.Append(" AND d.parent_object_id ");
					commandText.Append(additionToOrder);
				}
				commandText.Append(" ORDER BY d.parent_object_id, d.object_id");

				commandText.Append($@";

-- checks
SELECT c.*
	FROM {ServerDatabasePrefix(database)}sys.check_constraints AS c WITH (NOLOCK)");
				if(additionToOrder!=null)
				{
					commandText.Append(" WHERE c.parent_object_id ");
					commandText.Append(additionToOrder);
				}
				commandText.Append(" ORDER BY c.parent_object_id, c.object_id");

				commandText.Append($@";

-- foreign keys
SELECT 
		f.*, 
		ro.name AS referenced_object_name, 
		ros.schema_id AS referenced_object_schema_id,
		ros.name AS referenced_object_schema_name
	FROM {ServerDatabasePrefix(database)}sys.foreign_keys AS f WITH (NOLOCK)
		JOIN {ServerDatabasePrefix(database)}sys.tables AS ro WITH (NOLOCK) ON ro.object_id = f.referenced_object_id
		JOIN {ServerDatabasePrefix(database)}sys.schemas AS ros WITH (NOLOCK) ON ros.schema_id = ro.schema_id");
				if(additionToOrder!=null)
				{
					commandText.Append(" WHERE f.parent_object_id ");
					commandText.Append(additionToOrder);
				}
				commandText.Append(" ORDER BY f.parent_object_id, f.object_id");

				commandText.Append($@";

-- fk columns
SELECT fc.*, rc.name AS referenced_column_name
	FROM {ServerDatabasePrefix(database)}sys.foreign_key_columns AS fc WITH (NOLOCK)
		JOIN {ServerDatabasePrefix(database)}sys.columns AS rc WITH (NOLOCK) 
			ON 
				rc.object_id = fc.referenced_object_id AND 
				rc.column_id = fc.referenced_column_id");
				if(additionToOrder!=null)
				{
					commandText.Append(" WHERE fc.parent_object_id ");
					commandText.Append(additionToOrder);
				}
				commandText.Append(" ORDER BY fc.parent_object_id, fc.constraint_object_id, fc.constraint_column_id");

				// Incoming foreign keys are filtered on referenced_object_id. They point at the
				// loaded tables from any other table, and the referencing table and schema names
				// come from the joins.
				commandText.Append($@";

-- incoming foreign keys
SELECT 
		f.*, 
		po.name AS parent_object_name, 
		pos.schema_id AS parent_object_schema_id,
		pos.name AS parent_object_schema_name
	FROM {ServerDatabasePrefix(database)}sys.foreign_keys AS f WITH (NOLOCK)
		JOIN {ServerDatabasePrefix(database)}sys.tables AS po WITH (NOLOCK) ON po.object_id = f.parent_object_id
		JOIN {ServerDatabasePrefix(database)}sys.schemas AS pos WITH (NOLOCK) ON pos.schema_id = po.schema_id");
				if(additionToOrder!=null)
				{
					commandText.Append(" WHERE f.referenced_object_id ");
					commandText.Append(additionToOrder);
				}
				commandText.Append(" ORDER BY f.referenced_object_id, f.object_id");

				commandText.Append($@";

-- incoming foreign key columns
SELECT 
		fc.*, 
		pc.name AS parent_column_name
	FROM {ServerDatabasePrefix(database)}sys.foreign_key_columns AS fc WITH (NOLOCK)
		JOIN {ServerDatabasePrefix(database)}sys.columns AS pc WITH (NOLOCK) 
			ON 
				pc.object_id = fc.parent_object_id AND 
				pc.column_id = fc.parent_column_id");
				if(additionToOrder!=null)
				{
					commandText.Append(" WHERE fc.referenced_object_id ");
					commandText.Append(additionToOrder);
				}
				commandText.Append(" ORDER BY fc.referenced_object_id, fc.constraint_object_id, fc.referenced_column_id");

				commandText.Append(";");
			}



			// Types are keyed by Id, and columns look them up by system_type_id; a column whose
			// type id is missing here throws KeyNotFoundException.
			Dictionary<int,SystemType> types=GetSystemTypes(connectionString,database).Distinct().ToDictionary(t=>t.Id);

			Dictionary<int,Table> dict=new Dictionary<int, Table>();
			// A per-table map from column id to Column, filled while reading columns, so that
			// identities and index columns can find their Column without scanning lists.
			Dictionary<int,Dictionary<int,Column>> columnsByIdByTableId=new Dictionary<int,Dictionary<int,Column>>();



			
			ExecuteReader(connectionString,database,commandText.ToString(),dr=>
			{
				while (dr.Read())
				{
					// Every row of the first result set becomes a Table stored under its
					// object_id. A repeated id would overwrite the earlier entry rather than
					// throw.
					string name = (string)((IDataRecord)dr)["name"];
					Table t;
					dict[
						(t=new Table
						{
							Id = dr.G<int>("object_id").Value,							
							Name = name,
							Schema = new Schema
							{
								Id = dr.G<int>("schema_id").Value,
								Name = dr.GC<string>("schema_name"),
								Database = database,
							},
							Create = new AuditInfoPartUsername { DT = dr.G<DateTime>("create_date").Value },
							Alter = new AuditInfoPartUsername { DT = dr.G<DateTime>("modify_date").Value },
						}).Id]=t;
				}
				// Only the table result set exists when contents were not requested, so reading
				// stops here.
				if (!getContents) return;


				// Each NextResult moves to the next query of the batch. Skipping or reordering one
				// would read rows under the wrong column names.
				dr.NextResult();
				while (dr.Read())
				{
					Table t=dict[dr.G<int>("object_id").Value];
					SystemType type=types[dr.G<int>("system_type_id").Value];
					Column c = ReadColumn(dr, type);
					c.Table=t;
					c.Formula=dr.GC<string>("definition");
					// GetByKeyOrAdd supplies the table's inner map, and the column is registered
					// there as well as in t.Columns, which later reads rely on.
					columnsByIdByTableId
						.GetByKeyOrAdd(t.Id)
						[c.Id]=c;
					t.Columns.Add(c);
				}



				dr.NextResult();
				while (dr.Read())
				{
					Table t= dict[dr.G<int>("object_id").Value];
					int columnId=dr.G<int>("column_id").Value;
					int start=dr.G<int>("seed_value").Value;
					int step=dr.G<int>("increment_value").Value;
					// A table can have only one identity column in SQL Server, so each row sets
					// Identity once. The column must already have been read, or the indexer
					// throws.
					t.Identity=new  Identity
					{
						Column=columnsByIdByTableId.GetByKeyOrAdd(t.Id)[columnId],
						Start=start,
						Step=step
					};
				}



				dr.NextResult();
				while (dr.Read())
				{
					Table t = dict[dr.G<int>("object_id").Value];
					Index i = new Index
					{
						Table=t,
						Id = dr.G<int>("index_id").Value,
						Name = dr.GC<string>("name"),
						Style = dr.G<bool>("is_primary_key").Value ? IndexStyle.PrimaryKey : dr.G<bool>("is_unique_constraint").Value ? IndexStyle.Constraint : IndexStyle.Generic,
						Filter = dr.Contains("has_filter") && dr.G<bool>("has_filter").Value ? dr.GC<string>("filter_definition"):null,
					};
					// In sys.indexes, 1 means clustered and 2 means nonclustered, split further by
					// is_unique; any other type value leaves i.Type unchanged.
					switch (dr.G<int>("Type").Value)
					{
						case 0:
							i.Type = IndexType.Clustered;
							break;
						case 1:
							if (dr.G<bool>("is_unique").Value)
								i.Type = IndexType.ClusteredUnique;
							else
								i.Type = IndexType.ClusteredNonUnique;
							break;
						case 2:
							if (dr.G<bool>("is_unique").Value)
								i.Type = IndexType.NonClusteredUnique;
							else
								i.Type = IndexType.NonClusteredNonUnique;
							break;
					}
					
					t.Indexes.Add(i);
				}


				dr.NextResult();
				while (dr.Read())
				{
					Table t=dict[dr.G<int>("object_id").Value];
					int indexId = dr.G<int>("index_id").Value;
					// The index must have come from the previous result set; First throws if no
					// index with this id was added to the table.
					Index i=t.Indexes.First(idx=>idx.Id==indexId);
					Column c=columnsByIdByTableId.GetByKeyOrAdd(t.Id)[dr.G<int>("column_id").Value];               
					bool included = dr.G<bool>("is_included_column").Value;
					// Included columns keep no direction; key columns record ascending or
					// descending from is_descending_key.
					if(included)
						i.IncludedColumns.Add(new Index.IncludedColumn{Column=c});
					else
						i.Columns
							.Add
							(
								new Index.IndexedColumn
								{
									Column=c,
									Direction = dr.G<bool>("is_descending_key").Value ? MisaZo.Enums.Direction.Descending : MisaZo.Enums.Direction.Ascending
								}
							);
				}



				dr.NextResult();
				while (dr.Read())
				{
					Table t = dict[dr.G<int>("parent_object_id").Value];
					t.Constraints
						.Add
						(
							new DefaultConstraint
							{
								Table = t,
								Id = dr.G<int>("object_id").Value,
								Name = dr.GC<string>("name"),
								Column = t.Columns.First(c => c.Id == dr.G<int>("parent_column_id").Value),
								Definition = dr.GC<string>("definition")
							}
						);
				}



				dr.NextResult();
				while (dr.Read())
				{
					Table t = dict[dr.G<int>("parent_object_id").Value];
					t.Constraints
						.Add
						(
							new CheckConstraint
							{
								Table = t,
								Id = dr.G<int>("object_id").Value,
								Name = dr.GC<string>("name"),
								CheckedWhenCreated = !dr.G<bool>("is_not_trusted").Value,
								Active = !dr.G<bool>("is_disabled").Value,
								Definition = dr.GC<string>("definition")
							}
						);
				}



				dr.NextResult();
				while (dr.Read())
				{
					Table t = dict[dr.G<int>("parent_object_id").Value];
					t.Constraints
						.Add
						(
							new ForeignKeyConstraint
							{
								Table = t,
								Id = dr.G<int>("object_id").Value,
								Name = dr.GC<string>("name"),
								CheckedWhenCreated = !dr.G<bool>("is_not_trusted").Value,
								Active = !dr.G<bool>("is_disabled").Value,
								DeleteAction = (ForeignKeyConstraint.ActionType)dr.G<int>("delete_referential_action").Value,
								UpdateAction = (ForeignKeyConstraint.ActionType)dr.G<int>("update_referential_action").Value,
								ReferencedTable = new Table
								{
									Id = dr.G<int>("referenced_object_id").Value,
									Name = dr.GC<string>("referenced_object_name"),
									Schema = new Schema
									{
										Id=dr.G<int>("referenced_object_schema_id").Value,
										Name = dr.GC<string>("referenced_object_schema_name"),
									}
								},
							}
						);
				}


				dr.NextResult();
				while (dr.Read())
				{
					Table t = dict[dr.G<int>("parent_object_id").Value];
					int foreignKeyId = dr.G<int>("constraint_object_id").Value;
					ForeignKeyConstraint c=t.Constraints.OfType<ForeignKeyConstraint>().First(f=>f.Id==foreignKeyId);
					Column parentColumn=t.Columns.First(col=>col.Id==dr.G<int>("parent_column_id").Value);
					Column referencedColumn=new Column
					{
						Table=c.ReferencedTable,
						Name=dr.GC<string>("referenced_column_name"),
						Id = dr.G<int>("referenced_column_id").Value
					};
					c.ColumnPairs.Add(new ForeignKeyConstraint.ColumnPair(parentColumn,referencedColumn));
				}



				dr.NextResult();
				while (dr.Read())
				{
					Table t = dict[dr.G<int>("referenced_object_id").Value];
					t.IncomingForeignKeys
						.Add
						(
							new ForeignKeyConstraint
							{
								Table = new Table
								{
									Id = dr.G<int>("parent_object_id").Value,
									Name = dr.GC<string>("parent_object_name"),
									Schema = new Schema
									{
										Id = dr.G<int>("parent_object_schema_id").Value,
										Name = dr.GC<string>("parent_object_schema_name"),
									}
								},
								Id = dr.G<int>("object_id").Value,
								Name = dr.GC<string>("name"),
								ReferencedTable = t,
							}
						);
				}


				dr.NextResult();
				while (dr.Read())
				{
					Table t = dict[dr.G<int>("referenced_object_id").Value];
					int foreignKeyId = dr.G<int>("constraint_object_id").Value;
					// The key is found among the incoming keys just added. The parent column is
					// built from the row's name and id, and the referenced column is taken from
					// this table's own Columns.
					ForeignKeyConstraint c = t.IncomingForeignKeys.First(f => f.Id == foreignKeyId);
					Column parentColumn = new Column
					{
						Table = c.Table,
						Name = dr.GC<string>("parent_column_name"),
						Id = dr.G<int>("parent_column_id").Value,
					};
					Column referencedColumn = t.Columns.First(col => col.Id == dr.G<int>("referenced_column_id").Value);
					c.ColumnPairs.Add(new ForeignKeyConstraint.ColumnPair(parentColumn,referencedColumn));
				}

			});

			// Returns the tables in the dictionary, each with whatever contents were loaded above.
			return dict.Values;
		}
	}
}
