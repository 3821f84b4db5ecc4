/*
 * Shows multi-line text kept as one StringBuilder per line, with mouse selection, Ctrl+C copy and
 * Ctrl+A select-all. Text comes in through InsertText, AppendText or the Value setter, which break
 * it into lines at '\n'; changes run through an EventJoiner whose callback recomputes scroll
 * ranges and repaints. Scroll bar values are hundredths of a pixel, and pixel positions map to
 * line and character indexes through one per-letter size measured from the font, which fits a
 * fixed-width font. Painting goes to an off-screen bitmap, and the whole text or the selection is
 * read back through a character enumerator that puts ValueNewLine between lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MisaZo.Types;

namespace MisaZo.Win.Forms.Controls
{
	#region --- TextArea ---

	/// <summary>
	/// A text area control which allows for arbitrary text, selection, and copying.
	/// </summary>
	public class TextArea : Control
	{
		public IList<StringBuilder> Lines
		{
			get { return _lines; }
		}
		/// <summary>
		/// Reading yields all lines joined by ValueNewLine with no trailing separator; assigning
		/// clears the text and appends the characters, so '\r' is dropped and each '\n' starts a
		/// new line.
		/// </summary>
		public IEnumerable<char> Value
		{
			get { return new CharEnumerable(this.Lines, this.ValueNewLine, null); }
			set { this.Clear(); this.AppendText(value); }
		}
		[DefaultValue("\r\n")]
		public string ValueNewLine { get; set; }

		public Color SelectionForeColor { get; set; }
		public Color SelectionBackColor { get; set; }

		public IEnumerable<char> SelectionText
		{
			get { return new CharEnumerable(this.Lines, this.ValueNewLine, this.UndirectedSelection); }
			set { }
		}
		/// <summary>
		/// Orders the two points so Start comes first in the text; a drag from (4,2) up to (1,7)
		/// reads as (1,7)-(4,2), the order that painting and copying step through.
		/// </summary>
		public Range<SelectionPoint> UndirectedSelection
		{
			get
			{
				if (_selection.Start.Line < _selection.End.Line || (_selection.Start.Line == _selection.End.Line && _selection.Start.Character <= _selection.End.Character))
					return _selection;
				else
					return new Range<SelectionPoint>(_selection.End, _selection.Start);
			}
		}

		private bool _initLayoutDone = false;
		private Bitmap _b = new Bitmap(2000, 2000);
		/// <summary>
		/// Per-letter width and line height in pixels; every coordinate conversion divides by
		/// these, and they stay zero until InitLayout measures them.
		/// </summary>
		private SizeF _averageLetterSize;
		/// <summary>
		/// Holds the fixed extra width MeasureString adds to any string; OnPaint subtracts it from
		/// each measured part.
		/// </summary>
		private float _whitespaceWidth;

		private readonly EventJoiner _ejUpdateDisplay;
		private readonly ScrollBar _sbHorizontal = new HScrollBar();
		private readonly ScrollBar _sbVertical = new VScrollBar();
		private readonly ObservableList<StringBuilder> _lines;
		/// <summary>
		/// Start is the anchor where the mouse went down and End follows the pointer, so End may
		/// come before Start.
		/// </summary>
		private Range<SelectionPoint> _selection;
		private bool _mouseDown;

		public TextArea()
		{
			_lines = new ObservableList<StringBuilder>();
			_lines.Add(new StringBuilder());
			_lines.ItemAdded += _lines_ItemAdded;
			_lines.ItemRemoved += _lines_ItemRemoved;

			this.ValueNewLine = "\r\n";
			this.BackColor = Color.White;
			this.SelectionForeColor = Color.Black;
			this.SelectionBackColor = Color.FromArgb(128, 128, 255);
			this.Font = new Font("Courier New", 10);
			this.Cursor = Cursors.IBeam;

			// UpdateDisplay raises this joiner, and PerformUpdate and Clear wrap their changes in
			// it; its callback resizes the scroll range and repaints.
			_ejUpdateDisplay = new EventJoiner(UpdateDisplay_Do);

			InitScrollBar(_sbHorizontal);
			InitScrollBar(_sbVertical);
			_sbHorizontal.Scroll += new ScrollEventHandler(_sbHorizontal_Scroll);
			_sbVertical.Scroll += new ScrollEventHandler(_sbVertical_Scroll);
			_selection = new Range<SelectionPoint>(new SelectionPoint(0, 0));

			base.SetStyle(ControlStyles.UserMouse, true);
		}

		private int VerticalScrollPosition
		{ get { return Math.Max(_sbVertical.Value, 0); } }

		private void UpdateAverageLetterSize()
		{
			using (Graphics gfx = Graphics.FromHwnd(this.Handle))
			{
				SizeF lszFrame = gfx.MeasureString("ABCDEFGHIJKLMNOPQRSTUVWXYZ", this.Font);
				SizeF lszHalfFrame = gfx.MeasureString("ABCDEFGHIJKLM", this.Font);
				// Both measurements carry the same padding, so their difference over 13 is one
				// letter's width, and twice the half minus the whole is the padding; e.g. widths
				// 210 and 110 give a letter width of 100 / 13 ≈ 7.7 and padding 10.
				_averageLetterSize = new SizeF((lszFrame.Width - lszHalfFrame.Width) / 13, lszFrame.Height);
				_whitespaceWidth = lszHalfFrame.Width * 2 - lszFrame.Width;
			}
		}
		private void UpdateScrollChanges()
		{
			// One small step scrolls one letter or one line, and one large step a full control
			// width or height, all in hundredths of a pixel.
			_sbHorizontal.SmallChange = (int)(_averageLetterSize.Width * 100);
			_sbHorizontal.LargeChange = this.Width * 100;
			_sbVertical.SmallChange = (int)(_averageLetterSize.Height * 100);
			_sbVertical.LargeChange = this.Height * 100;
		}
		private void UpdateScrollMaximums()
		{
			// The horizontal range spans the longest line plus five letters; the vertical range
			// spans all lines but three plus one control height, e.g. 10 lines of 15 px in a 300
			// px control give (15 × 7 + 300) × 100 = 40500. Max needs at least one line.
			_sbHorizontal.Maximum = (int)((this.Lines.Max(sb => sb.Length) + 5) * _averageLetterSize.Width * 100);
			_sbVertical.Maximum = (int)((_averageLetterSize.Height * (this.Lines.Count - 3) + this.Height) * 100);
		}
		private void UpdateDisplay_Do()
		{
			UpdateScrollMaximums();
			this.Invalidate();
		}

		private int GetLineNumberFromMouseCoords(Point point)
		{
			int o = (int)Math.Floor((point.Y * 100 + this.VerticalScrollPosition) / _averageLetterSize.Height / 100);
			o = Math.Max(0, Math.Min(o, this.Lines.Count - 1));
			return o;
		}
		private int GetCharacterIndexFromMouseCoords(Point point, int? lineIndex = null)
		{
			int o = (int)Math.Floor((point.X * 100 + _sbHorizontal.Value) / _averageLetterSize.Width / 100);
			var lineLength = this.Lines[lineIndex ?? GetLineNumberFromMouseCoords(point)];
			// Clamped to the line's length, so a click past a line's end lands after its last
			// character.
			o = Math.Max(0, Math.Min(o, lineLength.Length));
			return o;
		}

		private SelectionPoint GetSelectionPointFromMouseCoords(Point point)
		{
			int iLine = GetLineNumberFromMouseCoords(point);
			int iChar = GetCharacterIndexFromMouseCoords(point, iLine);
			return new SelectionPoint { Line = iLine, Character = iChar };
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			// The metrics are zero before InitLayout, so scroll steps and ranges are only
			// recomputed after it; the bars are repositioned every time.
			if (_initLayoutDone)
			{
				UpdateScrollChanges();
				UpdateScrollMaximums();
			}

			_sbHorizontal.Location = new Point(0, this.Height - _sbHorizontal.Height);
			_sbHorizontal.Width = this.Width - _sbVertical.Width - 20;
			_sbVertical.Location = new Point(this.Width - _sbVertical.Width, 0);
			_sbVertical.Height = this.Height - _sbHorizontal.Height - 20;
		}
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);

			if (_initLayoutDone)
			{
				UpdateAverageLetterSize();
				UpdateScrollChanges();
			}
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			using (Graphics gfx = Graphics.FromImage(_b))
			{
				gfx.Clip = new Region(new Rectangle(new Point(), this.Size));

				SolidBrush brDraw = new SolidBrush(this.ForeColor);
				SolidBrush brErase = new SolidBrush(this.BackColor);
				SolidBrush brDrawSelect = new SolidBrush(this.SelectionForeColor);
				SolidBrush brEraseSelect = new SolidBrush(this.SelectionBackColor);

				int vscroll = this.VerticalScrollPosition;
				// For display performance, detect visible lines:
				int iStart = Math.Max(0, (int)(vscroll / 100 / _averageLetterSize.Height));
				int iEnd = Math.Min(this.Lines.Count, (int)Math.Round((vscroll + (this.Height * 100)) / _averageLetterSize.Height / 100));

				var undirectedSelection = this.UndirectedSelection;
				for (int i = iStart; i < iEnd; ++i)
				{
					var line = this.Lines[i];
					string sLine = line.ToString();
					float pos_y = i * _averageLetterSize.Height - Math.Max(vscroll, 0) / 100f;

					if (i > undirectedSelection.Start.Line && i < undirectedSelection.End.Line)
					{
						gfx.FillRectangle(brEraseSelect, new RectangleF(0, pos_y, this.Width, _averageLetterSize.Height));
						gfx.DrawString(sLine, this.Font, brDrawSelect, new PointF(-_sbHorizontal.Value / 100f, pos_y));
					}
					else if (i == undirectedSelection.Start.Line || i == undirectedSelection.End.Line)
					{
						// Cuts the line into text before, inside and after the selection; on a
						// line that is only the start line the selected part runs to the line end,
						// and on a line that is only the end line there is no before part. E.g.
						// "abcdefghij" selected from character 3 to 7 gives "abc", "defg" and
						// "hij".
						string sPart1 = sLine.Substring(0, i == undirectedSelection.Start.Line ? undirectedSelection.Start.Character : 0);
						string sPart2 = sLine.Substring(i == undirectedSelection.Start.Line ? undirectedSelection.Start.Character : 0, (i == undirectedSelection.End.Line ? undirectedSelection.End.Character : sLine.Length) - (i == undirectedSelection.Start.Line ? undirectedSelection.Start.Character : 0));
						string sPart3 = sLine.Substring(i == undirectedSelection.End.Line ? undirectedSelection.End.Character : sLine.Length);

						// Measured with trailing spaces counted and the padding removed, so each
						// part begins where the previous one ends.
						var size1 = gfx.MeasureString(sPart1, this.Font, 10000, new StringFormat(StringFormatFlags.MeasureTrailingSpaces)); if (sPart1.Length > 0) size1 = new SizeF(size1.Width - _whitespaceWidth, size1.Height);
						var size2 = gfx.MeasureString(sPart2, this.Font, 10000, new StringFormat(StringFormatFlags.MeasureTrailingSpaces)); if (sPart2.Length > 0) size2 = new SizeF(size2.Width - _whitespaceWidth, size2.Height);
						var size3 = gfx.MeasureString(sPart3, this.Font, 10000, new StringFormat(StringFormatFlags.MeasureTrailingSpaces)); if (sPart3.Length > 0) size3 = new SizeF(size3.Width - _whitespaceWidth, size3.Height);

						// Each part gets its background fill first, then its text at the running x
						// offset.
						gfx.FillRectangle(brErase, new RectangleF(2 - _sbHorizontal.Value / 100f, pos_y, size1.Width, _averageLetterSize.Height));
						gfx.DrawString(sPart1, this.Font, brDrawSelect, new PointF(-_sbHorizontal.Value / 100f, pos_y));

						gfx.FillRectangle(brEraseSelect, new RectangleF(size1.Width + 2 - _sbHorizontal.Value / 100f, pos_y, size2.Width, _averageLetterSize.Height));
						gfx.DrawString(sPart2, this.Font, brDrawSelect, new PointF(size1.Width - _sbHorizontal.Value / 100f, pos_y));

						gfx.FillRectangle(brErase, new RectangleF(size1.Width + size2.Width + 2 - _sbHorizontal.Value / 100f, pos_y, this.Width + _sbHorizontal.Value / 100f, _averageLetterSize.Height)); // to the control's right edge
						gfx.DrawString(sPart3, this.Font, brDraw, new PointF(size1.Width + size2.Width - _sbHorizontal.Value / 100f, pos_y));
					}
					else
					{
						gfx.FillRectangle(brErase, new RectangleF(0, pos_y, this.Width, _averageLetterSize.Height));
						gfx.DrawString(sLine, this.Font, brDraw, new PointF(-_sbHorizontal.Value / 100f, pos_y));
					}
				}

				if (iEnd * _averageLetterSize.Height * 100 - vscroll < this.Height * 100)
				{
					// Erase where there is no text remaining under the last line:
					gfx.FillRectangle(brErase, new RectangleF(0, iEnd * _averageLetterSize.Height - vscroll / 100f, this.Width, this.Height - (iEnd * _averageLetterSize.Height - vscroll / 100f)));
				}
			}
			e.Graphics.DrawImage(_b, new Point(0, 0));
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			_selection = new Range<SelectionPoint>(GetSelectionPointFromMouseCoords(e.Location));
			_mouseDown = true;
			this.Invalidate();
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (_mouseDown)
			{
				// Keeps the anchor and moves only End, so dragging back past the anchor reverses
				// the direction.
				_selection = new Range<SelectionPoint>(_selection.Start, GetSelectionPointFromMouseCoords(e.Location));
				this.Invalidate();
			}
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			_mouseDown = false;
		}
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			switch (e.KeyCode)
			{
				case Keys.C:
					if (e.Control)
						Copy();
					break;
				case Keys.A:
					if (e.Control)
						SelectAll();
					break;
			}
		}

		public void SelectAll()
		{
			_selection = new Range<SelectionPoint>(new SelectionPoint(0, 0), new SelectionPoint(_lines.Count - 1, _lines[_lines.Count - 1].Length));
			Invalidate();
		}

		private void _sbVertical_Scroll(object sender, ScrollEventArgs e)
		{
			this.Invalidate();
		}
		private void _sbHorizontal_Scroll(object sender, ScrollEventArgs e)
		{
			this.Invalidate();
		}

		private void _lines_ItemAdded(object sender, ObservableList<StringBuilder>.ItemEventArgs e)
		{
			this.UpdateDisplay();
		}
		private void _lines_ItemRemoved(object sender, ObservableList<StringBuilder>.ItemEventArgs e)
		{
			this.UpdateDisplay();
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
		}
		protected override void InitLayout()
		{
			base.InitLayout();

			_sbHorizontal.Location = new Point(0, this.Height - _sbHorizontal.Height);
			_sbHorizontal.Width = this.Width - _sbVertical.Width - 20;
			_sbVertical.Location = new Point(this.Width - _sbVertical.Width, 0);
			_sbVertical.Height = this.Height - _sbHorizontal.Height - 20;
			// Set before measuring so that later size and font changes recompute the metrics; the
			// first measurement happens here.
			_initLayoutDone = true;

			UpdateAverageLetterSize();
			UpdateScrollChanges();
		}

		private void InitScrollBar(ScrollBar scrollBar)
		{
			scrollBar.Enabled = true;
			scrollBar.Visible = true;
			scrollBar.SmallChange = 1;
			scrollBar.Minimum = 0;
			scrollBar.Maximum = int.MaxValue;
			scrollBar.Value = 0;
			scrollBar.Cursor = Cursors.Default;
			base.Controls.Add(scrollBar);
		}

		public void UpdateDisplay()
		{
			_ejUpdateDisplay.Raise();
		}
		public void Clear()
		{
			// Leaves one blank line and the selection at (0,0), the same state as a new control;
			// unlike PerformUpdate, this passes suppress: true to the joiner.
			_ejUpdateDisplay.Update(() =>
			{
				_lines.Clear();
				_lines.Add(new StringBuilder());
				_selection = new Range<SelectionPoint>(new SelectionPoint(0, 0), new SelectionPoint(0, 0));
			}, suppress: true);
		}
		public void AppendText(IEnumerable<char> text)
		{
			this.InsertText(_lines.Count - 1, _lines[_lines.Count - 1].Length, text);
		}
		public void InsertText(int lineIndex, int characterIndex, IEnumerable<char> text)
		{
			PerformUpdate(() =>
			{
				int iLine = lineIndex;
				foreach (var sc in text)
				{
					// '\r' is skipped, and '\n' splits the line at the insert point and moves its
					// tail to a new line below; e.g. "X\nY" inserted at index 2 of "hello" gives
					// "heX" and "Yllo".
					switch (sc)
					{
						case '\r':
							break;
						case '\n':
							string rest = this.Lines[iLine].ToString(characterIndex, this.Lines[iLine].Length - characterIndex);
							this.Lines[iLine].Remove(characterIndex, this.Lines[iLine].Length - characterIndex);
							this.Lines.Insert(iLine + 1, new StringBuilder(rest));
							iLine++;
							characterIndex = 0;
							break;
						default:
							this.Lines[iLine].Insert(characterIndex, sc);
							characterIndex++;
							break;
					}
				}
				this.UpdateDisplay();
			});
		}
		public void PerformUpdate(Action action)
		{
			// Control drawing of this TextArea while updating: drawn once, when done.
			_ejUpdateDisplay.Update(action);
		}

		public void Copy()
		{
			// GetString gathers the selected characters, with ValueNewLine between lines, into the
			// clipboard text.
			string txt = this.SelectionText.GetString();
			System.Windows.Forms.Clipboard.SetText(txt);
		}

		public struct SelectionPoint
		{
			public int Line;
			public int Character;

			public SelectionPoint(int line, int character)
			{
				this.Line = line;
				this.Character = character;
			}

			public override string ToString()
			{
				return "L=" + this.Line + ", C=" + this.Character;
			}
		}
		private class CharEnumerable : IEnumerable<char>
		{
			private readonly IEnumerable<StringBuilder> _lines;
			private readonly string _newline;
			private readonly Range<SelectionPoint>? _range;

			public CharEnumerable(IEnumerable<StringBuilder> lines, string newline, Range<SelectionPoint>? range)
			{
				_lines = lines;
				_newline = newline;
				_range = range;
			}
			public IEnumerator<char> GetEnumerator()
			{
				return new CharEnumerator(_lines.GetEnumerator(), _newline, _range);
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return this.GetEnumerator();
			}
		}
		private class CharEnumerator : IEnumerator<char>
		{
			private readonly IEnumerator<StringBuilder> _lineEnumerator;
			private readonly string _newline;
			private readonly Range<SelectionPoint>? _range;

			/// <summary>
			/// Line being read; null between lines, which makes MoveNext fetch the next one.
			/// </summary>
			private StringBuilder _current;
			/// <summary>
			/// Index of the last character returned from _current; starts one before the first
			/// character to return.
			/// </summary>
			private int _iCharacter;
			private int _iLine;
			/// <summary>
			/// Position in _newline while a separator is being returned; null otherwise, and
			/// Current then reads from _current.
			/// </summary>
			private int? _iNewline = null;

			public CharEnumerator(IEnumerator<StringBuilder> lineEnumerator, string newline, Range<SelectionPoint>? range)
			{
				_lineEnumerator = lineEnumerator;
				_newline = newline;
				_range = range;

				Reset();
			}

			public char Current
			{
				get
				{
					if (_iNewline.HasValue) return _newline[_iNewline.Value];
					return _current[_iCharacter];
				}
			}
			public void Dispose()
			{
				_lineEnumerator.Dispose();
			}
			object System.Collections.IEnumerator.Current
			{
				get { return this.Current; }
			}

			/// <summary>
			/// Finishes a pending separator first, then steps through the current line. At a line's
			/// end it queues the separator unless the range ends on that line or, without a range,
			/// no line follows, so nothing trails the text. E.g. lines "abcd", "efgh", "ijkl" with
			/// range (1,2)-(2,1) yield "gh", the separator, then "i".
			/// </summary>
			public bool MoveNext()
			{
				if (_iNewline.HasValue)
				{
					if (_iNewline.Value < _newline.Length - 1)
					{
						_iNewline = _iNewline + 1;
						return true;
					}
					else
						_iNewline = null;
				}
				if (_current == null)
				{
					// With a range, no line after the end line is fetched; the start line begins
					// at the start character and other lines at their first.
					if ((_range == null || _iLine < _range.Value.End.Line) && _lineEnumerator.MoveNext())
					{
						_current = _lineEnumerator.Current;
						_iLine++;
						if (_range != null && _iLine == _range.Value.Start.Line)
							_iCharacter = _range.Value.Start.Character - 1;
						else
							_iCharacter = -1;
					}
					else
					{
						_iNewline = null;
						return false;
					}
				}
				// Stops at the end character on the range's end line, and at the line length
				// otherwise; an empty line goes straight to the end-of-line step.
				if (_iCharacter < (_range != null && _iLine == _range.Value.End.Line ? _range.Value.End.Character : _current.Length) - 1)
				{
					this._iCharacter++;
					return true;
				}
				else
				{
					_current = null;
					if (_range != null && _iLine == _range.Value.End.Line)
						return false;
					if (_range == null)
					{
						if (!_lineEnumerator.MoveNext())
							return false;
						_current = _lineEnumerator.Current;
						_iLine++;
						_iCharacter = -1;
					}
					_iNewline = 0;
					return true;
				}
			}

			/// <summary>
			/// With a range, Repeat is given the start line and a step that advances the line
			/// enumerator, and _iLine is set one below the start line so that the next line fetched
			/// counts as the start.
			/// </summary>
			public void Reset()
			{
				this._current = null;
				_lineEnumerator.Reset();

				if (_range != null)
				{
					_range.Value.Start.Line.Repeat(() =>
					{
						_lineEnumerator.MoveNext();
					});
					_iLine = _range.Value.Start.Line - 1;
				}
			}
		}
	}

	#endregion
}
