/*
 * Finds the character that follows a given one in an ordered alphabet and reports whether it
 * wrapped around to the start. Alphabets built from ranges are cached in a shared dictionary under
 * a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Helpers;
using MisaZo.Types;

namespace MisaZo
{
	public static class _Char_Extensions
	{
		/// <summary>
		/// Shared by all threads; every read and write happens under a lock on this dictionary.
		/// </summary>
		private static readonly Dictionary<HashableEnumerable<Range<char>>, char[]> _rangeArrayToCharArray = new Dictionary<HashableEnumerable<Range<char>>, char[]>();

		public static PickNextCharResult PickNext(this char This, bool digits)
		{
			if (digits)
				return This.PickNext(
					new Range<char>('a', 'z'),
					new Range<char>('A', 'Z'),
					new Range<char>('0', '9'));

			return This.PickNext(
				new Range<char>('a', 'z'),
				new Range<char>('A', 'Z'));
		}

		/// <summary>
		/// Ranges are joined in the order given. With (a-z, A-Z), 'z' yields 'A' and is not
		/// wrapped; with the digits overload, '9' yields 'a' with Wrapped true.
		/// </summary>
		public static PickNextCharResult PickNext(this char This, params Range<char>[] charRanges)
		{
			HashableEnumerable<Range<char>> hashableRange = new HashableEnumerable<Range<char>>(charRanges);

			char[] charArray;
			lock (_rangeArrayToCharArray)
			{
				if (!_rangeArrayToCharArray.TryGetValue(hashableRange, out charArray))
					_rangeArrayToCharArray[hashableRange] = charArray = charRanges.SelectMany(r => CharHelper.Range(r.Start, r.End)).ToArray();
			}

			return This.PickNext(charArray);
		}

		public static PickNextCharResult PickNext(this char This, params char[] chars)
		{
			int i = chars.IndexOf(This);

			// Characters outside the alphabet cause an exception instead of a default value.
			if (i == -1)
				throw new ArgumentOutOfRangeException("this", "This character is not an item in 'chars' collection.");

			if (i == chars.Length - 1)
				return new PickNextCharResult(chars[0], true);

			return new PickNextCharResult(chars[i + 1], false);
		}

		/// <summary>
		/// Only the ten ASCII letters in the string count, so 'y' and accented vowels return false.
		/// </summary>
		public static bool IsVowel(this char cThis)
		{
			return "euioaEUIOA".Contains(cThis);
		}

		/// <summary>
		/// True for any character that is not in the vowel set, including digits, spaces and
		/// punctuation.
		/// </summary>
		public static bool IsConsonant(this char cThis)
		{
			return !"euioaEUIOA".Contains(cThis);
		}
	}

	public struct PickNextCharResult
	{
		private readonly char _char;
		private readonly bool _wrapped;

		public PickNextCharResult(char c, bool wrapped)
		{
			_char = c;
			_wrapped = wrapped;
		}

		public char Char
		{
			get
			{
				return _char;
			}
		}

		public bool Wrapped
		{
			get
			{
				return _wrapped;
			}
		}
	}
}
