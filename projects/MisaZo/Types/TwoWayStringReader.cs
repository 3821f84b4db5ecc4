using System.IO;
using System.Reflection;

namespace MisaZo.Types
{
	/// <summary>
	/// A <see cref="StringReader"/> whose position can be set, so that tokenizers read it both ways
	/// (the position is the reader's own field: code that sets that field moves this reader too).
	/// </summary>
	public class TwoWayStringReader : StringReader
	{
		/// <summary>
		/// Reads StringReader's private _pos by reflection; where the runtime has no such field
		/// this is null and Position throws.
		/// </summary>
		private static readonly FieldInfo _posField = typeof(StringReader).GetField("_pos", BindingFlags.NonPublic | BindingFlags.Instance);
		private readonly string _s;

		public TwoWayStringReader(string s, int position = 0) : base(s)
		{
			_s = s;
			Position = position;
		}

		public int Position
		{
			get => (int)_posField.GetValue(this);
			set => _posField.SetValue(this, value);
		}

		public string Text => _s;
	}
}
