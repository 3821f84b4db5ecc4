/*
 * Turns a RichTextBox into a code editor with line numbers in a left margin, indentation and line
 * commands, and an autocomplete drop-down. Key presses go through ProcessCmdKey: first to the open
 * autocomplete list, then to the go-to-line box, then to a KeyboardProcessor that maps keys to
 * CodeCommand values and dispatches each one to a ProcessCommand_ method. Two static background
 * workers are shared by every instance. The autocomplete worker takes a snapshot of text and
 * caret, asks the subclass's CheckAutoComplete for choices, and posts the list back to the UI
 * thread only if nothing has changed since. The paint worker draws line numbers into a bitmap and
 * copies it onto the strip that WM_NCCALCSIZE reserves in the window frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using MisaZo.Enums;
using MisaZo.Events;
using MisaZo.Helpers;
using MisaZo.Interfaces;
using MisaZo.Types;
using MisaZo.Win.Forms.Enums;
using MisaZo.Win.Helpers;
using WinApi.Enums;
using WinApi.Types;
using Rect = WinApi.Types.RECT;

namespace MisaZo.Win.Forms.Controls
{
    public abstract class CodeRichTextBoxBase : RichTextBoxEx
    {
        /// <summary>
        /// Snapshot handed from the UI thread to the autocomplete worker, so the worker never reads
        /// the live control while it computes.
        /// </summary>
        class AutoCompleteContext
        {
            public CodeRichTextBoxBase TextBox;
            public string Text;

            /// <summary>
            /// Range passed to CheckAutoComplete: from the start of the word being completed to the
            /// caret, or the just-typed character when the list is closed.
            /// </summary>
            public Range<int> Selection;

            /// <summary>
            /// Directed selection at trigger time; a result is shown only if the control's
            /// selection still equals it.
            /// </summary>
            public Range<int> LatestSelection;


            public Keys KeyCode;
            public Keys Modifiers;
            public char KeyChar;
            /// <summary>
            /// True for an explicit request (Ctrl+Space), which skips the IsAutoCompleteKey filter
            /// in the worker.
            /// </summary>
            public bool UserRequest;
        }

        public class AutoCompleteChoice
        {
            public AutoCompleteChoice()
            {
            }

            public AutoCompleteChoice(string text, string imageKey)
            {
                Text = text;
                ImageKey = imageKey;
            }

            public string ImageKey { get; set; }

            public string Text { get; set; }

            public override string ToString()
            {
                return $"{ImageKey}: {Text}";
            }

            /// <summary>
            /// Choices are equal when their Text matches; ImageKey is ignored, and a null Text
            /// hashes like an empty one.
            /// </summary>
            public override bool Equals(object obj)
            {
                return Equals(obj as AutoCompleteChoice);
            }

            public virtual bool Equals(AutoCompleteChoice obj)
            {
                return obj != null &&
                       Text == obj.Text;
            }

            public override int GetHashCode()
            {
                return (Text ?? "").GetHashCode();
            }
        }

        public class AutoCompleteResult
        {
            public AutoCompleteChoice[] Choices { get; set; }

            public string ToolTip { get; set; }

            /// <summary>
            /// Optional part of ToolTip to show in bold; null means none.
            /// </summary>
            public Range<int>? ToolTipBold { get; set; }

            /// <summary>
            /// Optional second, slower pass. The worker runs it after posting the fast choices and
            /// shows the two lists concatenated.
            /// </summary>
            public Func<AutoCompleteResult> Slow { get; set; }
        }

        /// <summary>
        /// Registered instances share one worker; the UI thread hands it contexts through
        /// SetContext and two AutoResetEvents.
        /// </summary>
        class AutoCompleteWorker : RefCounterWorkerBase<CodeRichTextBoxBase>
        {
            /// <summary>
            /// Written by SetContext on the UI thread and taken by Action on the worker thread.
            /// </summary>
            private AutoCompleteContext _newContext;
            /// <summary>
            /// Non-null only while Action is working on a context; the posted UI callback uses this
            /// to tell whether the worker has finished.
            /// </summary>
            private AutoCompleteContext _currentContext;
            private readonly AutoResetEvent _aevContextChanged = new AutoResetEvent(false);
            private readonly AutoResetEvent _aevContextChangeResponse = new AutoResetEvent(false);

            public AutoCompleteWorker() : base()
            {
            }


            /// <summary>
            /// Publishes the newest context and waits at most 1 ms for Action to acknowledge it. If
            /// the worker is busy inside CheckAutoComplete or Slow and gives no answer, its Thread
            /// is aborted so the stale computation is dropped. IsAbortIgnored then clears the
            /// current context.
            /// </summary>
            public void SetContext(AutoCompleteContext context)
            {
                _newContext = context;
                _aevContextChanged.Set();
                if (!_aevContextChangeResponse.WaitOne(1))
                    Thread.Abort();
            }

            protected override TimeSpan IdleCycleDelay => new TimeSpan(0);

            protected override bool Action()
            {
                try
                {
                    // Waits up to 10 ms for a new context; returning false signals an idle cycle.
                    if (_aevContextChanged.WaitOne(10))
                    {
                        // Acknowledges at once, before any long work, so SetContext's 1 ms wait
                        // normally succeeds.
                        _aevContextChangeResponse.Set();

                        _currentContext = _newContext;
                        _newContext = null;
                        // Key-driven triggers are filtered by IsAutoCompleteKey on the worker
                        // thread; user requests always proceed.
                        if (_currentContext.UserRequest ||
                            _currentContext.TextBox.IsAutoCompleteKey(_currentContext.KeyCode, _currentContext.Modifiers, _currentContext.KeyChar))
                        {
                            AutoCompleteResult result = _currentContext.TextBox.CheckAutoComplete(_currentContext.Text, _currentContext.KeyCode, _currentContext.Modifiers, _currentContext.KeyChar, _currentContext.Selection);
                            if (result?.Choices != null)
                            {
                                // Show returns true when a newer context has already arrived, and
                                // the slow pass is then skipped.
                                if (Show(result)) return true;
                                if (result.Slow != null)
                                {
                                    AutoCompleteResult slowReuslt = result.Slow();
                                    // Fast and slow choices are concatenated; the slow pass's
                                    // tooltip and bold range win, with the fast pass's as
                                    // fallback.
                                    var choices = result.Choices.Concat(slowReuslt.Choices).ToArray();
                                    AutoCompleteResult newResult = new AutoCompleteResult
                                    {
                                        Choices = choices,
                                        ToolTip = slowReuslt.ToolTip ?? result.ToolTip,
                                        ToolTipBold = slowReuslt.ToolTipBold ?? result.ToolTipBold,
                                    };
                                    Show(newResult);
                                }
                            }
                        }

                        return true;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    // Clears the current context on success and on failure, so posted UI callbacks
                    // can show their result.
                    _currentContext = null;
                }
            }


            /// <summary>
            /// Returns true without posting anything when another context is waiting. Because
            /// WaitOne(0) consumes the signal, it is set again so the next Action cycle still picks
            /// that context up.
            /// </summary>
            private bool Show(AutoCompleteResult result)
            {
                if (_aevContextChanged.WaitOne(0))
                {
                    _aevContextChanged.Set();
                    return true;
                }
                else
                {
                    string text = _currentContext.Text;
                    Range<int> selection = _currentContext.LatestSelection;
                    CodeRichTextBoxBase textBox = _currentContext.TextBox;
                    _currentContext.TextBox.BeginInvoke(new Action(() =>
                    {
                        Thread.Sleep(1);
                        // Runs on the UI thread. The list is shown only if the worker has left
                        // Action (so while a Slow pass is still running, the fast list is skipped)
                        // and if text and directed selection still match the snapshot the result
                        // was computed from.
                        if (_currentContext == null &&
                            string.Equals(textBox.Text, text) &&
                            Equals(textBox.GetSelectionDirected(), selection))
                        {
                            textBox.AutoCompleteShow(result);
                        }
                    }));
                    return false;
                }
            }

            protected override bool IsAbortIgnored(object objectState)
            {
                _currentContext = null;
                return true;
            }
        }

        /// <summary>
        /// Draws the line numbers off the UI thread. Trigger copies the needed state under
        /// lock(this); Action uses the same lock, and OnVisibleChanged takes it too before
        /// disposing the bitmap.
        /// </summary>
        class PaintWorker : RefCounterWorkerBase<CodeRichTextBoxBase>
        {
            private string _text;
            private CodeRichTextBoxBase _textBox;
            private int _leftTopCharIndex;
            private PointF _topLineLeftCharPosition;
            private int _height;

            /// <summary>
            /// Pixel distance from the first visible line to the next one, used as a fixed line
            /// height. It keeps its previous value when no newline follows the top visible
            /// character.
            /// </summary>
            private int _deltaY;

            private IntPtr _handle;
            private readonly AutoResetEvent _aev = new AutoResetEvent(false);

            public PaintWorker()
            {
            }


            /// <summary>
            /// Called on the UI thread for each accepted WM_PAINT. It captures text, the first
            /// visible character (the one at point 4,4), that line's Y position, control height and
            /// window handle, then signals Action.
            /// </summary>
            public void Trigger(CodeRichTextBoxBase textBox)
            {
                lock (this)
                {
                    _textBox = textBox;
                    _text = _textBox.Text;
                    _leftTopCharIndex = _textBox.GetCharIndexFromPosition(new Point(4, 4));
                    _topLineLeftCharPosition = new Point(0, _textBox.GetPositionFromCharIndex(_leftTopCharIndex).Y);
                    _height = _textBox.Height;

                    int charIndex = _text.IndexOf("\n", _leftTopCharIndex) + 1;
                    if (charIndex != 0)
                    {
                        _deltaY = _textBox.GetPositionFromCharIndex(charIndex).Y - _textBox.GetPositionFromCharIndex(_leftTopCharIndex).Y;
                    }
                    _handle = _textBox.Handle;

                    _aev.Set();
                }
            }


            /// <summary>
            /// The line number of the top visible line is found by counting '\n' before its first
            /// character; e.g. two newlines before it give line index 2, which is drawn as "3".
            /// </summary>
            protected override bool Action()
            {
                if (_aev.WaitOne(1))
                lock (this)
                {
                    var text = _text;
                    var height = _height;
                    var sizeF = new SizeF(_textBox.LineNumbersWidth, 20);
                    var sf = new StringFormat { Alignment = StringAlignment.Far };

                    using (var g = Graphics.FromImage(_textBox.LineNumbersBitmap))
                    {
                        g.FillRectangle(_textBox.LineNumbersBackBrush, new Rectangle(0, 0, _textBox.LineNumbersWidth, height - 4));

                        int charIndex = _leftTopCharIndex;
                        int lineIndex = 0;
                        for (int i = 0; i < charIndex; i++)
                            if (text[i] == '\n') lineIndex++;

                        var deltaY = _deltaY;
                        var topLineLeftCharPosition = _topLineLeftCharPosition;
                        var nextCharIndex = charIndex;
                        var nextLineIndex = lineIndex;


                        while (true)
                        {
                            // Stops once the next number would start below the control's height.
                            if (topLineLeftCharPosition.Y > height) break;
                            g.DrawString((nextLineIndex + 1).ToString(), _textBox.LineNumbersFont, _textBox.LineNumbersForeBrush, new RectangleF(topLineLeftCharPosition, sizeF), sf);

                            var endLineCharIndex = text.IndexOf("\n", nextCharIndex) + 1;
                            if (endLineCharIndex == 0) break;
                            topLineLeftCharPosition = new PointF(0, topLineLeftCharPosition.Y + deltaY);
                            nextCharIndex = endLineCharIndex;
                            // A newer Trigger aborts this pass; the event is set again so the next
                            // cycle redraws from the fresh snapshot.
                            if (_aev.WaitOne(0))
                            {
                                _aev.Set();
                                return true;
                            }
                            nextLineIndex++;
                        }
                    }
                    if (_aev.WaitOne(0))
                    {
                        _aev.Set();
                        return true;
                    }

                    // Draws on the whole-window DC rather than the client area, because the
                    // numbers sit in the non-client strip that WmNcCalcSize adds on the left.
                    var hdc = WinApi.Fn.GetWindowDC(_handle);
                    try
                    {
                        using (var graphics = Graphics.FromHdc(hdc))
                            graphics.DrawImage(_textBox.LineNumbersBitmap, 2, 2, new Rectangle(0, 0, _textBox.LineNumbersWidth, _textBox.Height - 4),
                                GraphicsUnit.Pixel);
                    }
                    finally
                    {
                        WinApi.Fn.ReleaseDC(_handle, hdc);
                    }

                }
                return true;
            }

            protected override TimeSpan IdleCycleDelay => new TimeSpan(0);
        }

        /// <summary>
        /// Static and shared by all instances; EnsureWorkers and EnsureWorkersStopped register and
        /// unregister each control.
        /// </summary>
        private static readonly AutoCompleteWorker _autoCompleteWorker = new AutoCompleteWorker();
        private static readonly PaintWorker _paintWorker = new PaintWorker();

        /// <summary>
        /// Two-level cache (source, then key) used by AutoCompleteGetData; the
        /// ClearAutoCompleteCache command empties it.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, object>> _autoCompleteCache = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// Go-to-line input box. It is a child of this control only while open, and ProcessCmdKey
        /// checks that through its Parent.
        /// </summary>
        private readonly TextBox _tbGoToLine = new TextBox { Location = new Point(50, 50) };

        public CodeRichTextBoxBase()
        {
            AcceptsTab = true;
            HideSelection = false;
            Font = new Font("Courier New", 10);
            WordWrap = false;

            ProcessDefaultKeyboard = true;
            ShowLineNumbers = true;
            GlobalKeywords = new List<string>();
            LineNumbersFont = new Font("Courier New", 10);
            LineNumbersForeColor = Color.Blue;
            LineNumbersBackColor = Color.White;
            LineNumbersWidth = 40;
            // A typed commit character both commits the selected choice and is still inserted,
            // because ProcessCmdKey_AutoComplete returns false for it.
            AutoCompleteCommitChars = new[] { ' ', '\t', '.', ',', '+', '-', '*', '/', '{', '}', '[', ']', '(', ')', ';', ':', '%', '&', '=', '<', '>' };

            CodeKeyboard = new ObservableList<KeyboardCommand>();
            CodeKeyboard.AddRange(GetDefaultKeyboard());
        }

        [DefaultValue(null)] public IEnumerable<char> AutoCompleteCommitChars { get; set; }

        [DefaultValue(true)] public bool ProcessDefaultKeyboard { get; set; }

        [DefaultValue(true)]
        [Category("Appearance")]
        public bool ShowLineNumbers { get; set; }

        [Category("Appearance")] public Color LineNumbersForeColor { get; set; }

        [Category("Appearance")] public Color LineNumbersBackColor { get; set; }

        [Category("Appearance")] public Font LineNumbersFont { get; set; }

        [Category("Appearance")]
        [DefaultValue(40)]
        public int LineNumbersWidth { get; set; }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IObservableList<KeyboardCommand> CodeKeyboard
        {
            get => _codeKeyboard;
            // Each assignment builds a fresh KeyboardProcessor over the new list, whose handler
            // reports a command as handled when its ProcessCommand_ method returns true. In design
            // mode no processor is built.
            set
            {
                _codeKeyboard = value;
                if (!DesignMode)
                {
                    _keyboardProcessor = new KeyboardProcessor<CodeCommand>(_codeKeyboard.ToObservingTree());
                    _keyboardProcessor.ProcessCommand += (s, e) => e.Handled = ProcessCommand(e.Parameter);
                }
            }
        }

        /// <summary>
        /// XOR of the hash codes of the choice texts shown last, used to skip repositioning the
        /// list when the same choices come back.
        /// </summary>
        private int _autoCompleteItemsHash = 0;

        /// <summary>
        /// Invokes the ProcessCommand_ method that FlowHelper.CallEnumMethod finds for the command,
        /// using that prefix, and returns its result. If no action is invoked, the result is false.
        /// </summary>
        public bool ProcessCommand(CodeCommand command)
        {
            bool result = false;
            FlowHelper.CallEnumMethod<CodeRichTextBoxBase, CodeCommand, Func<bool>>(this, "ProcessCommand_", command, action =>
            {
                result = action();
            }, null);
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public static IEnumerable<KeyboardCommand> GetDefaultKeyboard()
        {
            List<KeyboardCommand> commands = new List<KeyboardCommand>();
            commands.Add(new KeyboardCommand(CodeCommand.IncreaseIndent, Keys.Tab));
            // LButton|Back is the Tab key value, so this binding is Shift+Tab.
            commands.Add(new KeyboardCommand(CodeCommand.DecreaseIndent, Keys.LButton | Keys.Back | Keys.Shift));

            commands.Add(new KeyboardCommand(CodeCommand.AutoComplete, Keys.Space | Keys.Control));
            commands.Add(new KeyboardCommand(CodeCommand.ClearAutoCompleteCache, Keys.J | Keys.Shift | Keys.Control));

            commands.Add(new KeyboardCommand(CodeCommand.NewLine, Keys.Return));
            // LButton|MButton|Back is the Enter key value, so this is Ctrl+Enter.
            commands.Add(new KeyboardCommand(CodeCommand.EmptyLineBefore, Keys.LButton | Keys.MButton | Keys.Back | Keys.Control));

            commands.Add(new KeyboardCommand(CodeCommand.UpperCase, Keys.U | Keys.Control));
            commands.Add(new KeyboardCommand(CodeCommand.LowerCase, Keys.U | Keys.Shift | Keys.Control));

            // Two-key chords: Ctrl+E followed by C or Ctrl+C comments, and Ctrl+E then U or Ctrl+U
            // uncomments.
            commands.Add(new KeyboardCommand(CodeCommand.Comment, Keys.E | Keys.Control, Keys.C | Keys.Control));
            commands.Add(new KeyboardCommand(CodeCommand.Comment, Keys.E | Keys.Control, Keys.C));
            commands.Add(new KeyboardCommand(CodeCommand.Uncomment, Keys.E | Keys.Control, Keys.U | Keys.Control));
            commands.Add(new KeyboardCommand(CodeCommand.Uncomment, Keys.E | Keys.Control, Keys.U));

            commands.Add(new KeyboardCommand(CodeCommand.Cut, Keys.X | Keys.Control));
            commands.Add(new KeyboardCommand(CodeCommand.Copy, Keys.C | Keys.Control));

            // RButton|MButton|Space is the Up key value and Back|Space is Down, so Ctrl+Up and
            // Ctrl+Down scroll by one line.
            commands.Add(new KeyboardCommand(CodeCommand.ScrollByLineUp, Keys.RButton | Keys.MButton | Keys.Space | Keys.Control));
            commands.Add(new KeyboardCommand(CodeCommand.ScrollByLineDown, Keys.Back | Keys.Space | Keys.Control));
            commands.Add(new KeyboardCommand(CodeCommand.GoToLine, Keys.G | Keys.Control));
            commands.Add(new KeyboardCommand(CodeCommand.GoToLineStart, Keys.Home));
            return commands;
        }

        private void _lvAutoComplete_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            AutoCompleteCommit();
        }

        private void form_FormClosed(object sender, FormClosedEventArgs e)
        {
            EnsureWorkersStopped();
        }

        /// <summary>
        /// Letters (with no modifier or Shift only) start or continue completion. Digits and
        /// Backspace count only while the list is open, so "x1" refines the list but a lone "1"
        /// does not open it. The subclass adds its own special characters.
        /// </summary>
        protected virtual bool IsAutoCompleteKey(Keys keyCode, Keys modifiers, char keyChar)
        {
            return ((modifiers == Keys.None || modifiers == Keys.Shift)
                    && (char.IsLetter(keyChar) || (AutoCompleteListView.Visible && char.IsDigit(keyChar)) || IsAutoCompleteKey_SpecialChars(keyChar)))
                   || (AutoCompleteListView.Visible && keyCode == Keys.Back);
        }
        protected abstract bool IsForceAutoCompleteKey(Keys keyCode, Keys modifiers);
        protected abstract bool TryForceAutoCompleteSelf(Range<int> position);
        protected abstract bool NeedForceAutoComplete(Range<int> position);
        protected abstract bool IsAutoCompleteKey_SpecialChars(char keyChar);

        /// <summary>
        /// Key of the last ProcessCmdKey call. OnTextChanged_ consumes it to trigger autocomplete
        /// only when that key actually changed the text.
        /// </summary>
        private KeyEventArgs _keyEventArgs = null;
        /// <summary>
        /// Text index where the word being completed starts; it is set when the list is first shown
        /// and cleared when it is hidden or committed.
        /// </summary>
        private int? _autoCompleteStartIndex = null;
        private IObservableList<KeyboardCommand> _codeKeyboard;
        private KeyboardProcessor<CodeCommand> _keyboardProcessor;

        /// <summary>
        /// With the list open, the range runs from the completion start to the caret. Otherwise it
        /// is an empty range at the caret, moved back by one for key triggers so it covers the
        /// character just typed.
        /// </summary>
        private void AutoCompleteTrigger(KeyEventArgs keyEventArgs)
        {
            AutoCompleteContext context = new AutoCompleteContext()
            {
                TextBox = this,
                Text = Text,
                LatestSelection = this.GetSelectionDirected(),
                UserRequest = keyEventArgs is null
            };
            if (AutoCompleteListView.Visible)
            {
                context.Selection = new Range<int>(_autoCompleteStartIndex.Value, this.GetSelectionDirected().End);
            }
            else
            {
                context.Selection = new Range<int>(SelectionStart + SelectionLength);
                if (keyEventArgs != null)
                    context.Selection = new Range<int>(context.Selection.Start - 1, context.Selection.End);
            }

            if (keyEventArgs != null)
            {
                context.KeyChar = GetKeyCharFromKeyData(keyEventArgs);
                context.KeyCode = keyEventArgs.KeyCode;
                context.Modifiers = keyEventArgs.Modifiers;
            }
            _autoCompleteWorker.SetContext(context);
        }
        protected abstract AutoCompleteResult CheckAutoComplete(string text, Keys keyCode, Keys modifiers, char keyChar, Range<int> range);

        private void AutoCompleteShow(AutoCompleteResult result)
        {
            // The word already typed is taken from the selection or from the characters left of
            // the caret, and the list is filtered to choices containing it, ignoring case.
            string existing = AutoCompleteShow_GetExisting();
            if (_autoCompleteStartIndex == null)
                _autoCompleteStartIndex = !string.IsNullOrEmpty(existing) ? this.GetSelectionDirected().End - existing.Length : this.GetSelectionDirected().End;

            int autoCompleteItemsHash = 230847821;
            ListViewItem[] items = result.Choices.Where(c => c.Text.Contains(existing, StringComparison.InvariantCultureIgnoreCase)).OrderBy(s => s.Text)
                .Select(c =>
                {
                    autoCompleteItemsHash ^= c.Text.GetHashCode();
                    return new ListViewItem(c.Text) { ImageKey = c.ImageKey };
                }).ToArray();


            AutoCompleteListView.BeginUpdate();
            AutoCompleteListView.Items.Clear();
            AutoCompleteListView.Items.AddRange(items);
            AutoCompleteListView.EndUpdate();

            // The list is moved and focus is reclaimed only when it is hidden or its choices
            // changed, so refining the same list does not make it jump.
            if (!AutoCompleteListView.Visible || autoCompleteItemsHash != _autoCompleteItemsHash)
            {
                Point charIndexPosition = GetPositionFromCharIndex(_autoCompleteStartIndex.Value);
                // Placed 20 px below the start character. It flips above when it would overflow
                // the bottom and shifts left when it would overflow the right, clamped at 0.
                AutoCompleteListView.Location = charIndexPosition + new Size(0, 20);
                if (AutoCompleteListView.Bottom > Height) AutoCompleteListView.Top = Math.Max(charIndexPosition.Y - AutoCompleteListView.Height, 0);
                if (AutoCompleteListView.Right > Width) AutoCompleteListView.Left = Math.Max(charIndexPosition.X - AutoCompleteListView.Width, 0);

                AutoCompleteListView.Show();
                Focus();
                _autoCompleteItemsHash = autoCompleteItemsHash;
            }

            // Selects the item where the typed text appears earliest, ties keeping the
            // alphabetical order. e.g. "str" prefers "String" (match at 0) over "ToString" (match
            // at 2). When nothing was typed, no item is selected.
            int firstIndex = string.IsNullOrEmpty(existing)
                ? -1
                : AutoCompleteListView.Items.Cast<ListViewItem>().IndexOf(AutoCompleteListView.Items.Cast<ListViewItem>().Select(lvi => new { ListViewItem = lvi, Index = lvi.Text.IndexOf(existing, StringComparison.InvariantCultureIgnoreCase) })
                    .Where(x => x.Index != -1).OrderBy(x => x.Index).Select(x => x.ListViewItem).FirstOrDefault(), (x, y) => x == y);
            if (firstIndex != -1)
                AutoCompleteListView.Items[firstIndex].Selected = true;
            else AutoCompleteListView.SelectedItems.Clear();
        }

        /// <summary>
        /// Takes the selected text if any. Otherwise it walks left from the caret over letters,
        /// digits, '_', '#' and '@', so "x = my_v@r|" yields "my_v@r". The loop ends through the i
        /// &lt; 0 or non-word-character break.
        /// </summary>
        private string AutoCompleteShow_GetExisting()
        {
            string existing;
            if (SelectionLength > 0)
            {
                existing = SelectedText;
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                for (int i = this.GetSelectionDirected().End - 1; i < Text.Length; i--)
                {
                    if (i < 0)
                        break;
                    if (!char.IsLetterOrDigit(Text[i]) && Text[i] != '_' && Text[i] != '#' && Text[i] != '@')
                        break;
                    sb.Insert(0, Text[i]);
                }
                existing = sb.ToString();
            }

            return existing;
        }

        /// <summary>
        /// Replaces the typed word with the selected choice. e.g. "con" before caret 3 and choice
        /// "Console" give caret 3 + 7 - 3 = 7. Hiding first does not clear the list's selection,
        /// which is read afterwards.
        /// </summary>
        private void AutoCompleteCommit()
        {
            AutoCompleteHide();
            if (AutoCompleteListView.SelectedItems.Count > 0)
            {
                string existing = AutoCompleteShow_GetExisting();
                string selected = AutoCompleteListView.SelectedItems[0].Text;

                int value = this.GetSelectionDirected().End;

                // _keyEventArgs is nulled while Text is replaced so that OnTextChanged_ does not
                // start a new completion for the commit itself; it is restored afterwards.
                KeyEventArgs value1 = _keyEventArgs;
                _keyEventArgs = null;
                Text = Text.Substring(0, value - existing.Length)
                    + selected
                    + Text.Substring(value);
                _keyEventArgs = value1;
                SelectionStart = value + selected.Length - existing.Length;
            }

            _autoCompleteStartIndex = null;
            Focus();
        }

        private void AutoCompleteHide()
        {
            AutoCompleteListView.Hide();
            _autoCompleteStartIndex = null;
        }

        /// <summary>
        /// Converts the key to the character it types under the current culture's input layout, or
        /// '\0' when it types none.
        /// </summary>
        private char GetKeyCharFromKeyData(KeyEventArgs keyEventArgs)
        {
            string str = InputLanguageHelper.KeyCodeToString(keyEventArgs.KeyCode, InputLanguageHelper.GetPushedKeys(keyEventArgs.Modifiers),
                    new InputLanguageHelper.InputLanguageSpecifier(System.Globalization.CultureInfo.CurrentCulture, true));
            if (str.Length == 0) return '\0';
            return str[0];
        }

        /// <summary>
        /// Merges the subclass keywords with GlobalKeywords, removes duplicate strings, and tags
        /// each one with the "Keyword" image key.
        /// </summary>
        protected AutoCompleteResult GetKeywordAutoCompleteChoices(IEnumerable<string> keywords)
        {
            return new AutoCompleteResult { Choices = keywords.Concat(GlobalKeywords).Distinct().Select(kw => new AutoCompleteChoice(kw, "Keyword")).ToArray() };
        }


        private bool ProcessCommand_IncreaseIndent()
        {
            return Indent(Direction.Forward);
        }

        private bool ProcessCommand_DecreaseIndent()
        {
            return Indent(Direction.Backward);
        }

        /// <summary>
        /// Replaces the selection with a newline and indents the new line with tabs. Indentation is
        /// computed only when the text moved down has no leading whitespace of its own; otherwise
        /// that existing whitespace is kept as it is.
        /// </summary>
        private bool ProcessCommand_NewLine()
        {
            var selection = this.GetSelection();
            var sbText = new StringBuilder(Text);
            sbText.Remove(selection);
            sbText.Insert(selection.Start, "\n");
            int numTabs = CountTabs(sbText, selection.Start + "\n".Length, out int _);
            int numTabs2 = 0;
            if (numTabs == 0)
            {
                int pos1 = selection.Start + "\n".Length;
                bool exit = false;
                // Walks back line by line, taking the indentation of each earlier line. It stops
                // at a line with visible content, or at a line with no indentation.
                do
                {
                    int pos2 = sbText.LastIndexOf("\n", pos1 - 1) + 1;
                    numTabs2 = CountTabs(sbText, pos2, out int _);
                    for (int curPos = pos2; curPos < pos1; curPos++)
                        if (!char.IsWhiteSpace(sbText[curPos]))
                        {
                            exit = true;
                            break;
                        }
                    pos1 = pos2;
                } while (!exit && numTabs2 > 0);
            }

            numTabs2.Repeat(() => sbText.Insert(selection.Start + "\n".Length, '\t'));
            Text = sbText.ToString();
            SelectionStart = selection.Start + "\n".Length + numTabs2;
            SelectionLength = 0;
            return true;
        }

        /// <summary>
        /// Moves the caret to the newline that ends the previous line and runs NewLine there. e.g.
        /// in "ab\ncd" with the caret at 4, a newline is inserted at 2, which opens an empty line
        /// above "cd".
        /// </summary>
        private bool ProcessCommand_EmptyLineBefore()
        {
            int index = Text.LastIndexOf("\n", Math.Max(0, SelectionStart - 1));
            if (index != -1)
            {
                SelectionStart = index;
            }
            else
            {
                SelectionStart = 0;
            }
            ProcessCommand(CodeCommand.NewLine);
            return true;
        }

        private bool ProcessCommand_UpperCase()
        {
            if (SelectionLength > 0)
            {
                // The text is rebuilt through _textChangedEventJoiner.Update, and the directed
                // selection is restored afterwards so the caret side is kept.
                _textChangedEventJoiner.Update(() =>
                {
                    var s = this.GetSelectionDirected();
                    Text = Text.Substring(0, SelectionStart)
                           + SelectedText.ToUpper()
                           + Text.Substring(SelectionStart + SelectionLength);
                    SelectDirected(s);
                }, false);

            }

            return true;
        }

        private bool ProcessCommand_LowerCase()
        {
            if (SelectionLength > 0)
            {
                _textChangedEventJoiner.Update(() =>
                {
                    var s = this.GetSelectionDirected();
                    Text = Text.Substring(0, SelectionStart)
                           + SelectedText.ToLower()
                           + Text.Substring(SelectionStart + SelectionLength);
                    SelectDirected(s);
                }, false);

            }

            return true;
        }

        protected virtual bool ProcessCommand_Cut()
        {
            ProcessCommand_Cut_Copy_EnsureSelection();
            Cut();
            return true;
        }

        protected virtual bool ProcessCommand_Copy()
        {
            // Copy must not leave the whole-line selection behind, so the directed selection is
            // saved here and restored after copying.
            var selection = this.GetSelectionDirected();
            ProcessCommand_Cut_Copy_EnsureSelection();
            Copy();
            SelectDirected(selection);
            return true;
        }

        /// <summary>
        /// With no selection, selects the whole current line including its trailing newline. e.g.
        /// in "ab\ncd" the caret at 1 selects 0..3 ("ab\n"), and the caret at 4 selects 3..5
        /// ("cd").
        /// </summary>
        private bool ProcessCommand_Cut_Copy_EnsureSelection()
        {
            if (SelectionLength == 0)
            {
                int start = Text.LastIndexOf('\n', Math.Max(SelectionStart - 1, 0)) + 1;
                int end = Text.IndexOf('\n', SelectionStart);
                if (end == -1) end = Text.Length;
                this.Select(new Range<int>(start, Math.Min(end + 1, Text.Length)));
            }

            return true;
        }

        /// <summary>
        /// Home toggles between the first non-blank character and column 0. e.g. on "\t\tfoo"
        /// starting at 10, the first press goes to 12, and a press while at 12 goes to 10.
        /// </summary>
        protected virtual bool ProcessCommand_GoToLineStart()
        {
            int start = Text.LastIndexOf('\n', Math.Max(SelectionStart - 1, 0)) + 1;
            CountTabs(new StringBuilder(Text), start, out int cs);
            if (SelectionStart == cs && SelectionLength == 0)
            {
                SelectionStart = start;
            }
            else
            {
                SelectionStart = cs;
            }
            SelectionLength = 0;
            return true;
        }

        private bool ProcessCommand_ScrollByLineUp()
        {
            this.Scroll(ScrollOrientation.VerticalScroll, ScrollEventType.SmallDecrement);
            return true;
        }

        private bool ProcessCommand_ScrollByLineDown()
        {
            this.Scroll(ScrollOrientation.VerticalScroll, ScrollEventType.SmallIncrement);
            return true;
        }

        private bool ProcessCommand_AutoComplete()
        {
            AutoCompleteTrigger(null);

            return true;
        }

        private bool ProcessCommand_ClearAutoCompleteCache()
        {
            _autoCompleteCache.Clear();
            return true;
        }
        /// <summary>
        /// Opens the go-to-line box pre-filled with the 1-based current line;
        /// ProcessCmdKey_GoToLine then handles its keys.
        /// </summary>
        private bool ProcessCommand_GoToLine()
        {
            AutoCompleteHide();
            Controls.Add(_tbGoToLine);
            _tbGoToLine.Text = (GetLineFromCharIndex(SelectionStart) + 1).ToString();
            _tbGoToLine.SelectAll();
            _tbGoToLine.Focus();
            return true;
        }

        /// <summary>
        /// Returned by a ForEachLine callback: Continue goes on, Stop applies the edits made so
        /// far, and Cancel discards all of them.
        /// </summary>
        protected enum EachLineResult
        {
            Continue,
            Stop,
            Cancel,
        }

        /// <summary>
        /// Keeps the tracked range in step with an insertion: inserting before Start shifts the
        /// whole range, and inserting inside it extends End. e.g. range 5..9 with 2 characters
        /// inserted at 3 becomes 7..11.
        /// </summary>
        static void ForEachLine_Insert(StringBuilder sb, ref Range<int> range, int index, string str)
        {
            sb.Insert(index, str);
            if (index < range.Start)
            {
                range += str.Length;
            }
            else if (index < range.End)
            {
                range = new Range<int>(range.Start, range.End + str.Length);
            }
        }

        /// <summary>
        /// Keeps the tracked range in step with a removal that lies before it, overlaps its start,
        /// or falls inside or across its end.
        /// </summary>
        static void ForEachLine_Remove(StringBuilder sb, ref Range<int> range, Range<int> position)
        {
            sb.Remove(position);
            if (position.End < range.Start)
            {
                range = range.Shift(-position.GetLength());
            }
            else if (position.Start < range.Start)
            {
                if (position.End < range.End)
                {
                    range = range.Shift(position.Start - range.Start);
                }
                else
                {
                    range = new Range<int>(position.Start, 0);
                }
            }
            else if (position.Start < range.End)
            {
                if (position.End < range.End)
                {
                    range = new Range<int>(range.Start, range.End - position.GetLength());
                }
                else
                {
                    range = new Range<int>(range.Start, position.Start - range.Start);
                }
            }
        }

        /// <summary>
        /// Runs the callback once per line touched by the range, with insert and remove helpers
        /// that edit a StringBuilder copy and keep the range in step. Text and selection are
        /// replaced only when at least minimumNumLines line breaks inside the range were passed.
        /// Afterwards the selection covers the processed lines in full.
        /// </summary>
        protected virtual bool ForEachLine(Range<int> range, int minimumNumLines, Func<StringBuilder, int, Action<int, string>, Action<Range<int>>, EachLineResult> iteration)
        {
            Range<int> range2 = new Range<int>(Math.Min(range.Start, range.End), Math.Max(range.Start, range.End));
            StringBuilder sbText = new StringBuilder(Text);
            int lineNumber = 0;
            int start = sbText.LastIndexOf("\n", range2.Start) + 1;
            int start2 = start;
            int lineStart2 = 0;
            bool exec = true;
            do
            {
                lineStart2 = start;
                int end2 = sbText.LastIndexOf("\n", range2.End) + 1;

                // The first line is always processed, even for an empty range. A later line is
                // processed only if it starts before the range end, so a selection that ends
                // exactly at a line start does not include that line.
                if (start == start2)
                {
                    if (start > end2) break;
                }
                else
                {
                    if (start >= range2.End) break;
                }

                switch (iteration(sbText, start, (p, s) => ForEachLine_Insert(sbText, ref range2, p, s), position => ForEachLine_Remove(sbText, ref range2, position)))
                {
                    case EachLineResult.Continue:
                        break;
                    case EachLineResult.Stop:
                        exec = false;
                        break;
                    case EachLineResult.Cancel:
                        return false;
                }

                start = sbText.IndexOf("\n", start) + 1;
                if (start == 0)
                {
                    lineStart2 = sbText.Length;
                    break;
                }
                // Counts newlines crossed inside the range. With only a caret this stays 0, so
                // Indent (minimum 1) returns false and the key is not reported as handled.
                if (start <= range2.End)
                    lineNumber++;

            } while (exec);

            if (lineNumber >= minimumNumLines)
            {
                Text = sbText.ToString();
                SelectionStart = start2;
                SelectionLength = lineStart2 - start2;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rewrites each line's leading whitespace as tabs, one level more or fewer, with a floor
        /// of zero. e.g. "   x" with TabSize 4 counts as 1 level, and DecreaseIndent leaves "x".
        /// </summary>
        protected virtual bool Indent(Direction direction)
        {
            Range<int> selection = this.GetSelectionDirected();
            return ForEachLine(selection, 1, (sbText, lineStart, insert, remove) =>
            {
                var numTabs = CountTabs(sbText, lineStart, out var end);
                numTabs = Math.Max(0, numTabs + direction.GetCoefficient());
                remove(new Range<int>(lineStart, end));
                numTabs.Repeat(() => { insert(lineStart, "\t"); });
                return EachLineResult.Continue;
            });
        }

        /// <summary>
        /// Counts indentation levels: each tab, or each TabSize run of spaces, is one level, and
        /// leftover spaces round up. lastChar ends on the first non-blank index. e.g. with TabSize
        /// 4, six spaces then 'x' give 2 levels and lastChar 6.
        /// </summary>
        protected virtual int CountTabs(StringBuilder sbText, int lineStart, out int lastChar)
        {
            int tabs = 0;
            int spaces = 0;
            lastChar = lineStart;
            for (int p = lineStart; p < sbText.Length; p++)
            {
                lastChar = p;
                if (sbText[p] == ' ')
                {
                    spaces++;
                    if (spaces == TabSize)
                    {
                        tabs++;
                        spaces = 0;
                    }
                }
                else if (sbText[p] == '\t')
                {
                    tabs++;
                    spaces = 0;
                }
                else break;
            }

            if (spaces > 0) tabs++;
            return tabs;
        }

        /// <summary>
        /// Minimum 0 lines, so the insertion applies even to a single-line or caret-only range.
        /// </summary>
        protected virtual void InsertBeforeEachLine(string str, Range<int> position)
        {
            ForEachLine(position, 0, (sbText, lineStart, insert, remove) =>
            {
                insert(lineStart, str);
                return EachLineResult.Continue;
            });
        }

        /// <summary>
        /// Removes str only where it follows the line's leading blanks (compared with current
        /// culture); the indentation before it is kept.
        /// </summary>
        protected virtual void RemoveBeforeEachLine(string str, Range<int> position)
        {
            ForEachLine(position, 0, (sbText, lineStart, insert, remove) =>
            {
                while (lineStart < sbText.Length && (sbText[lineStart] == ' ' || sbText[lineStart] == '\t'))
                {
                    lineStart++;
                }

                if (sbText.SubstringEquals(lineStart, str, StringComparison.CurrentCulture))
                {
                    remove(new Range<int>(lineStart, lineStart + str.Length));
                }

                return EachLineResult.Continue;
            });
        }

        /// <summary>
        /// Computes the value once per source and key, then returns the cached object. Callers must
        /// use one T per source and key pair, or the cast fails.
        /// </summary>
        protected virtual T AutoCompleteGetData<T>(string source, string key, Func<T> getData)
        {
            return (T)_autoCompleteCache.GetByKeyOrAdd(source).GetByKeyOrAdd(key, () => (object)getData());
        }

        protected abstract bool ProcessCommand_Comment();
        protected abstract bool ProcessCommand_Uncomment();

        protected abstract Regex TextTokenRegex { get; }
        protected abstract Regex SymbolTokenRegex { get; }
        protected abstract IEnumerable<string> Keywords { get; }

        protected abstract bool CaseSensitive { get; }
        
        /// <summary>
        /// Unregisters this instance from both shared workers; it runs when hidden, when detached
        /// from a form, and when the form closes.
        /// </summary>
        private void EnsureWorkersStopped()
        {
            _autoCompleteWorker.Remove(this);
            _paintWorker.Remove(this);
        }

        private void EnsureWorkers()
        {
            _autoCompleteWorker.Add(this);
            _paintWorker.Add(this);
        }

        /// <summary>
        /// The form whose FormClosed is subscribed; kept so it can be unsubscribed when the control
        /// leaves that form.
        /// </summary>
        private Form _formClosedAttached = null;

        private void EnsureFormClosedAttached()
        {
            if (_formClosedAttached == null && FindForm() != null)
            {
                _formClosedAttached = FindForm();
                _formClosedAttached.FormClosed += form_FormClosed;
            }
        }

        protected override bool ProcessCmdKey(ref Message m, Keys keyData)
        {
            // Recorded for every key so that a resulting text change can trigger autocomplete in
            // OnTextChanged_.
            _keyEventArgs = new KeyEventArgs(keyData);
            if (AutoCompleteListView.Visible && ProcessCmdKey_AutoComplete(keyData)) return true;
            else if (_tbGoToLine.Parent == this && ProcessCmdKey_GoToLine(keyData)) return true;
            else if (ProcessDefaultKeyboard && _keyboardProcessor.ProcessKeyDown(keyData & Keys.Modifiers, keyData & Keys.KeyCode)) return true;

            return base.ProcessCmdKey(ref m, keyData);
        }

        /// <summary>
        /// Returns true when the key is consumed by the list. Backspace and ordinary characters
        /// return false so they still reach the text.
        /// </summary>
        private bool ProcessCmdKey_AutoComplete(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Up:
                    ProcessCmdKey_AutoComplete_Up();
                    break;
                case Keys.Down:
                    ProcessCmdKey_AutoComplete_Down();
                    break;
                case Keys.PageUp:
                    ProcessCmdKey_AutoComplete_PageUp();
                    break;
                case Keys.PageDown:
                    ProcessCmdKey_AutoComplete_PageDown();
                    break;
                case Keys.Escape:
                    AutoCompleteHide();
                    break;
                case Keys.Enter:
                    AutoCompleteCommit();
                    break;
                case Keys.Back:
                    // Hides the list once the backspace would delete the first typed character.
                    // e.g. start 5 and caret 6 close it.
                    if (AutoCompleteListView.Visible && (_autoCompleteStartIndex + 1) >= this.GetSelectionDirected().End)
                    {
                        AutoCompleteHide();
                    }
                    return false;
                default:
                    char keyChar = GetKeyCharFromKeyData(_keyEventArgs);
                    // The check on ' ' covers a custom AutoCompleteCommitChars set without a
                    // space, while an item is selected.
                    if (AutoCompleteCommitChars.Contains(keyChar) || (keyChar == ' ' && AutoCompleteListView.SelectedItems.Count > 0))
                    {
                        AutoCompleteCommit();
                    }
                    else if (keyChar != '\0' && !IsAutoCompleteKey(_keyEventArgs.KeyCode, _keyEventArgs.Modifiers, keyChar))
                    {
                        AutoCompleteHide(); // a quote, say: the choices no longer fit, and the next commit character would insert one
                    }
                    return false;
            }
            return true;
        }

        private void ProcessCmdKey_AutoComplete_Up()
        {
            if (AutoCompleteListView.SelectedIndices.Count == 0)
            {
                if (AutoCompleteListView.Items.Count > 0) AutoCompleteListView.SelectedIndices.Add(0);
            }
            else
            {
                // Wraps around the list: Up from item 0 of 5 goes to (0 + 5 - 1) % 5 = 4.
                AutoCompleteListView.Items[(AutoCompleteListView.SelectedIndices[0] + AutoCompleteListView.Items.Count - 1) % AutoCompleteListView.Items.Count]
                    .Selected = true;
            }
        }

        private void ProcessCmdKey_AutoComplete_Down()
        {
            if (AutoCompleteListView.SelectedIndices.Count == 0)
            {
                if (AutoCompleteListView.Items.Count > 0) AutoCompleteListView.SelectedIndices.Add(0);
            }
            else
            {
                AutoCompleteListView.Items[(AutoCompleteListView.SelectedIndices[0] + 1) % AutoCompleteListView.Items.Count].Selected = true;
            }
        }

        private void ProcessCmdKey_AutoComplete_PageUp()
        {
            if (AutoCompleteListView.SelectedIndices.Count == 0)
            {
                if (AutoCompleteListView.Items.Count > 0) AutoCompleteListView.SelectedIndices.Add(0);
                return;
            }
            // Moves back by one visible page, Height / 20 rows, with wrap-around. e.g. height 200,
            // index 3 and 25 items give 18; with 4 items, -3 becomes 1.
            int index = AutoCompleteListView.SelectedIndices[0];
            index += AutoCompleteListView.Items.Count;
            index -= AutoCompleteListView.Height / 20;
            index %= AutoCompleteListView.Items.Count;
            if (index < 0) index += AutoCompleteListView.Items.Count;

            AutoCompleteListView.Items[index].Selected = true;
        }

        private void ProcessCmdKey_AutoComplete_PageDown()
        {
            if (AutoCompleteListView.SelectedIndices.Count == 0)
            {
                if (AutoCompleteListView.Items.Count > 0) AutoCompleteListView.SelectedIndices.Add(0);
                return;
            }

            // With 25 items, height 200 moves index 3 to 13; the modulo wraps past the end.
            int index = AutoCompleteListView.SelectedIndices[0];
            index += AutoCompleteListView.Height / 20;
            index %= AutoCompleteListView.Items.Count;

            AutoCompleteListView.Items[index].Selected = true;
        }

        private bool ProcessCmdKey_GoToLine(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Enter:
                    Controls.Remove(_tbGoToLine);
                    if (!string.IsNullOrEmpty(_tbGoToLine.Text))
                    {
                        var lineIndex = int.Parse(_tbGoToLine.Text) - 1;
                        lineIndex = Math.Max(0, Math.Min(lineIndex, Lines.Length - 1));
                        Select(GetFirstCharIndexFromLine(lineIndex), 0);
                    }
                    Focus();
                    break;
                case Keys.Escape:
                    Controls.Remove(_tbGoToLine);
                    Focus();
                    break;
                default:
                    // Only digits, Backspace, Delete, Left and Right reach the box; every other
                    // key is swallowed by returning true.
                    if (keyData >= Keys.D0 && keyData <= Keys.D9 || keyData == Keys.Back || keyData == Keys.Delete ||
                        keyData == Keys.Left || keyData == Keys.Right)
                    {
                        return false;
                    }
                    return true;
            }
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Force keys are defined by the subclass. TryForceAutoCompleteSelf can handle them
            // itself; otherwise completion is triggered only when NeedForceAutoComplete agrees.
            if (IsForceAutoCompleteKey(e.KeyCode, e.Modifiers))
            {
                if (TryForceAutoCompleteSelf(this.GetSelectionDirected()))
                    return;

                if (NeedForceAutoComplete(this.GetSelectionDirected()))
                {
                    AutoCompleteTrigger(e);
                }
            }
        }

        protected override void OnTextChanged_(EventArgs e)
        {
            base.OnTextChanged_(e);
            if (_keyEventArgs != null)
            {
                AutoCompleteTrigger(_keyEventArgs);
                _keyEventArgs = null;
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible && FindForm() != null)
            {
                EnsureWorkers();
            }
            else
            {
                EnsureWorkersStopped();
                // Locks the paint worker, the same lock its Trigger and Action take, so the bitmap
                // is not disposed while a pass is drawing into it.
                lock (_paintWorker)
                {
                    _bmpLineNumbers?.Dispose();
                    _bmpLineNumbers = null;
                }
            }

            EnsureFormClosedAttached();
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (Visible && FindForm() != null)
            {
                EnsureWorkers();
            }
            EnsureFormClosedAttached();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (FindForm() == null)
            {
                EnsureWorkersStopped();
                if (_formClosedAttached != null)
                {
                    _formClosedAttached.FormClosed -= form_FormClosed;
                    _formClosedAttached = null;
                }
            }
            else
            {
                EnsureFormClosedAttached();
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            AutoCompleteHide();
        }

        protected override void WndProc(ref Message m)

        {
            // 0x83 is WM_NCCALCSIZE; it is handled so the frame gains a left strip for line
            // numbers.
            switch (m.Msg)
            {
                case 0x83:
                    WmNcCalcSize(ref m);
                    return;
            }

            base.WndProc(ref m);
        }

        private void WmNcCalcSize(ref Message m)
        {
            // the numbers are drawn on the window's frame (GetWindowDC), which X11 (Mono) does not give: there no strip is kept for them, that nothing would draw
            if (ShowLineNumbers && Environment.OSVersion.Platform != PlatformID.Unix)
            {
                // wParam 0 carries a single RECT and wParam 1 an NCCALCSIZE_PARAMS, whose first
                // rectangle becomes the client area. In both cases the left edge moves right by
                // LineNumbersWidth, and base.WndProc then runs on the adjusted data.
                if ((int)m.WParam == 0)
                {
                    #region vvvv
                    /*
                     * If wParam is FALSE, lParam points to a RECT structure.
                     * On entry, the structure contains the proposed window rectangle for the window. 
                     * On exit, the structure should contain the screen coordinates of the corresponding window client area.
                     */
                    #endregion
                    Rect rc = (Rect)Marshal.PtrToStructure(m.LParam, typeof(Rect));
                    rc.Left += LineNumbersWidth;
                    Marshal.StructureToPtr(rc, m.LParam, false);
                    m.Result = IntPtr.Zero;
                }
                else if ((int)m.WParam == 1)
                {
                    #region vvv
                    /*
                     * If wParam is TRUE, lParam points to an NCCALCSIZE_PARAMS structure that 
                     * contains information an application can use to calculate the new size 
                     * and position of the client rectangle.
                     */
                    #endregion
                    NCCALCSIZE_PARAMS nc = (NCCALCSIZE_PARAMS)Marshal.PtrToStructure(m.LParam, typeof(NCCALCSIZE_PARAMS));
                    nc.rect0.Left += LineNumbersWidth;
                    Marshal.StructureToPtr(nc, m.LParam, false);
                    m.Result = IntPtr.Zero;
                }
            }
            base.WndProc(ref m);
        }

        private bool _paintToggle = false;

        protected override void WmPaint(Message m)
        {
            if (!DesignMode)
            {
                // Windows sends a dropped WM_PAINT again at once; X11 (Mono) does not, and the text would stay undrawn
                _paintToggle = !_paintToggle && Environment.OSVersion.Platform != PlatformID.Unix;
                // While the toggle is set, the message returns without triggering the worker or
                // painting, so on Windows every other WM_PAINT is dropped.
                if (_paintToggle)
                    return;
                // Line numbers are re-snapshotted before the base paint, so the worker redraws
                // them for the current scroll position.
                _paintWorker.Trigger(this);
            }
            base.WmPaint(m);
        }

        /// <summary>
        /// Created on first use and added as a child of this text box, so its Location is in the
        /// text box's client coordinates.
        /// </summary>
        protected ListViewEx AutoCompleteListView
        {
            get
            {
                if (_lvAutoComplete == null)
                {
                    _lvAutoComplete = new ListViewEx()
                    {
                        Visible = false,
                        Width = 350,
                        Height = 200,
                        BorderStyle = BorderStyle.FixedSingle,
                        HeaderStyle = ColumnHeaderStyle.None,
                        SmallImageList = AutoCompleteImageList,
                        MultiSelect = false,
                        View = View.Details,
                        AutoScrollSelectedItemIntoView = true,
                        Cursor = Cursors.Default,
                        Font = new Font(Font.FontFamily, 9),
                        FullRowSelect = true,
                        OwnerDraw = true,
                        SelectionInactiveForeColor = Color.FromKnownColor(KnownColor.HighlightText),
                        SelectionInactiveBackColor = Color.FromKnownColor(KnownColor.Highlight)
                    };
                    _lvAutoComplete.Columns.Add("", _lvAutoComplete.Width - 25);
                    _lvAutoComplete.MouseDoubleClick += _lvAutoComplete_MouseDoubleClick;
                    Controls.Add(_lvAutoComplete);
                }
                return _lvAutoComplete;
            }
        }

        protected virtual ImageList AutoCompleteImageList => null;

        /// <summary>
        /// Rebuilt only when LineNumbersBackColor differs from the cached brush's color; the fore
        /// brush below works the same way.
        /// </summary>
        protected Brush LineNumbersBackBrush
        {
            get
            {
                if (_lineNumbersBackBrush == null || _lineNumbersBackBrush.Color != LineNumbersBackColor)
                {
                    _lineNumbersBackBrush = new SolidBrush(LineNumbersBackColor);
                }
                return _lineNumbersBackBrush;
            }
        }

        protected Brush LineNumbersForeBrush
        {
            get
            {
                if (_lineNumbersForeBrush == null || _lineNumbersForeBrush.Color != LineNumbersForeColor)
                {
                    _lineNumbersForeBrush = new SolidBrush(LineNumbersForeColor);
                }
                return _lineNumbersForeBrush;
            }
        }

        /// <summary>
        /// Fixed at 1500 px high and recreated when LineNumbersWidth changes; the paint worker
        /// clears and redraws it on each pass.
        /// </summary>
        protected Bitmap LineNumbersBitmap
        {
            get
            {
                if (_bmpLineNumbers == null || _bmpLineNumbers.Width != LineNumbersWidth)
                {
                    _bmpLineNumbers?.Dispose();
                    _bmpLineNumbers = new Bitmap(LineNumbersWidth, 1500);
                }
                return _bmpLineNumbers;
            }
        }

        private ListViewEx _lvAutoComplete;
        private SolidBrush _lineNumbersBackBrush;
        private SolidBrush _lineNumbersForeBrush;
        private Bitmap _bmpLineNumbers;

        /// <summary>
        /// Extra keywords merged into every list built by GetKeywordAutoCompleteChoices.
        /// </summary>
        protected List<string> GlobalKeywords { get; set; }
    }
}
