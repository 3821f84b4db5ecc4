namespace TELLAVEL.Databases.Service
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	/// <summary> Writes script text; "Append" starts a new line, "Write" goes on with the current one, "AppendRaw" adds text as it is. </summary>
	public interface IWriter
	{
		void Append(string text, IDictionary<string, object> parameters = null);

		void Write(string text, IDictionary<string, object> parameters = null);

		void AppendRaw(string text);
	}

	/// <summary>
	/// Writes into a <see cref="StringBuilder"/>, or through another writer (within its indentation).
	/// Text with parameters has its "{name}" placeholders replaced.
	/// </summary>
	public abstract class WriterBase : IWriter
	{
		/// <summary>
		/// Exactly one of _sb and _nestedWriter is set, depending on the constructor used.
		/// </summary>
		private readonly StringBuilder _sb;
		private readonly IWriter _nestedWriter;
		private int _indentation;

		protected WriterBase(StringBuilder sb)
		{
			_sb = sb ?? throw new ArgumentNullException(nameof(sb));
		}

		protected WriterBase(IWriter nestedWriter)
		{
			_nestedWriter = nestedWriter ?? throw new ArgumentNullException(nameof(nestedWriter));
		}

		public void Append(string text, IDictionary<string, object> parameters = null)
		{
			// A nested writer puts its own tabs in front again, so indentation adds up along the
			// chain. The newline goes before the text, so the output starts with a line break and
			// ends without one.
			text = new string('\t', _indentation) + Format(text, parameters);
			if (_nestedWriter != null)
				_nestedWriter.Append(text);
			else
				_sb.Append(Environment.NewLine).Append(text);
		}

		public void Write(string text, IDictionary<string, object> parameters = null)
		{
			// No indentation here: Write continues a line that already has it.
			if (_nestedWriter != null)
				_nestedWriter.Write(Format(text, parameters));
			else
				_sb.Append(Format(text, parameters));
		}

		public void AppendRaw(string text)
		{
			if (_nestedWriter != null)
				_nestedWriter.AppendRaw(text);
			else
				_sb.Append(text);
		}

		/// <summary> Writes what <paramref name="block"/> appends one level further in. </summary>
		public void Indent(Action block)
		{
			// finally restores the level even when block throws.
			_indentation++;
			try
			{
				block?.Invoke();
			}
			finally
			{
				_indentation--;
			}
		}

		/// <summary>
		/// Without parameters the text is not formatted, so braces in it stay as they are.
		/// </summary>
		private static string Format(string text, IDictionary<string, object> parameters) =>
			parameters == null ? text : text.Format(parameters);
	}
}
