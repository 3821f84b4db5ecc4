/*
 * Declares the statement-level T-SQL writer on top of IWriter. Each method writes one statement or
 * block from table, query and expression objects, and the block methods take callbacks that write
 * the statements inside them.
 */
namespace TELLAVEL.Databases.Interfaces
{
	using System;
	using System.Collections.Generic;
	using TELLAVEL.Databases.DTOs;
	using TELLAVEL.Databases.Objects;
	using TELLAVEL.Databases.Service;
	using MisaZo.Types.Expression;
	using Expressions = TELLAVEL.Databases.Objects.Expression;

	/// <summary> Writes T-SQL statements from the expression tree. </summary>
	public interface ICodeWriter : IWriter
	{
		void TransactedTryCatch(Action tryBlock, bool ensureThrow = false);

		void Select(Expressions.Query query);

		void Insert(
			Table table,
			IEnumerable<string> columns,
			OutputClause outputClause = null,
			IEnumerable<IEnumerable<IExpression<object>>> values = null);

		void Update(
			Expressions.AliasedItem table,
			IEnumerable<UpdateColumn> columns,
			IEnumerable<JoinedTable> joinedTables = null,
			IExpression<bool> where = null,
			IEnumerable<Expressions.QueryBase.CTE> ctes = null);

		/// <summary>
		/// thenBlock and elseBlock are callbacks that write each branch's statements.
		/// </summary>
		void If(IExpression<bool> condition, Action thenBlock, Action elseBlock);
	}
}
