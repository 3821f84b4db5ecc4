/*
 * Holds a query control's state, a single Text string, and declares a control deriving from
 * FileObjectUserControlBase typed with that state.
 */
using TELLAVEL.GoodSql.Data;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.GoodSql.Objects;
using TELLAVEL.GoodSql.Win.Forms;
using TELLAVEL.GoodSql.Win.Forms.Controls;
using MisaZo;
using MisaZo.Interfaces;
using MisaZo.Types;
using MisaZo.Win.Forms.Forms;

namespace TELLAVEL.GoodSql.Controls;

public class QueryUCState : ICloneable<QueryUCState>
{
	public QueryUCState()
	{
		Text = "";
	}

	public string Text { get; set; }

	/// <summary>
	/// The shallow copy is independent because Text is an immutable string.
	/// </summary>
	public QueryUCState Clone() => (QueryUCState) MemberwiseClone();
}

public class QueryUCShim : FileObjectUserControlBase<QueryUCState>
{
	public QueryUCShim()
	{

	}
}
