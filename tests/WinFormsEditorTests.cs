/*
 * Tests the find and replace form and operation, the SQL Server discovery helpers and the
 * connection string control. The constructor points the browser lookup at the local machine before
 * each fact. The editor facts connect the find logic to a text box or a local string through
 * delegates that get and set the text and the selection, so each result shows up in that target.
 * The SQL facts need a reachable local server instance, and the last fact opens real connections.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Enums;
using MisaZo.FindReplace;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Forms;
using Xunit;

namespace Tests
{
	/// <summary> MisaZo.Win.Forms part 2: find/replace and the SQL Server connection controls. </summary>
	public class WinFormsEditorTests
	{
		public WinFormsEditorTests()
		{
			// the setting SqlServerBrowserAddresses: the SQL Server stand-in's browser on this machine
			SqlServerHelper.BrowserAddresses = new[] { "127.0.0.1" };
		}

		/// <summary>
		/// Turns a text box selection into a start and end range; for example, start 4 with length
		/// 3 gives 4..7.
		/// </summary>
		private static Range<int> Selection(TextBox box) => new Range<int>(box.SelectionStart, box.SelectionStart + box.SelectionLength);

		private static void Click(Form form, string button) => FormTest.Field<Button>(form, button).PerformClick();

		[Fact]
		public void Find_replace_form_finds_forward_and_back_replaces_one_and_all()
		{
			using var owner = new Form();
			var box = new TextBox { Multiline = true, Text = "one cat, two Cats, no dog" };
			owner.Controls.Add(box);
			using var form = new FindReplaceForm(() => box.Text, text => box.Text = text, () => Selection(box), range => box.Select(range.Start, range.End - range.Start));
			form.Show(owner);
			var label = FormTest.Field<Label>(form, "lblResult");

			form.Show("cat", owner);
			Click(form, "btnFind");
			Assert.Equal("cat", box.SelectedText);
			// Matching ignores case by default, so the second find lands on "Cat" at 13.
			Assert.Equal(4, box.SelectionStart);
			Click(form, "btnFind");
			Assert.Equal(13, box.SelectionStart);
			form.FindReverse(owner);
			Assert.Equal(4, box.SelectionStart);

			FormTest.Field<TextBox>(form, "tbReplace").Text = "bird";
			// Replace changes the selected match and then selects the next one, "Cat".
			Click(form, "btnReplace");
			Assert.Equal("one bird, two Cats, no dog", box.Text);
			Assert.Equal("Cat", box.SelectedText);
			Click(form, "btnReplaceAll");
			Assert.Equal("one bird, two birds, no dog", box.Text);

			FormTest.Field<TextBox>(form, "tbFind").Text = "cow";
			Click(form, "btnFind");
			// A search with no match reports "Not found" in the result label.
			Assert.Equal("Not found", label.Text);
		}

		[Fact]
		public void Find_goes_round_the_end_and_regex_replaces_with_groups()
		{
			var text = "a1 b22 c333";
			var selection = new Range<int>(0);
			var options = new FindReplaceOptions { Find = @"[a-z](\d+)", Mode = FindReplaceMode.Regex, Replace = "<$1>" };
			var operation = new FindReplaceOperation(options, new CurrentDocumentSource(() => text, t => text = t, () => selection), range => selection = range);

			// Searching backward from 0 wraps round to the last match, c333 at 7..11.
			Assert.True(operation.Find(Direction.Backward));
			Assert.Equal(new Range<int>(7, 11), selection);
			Assert.True(operation.Find(Direction.Forward));
			// Searching forward from the end wraps round to the first match, a1 at 0..2.
			Assert.Equal(new Range<int>(0, 2), selection);

			Assert.True(operation.Replace());
			Assert.Equal("<1> b22 c333", text);
			// After a1 becomes <1>, the text is one character longer, and the next match, b22, is
			// selected at 4..7.
			Assert.Equal(new Range<int>(4, 7), selection);
			Assert.True(operation.ReplaceAll());
			Assert.Equal("<1> <22> <333>", text);
			// After Replace All no letter followed by digits remains, so finding fails.
			Assert.False(operation.Find(Direction.Forward));

			// in text mode the same pattern is plain text, and case counts only when asked
			options.Mode = FindReplaceMode.Text;
			options.Find = "<22>";
			// In text mode, "<22>" is found as plain text.
			Assert.True(operation.Find(Direction.Forward));
			options.Find = "X";
			text = "x";
			// Without MatchCase, X finds x; with MatchCase the same search fails.
			Assert.True(operation.Find(Direction.Forward));
			options.MatchCase = true;
			Assert.False(operation.Find(Direction.Forward));
		}

		[Fact]
		public void Browser_finds_the_stand_in_instance_and_its_port()
		{
			var instance = SqlServerHelper.Seek().Single();

			Assert.Equal("STANDIN", instance.InstanceName);
			Assert.Equal(14330, instance.TcpPort);
			// GetInstances lists the instance names for the server that the browser reported.
			Assert.Equal(new[] { "STANDIN" }, SqlServerHelper.GetInstances(instance.ServerName));
		}

		[Fact]
		public void Connection_string_control_lists_servers_instances_and_databases_and_gives_a_connection_string_that_opens()
		{
			using var form = new Form();
			var uc = new ConnectionStringUC();
			form.Controls.Add(uc);
			form.Show();
			var server = FormTest.Field<SqlServerComboBox>(uc, "cmbServer");
			var instance = FormTest.Field<SqlInstanceComboBox>(uc, "cmbInstance");
			var database = FormTest.Field<SqlDatabaseComboBox>(uc, "cmbDatabase");

			FormTest.Field<TextBox>(uc, "txtUsername").Text = "sa";
			// The password comes from the environment variable when it is set, otherwise from a
			// fixed default.
			FormTest.Field<PasswordUC>(uc, "ucPassword").Value = Environment.GetEnvironmentVariable("GOODSQL_SA_PASSWORD") ?? "GoodSql.Stand-in1";
			uc.ValidateChildren();
			// Dropping down the server list starts the server search. Each following list fills
			// only after the previous choice is made, so the test waits for each list in turn.
			server.DroppedDown = true;
			FormTest.WaitFor(() => server.Items.Contains("127.0.0.1"));
			server.Text = "127.0.0.1";
			FormTest.WaitFor(() => instance.Items.Contains("STANDIN"));
			instance.Text = "STANDIN";
			FormTest.WaitFor(() => database.Items.Contains("master"));
			database.Text = "master";
			// ValidateChildren pushes the entered values into Value before it is read.
			uc.ValidateChildren();

			Assert.Equal(DatabaseAuthType.DBLogin, uc.Value.AuthType);
			using (var connection = new SqlConnection(ConnectionStringHelper.ToString(uc.Value)))
			{
				connection.Open();
				Assert.Equal("master", connection.Database);
			}

			FormTest.Field<PasswordUC>(uc, "ucPassword").Value = "wrong";
			uc.ValidateChildren();
			using (var connection = new SqlConnection(ConnectionStringHelper.ToString(uc.Value)))
				Assert.Equal(18456, Assert.Throws<SqlException>(() => connection.Open()).Number);
		}
	}
}
