using System;
using System.Collections.Generic;
using System.IO;
using MisaZo.PropertiesAccessors;
using MisaZo.Types;

public static class _TextWriter_Extensions
{
	private static readonly PlaceHolderParser _placeHolderParser = new PlaceHolderParser();

	/// <summary> Writes the format with each "{Name}" or "{Path.To.Value[:format]}" placeholder replaced by the value of that property path of the object. </summary>
	public static void WriteFormatEx(this TextWriter This, string format, object value)
		=> This.WriteFormatEx(format, field => PropertyPathHelper.GetValue(value, field));

	/// <summary>
	/// A placeholder name missing from values throws KeyNotFoundException.
	/// </summary>
	public static void WriteFormatEx(this TextWriter This, string format, Dictionary<string, object> values)
		=> This.WriteFormatEx(format, field => values[field]);

	public static void WriteFormatEx(this TextWriter This, string format, Func<string, object> resolveField)
	{
		foreach (var part in _placeHolderParser.Parse(format))
		{
			if (part is PlaceHolderParser.PlaceHolderPart placeHolder)
			{
				// Called once per placeholder in order, even when a name repeats.
				var value = resolveField(placeHolder.Field);
				// The format applies only to IFormattable values, through the writer's
				// FormatProvider. Other values go to Write(object), which writes nothing for null.
				This.Write(placeHolder.Format != null && value is IFormattable formattable ? formattable.ToString(placeHolder.Format, This.FormatProvider) : value);
			}
			else
				This.Write(((PlaceHolderParser.LiteralPart)part).Value);
		}
	}

	/// <summary> Writes the items separated by <paramref name="delimiter"/>, each by <paramref name="writeItem"/>. </summary>
	public static void WriteDelimited<T>(this TextWriter This, IEnumerable<T> items, string delimiter, Action<T> writeItem)
	{
		// The delimiter goes between items only. An empty sequence writes nothing.
		var first = true;
		foreach (var item in items)
		{
			if (!first)
				This.Write(delimiter);
			first = false;
			writeItem(item);
		}
	}
}
