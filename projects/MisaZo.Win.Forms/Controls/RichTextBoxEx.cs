/*
 * Extends the rich text box with its own undo history of text and selection, keyboard commands
 * that can be rebound, word selection on double click or Ctrl+click, and tracking of which end of
 * the selection moves. Text changes pass from OnTextChanged through _textChangedEventJoiner into
 * OnTextChanged_, which adds a HistoryItem and only then raises TextChanged. Undo and Redo move
 * _historyPath, whose CurrentChanged handler writes the stored text and selection back. Paint
 * messages and multi-step edits go through UpdateEventJoiner, whose Began and Ended handlers
 * switch redrawing off and on.
 */
using MisaZo.Win.Forms.Helpers;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Win.Forms.Enums;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Helpers;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Interfaces;

namespace MisaZo.Win.Forms.Controls;

public class RichTextBoxEx : RichTextBox, ITextBoxEx
{
	private readonly ProcessCmdKeyBaseBaseCaller<Control>.ProcessCmdKeyDelegate _ProcessCmdKey_Control;

	private KeyboardProcessor<TextBoxCommand> _keyboardProcessor;

	private IObservableList<KeyboardCommand> _textBoxKeyboard;

	private Direction _selectionDirection;
	private int       _saveSelectionStart;
	private int       _saveSelectionLength;

	protected readonly EventJoiner _textChangedEventJoiner;

	/// <summary>
	/// Text as of the last history entry, so notifications that leave the text unchanged add no
	/// entry and raise no TextChanged.
	/// </summary>
	private string _lastText = "";

	/// <summary>
	/// Sealed so subclasses override OnTextChanged_, which the joiner calls, rather than this
	/// method.
	/// </summary>
	protected sealed override void OnTextChanged(EventArgs e)
	{
		_textChangedEventJoiner.Raise();
	}

	protected virtual void OnTextChanged_(EventArgs e)
	{
		if(!string.Equals(_lastText , Text))
		{
			// The item being left keeps the selection captured before the key that changed the
			// text, so undoing back to it restores the selection as it was before the edit.
			_historyPath.Current.Selection = _lastSelectionDirected;
			_historyPath.Goto(new HistoryItem(Text), false);
			_lastText = Text;
			base.OnTextChanged(e);
		}
	}

	protected override bool ProcessCmdKey( ref Message m, Keys keyData )
	{
		// Captured before any handling, so it still holds the selection from before this key
		// changes the text.
		_lastSelectionDirected = this.GetSelectionDirected();
		if(_ProcessCmdKey_Control.Invoke(ref m , keyData)) return true;
		// Ctrl+Z, for example, splits into Control and Z, which the default keyboard maps to
		// TextBoxCommand.Undo.
		if(_keyboardProcessor.ProcessKeyDown( keyData & Keys.Modifiers , keyData & Keys.KeyCode )) return true;
		return base.ProcessCmdKey( ref m , keyData );
	}

	/// <summary>
	/// The base is not called, so a double click selects only what SelectWord chooses.
	/// </summary>
	protected override void OnMouseDoubleClick( MouseEventArgs e )
	{
		SelectWord( e.Location );
	}

	protected override void OnMouseClick( MouseEventArgs e )
	{
		base.OnMouseClick( e );
		if(e.Button == MouseButtons.Left && KeyboardHelper.GetKeyState( Keys.Control ).IsPressed)
		{
			SelectWord( e.Location );
		}
	}

	protected override void OnSelectionChanged( EventArgs e )
	{
		base.OnSelectionChanged(e);
		// Example: with the anchor at 5, Shift+Left gives start 4 and length 1, so the start moved
		// and the direction is Backward; Shift+Right keeps start 5, so Forward.
		_selectionDirection = Direction.Forward;
		if(SelectionLength != 0 && SelectionStart != _saveSelectionStart)
		{
			_selectionDirection = Direction.Backward;
		}
		_saveSelectionStart  = SelectionStart;
		_saveSelectionLength = SelectionLength;
	}

	/// <summary>
	/// Start is the anchor and End the moving end, so End &lt; Start marks a backward selection
	/// (see SelectDirected).
	/// </summary>
	private Range<int> _lastSelectionDirected = new(0,0);

	private readonly HistoryPath<HistoryItem> _historyPath = new(new HistoryItem(""));

	private void _historyPath_CurrentChanged( object sender , EventArgs e )
	{
		_textChangedEventJoiner.Update(() =>
		{
			Text = _historyPath.Current.Text;
			SelectDirected( _historyPath.Current.Selection );
		});
	}

	private void _updateEventJoiner_Began( object sender , EventArgs e )
	{
		// A WParam of 0 stops repainting during an update; DefWndProc passes the message to the
		// native control without going through this WndProc.
		Message m = new Message{ Msg = (int)WM.SETREDRAW , WParam = new IntPtr( 0 ) };
		DefWndProc( ref m );
	}

	private void _updateEventJoiner_Ended( object sender , EventArgs e )
	{
		Message m = new Message{ Msg = (int)WM.SETREDRAW , WParam = new IntPtr( -1 ) };
		DefWndProc( ref m );
	}

	public void SelectDirected( Range<Int32> range )
	{
		if(range.End >= range.Start)
		{
			SelectionStart  = range.Start;
			SelectionLength = range.End - range.Start;
			return;
		}
		// For End < Start the moving end is driven by keydown messages sent while the keyboard
		// state shows entry 16 held and entries 17 and 18 released; the saved state is restored
		// afterwards.
		byte[] oldKeyboardState = new byte[256];
		WinApi.Fn.GetKeyboardState( oldKeyboardState );
		byte[] newKeyboardState = (byte[])oldKeyboardState.Clone();
		newKeyboardState[ 16 ] = 0x80;
		newKeyboardState[ 17 ] = 0;
		newKeyboardState[ 18 ] = 0;
		WinApi.Fn.SetKeyboardState( newKeyboardState );
		Message m = new Message{ HWnd = Handle , Msg = 0x100 , LParam = IntPtr.Zero };

		UpdateEventJoiner.Update(() =>
		{
			// Example: range 10→4 with the caret at 2 collapses the caret to 10, then moves it by
			// -6.
			if(SelectionStart + SelectionLength == range.Start)
				SelectDirected_MoveBackwardSelectionEnd(m,range.End - SelectionStart);
			else
			{
				SelectionStart = range.Start;
				SelectionLength = 0;
				SelectDirected_MoveBackwardSelectionEnd( m , range.End - range.Start );
			}
		});
		
		WinApi.Fn.SetKeyboardState(oldKeyboardState);
	}

	private void SelectDirected_MoveBackwardSelectionEnd(Message m,Int32 delta)
	{
		int start = SelectionStart;
		int length = SelectionLength;
		int _old = delta;
		bool unequal = false;

		// Key per step: page keys beyond 1000 characters, up or down beyond 50, otherwise arrows.
		// Once delta changes sign after an overshoot, page keys stop and up or down follows only a
		// step from more than 1000 away.
		while(delta != 0)
		{
			unequal = unequal || _old / Math.Abs( _old ) != delta / Math.Abs( delta );
			if(delta > 1000 && !unequal) m.WParam = new IntPtr( (int)VK.NEXT );
			else if(delta > 50 && (!unequal || Math.Abs( _old ) > 1000)) m.WParam = new IntPtr( (int)VK.DOWN );
			else if(delta > 0) m.WParam = new IntPtr( (int)VK.RIGHT );
			else if(delta < -1000 && !unequal) m.WParam = new IntPtr( (int)VK.PRIOR );
			else if(delta < -50 && (!unequal || Math.Abs( _old ) > 1000)) m.WParam = new IntPtr( (int)VK.UP );
			else if(delta < 0) m.WParam = new IntPtr( (int)VK.LEFT );
			DefWndProc( ref m );
			// A key that moves nothing, such as at either end of the text, ends the loop.
			if(start == SelectionStart) return;
			_old = delta;
			// Example: delta -120, UP moves start from 200 to 120, so delta is -40 and forty LEFT
			// steps finish; an overshoot to 70 gives +10 and RIGHT steps back.
			delta += start - SelectionStart;
			start = SelectionStart;
		}
	}

	public void SelectWord( Point location )
	{
		// Example: in "ab cd" a click on 'd' (4) gives 3 and 5, selecting "cd"; a click on the
		// space (2) gives 2 and 3, selecting only the space.
		int index = GetCharIndexFromPosition( location );
		SelectionStart = ((ITextBoxEx)this).GetFirstCharIndexOfWord( index + 1 );
		SelectionLength = ((ITextBoxEx)this).GetLastCharIndexOfWord( index ) - SelectionStart;
	}

	public void Undo()
	{
		_historyPath.Back( out _ );
	}

	public void Redo()
	{
		// A null item means nothing was redone, so the selection is left as it is.
		_historyPath.Forward( out HistoryItem item , null );
		if(item != null) SelectDirected( _historyPath.Current.Selection );
	}

	int ITextBoxEx.GetFirstCharIndexOfWord( Int32 index ) => GetFirstCharIndexOfWord( index );
	int ITextBoxEx.GetLastCharIndexOfWord( Int32 index ) => GetLastCharIndexOfWord( index );

	/// <summary>
	/// Steps back twice before testing, so it returns the start of the word-character run that
	/// holds index - 1, or index - 1 itself, clamped to 0.
	/// </summary>
	protected virtual int GetFirstCharIndexOfWord( Int32 index )
	{
		index--;
		do
		{
			index--;
		}
		while(index >=0 && IsWordCharacter(Text[index + 1]) && IsWordCharacter(Text[index]));
		return Math.Max(index + 1, 0);
	}

	/// <summary>
	/// Returns the exclusive end of the run, capped at Text.Length; in "ab cd" from 0 it returns 2.
	/// </summary>
	protected virtual int GetLastCharIndexOfWord( Int32 index )
	{
		String text = Text;
		Int32 i = text.Length;
		do
		{
			index++;
		}
		while(index < i && IsWordCharacter(text[index - 1]) && IsWordCharacter(text[index]));
		return Math.Min(index, i); ;
	}

	protected virtual Boolean IsWordCharacter( Char p ) => Char.IsLetterOrDigit(p) || p == '_';

	protected override void WndProc( ref Message m )
	{
		switch(m.Msg)
		{
			// The base is not called, so the native double-click selection does not run.
			case (Int32)MisaZo.Win.Forms.Helpers.WM.LBUTTONDBLCLK:
				WmLButtonDblClk(ref m);
				return;

			case (Int32)MisaZo.Win.Forms.Helpers.WM.PAINT:
				UpdateEventJoiner.Raise(m);
				return;
		}
		base.WndProc( ref m );
	}

	private readonly EventJoiner _updateEventJoiner;

	public EventJoiner UpdateEventJoiner => _updateEventJoiner;

	private void WmLButtonDblClk( ref Message m )
	{
		m.Result = (IntPtr)0;
		// x sits in the low and y in the high 16 bits, and the shift pair sign-extends x:
		// 0x0014000A gives x 10, y 20.
		OnMouseDoubleClick( new MouseEventArgs( MouseButtons.Left , 2 , (Int32)(((Int32)m.LParam << 16) >> 16) , (Int32)m.LParam >> 16 , 0 ) );
	}

	protected virtual void WmPaint(Message m)
	{
		base.WndProc(ref m);
	}

	public RichTextBoxEx()
	{
		_ProcessCmdKey_Control = BaseBaseCaller<ProcessCmdKeyBaseBaseCaller<Control>.ProcessCmdKeyDelegate , Control>.Init( this );
		var me = TextBoxKeyboard = new ObservableList<KeyboardCommand>( );
		me.AddRange( GetDefaultKeyboard( ) );
		_historyPath.CurrentChanged += _historyPath_CurrentChanged;
		_textChangedEventJoiner = new EventJoiner(() =>
		{
			OnTextChanged_(EventArgs.Empty);
		});
		// When raises are combined, the merge function keeps the later Message.
		_updateEventJoiner = new EventJoiner( o => WmPaint( (Message)o ) , ( x , y ) => y );
		_updateEventJoiner.Began += _updateEventJoiner_Began;
		_updateEventJoiner.Ended += _updateEventJoiner_Ended;
	}

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public IObservableList<KeyboardCommand> TextBoxKeyboard
	{
		get => _textBoxKeyboard;
		set
		{
			_textBoxKeyboard = value;
			// Each assignment builds a new processor over the list; a command counts as handled
			// when ProcessCommand returns true.
			if(!DesignMode)
			{
				_keyboardProcessor = new (_textBoxKeyboard.ToObservingTree());
				_keyboardProcessor.ProcessCommand += (s,e)=> e.Handled = this.ProcessCommand(e.Parameter);
			}
		}
	}

	public static IEnumerable<KeyboardCommand> GetDefaultKeyboard()
	{
		List<KeyboardCommand> keyboard = new();
		keyboard.Add(new KeyboardCommand(TextBoxCommand.PreviousWord, Keys.Left | Keys.Control));
		keyboard.Add(new KeyboardCommand(TextBoxCommand.NextWord, Keys.Right | Keys.Control));
		keyboard.Add(new KeyboardCommand(TextBoxCommand.SelectPreviousWord, Keys.Left | Keys.Shift | Keys.Control));
		keyboard.Add(new KeyboardCommand(TextBoxCommand.SelectNextWord, Keys.Right | Keys.Shift | Keys.Control));
		keyboard.Add(new KeyboardCommand(TextBoxCommand.DeleteNextWord, Keys.Delete | Keys.Control));
		keyboard.Add(new KeyboardCommand(TextBoxCommand.DeletePreviousWord, Keys.Back | Keys.Control));
		keyboard.Add(new KeyboardCommand(TextBoxCommand.Undo, Keys.Z | Keys.Control));
		keyboard.Add(new KeyboardCommand(TextBoxCommand.Redo, Keys.Y | Keys.Control));
		return keyboard;
	}

	[DefaultValue( 8 )]
	public Int32 TabSize
	{
		// TabSize 4 sets twenty stops at 32, 64 … 640, and the getter reads 32 / 8 = 4; with no
		// stops it reports 8.
		get => SelectionTabs.Length != 0 ? SelectionTabs[ 0 ] / 8 : 8;
		set => SelectionTabs = Enumerable.Range( 1 , 20 ).Select( i => i * value * 8 ).ToArray();
	}

	public Direction SelectionDirection => _selectionDirection;

	/// <summary> The selection's length in characters of Text (Mono's TextBoxBase counts each line break in it twice). </summary>
	public override int SelectionLength
	{
		get => SelectedText.Length;
		set => base.SelectionLength = value;
	}

	public override string Text
	{
		get => base.Text;
		set => UpdateEventJoiner.Update(() =>
		{
			// Char 0's position, negated, restores the scroll position: char 0 at (0, -240)
			// scrolls to (0, 241).
			Point position = GetPositionFromCharIndex(0);
			base.Text = value;
			position = new Point(-position.X, -position.Y + 1);
			WinApi.Fn.SendMessage(Handle , (Int32)EM.SETSCROLLPOS , 0 , ref position);
		});
	}

	#region HistoryItem class

	/// <summary>
	/// One undo step; Selection is filled in when the next text change moves history past this
	/// item.
	/// </summary>
	private class HistoryItem
	{
		public readonly String Text;
		public          Range<Int32> Selection;

		public HistoryItem( String text ) { Text = text; }
	}

	#endregion
}
