namespace TELLAVEL.Databases.Service
{
	using System.Text;
	using TELLAVEL.GoodSql.Data.Interfaces;

	/// <summary> Writer handed out for view scripts. </summary>
	public class ViewWriter : WriterBase, IViewWriter
	{
		/// <summary>
		/// Writes straight into sb; every Append starts a new line.
		/// </summary>
		public ViewWriter(StringBuilder sb) : base(sb)
		{
		}

		/// <summary>
		/// Writes through nestedWriter, so lines also get that writer's indentation.
		/// </summary>
		public ViewWriter(IWriter nestedWriter) : base(nestedWriter)
		{
		}
	}

	/// <summary> Writer handed out for trigger scripts. </summary>
	public class TriggerWriter : WriterBase, ITriggerWriter
	{
		public TriggerWriter(StringBuilder sb) : base(sb)
		{
		}

		public TriggerWriter(IWriter nestedWriter) : base(nestedWriter)
		{
		}
	}
}
