using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Win.Settings;

namespace MisaZo.Win.Forms.Controls
{
	/// <summary> A combo box of machine names: those typed before (kept in the user's settings) and, when it drops down, those <see cref="GetMachines"/> finds. </summary>
	public class MachineComboBox : ComboBoxEx
	{
		/// <summary>
		/// Saved per roaming user.
		/// </summary>
		[SettingsStorage(SettingsStorageMode.RoamingUser)]
		private class MachineSettings
		{
			public List<string> Machines { get; set; } = new List<string>();
		}

		/// <summary> The machines to offer; by default those typed before. </summary>
		public virtual IEnumerable<string> GetMachines() => GetSavedMachines();

		public IEnumerable<string> GetSavedMachines() => SettingsProvider<MachineSettings>.Settings.Machines;

		/// <summary> Emptied, it selects no machine, as in .NET (Mono kept the index, and the same machine picked again raised no TextChanged). </summary>
		public override string Text
		{
			get => base.Text;
			set
			{
				base.Text = value;
				if (string.IsNullOrEmpty(value))
					SelectedIndex = -1;
			}
		}

		/// <summary> Lists the machines, keeping the text typed. </summary>
		public void Bind(IEnumerable<string> machines)
		{
			var text = Text;
			Items.Clear();
			// Case is ignored: "PC1" and "pc1" show once, as whichever comes first.
			Items.AddRange(machines.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(m => m, StringComparer.OrdinalIgnoreCase).ToArray<object>());
			// Items.Clear can change Text, so the typed text is put back.
			Text = text;
		}

		protected override void OnDropDown(EventArgs e)
		{
			base.OnDropDown(e);
			// Errors from listing are swallowed, leaving the list as it was before.
			try
			{
				Bind(GetSavedMachines().Concat(GetMachines()).ToList());
			}
			catch
			{
			}
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			// A non-empty name that isn't already saved (ignoring case) is saved when focus leaves
			// the box.
			if (!string.IsNullOrEmpty(Text) && !GetSavedMachines().Contains(Text, StringComparer.OrdinalIgnoreCase))
			{
				SettingsProvider<MachineSettings>.Settings.Machines.Add(Text);
				SettingsProvider.Save();
			}
		}
	}
}
