/*
 * A find/replace window that edits one FindReplaceOptions item through the bs BindingSource and
 * reaches the host's text only through the four delegates passed to the constructor. DoFind and
 * DoReplace read the options, convert CRLF to LF, add the text to the autocomplete and MRU lists,
 * save settings, then run the cached FindReplaceOperation and show "Not found" when it returns
 * false. The cached operation is built on first use and dropped whenever the bound item changes.
 * Closing the window by the user, or pressing Escape, only hides it, so the same instance and its
 * state can be shown again.
 */
using System;
using System.Windows.Forms;

using MisaZo.Enums;
using MisaZo.FindReplace;
using MisaZo.Types;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Settings;
using MisaZo.Win.Settings;

namespace MisaZo.Win.Forms.Forms
{
	public partial class FindReplaceForm : FormBase
	{
		/// <summary>
		/// The host's callbacks are kept here and used only when Operation builds its source and
		/// operation.
		/// </summary>
		private readonly Func<string> _getCurrentText;
		private readonly Action<string> _setCurrentText;
		private readonly Func<Range<int>> _getCurrentSelection;
		private readonly Action<Range<int>> _select;
		/// <summary>
		/// Null until Operation is first read. bs_CurrentItemChanged sets it back to null, so the
		/// next read builds a new one.
		/// </summary>
		private FindReplaceOperation _operation;

		public FindReplaceForm(Func<string> getCurrentText, Action<string> setCurrentText, Func<Range<int>> getCurrentSelection, Action<Range<int>> select)
		{
			InitializeComponent();
			this._getCurrentText = getCurrentText;
			this._setCurrentText = setCurrentText;
			this._getCurrentSelection = getCurrentSelection;
			this._select = select;
			(this.bs).SetSingleItem(new FindReplaceOptions());
			// The find and replace boxes start with the saved MRU entries. DoFind and DoReplace
			// add new entries to both the box and the settings.
			this.tbFind.AutoCompleteCustomSource.AddRange(this.UserSettings.FindMRU);
			this.tbReplace.AutoCompleteCustomSource.AddRange(this.UserSettings.ReplaceMRU);
		}

		/// <summary>
		/// A visible window is restored if minimized and activated rather than shown again. A null
		/// or whitespace find leaves the current search text as it is.
		/// </summary>
		public void Show(string find, IWin32Window owner)
		{
			if(this.Visible)
			{
				if(this.WindowState == FormWindowState.Minimized)
				{
					this.WindowState = FormWindowState.Normal;
				}

				this.Activate();
			}
			else
			{
				if(owner == null)
				{
					this.Show();
				}
				else
				{
					this.Show(owner);
				}
			}

			if(!String.IsNullOrWhiteSpace(find))
			{
				this.tbFind.Text = find;
			}

			this.tbFind.Focus();
		}

		/// <summary>
		/// When there is no search text, this opens the window instead of searching. FindReverse
		/// does the same going backward.
		/// </summary>
		public void FindNext(IWin32Window owner)
		{
			if(!String.IsNullOrEmpty(this.tbFind.Text))
			{
				this.DoFind(Direction.Forward);
			}
			else
			{
				this.Show(null, owner);
			}
		}

		public void FindReverse(IWin32Window owner)
		{
			if(!String.IsNullOrEmpty(this.tbFind.Text))
			{
				this.DoFind(Direction.Backward);
			}
			else
			{
				this.Show(null, owner);
			}
		}

		private FindReplaceOptions Options
		{
			get
			{
				// The constructor placed a single FindReplaceOptions item in bs, and this reads it
				// back.
				return (FindReplaceOptions)this.bs[0];
			}
		}

		private FindReplaceOperation Operation
		{
			get
			{
				if(_operation == null)
				{
					IFindReplaceSource s;
					// The switch compares the combo text, so it must match the designer item
					// string exactly. "Selection" and "All open documents" throw
					// NotSupportedException when the operation is built.
					switch(this.cbSource.Text)
					{
						case "Current document":
							s = new CurrentDocumentSource(this._getCurrentText, this._setCurrentText, this._getCurrentSelection);
							break;
						default:
							throw new NotSupportedException();
					}

					this._operation = new FindReplaceOperation(this.Options, s, this._select);
				}

				return this._operation;
			}
		}

		private FindReplaceUserSettings UserSettings
		{
			get
			{
				return SettingsProvider<FindReplaceUserSettings>.Settings;
			}
		}

		private void DoFind(Direction direction)
		{
			this.bs.WriteAllValues();
			// Multi-line boxes yield CRLF, so "a\r\nb" is searched for as "a\nb".
			this.Options.Find = this.Options.Find.Replace("\r\n", "\n");
			this.tbFind.AutoCompleteCustomSource.Ensure(this.Options.Find);
			((System.Collections.IList)this.UserSettings.FindMRU).Ensure(this.Options.Find);
			SettingsProvider.Save(SettingsStorageMode.ForNextInstance);
			if(this.Operation.Find(direction))
			{
				this.lblResult.Text = "";
			}
			else
			{
				this.lblResult.Text = "Not found";
			}
		}

		private void btnFind_Click(object sender, EventArgs e)
		{
			this.DoFind(Direction.Forward);
		}

		private void btnReplace_Click(object sender, EventArgs e)
		{
			this.DoReplace(() => this.Operation.Replace());
		}

		/// <summary>
		/// This prepares the options the same way as DoFind, but also converts Replace and records
		/// it in the replace MRU. The callback picks a single replace or replace all, and its
		/// result sets lblResult.
		/// </summary>
		private void DoReplace(Func<bool> replace)
		{
			this.bs.WriteAllValues();
			this.Options.Find = this.Options.Find.Replace("\r\n", "\n");
			this.Options.Replace = this.Options.Replace.Replace("\r\n", "\n");
			this.tbReplace.AutoCompleteCustomSource.Ensure(this.Options.Replace);
			((System.Collections.IList)this.UserSettings.ReplaceMRU).Ensure(this.Options.Replace);
			SettingsProvider.Save(SettingsStorageMode.ForNextInstance);
			if(replace())
			{
				this.lblResult.Text = "";
			}
			else
			{
				this.lblResult.Text = "Not found";
			}
		}

		private void btnReplaceAll_Click(object sender, EventArgs e)
		{
			this.DoReplace(() => this.Operation.ReplaceAll());
		}

		private void rbText_CheckedChanged(object sender, EventArgs e)
		{
			// With two radio buttons, rbText being unchecked means Regex is selected.
			this.Options.Mode = this.rbText.Checked ? FindReplaceMode.Text : FindReplaceMode.Regex;
		}

		private void bs_CurrentChanged(object sender, EventArgs e)
		{
			// The handler is detached while syncing, so setting Checked does not write Mode back.
			this.rbText.CheckedChanged -= this.rbText_CheckedChanged;
			this.rbText.Checked = this.Options.Mode == FindReplaceMode.Text;
			this.rbText.CheckedChanged += this.rbText_CheckedChanged;
		}

		private void bs_CurrentItemChanged(object sender, EventArgs e)
		{
			this._operation = null;
		}

		private void cbFindMultiLine_CheckedChanged(object sender, EventArgs e)
		{
			// Multi-line stretches the box to the bottom of its split panel. For example, a panel
			// of height 78 with Top 16 gives a box of height 62.
			this.tbFind.Multiline = this.cbFindMultiLine.Checked;
			if(this.tbFind.Multiline)
			{
				this.tbFind.Height = this.tbFind.Parent.Height - this.tbFind.Top;
			}
		}

		private void cbReplaceMultiLine_CheckedChanged(object sender, EventArgs e)
		{
			this.tbReplace.Multiline = this.cbReplaceMultiLine.Checked;
			if(this.tbReplace.Multiline)
			{
				this.tbReplace.Height = this.tbReplace.Parent.Height - this.tbReplace.Top;
			}
		}

		private void tbFind_Enter(object sender, EventArgs e)
		{
			// While the box has focus, the label gets an & prefix, which gives the check box a
			// mnemonic (Alt+M). TrimStart keeps the prefix from doubling.
			this.cbFindMultiLine.Text = this.cbFindMultiLine.Text = "&" + this.cbFindMultiLine.Text.TrimStart('&');
		}

		private void tbFind_Leave(object sender, EventArgs e)
		{
			this.cbFindMultiLine.Text = this.cbFindMultiLine.Text = this.cbFindMultiLine.Text.TrimStart('&');
		}

		private void tbReplace_Enter(object sender, EventArgs e)
		{
			this.cbReplaceMultiLine.Text = this.cbReplaceMultiLine.Text = "&" + this.cbReplaceMultiLine.Text.TrimStart('&');
		}

		private void tbReplace_Leave(object sender, EventArgs e)
		{
			this.cbReplaceMultiLine.Text = this.cbReplaceMultiLine.Text = this.cbReplaceMultiLine.Text.TrimStart('&');
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			// A user close is cancelled and the window hidden, keeping the instance. Other close
			// reasons go ahead.
			if(e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				this.Hide();
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if(keyData == Keys.Escape)
			{
				this.Hide();
				return true;
			}
			else
			{
				return base.ProcessCmdKey(ref msg, keyData);
			}
		}
	}
}
