using System.Globalization;
using System.Windows.Forms;

namespace MisaZo.Win.Helpers
{
	public static class InputLanguageHelper
	{
		/// <summary> The input language a key is read in. </summary>
		public class InputLanguageSpecifier
		{
			public InputLanguageSpecifier(CultureInfo culture, bool current)
			{
				Culture = culture;
				Current = current;
			}

			public CultureInfo Culture { get; }

			/// <summary> Whether the culture's input language is the one in use now. </summary>
			public bool Current { get; }
		}

		/// <summary> The modifier keys held down, as one value. </summary>
		public static Keys GetPushedKeys(Keys modifiers) => modifiers & (Keys.Shift | Keys.Control | Keys.Alt);

		/// <summary> The text a key types with the keys held down (a US keyboard, as <see cref="KeyboardHelper.ConvertCharToVirtualKey"/> reads it); empty for a key that types nothing or a Control or Alt chord. </summary>
		public static string KeyCodeToString(Keys keyCode, Keys pushedKeys, InputLanguageSpecifier language)
		{
			// A Control or Alt chord types no text, so whatever the key, it gives empty.
			if ((pushedKeys & (Keys.Control | Keys.Alt)) != 0)
				return "";
			var key = keyCode | (pushedKeys & Keys.Shift);
			// Tries each printable ASCII character from space to tilde and returns the first whose
			// key and Shift match; for example, Keys.D1 with Shift gives "!".
			for (var c = ' '; c <= '~'; c++)
				if (KeyboardHelper.ConvertCharToVirtualKey(c) == key)
					return c.ToString();
			return "";
		}
	}
}
