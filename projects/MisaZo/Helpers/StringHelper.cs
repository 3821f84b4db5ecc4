using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using MisaZo.Enums;
using MisaZo.Types;

namespace MisaZo.Helpers
{
	public static class StringHelper
	{
		public static int Count(StringInput str, string search, int startIndex = -1, Direction direction = Direction.Next)
		{
			if (startIndex == -1)
				switch (direction)
				{
					case Direction.Previous:
						startIndex = str.Length;
						break;
					case Direction.Next:
						startIndex = 0;
						break;
				}
			var res = 0;
			LoopHelper.PerformLoop(startIndex, 0, str.Length - search.Length, direction, (ref int i) =>
			{
				var isMatch = true;
				for (var j = 0; j < search.Length; j++)
				{
					if (str[i + j] != search[j])
					{
						isMatch = false;
						break;
					}
				}
				if (isMatch)
				{
					res++;
					i += (search.Length - 1) * direction.GetCoefficient();
				}
				return true;
			});
			return res;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool IsNullOrEmpty([NotNullWhen(false)] string str) => string.IsNullOrEmpty(str);

		public static void SkipWhitespace(string text, int limit, Direction direction, ref int i)
		{
			switch (direction)
			{
				case Direction.Previous:
				{
					i--;
					limit--;
					while (i > limit && char.IsWhiteSpace(text[i]))
					{
						i--;
					}
					i++;
					break;
				}
				case Direction.Next:
				{
					while (i < limit && char.IsWhiteSpace(text[i]))
					{
						i++;
					}
					break;
				}
			}
		}
	}
}
