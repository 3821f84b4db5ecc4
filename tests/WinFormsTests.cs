/*
 * WinForms tests for MisaZo.Win: settings persistence, editor controls and forms bound to objects,
 * window tracking, navigation history, TextArea repainting and key mapping. SettingsProvider keeps
 * static state, so each settings test calls Load first to choose the storage mode and deletes the
 * files it uses. Form tests reach private controls and handlers through FormTest.Field and
 * FormTest.Raise.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using MisaZo.Types;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Helpers;
using MisaZo.Win.Settings;
using Xunit;

namespace Tests
{
	public class WinFormsTests
	{
		public abstract class Item { public string Name { get; set; } }
		public class Folder : Item { public List<Item> Items { get; set; } = new List<Item>(); }
		public class Host : Item { public string Server { get; set; } }

		/// <summary>
		/// The attribute chooses where each settings class is stored. The RoamingUser file is
		/// expected under the ApplicationData folder.
		/// </summary>
		[SettingsStorage(SettingsStorageMode.File)]
		public class ProgramSettings
		{
			public IList<Item> Items { get; set; } = new List<Item>();
			public NetworkCredential Login { get; set; }
			public WindowSettings Window { get; set; } = new WindowSettings();
		}

		[SettingsStorage(SettingsStorageMode.RoamingUser)]
		public class RoamingSettings
		{
			public Dictionary<string, List<string>> Databases { get; set; } = new Dictionary<string, List<string>>();
		}

		[Theory]
		[InlineData(SettingsStorageMode.ConfigFile)]
		[InlineData(SettingsStorageMode.AppDataFolder)]
		public void Settings_are_saved_and_loaded_back(SettingsStorageMode mode)
		{
			SettingsProvider.Load(mode);
			// The paths are read after Load, so they belong to the mode under test and can be
			// deleted in finally.
			var files = new[] { SettingsProvider.GetFilePath(typeof(ProgramSettings)), SettingsProvider.GetFilePath(typeof(RoamingSettings)) };
			try
			{
				var settings = SettingsProvider<ProgramSettings>.Settings;
				var folder = new Folder { Name = "Lab" };
				folder.Items.Add(new Host { Name = "web1", Server = "10.0.0.5" });
				settings.Items.Add(folder);
				settings.Login = new NetworkCredential("admin", "secret", "LAB");
				settings.Window.Size = new Size(640, 480);
				SettingsProvider<RoamingSettings>.Settings.Databases["srv"] = new List<string> { "db1" };
				// Save writes both settings classes. Loading again replaces the cached instances,
				// which is why loaded is a different object from settings.
				SettingsProvider.Save(mode);

				SettingsProvider.Load(mode);
				var loaded = SettingsProvider<ProgramSettings>.Settings;

				Assert.NotSame(settings, loaded);
				// The items come back as their concrete Folder and Host types, not as the abstract
				// Item.
				var host = Assert.IsType<Host>(Assert.IsType<Folder>(loaded.Items.Single()).Items.Single());
				Assert.Equal("10.0.0.5", host.Server);
				Assert.Equal(("admin", "secret", "LAB"), (loaded.Login.UserName, loaded.Login.Password, loaded.Login.Domain));
				Assert.Equal(new Size(640, 480), loaded.Window.Size);
				Assert.Equal(new[] { "db1" }, SettingsProvider<RoamingSettings>.Settings.Databases["srv"]);
				Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), files[1]);
				// In ConfigFile mode, settings marked File are kept in the program's own folder.
				if (mode == SettingsStorageMode.ConfigFile)
					Assert.Equal(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'), Path.GetDirectoryName(files[0]));
			}
			finally
			{
				foreach (var file in files) File.Delete(file);
			}
		}

		[Fact]
		public void Missing_settings_file_gives_fresh_settings()
		{
			SettingsProvider.Load(SettingsStorageMode.ConfigFile);
			// With the file gone, the first access creates fresh default settings and caches them,
			// so a second access returns the same object.
			File.Delete(SettingsProvider.GetFilePath(typeof(ProgramSettings)));

			var settings = SettingsProvider<ProgramSettings>.Settings;

			Assert.Empty(settings.Items);
			Assert.Null(settings.Login);
			Assert.Same(settings, SettingsProvider<ProgramSettings>.Settings);
		}

		[Fact]
		public void SingleObjectUC_shows_the_properties_and_writes_an_edit_back()
		{
			var host = new Host { Name = "web1", Server = "10.0.0.5" };
			using var form = new Form();
			var uc = new SingleObjectUC { Size = new Size(400, 300) };
			form.Controls.Add(uc);
			var modified = 0;
			uc.ObjectModified += (s, e) => modified++;

			// Setting SelectedObject builds a label and a text box for each property. Typing into
			// a box writes the property at once and raises ObjectModified.
			uc.SelectedObject = host;

			var labels = uc.SelectRecursive().OfType<Label>().Select(l => l.Text).ToList();
			Assert.Contains("Server", labels);
			Assert.Contains("Name", labels);
			var textBoxes = uc.SelectRecursive().OfType<TextBox>().ToList();
			var serverBox = textBoxes.Single(t => t.Text == "10.0.0.5");
			serverBox.Text = "10.0.0.6";
			Assert.Equal("10.0.0.6", host.Server);
			Assert.True(modified > 0);
		}

		[Fact]
		public void ScheduleUC_writes_typed_times_into_a_schedule_that_had_none()
		{
			// Time starts as null, so the control has to create the time part when a time is
			// typed.
			var schedule = new Schedule { Day = new Schedule.Frequency<int>(1), Time = null };
			using var form = new Form();
			var uc = new ScheduleUC();
			form.Controls.Add(uc);

			uc.SelectedObject = schedule;
			uc.SelectRecursive().OfType<TextBox>().Single(t => t.Name == "tbTimes").Text = "09:00";

			Assert.Equal(TimeSpan.FromHours(9), schedule.Time.Ranges.Single().Start);
		}

		[Fact]
		public void CollectionForm_adds_an_item_of_a_chosen_subclass_and_removes_one()
		{
			var list = new List<Item> { new Host { Name = "old" } };
			using var form = new CollectionForm();
			// Edit shows the form modally, so the clicks run from Shown. Add opens a menu whose
			// items carry a subclass Type in Tag. Picking Folder appends it at index 1 and selects
			// it. The old item is then removed, and Ok makes Edit return true.
			form.Shown += (s, e) =>
			{
				FormTest.Field<Button>(form, "btnAdd").PerformClick();
				var cmType = FormTest.Field<ContextMenuStrip>(form, "cmType");
				var folderItem = cmType.Items.Cast<ToolStripItem>().Single(i => (Type)i.Tag == typeof(Folder));
				FormTest.Raise(cmType, "OnItemClicked", new ToolStripItemClickedEventArgs(folderItem));
				var lb = FormTest.Field<ListBoxEx>(form, "lb");
				Assert.Equal(1, lb.SelectedIndex);
				// The selection is cleared first so that only index 0 is selected and Remove takes
				// out just the old host.
				lb.SelectedIndices.Clear();
				lb.SelectedIndex = 0;
				FormTest.Field<Button>(form, "btnRemove").PerformClick();
				FormTest.Field<Button>(form, "btnOk").PerformClick();
			};

			Assert.True(form.Edit(list, typeof(Item)));

			Assert.IsType<Folder>(Assert.Single(list));
		}

		[Fact]
		public void ExceptionForm_shows_the_message_and_the_exception()
		{
			var form = ExceptionForm.One;
			// Closing the form as soon as it is shown lets Show return within the test.
			EventHandler close = (s, e) => form.Close();
			form.Shown += close;

			ExceptionForm.Show(new InvalidOperationException("disk full"), " while saving.");
			form.Shown -= close; // the form is shared: the program's later errors must stay open

			// The message is "Error occurred", then the supplied suffix, a line break and the
			// exception's own message.
			Assert.Equal("Error occurred while saving." + Environment.NewLine + "disk full", form.Message);
			Assert.Contains("InvalidOperationException", form.Details);
		}

		[Fact]
		public void FormBase_restores_and_tracks_the_window_from_WindowSettings()
		{
			var settings = new WindowSettings { Location = new Point(40, 50), Size = new Size(300, 200) };
			// Manual start position stops the form from moving itself, so the location from
			// LoadSettings stays in place.
			using var form = new FormBase { StartPosition = FormStartPosition.Manual };

			form.LoadSettings(settings);
			form.Show();

			Assert.Equal(new Point(40, 50), form.Location);
			Assert.Equal(new Size(300, 200), form.Size);
			// A later resize is written back into the same WindowSettings object.
			form.Size = new Size(320, 240);
			Assert.Equal(new Size(320, 240), settings.Size);
			Assert.Equal(FormWindowState.Normal, settings.State);
		}

		[Fact]
		public void HistoryPath_goes_back_and_forward_and_drops_the_steps_ahead_on_goto()
		{
			var history = new HistoryPath<string>("a");
			history.Goto("b");
			history.Goto("c");

			// History is a, b, c. Back gives b, then a, and a third Back fails at the start.
			// Forward gives b. Goto "d" drops "c", so Forward fails. The history is now a, b, d,
			// and Back with a predicate steps past b to a.
			Assert.True(history.Back(out var back) && back == "b");
			Assert.True(history.Back(out _));
			Assert.False(history.Back(out _));
			Assert.True(history.Forward(out var forward) && forward == "b");
			history.Goto("d");
			Assert.False(history.Forward(out _));
			Assert.True(history.Back(out _, x => x == "a"));
			Assert.Equal("a", history.Current);
		}

		[Fact]
		public void TextArea_shows_only_its_new_text_on_the_caret_line_where_a_longer_one_was()
		{
			using var form = new Form { Size = new Size(600, 300) };
			var area = new TextArea { Dock = DockStyle.Fill, BackColor = Color.White, ForeColor = Color.Black };
			form.Controls.Add(area);
			form.Show();
			area.Value = "Error: #0 on line 0 in '': a longer line";
			area.Refresh();
			area.Value = "ok"; // as the query tab's Messages page after another run
			area.Refresh();

			var shown = FormTest.Field<Bitmap>(area, "_b");
			// The area right of "ok" on the first line is read from the backing bitmap. It must be
			// all background, which shows that the longer text painted earlier was cleared.
			var right = Enumerable.Range(60, 300).SelectMany(x => Enumerable.Range(2, 8).Select(y => shown.GetPixel(x, y).ToArgb()));
			Assert.All(right, pixel => Assert.Equal(Color.White.ToArgb(), pixel));
		}

		[Fact]
		public void KeyboardHelper_gives_the_key_of_a_character_with_Shift_when_needed()
		{
			Assert.Equal(Keys.A, KeyboardHelper.ConvertCharToVirtualKey('a'));
			// Uppercase letters and shifted symbols come back with Shift added: '!' uses the 1 key
			// and '_' uses the minus key.
			Assert.Equal(Keys.A | Keys.Shift, KeyboardHelper.ConvertCharToVirtualKey('A'));
			Assert.Equal(Keys.D1 | Keys.Shift, KeyboardHelper.ConvertCharToVirtualKey('!'));
			Assert.Equal(Keys.D7, KeyboardHelper.ConvertCharToVirtualKey('7'));
			Assert.Equal(Keys.OemMinus | Keys.Shift, KeyboardHelper.ConvertCharToVirtualKey('_'));
		}
	}
}
