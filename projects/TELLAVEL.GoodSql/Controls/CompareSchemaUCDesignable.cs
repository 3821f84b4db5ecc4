using MisaZo.Interfaces;
using MisaZo.Xml;

namespace TELLAVEL.GoodSql.Controls
{
	/// <summary> What a schema comparison tab edits and keeps in its file. </summary>
	public class CompareSchemaUCState : ICloneable<CompareSchemaUCState>
	{
		/// <summary>
		/// A new state starts with an empty comparison.
		/// </summary>
		public Objects.Compare Compare { get; set; } = new Objects.Compare();

		/// <summary> A copy through the XML the file is written in. </summary>
		public CompareSchemaUCState Clone()
		{
			// The copy takes a round trip through the same XML as the file. It holds only what the
			// file would keep and shares no references with the original.
			var writer = new System.IO.StringWriter();
			using (var xml = System.Xml.XmlWriter.Create(writer))
				new XmlSerializer().Serialize(xml, Compare, typeof(Objects.Compare));
			using (var xml = System.Xml.XmlReader.Create(new System.IO.StringReader(writer.ToString())))
				return new CompareSchemaUCState { Compare = (Objects.Compare)new XmlDeserializer().Deserialize(xml, typeof(Objects.Compare)) };
		}
	}

	/// <summary> The base of CompareSchemaUC that the designer can open: a tab whose comparison is a file, like a query. </summary>
	public class CompareSchemaUCDesignable : FileObjectUserControlBase<CompareSchemaUCState>
	{
	}
}
