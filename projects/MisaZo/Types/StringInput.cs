/*
 * Lets callers read the length, the characters and the text of either a string or a StringBuilder
 * through one value type.
 */
using System.Text;

namespace MisaZo.Types
{
	/// <summary> Read access to the characters of either a string or a StringBuilder. </summary>
	public readonly struct StringInput
	{
		private readonly string _string;
		private readonly StringBuilder _stringBuilder;

		public StringInput(string str) { _string = str; _stringBuilder = null; }
		public StringInput(StringBuilder stringBuilder) { _string = null; _stringBuilder = stringBuilder; }

		public static implicit operator StringInput(string str) => new StringInput(str);
		public static implicit operator StringInput(StringBuilder stringBuilder) => new StringInput(stringBuilder);

		/// <summary>
		/// A default instance has both fields null, so Length, the indexer and ToString throw.
		/// </summary>
		public int Length => _string?.Length ?? _stringBuilder.Length;
		public char this[int index] => _string != null ? _string[index] : _stringBuilder[index];

		public override string ToString() => _string ?? _stringBuilder.ToString();
	}
}
