using System.IO;
using System.Windows.Forms;
using System.Xml;
using MisaZo.Xml;

namespace MisaZo.Win.Helpers
{
	/// <summary> Puts objects on the clipboard and takes them back, as MisaZo XML text under a format name. </summary>
	public static class ClipboardHelper
	{
		/// <summary>
		/// The object is written as T, not as its run-time type, so GetData with the same T and
		/// format reads it back.
		/// </summary>
		public static void SetData<T>(string format, object data)
		{
			var text = new StringWriter();
			using (var writer = XmlWriter.Create(text))
				new XmlSerializer().Serialize(writer, data, typeof(T));
			Clipboard.SetData(format, text.ToString());
		}

		/// <summary> The object under the format, or the default when there is none. </summary>
		public static T GetData<T>(string format)
		{
			// Anything under the format that is not a string gives the default, as no entry at all
			// does.
			if (!(Clipboard.GetData(format) is string text))
				return default;
			using (var reader = XmlReader.Create(new StringReader(text)))
				return (T)new XmlDeserializer().Deserialize(reader, typeof(T));
		}
	}
}
