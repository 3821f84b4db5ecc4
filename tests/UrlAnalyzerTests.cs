/*
 * Checks that text typed into the URL box fills the scheme, domain and path boxes and the query
 * and hash parameter lists, and that Ctrl+C copies the selected value. Rows flattens a ListView
 * into name and value pairs for comparison.
 */
using System.Linq;
using System.Windows.Forms;
using TELLAVEL.UrlAnalyzer;
using Xunit;

namespace Tests
{
	public class UrlAnalyzerTests
	{
		private static string[][] Rows(ListView listView)
			=> listView.Items.Cast<ListViewItem>().Select(i => new[] { i.SubItems[0].Text, i.SubItems[1].Text }).ToArray();

		[Fact]
		public void Url_is_split_into_its_parts_with_unescaped_parameters()
		{
			using var form = new MainForm();
			FormTest.Field<TextBox>(form, "tbUrl").Text = "https://ex.com/a/b?x=1&y=hello+w%20d%2B1#k=v";

			Assert.Equal("https", FormTest.Field<TextBox>(form, "txtScheme").Text);
			Assert.Equal("ex.com", FormTest.Field<TextBox>(form, "txtDomain").Text);
			Assert.Equal("/a/b", FormTest.Field<TextBox>(form, "txtPath").Text);
			// Both + and %20 become spaces while %2B becomes a literal plus, giving "hello w d+1".
			Assert.Equal(new[] { new[] { "x", "1" }, new[] { "y", "hello w d+1" } }, Rows(FormTest.Field<ListView>(form, "lvQueryString")));
			Assert.Equal(new[] { new[] { "k", "v" } }, Rows(FormTest.Field<ListView>(form, "lvHashString")));
		}

		[Fact]
		public void Text_that_is_no_uri_is_read_as_a_query_string()
		{
			using var form = new MainForm();
			// Text without a scheme is parsed as a bare query string.
			FormTest.Field<TextBox>(form, "tbUrl").Text = "a=1&b=2";

			Assert.Equal(new[] { new[] { "a", "1" }, new[] { "b", "2" } }, Rows(FormTest.Field<ListView>(form, "lvQueryString")));
		}

		[Fact]
		public void Ctrl_C_copies_the_value_of_the_selected_row()
		{
			using var form = new MainForm();
			// Unlike the other facts, this one shows the form before selecting a row and sending
			// keys.
			form.Show();
			FormTest.Field<TextBox>(form, "tbUrl").Text = "https://ex.com/?x=1#k=hash%20value";
			var lvHash = FormTest.Field<ListView>(form, "lvHashString");
			lvHash.Items[0].Selected = true;

			FormTest.Raise(lvHash, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.C));

			Assert.Equal("hash value", Clipboard.GetText());
		}
	}
}
