using System;
using System.Linq;
using System.Text.RegularExpressions;
using MisaZo.Enums;
using MisaZo.Types;

namespace MisaZo.FindReplace
{
	public enum FindReplaceMode
	{
		Text,
		Regex,
	}

	/// <summary> What FindReplaceForm edits: the text to find, its replacement and how to match. </summary>
	public class FindReplaceOptions
	{
		public string Find { get; set; } = "";

		public string Replace { get; set; } = "";

		public FindReplaceMode Mode { get; set; }

		public bool MatchCase { get; set; }
	}

	/// <summary> The text searched, and where its selection is. </summary>
	public interface IFindReplaceSource
	{
		string Text { get; set; }

		Range<int> Selection { get; }
	}

	/// <summary> The document being edited, through the editor's own getters and setter. </summary>
	public class CurrentDocumentSource : IFindReplaceSource
	{
		private readonly Func<string> _getText;
		private readonly Action<string> _setText;
		private readonly Func<Range<int>> _getSelection;

		public CurrentDocumentSource(Func<string> getText, Action<string> setText, Func<Range<int>> getSelection)
		{
			_getText = getText;
			_setText = setText;
			_getSelection = getSelection;
		}

		public string Text
		{
			get => _getText();
			set => _setText(value);
		}

		public Range<int> Selection => _getSelection();
	}

	/// <summary> Finds the options' text from the source's selection on, forward or backward, going round the text's end, and selects what it finds; replaces one match or all of them. </summary>
	public class FindReplaceOperation
	{
		private readonly FindReplaceOptions _options;
		private readonly IFindReplaceSource _source;
		private readonly Action<Range<int>> _select;

		public FindReplaceOperation(FindReplaceOptions options, IFindReplaceSource source, Action<Range<int>> select)
		{
			_options = options;
			_source = source;
			_select = select;
		}

		/// <summary>
		/// A new Regex on every read, so it follows the current options. Text mode escapes the find
		/// text so it matches literally; Multiline makes ^ and $ match at each line.
		/// </summary>
		private Regex Regex => new Regex(_options.Mode == FindReplaceMode.Regex ? _options.Find : Regex.Escape(_options.Find),
			RegexOptions.Multiline | (_options.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase));

		public bool Find(Direction direction)
		{
			if (string.IsNullOrEmpty(_options.Find))
				return false;
			var text = _source.Text;
			var selection = _source.Selection;
			// The selection may run either way, so its ends are ordered first.
			var start = Math.Min(selection.Start, selection.End);
			var end = Math.Max(selection.Start, selection.End);
			// Zero-length matches are dropped, so a pattern like a* cannot select an empty spot
			// and stay there.
			var matches = Regex.Matches(text).Cast<Match>().Where(m => m.Length != 0).ToList();
			// Backward takes the last match starting before the selection, forward the first
			// starting at or past its end; with none, it wraps round to the match at the text's
			// other end.
			var match = direction == Direction.Backward
				? matches.LastOrDefault(m => m.Index < start) ?? matches.LastOrDefault()
				: matches.FirstOrDefault(m => m.Index >= end) ?? matches.FirstOrDefault();
			if (match == null)
				return false;
			_select(new Range<int>(match.Index, match.Index + match.Length));
			return true;
		}

		/// <summary> Replaces the selection where it is a match, then finds the next one. </summary>
		public bool Replace()
		{
			var text = _source.Text;
			var selection = _source.Selection;
			var start = Math.Min(selection.Start, selection.End);
			var length = Math.Abs(selection.End - selection.Start);
			var match = Regex.Match(text, start);
			// Replaces only when a match starts at the selection and covers it exactly; otherwise
			// it just finds the next match.
			if (length != 0 && match.Success && match.Index == start && match.Length == length)
			{
				// Only Regex mode expands $1 and other substitutions in the replacement.
				var replacement = _options.Mode == FindReplaceMode.Regex ? match.Result(_options.Replace) : _options.Replace;
				_source.Text = text.Substring(0, start) + replacement + text.Substring(start + length);
				_select(new Range<int>(start + replacement.Length));
			}
			return Find(Direction.Forward);
		}

		/// <summary> Replaces every match; false when there is none. </summary>
		public bool ReplaceAll()
		{
			if (string.IsNullOrEmpty(_options.Find))
				return false;
			var text = _source.Text;
			var regex = Regex;
			if (!regex.IsMatch(text))
				return false;
			// Text mode doubles each $ so Regex.Replace inserts the replacement as typed.
			_source.Text = _options.Mode == FindReplaceMode.Regex ? regex.Replace(text, _options.Replace) : regex.Replace(text, _options.Replace.Replace("$", "$$"));
			return true;
		}
	}
}
