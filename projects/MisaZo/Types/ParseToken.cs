namespace MisaZo.Types
{
	/// <summary> A token read by a parser: its kind and its text. </summary>
	public struct ParseToken<T> where T : struct
	{
		/// <summary>
		/// default(ParseToken&lt;T&gt;) has null Text, so its ToString returns null.
		/// </summary>
		public ParseToken(T type, string text)
		{
			Type = type;
			Text = text;
		}

		public T Type { get; }

		public string Text { get; }

		public override string ToString() => Text;
	}
}
