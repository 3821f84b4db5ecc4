namespace TELLAVEL.Databases.DTOs
{
	using MisaZo.Types.Expression;

	/// <summary> One "column = expression" of an UPDATE. </summary>
	public class UpdateColumn
	{
		/// <summary>
		/// No checks are made: a null name or expression is stored as given.
		/// </summary>
		public UpdateColumn(string columnName, IExpression<object> expression)
		{
			ColumnName = columnName;
			Expression = expression;
		}

		public string ColumnName { get; set; }

		public IExpression<object> Expression { get; set; }
	}
}
