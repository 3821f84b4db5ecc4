/*
 * Reports whether Shift, Control or Alt is held down now, and finds the key that types a character
 * on a US keyboard. GetKeyState reads Control.ModifierKeys once and maps the combined, generic,
 * left and right codes of each modifier onto that modifier's single flag. ConvertCharToVirtualKey
 * tries letters and digits by range, then the shifted digits by their position in ShiftedDigits,
 * then the punctuation table, and gives Keys.None for anything else.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace MisaZo.Win.Helpers
{
	public static class KeyboardHelper
	{
		public struct KeyState
		{
			public KeyState(bool isPressed)
			{
				IsPressed = isPressed;
			}

			public bool IsPressed { get; }
		}

		/// <summary> Whether a modifier key (Shift, Control, Alt, or their left and right keys) is down now. </summary>
		public static KeyState GetKeyState(Keys key)
		{
			// ModifierKeys does not say which side is down, so LShiftKey and RShiftKey both report
			// true when either Shift is held; any non-modifier key falls to the default and reads
			// as not pressed.
			var modifiers = Control.ModifierKeys;
			switch (key)
			{
				case Keys.Shift: case Keys.ShiftKey: case Keys.LShiftKey: case Keys.RShiftKey:
					return new KeyState((modifiers & Keys.Shift) != 0);
				case Keys.Control: case Keys.ControlKey: case Keys.LControlKey: case Keys.RControlKey:
					return new KeyState((modifiers & Keys.Control) != 0);
				case Keys.Alt: case Keys.Menu: case Keys.LMenu: case Keys.RMenu:
					return new KeyState((modifiers & Keys.Alt) != 0);
				default:
					return new KeyState(false);
			}
		}

		/// <summary>
		/// Index i holds the character that Shift with digit i types, so '@' at index 2 gives D2 |
		/// Shift.
		/// </summary>
		private const string ShiftedDigits = ")!@#$%^&*(";

		/// <summary>
		/// '\r' and '\n' both give Enter, so the reverse search in InputLanguageHelper never
		/// reaches these control characters, since it starts at ' '.
		/// </summary>
		private static readonly Dictionary<char, Keys> _punctuation = new Dictionary<char, Keys>
		{
			[' '] = Keys.Space, ['\t'] = Keys.Tab, ['\r'] = Keys.Enter, ['\n'] = Keys.Enter, ['\b'] = Keys.Back,
			[';'] = Keys.OemSemicolon, [':'] = Keys.OemSemicolon | Keys.Shift,
			['='] = Keys.Oemplus, ['+'] = Keys.Oemplus | Keys.Shift,
			[','] = Keys.Oemcomma, ['<'] = Keys.Oemcomma | Keys.Shift,
			['-'] = Keys.OemMinus, ['_'] = Keys.OemMinus | Keys.Shift,
			['.'] = Keys.OemPeriod, ['>'] = Keys.OemPeriod | Keys.Shift,
			['/'] = Keys.OemQuestion, ['?'] = Keys.OemQuestion | Keys.Shift,
			['`'] = Keys.Oemtilde, ['~'] = Keys.Oemtilde | Keys.Shift,
			['['] = Keys.OemOpenBrackets, ['{'] = Keys.OemOpenBrackets | Keys.Shift,
			['\\'] = Keys.OemPipe, ['|'] = Keys.OemPipe | Keys.Shift,
			[']'] = Keys.OemCloseBrackets, ['}'] = Keys.OemCloseBrackets | Keys.Shift,
			['\''] = Keys.OemQuotes, ['"'] = Keys.OemQuotes | Keys.Shift,
		};

		/// <summary> The key that types the character on a US keyboard, with <see cref="Keys.Shift"/> when Shift is needed. </summary>
		public static Keys ConvertCharToVirtualKey(char c)
		{
			// Keys.A to Keys.Z are consecutive codes, so 'c', two past 'a', gives Keys.C.
			if (c >= 'a' && c <= 'z') return Keys.A + (c - 'a');
			if (c >= 'A' && c <= 'Z') return (Keys.A + (c - 'A')) | Keys.Shift;
			// D0 to D9 are consecutive too, so '7' gives Keys.D7 without Shift.
			if (c >= '0' && c <= '9') return Keys.D0 + (c - '0');
			var shiftedDigit = ShiftedDigits.IndexOf(c);
			if (shiftedDigit >= 0) return (Keys.D0 + shiftedDigit) | Keys.Shift;
			// Characters outside ASCII, such as accented letters, end here as Keys.None.
			return _punctuation.TryGetValue(c, out var key) ? key : Keys.None;
		}
	}
}
