/*
 * Unit tests for the MisaZo helper library. Each fact builds its input in memory, or in a new
 * temporary folder, calls one helper, and asserts on what comes back. They cover template
 * formatting, CSV round trips, event coalescing, dispatch to a method named after an enum value,
 * file-write fallbacks, collection extensions, regex building, path masks, running a shell command
 * and MIME lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MisaZo.Helpers;
using MisaZo.Types;
using Xunit;

namespace Tests
{
	public class MisaZoCoreTests
	{
		[Fact]
		public void FormattedString_fills_names_positions_and_dictionaries()
		{
			Assert.Equal("10.0.0.5 - web1", new FormattedString("{Server} - {Name}", new { Server = "10.0.0.5", Name = "web1" }).ToString());
			Assert.Equal("a 7 b", new FormattedString("a {0} b", 7).ToString());
			// Doubled braces stand for a literal brace, so "{{y}}" prints "{y}" and is never
			// looked up as a name.
			Assert.Equal("x=1, {y}", new FormattedString("x={x}, {{y}}", new Dictionary<string, object> { ["x"] = 1 }).ToString());
			// The text after the colon is used as the value's format string, so the DateTime comes
			// out as "2024-02-29".
			Assert.Equal("2024-02-29", new FormattedString("{Date:yyyy-MM-dd}", new { Date = new DateTime(2024, 2, 29) }).ToString());
			// A name missing from a dictionary gives KeyNotFoundException, while a property
			// missing from an object gives MissingMemberException, so the exception type tells
			// which kind of source lacked the name.
			Assert.Throws<KeyNotFoundException>(() => new FormattedString("{missing}", new Dictionary<string, object>()).ToString());
			Assert.Throws<MissingMemberException>(() => new FormattedString("{Missing}", new { Name = "x" }).ToString());
		}

		[Fact]
		public void Csv_written_then_read_keeps_quotes_separators_and_new_lines()
		{
			// The fields include a comma, embedded quotes, a line break and an empty string, and
			// each of these must be quoted or escaped to survive the round trip.
			var rows = new[] { new[] { "plain", "with, comma", "with \"quote\"", "two\nlines" }, new[] { "2", "", "x", "y" } };
			var writer = new StringWriter();
			var csv = new CsvWriter();
			csv.WriteHeader(writer, new[] { "a", "b", "c", "d" });
			foreach (var row in rows)
				csv.WriteRow(writer, row);

			// The reader takes lines, not raw text, so line ends are normalised to "\n" and the
			// final one is trimmed before splitting. The quoted "two\nlines" field then spans two
			// lines, and the reader must join them back together.
			var content = new CsvReader().Enumerate(writer.ToString().Replace("\r\n", "\n").TrimEnd('\n').Split('\n'));

			Assert.Equal(new[] { "a", "b", "c", "d" }, content.ColumnNames);
			// The header row comes back as ColumnNames and is not repeated among Rows.
			Assert.Equal(rows, content.Rows.Select(r => r.ToArray()).ToArray());
		}

		/// <summary>
		/// The first case puts an escaped quote right before a line break inside a quoted field,
		/// and that quote must not be read as the closing one. The second case needs a field
		/// holding the ";" delimiter to be quoted.
		/// </summary>
		[Theory]
		[InlineData(",", "x", "ends with \"quote\"\nnext")]
		[InlineData(";", "a;b", "c")]
		public void Csv_row_read_back_with_its_delimiter_and_an_escaped_quote_at_a_line_end(string delimiter, string first, string second)
		{
			var writer = new StringWriter();
			new CsvWriter { Delimiter = delimiter }.WriteRow(writer, new[] { first, second });

			// HeaderRow is false, so the single written row comes back as data rather than as
			// column names.
			var content = new CsvReader { HeaderRow = false, Delimiter = delimiter }.Enumerate(writer.ToString().Replace("\r\n", "\n").TrimEnd('\n').Split('\n'));

			Assert.Equal(new[] { new[] { first, second } }, content.Rows.Select(r => r.ToArray()).ToArray());
		}

		[Fact]
		public void EventJoiner_raises_once_for_updates_inside_an_update()
		{
			var raised = 0;
			var joiner = new EventJoiner(() => raised++);

			// Raises inside an Update, including those from a nested Update, are held back and
			// joined into one call when the outermost Update ends, so raised goes from 0 to 1.
			joiner.Update(() =>
			{
				joiner.Raise();
				joiner.Update(() => joiner.Raise());
				joiner.Raise();
			});
			Assert.Equal(1, raised);

			// With suppress set, the Raise inside this Update is dropped. A Raise outside any
			// Update then fires at once and takes the count to 2.
			joiner.Update(() => joiner.Raise(), suppress: true);
			Assert.Equal(1, raised);
			joiner.Raise();
			Assert.Equal(2, raised);
		}

		enum Shape { Circle, Square, Line }

		class ShapeHandler
		{
			public readonly List<string> Calls = new List<string>();
			void Draw_Circle() => Calls.Add("circle");
			void Draw_Square() => Calls.Add("square");
			/// <summary>
			/// The name is built from the prefix and the enum value, so Square finds Draw_Square
			/// and passes it as an Action to the invoker. Line has no Draw_Line method, so the
			/// default runs instead.
			/// </summary>
			public void Draw(Shape shape) => FlowHelper.CallEnumMethod<ShapeHandler, Shape, Action>(this, "Draw_", shape, a => a(), () => Calls.Add("default"));
		}

		[Fact]
		public void CallEnumMethod_calls_the_method_named_after_the_value_or_the_default()
		{
			var handler = new ShapeHandler();

			handler.Draw(Shape.Square);
			handler.Draw(Shape.Circle);
			handler.Draw(Shape.Line);

			Assert.Equal(new[] { "square", "circle", "default" }, handler.Calls);
		}

		[Fact]
		public void FileHelper_writes_to_another_name_when_the_file_is_in_use()
		{
			var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			var path = Path.Combine(dir, "out.txt");

			// FileShare.None keeps out.txt locked, so the write fails there. The handler from
			// CreateAlreadyUsedFileErrorHandler makes WriteAllText write out_1.txt instead and
			// return true.
			using (new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
				Assert.True(FileHelper.WriteAllText(path, "text", FileHelper.CreateAlreadyUsedFileErrorHandler()));

			Assert.Equal("text", File.ReadAllText(Path.Combine(dir, "out_1.txt")));
			// The folder does not exist and the handler does nothing, so the write fails and
			// returns false. The folder handler on the next line lets the same kind of write
			// succeed.
			Assert.False(FileHelper.WriteAllText(Path.Combine(dir, "missing", "x.txt"), "text", (s, e) => { }));
			Assert.True(FileHelper.WriteAllText(Path.Combine(dir, "created", "x.txt"), "text", FileHelper.CreateNewFolderErrorHandler()));
		}

		class Folder { public string Name; public List<object> Items = new List<object>(); }

		[Fact]
		public void Collection_extras_the_programs_use()
		{
			Assert.Equal("1, 2, 3", new[] { 1, 2, 3 }.ToDelimitedString(", "));
			// With these extra arguments the empty middle element is left out, giving "a|c" rather
			// than "a||c".
			Assert.Equal("a|c", new[] { "a", "", "c" }.ToDelimitedString("|", false, s => s));

			var dictionary = new Dictionary<string, List<int>>();
			// On first use the key gets a new list, which is stored and returned. Later calls
			// return that same list, so both adds land in it.
			dictionary.GetByKeyOrAdd("k").Add(1);
			dictionary.GetByKeyOrAdd("k").Add(2);
			Assert.Equal(new[] { 1, 2 }, dictionary["k"]);

			var pool = new Stack<List<int>>();
			// The stack is empty, so a new list is made and the initializer adds 9. The second
			// call pops the pushed list without running an initializer again, so the list stays
			// [9].
			var created = pool.PopOrCreate(l => l.Add(9));
			pool.Push(created);
			Assert.Same(created, pool.PopOrCreate());
			Assert.Equal(new[] { 9 }, created);

			var dependencies = new Dictionary<string, string[]> { ["app"] = new[] { "lib", "util" }, ["lib"] = new[] { "util" }, ["util"] = new string[0] };
			// Each item follows what it depends on, and "util", reached from both "app" and "lib",
			// appears only once. Adding util→app closes a cycle, which throws ArgumentException.
			Assert.Equal(new[] { "util", "lib", "app" }, new[] { "app" }.OrderByTopological(x => dependencies[x]));
			dependencies["util"] = new[] { "app" };
			Assert.Throws<ArgumentException>(() => new[] { "app" }.OrderByTopological(x => dependencies[x]));

			var root = new Folder { Name = "root" };
			var sub = new Folder { Name = "sub" };
			sub.Items.Add("b");
			root.Items.AddRange(new object[] { "a", sub, "c" });
			// Folder elements are replaced in place by their own Items, so order is kept as a, b,
			// c, and the folders themselves are not returned.
			Assert.Equal(new[] { "a", "b", "c" }, root.Items.SelectRecursive<object, Folder, string>(f => f.Items));
		}

		[Fact]
		public void RegexHelper_builds_patterns()
		{
			// The pattern is a "Name" group of one or more characters other than "=", "&" or "]",
			// then "=", then either the literal "a+b" or one digit. Text escapes the "+", which is
			// why "key=ab" does not match.
			var pattern = RegexHelper.Group(RegexHelper.OneOrMore(RegexHelper.NotCharacters("=", "&", "]")), "Name") + RegexHelper.Text("=") + RegexHelper.Group(RegexHelper.OR(RegexHelper.Text("a+b"), RegexHelper.Digit));
			var regex = new System.Text.RegularExpressions.Regex(RegexHelper.Start + pattern + RegexHelper.End);

			Assert.True(regex.IsMatch("key=a+b"));
			Assert.False(regex.IsMatch("k]ey=a+b"));
			Assert.Equal("key", regex.Match("key=7").Groups["Name"].Value);
			Assert.False(regex.IsMatch("key=ab"));
			Assert.False(regex.IsMatch("k&y=7"));
		}

		[Fact]
		public void PathHelper_fits_a_mask_from_the_path_start()
		{
			Assert.True(PathHelper.FitsMask("notes.txt", "*.txt"));
			Assert.True(PathHelper.FitsMask("file.txt", "f?le.txt"));
			// The mask has to fit from the start of the path, so "file.txt" does not match
			// "myfile.txt".
			Assert.False(PathHelper.FitsMask("myfile.txt", "file.txt"));
		}

		[Fact]
		public void ShellHelper_runs_a_command_and_returns_its_output()
		{
			// The result is a pair of exit code and standard output. Trim removes the line end
			// that echo adds.
			var result = ShellHelper.Run("echo", "hello world");

			Assert.Equal(0, result.Item1);
			Assert.Equal("hello world", result.Item2.Trim());
		}

		[Fact]
		public void MIMEHelper_maps_extensions_and_types_both_ways()
		{
			Assert.Equal("application/pdf", MIMEHelper.GetMime(".pdf"));
			// The extension is accepted with or without its leading dot. Unknown extensions give
			// "application/octet-stream".
			Assert.Equal("image/png", MIMEHelper.GetMime("png"));
			Assert.Equal("application/octet-stream", MIMEHelper.GetMime(".unknown"));
			// The reverse lookup returns the extension without a dot.
			Assert.Equal("jpg", MIMEHelper.GetExtension("image/jpeg"));
		}
	}
}
