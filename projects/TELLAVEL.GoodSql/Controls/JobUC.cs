/*
 * A Windows Forms editor for a Job with a General tab, a Steps tab and a Schedules tab. Edit or
 * SetState installs a State holding Original (null for a new job) and Edited; UpdateDisplay then
 * binds Edited and its Steps and Schedules lists to the three editors. Edit events from the
 * controls call UpdateModifiedFlag, and GetModifiedFlag compares Original with a copy of Edited.
 * ProcessCommand_Save runs the script from GetSaveScript and, only if that succeeds, makes a copy
 * of Edited the new Original.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.GoodSql.Objects;
using TELLAVEL.GoodSql.Win.Forms.Controls;
using TELLAVEL.GoodSql.Win.Forms.Sql.Controls;
using MisaZo;
using MisaZo.Types;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Types;
using MisaZo.Win.Settings;

namespace TELLAVEL.GoodSql.Controls
{
	public class JobUC : DBObjectUserControlBase
	{
		#region State

		/// <summary>
		/// Everything the editor needs to redisplay a job. GetState hands out this instance itself,
		/// and SetState adopts whatever instance it receives.
		/// </summary>
		public class State : ControlStateBase
		{
			public ConnectionString ConnectionString;
			public IDatabaseEditor DatabaseEditor;
			public Job Original { get; set; }
			public Job Edited { get; set; }
		}

		private State _state;

		#endregion

		#region Controls

		private SaveButtonUC ucSaveButton;
		private SingleObjectUC ucSingleObject;
		private TabControl tc;
		private TabPage tpGeneral;
		private TabPage tpSteps;
		private TabPage tpSchedules;
		private CollectionUC ucSteps;
		private CollectionUC ucSchedules;
		private System.ComponentModel.IContainer components = null;

		#endregion

		#region Initialization

		public JobUC()
		{
			InitializeComponent();

			ucSaveButton.GenerateScript += btnGenerateScript_Click;
			ucSaveButton.Save += btnSave_Click;

			ucSteps.ItemBaseType = typeof(Job.Step);
			ucSchedules.ItemBaseType = typeof(Job.Schedule);
		}

		#endregion
		#region Public Methods

		/// <summary>
		/// A null job means a new job: Edited starts as a blank Job and Original stays null, which
		/// later selects the create script and the "(new job)" tab text.
		/// </summary>
		public void Edit(Connection connection, Job job)
		{
			_state = new State();
			_state.DatabaseEditor = MainForm.GetDatabaseEditor(connection.Type);
			_state.ConnectionString = connection.String;

			_state.Original = job;

			if (job == null)
			{
				_state.Edited = new Job();
			}
			else
			{
				_state.Edited = new Job(job);
			}

			UpdateDisplay();
		}

		/// <summary>
		/// The script runs before Original is replaced, so a failed save keeps the old baseline and
		/// the job still shows as modified. Returns true on success, or false after showing the
		/// error dialog.
		/// </summary>
		public override bool ProcessCommand_Save()
		{
			try
			{
				DatabaseEditor.ExecuteReader(_state.ConnectionString, GetSaveScript(), null);

				var newJob = new Job(_state.Edited);

				// Step Ids on the new baseline are set by position; three steps get Ids 1, 2 and
				// 3.
				for(int i = 0; i < newJob.Steps.Count; i++)
				{
					((Job.Step)newJob.Steps[i]).Id = i + 1;
				}

				_state.Original = newJob;
				UpdateModifiedFlag();

				MainForm.DisplayMessage("Job changes saved.");

				return true;
			}
			catch(Exception ex)
			{
				ExceptionForm.ShowDialog(ex, "Error occurred while executing the save script.");

				return false;
			}
		}

		#endregion
		#region DBObjectUserControlBase Members

		/// <summary>
		/// Null until Edit or SetState supplies a state. The editor only ever comes from the state,
		/// so setting it throws.
		/// </summary>
		public override IDatabaseEditor DatabaseEditor
		{
			get
			{
				return _state?.DatabaseEditor;
			}
			protected set
			{
				throw new InvalidOperationException();
			}
		}

		public override ICloneable GetState()
		{
			return _state;
		}

		public override void SetState(ICloneable state)
		{
			State typedState = (State)state;

			_state = typedState;
			UpdateDisplay();
		}

		/// <summary>
		/// UIToObject runs first so pending edits in the step and schedule grids reach Edited. An
		/// existing job gets a save script built from Original and Edited; a new job gets a create
		/// script. Both refer to jobs by name.
		/// </summary>
		protected override string GetSaveScript()
		{
			UIToObject();

			if(_state.Original != null)
			{
				return DatabaseEditor.GetJobs().GetJobSaveScript(
					_state.Original,
					_state.Edited,
					new JobCompareOptions { JobReferenceMode = JobReferenceMode.Name });
			}
			else
			{
				return DatabaseEditor.GetJobs().GetJobCreateScript(
					_state.Edited,
					new JobCompareOptions { JobReferenceMode = JobReferenceMode.Name });
			}
		}

		private void UIToObject()
		{
			ucSteps.Save();
			ucSchedules.Save();
		}

		/// <summary>
		/// A new job is compared with a blank Job. Until the user changes something, it compares
		/// equal and is reported as unmodified.
		/// </summary>
		protected override bool GetModifiedFlag()
		{
			UIToObject();

			Job newJob = new Job(_state.Edited);

			return new ObjectComparer<Job>().Compare(_state.Original ?? new Job(), newJob) == false;
		}

		protected override string GetTabPageText()
		{
			return _state.Original != null ? _state.Original.Name : "(new job)";
		}

		#endregion

		/// <summary>
		/// Needs a non-null _state. Steps and Schedules are cast to IList, so a collection that
		/// doesn't implement IList throws InvalidCastException here.
		/// </summary>
		private void UpdateDisplay()
		{
			ucSingleObject.SelectedObject = _state.Edited;
			ucSteps.SelectedObject = (System.Collections.IList)_state.Edited.Steps;
			ucSchedules.SelectedObject = (System.Collections.IList)_state.Edited.Schedules;

			UpdateTabPageText();
		}

		private void bs_CurrentItemChanged(object sender, EventArgs e)
		{
			UpdateModifiedFlag();
		}

		private void ucSingleObject_NestedEvent(object sender, NestedEventArgs e)
		{
		}

		private void ucSingleObject_EditProperty(object sender, EditPropertyEventArgs e)
		{
		}

		private void ucSingleObject_ObjectModified(object sender, EventArgs e)
		{
			UpdateModifiedFlag();
		}

		/// <summary>
		/// Only Text, OnSuccessStep, OnFailStep and Database get custom editors; other property
		/// names are not handled here.
		/// </summary>
		private void ucSteps_EditProperty(object sender, EditPropertyEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(Job.Step.Text):
					ucSteps_EditProperty_Text(e);
					break;
				case nameof(Job.Step.OnSuccessStep):
				case nameof(Job.Step.OnFailStep):
					ucSteps_EditProperty_OnSuccessFailStep(e);
					break;
				case nameof(Job.Step.Database):
					ucSteps_EditProperty_Database(e);
					break;
			}
		}

		/// <summary>
		/// Handled is set before the helper call. The setup lambda points the pooled SqlTextBox at
		/// this connection with master as its database, and sizes both the box and its parent to
		/// 450.
		/// </summary>
		private void ucSteps_EditProperty_Text(EditPropertyEventArgs e)
		{
			SqlTextBox textBox = null;

			e.Handled = true;

			EditPropertyHelper.TryEditProperty_Control_TextBox(
				e,
				ControlPool<SqlTextBox>.Default,
				null,
				tb =>
				{
					textBox = tb;

					tb.DatabaseEditor = DatabaseEditor;
					tb.Database = new Database { Name = "master" };
					tb.ConnectionString = _state.ConnectionString;

					tb.Height = 450;
					tb.Parent.Height = 450;
					tb.Anchor |= AnchorStyles.Bottom | AnchorStyles.Right;

					// The keyboard maps are read from settings; if a category is missing, an empty
					// list is added under it.
					textBox.CodeKeyboard = SettingsProvider<Settings>.Settings.Keyboard2.GetByKeyOrAdd(Keyboard.Category.Code, () => new ObservableList<KeyboardCommand>());
					textBox.TextBoxKeyboard = SettingsProvider<Settings>.Settings.Keyboard2.GetByKeyOrAdd(Keyboard.Category.TextBox, () => new ObservableList<KeyboardCommand>());
					textBox.TabSize = SettingsProvider<Settings>.Settings.SqlEditor.TabSize;
					textBox.AutoCompleteCommitChars = SettingsProvider<Settings>.Settings.SqlEditor.AutoCompleteCommitChars;
				},
				() =>
				{
				});
		}

		/// <summary>
		/// The combo offers a null entry, shown as "(none)" and preselected at index 0, followed by
		/// the steps of the collection being edited. An unnamed step shows its Id instead, so a
		/// step with Id 3 and a null Name is listed as "3".
		/// </summary>
		private void ucSteps_EditProperty_OnSuccessFailStep(EditPropertyEventArgs e)
		{

			EventHandler<ItemTextEventArgs> comboBox_ItemTextNeeded =
				(s_, e_) =>
				{
					e_.Text = e_.Item != null ? ((Job.Step)e_.Item).Name ?? ((Job.Step)e_.Item).Id.ToString() : "(none)";
				};
			ComboBoxEx comboBox = null;

			EditPropertyHelper.TryEditProperty_Control_ComboBox(
				e,
				ControlPool<ComboBoxEx>.Default,
				null,
				cb =>
				{
					comboBox = cb;
					comboBox.Items.Clear();
					comboBox.DisplayMember = nameof(Job.Step.Name);
					comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
					comboBox.ItemTextNeeded += comboBox_ItemTextNeeded;

					comboBox.AddItem(null);
					comboBox.AddItemRange(((System.Collections.IEnumerable)e.Owner.GetOwnerEditControl().CurrentObject).Cast<object>().ToArray());
					comboBox.SelectedIndex = 0;
				},
				() =>
				{
					// Detaching the handler here keeps a pooled combo box from collecting
					// duplicate handlers each time it is reused.
					comboBox.ItemTextNeeded -= comboBox_ItemTextNeeded;
				});
		}

		private void ucSteps_EditProperty_Database(EditPropertyEventArgs e)
		{
			ComboBoxEx comboBox = null;

			EditPropertyHelper.TryEditProperty_Control_ComboBox(
				e,
				ControlPool<ComboBoxEx>.Default,
				null,
				cb =>
				{
					comboBox = cb;
					comboBox.Items.Clear();
					comboBox.DisplayMember = nameof(Database.Name);
					comboBox.DropDownStyle = ComboBoxStyle.DropDownList;

					// The choices are the databases returned for the current connection string,
					// with the first one preselected.
					comboBox.AddItemRange(_state.DatabaseEditor.GetDatabases(_state.ConnectionString, null));

					comboBox.SelectedIndex = 0;
				},
				() =>
				{
				});
		}

		/// <summary>
		/// Nested events arrive keyed by a name string, and e.Args is cast to the matching type.
		/// </summary>
		private void ucSteps_NestedEvent(object sender, NestedEventArgs e)
		{
			switch (e.Name)
			{
				case "ExcludedPropertiesNeeded":
					ucSteps_ExcludedPropertiesNeeded(sender, (ExcludedPropertiesEventArgs)e.Args);
					break;
				case "ItemAdding":
					ucSteps_ItemAdding(sender, (ItemEventArgs)e.Args);
					break;
			}
		}

		/// <summary>
		/// Hides Job, Id, GenericId and System when a Job.Step is being edited.
		/// </summary>
		private void ucSteps_ExcludedPropertiesNeeded(object sender, ExcludedPropertiesEventArgs e)
		{
			if(e.EditProperty.Value is Job.Step)
			{
				e.Value = new[] { nameof(Job.Step.Job), nameof(Job.Step.Id), nameof(Job.Step.GenericId), nameof(Job.Step.System) };
			}
		}

		private void ucSteps_ItemAdding(object sender, ItemEventArgs e)
		{
			var item = (Job.Step)e.Item;
		}

		private void ucSteps_ObjectModified(object sender, EventArgs e)
		{
			UpdateModifiedFlag();
		}

		private void ucSchedules_EditProperty(object sender, EditPropertyEventArgs e)
		{
		}

		private void ucSchedules_NestedEvent(object sender, NestedEventArgs e)
		{
			switch (e.Name)
			{
				case "ExcludedPropertiesNeeded":
					ucSchedules_ExcludedPropertiesNeeded(sender, (ExcludedPropertiesEventArgs)e.Args);
					break;
				case "ItemPasting":
					ucSchedules_ItemPasting(sender, (ItemEventArgs)e.Args);
					break;
			}
		}

		/// <summary>
		/// A pasted schedule starts with Id 0 rather than the Id of the schedule it was copied
		/// from.
		/// </summary>
		private void ucSchedules_ItemPasting(object sender, ItemEventArgs e)
		{
			var item = (Job.Schedule)e.Item;

			item.Id = 0;
		}

		/// <summary>
		/// Hides Job, Id, GenericId and System when a Job.Schedule is being edited.
		/// </summary>
		private void ucSchedules_ExcludedPropertiesNeeded(object sender, ExcludedPropertiesEventArgs e)
		{
			if (e.EditProperty.Value is Job.Schedule)
			{
				e.Value = new[] { nameof(Job.Schedule.Job), nameof(Job.Schedule.Id), nameof(Job.Schedule.GenericId), nameof(Job.Schedule.System) };
			}
		}

		#region Component Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The General tab excludes Id, GenericId, Steps and Schedules. Steps and Schedules are
		/// edited on their own tabs.
		/// </summary>
		private void InitializeComponent()
		{
			this.ucSaveButton = new TELLAVEL.GoodSql.Win.Forms.Controls.SaveButtonUC();
			this.ucSingleObject = new MisaZo.Win.Forms.Controls.SingleObjectUC();
			this.tc = new System.Windows.Forms.TabControl();
			this.tpGeneral = new System.Windows.Forms.TabPage();
			this.tpSteps = new System.Windows.Forms.TabPage();
			this.ucSteps = new MisaZo.Win.Forms.Controls.CollectionUC();
			this.tpSchedules = new System.Windows.Forms.TabPage();
			this.ucSchedules = new MisaZo.Win.Forms.Controls.CollectionUC();
			this.tc.SuspendLayout();
			this.tpGeneral.SuspendLayout();
			this.tpSteps.SuspendLayout();
			this.tpSchedules.SuspendLayout();
			this.SuspendLayout();
			// 
			// ucSaveButton
			// 
			this.ucSaveButton.Location = new System.Drawing.Point(3, 3);
			this.ucSaveButton.Name = "ucSaveButton";
			this.ucSaveButton.Size = new System.Drawing.Size(49, 23);
			this.ucSaveButton.TabIndex = 3;
			// 
			// ucSingleObject
			// 
			this.ucSingleObject.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.ucSingleObject.ExcludedProperties.Add("Id");
			this.ucSingleObject.ExcludedProperties.Add("GenericId");
			this.ucSingleObject.ExcludedProperties.Add("Steps");
			this.ucSingleObject.ExcludedProperties.Add("Schedules");
			this.ucSingleObject.Location = new System.Drawing.Point(3, 3);
			this.ucSingleObject.Name = "ucSingleObject";
			this.ucSingleObject.ReadOnly = false;
			this.ucSingleObject.Size = new System.Drawing.Size(467, 313);
			this.ucSingleObject.TabIndex = 4;
			this.ucSingleObject.ObjectModified += new System.EventHandler(this.ucSingleObject_ObjectModified);
			this.ucSingleObject.EditProperty += new System.EventHandler<MisaZo.Win.Forms.Events.EditPropertyEventArgs>(this.ucSingleObject_EditProperty);
			this.ucSingleObject.NestedEvent += new System.EventHandler<MisaZo.Win.Forms.Events.NestedEventArgs>(this.ucSingleObject_NestedEvent);
			// 
			// tc
			// 
			this.tc.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tc.Controls.Add(this.tpGeneral);
			this.tc.Controls.Add(this.tpSteps);
			this.tc.Controls.Add(this.tpSchedules);
			this.tc.Location = new System.Drawing.Point(3, 32);
			this.tc.Name = "tc";
			this.tc.SelectedIndex = 0;
			this.tc.Size = new System.Drawing.Size(481, 342);
			this.tc.TabIndex = 5;
			// 
			// tpGeneral
			// 
			this.tpGeneral.Controls.Add(this.ucSingleObject);
			this.tpGeneral.Location = new System.Drawing.Point(4, 22);
			this.tpGeneral.Name = "tpGeneral";
			this.tpGeneral.Padding = new System.Windows.Forms.Padding(3);
			this.tpGeneral.Size = new System.Drawing.Size(473, 316);
			this.tpGeneral.TabIndex = 0;
			this.tpGeneral.Text = "General";
			this.tpGeneral.UseVisualStyleBackColor = true;
			// 
			// tpSteps
			// 
			this.tpSteps.Controls.Add(this.ucSteps);
			this.tpSteps.Location = new System.Drawing.Point(4, 22);
			this.tpSteps.Name = "tpSteps";
			this.tpSteps.Padding = new System.Windows.Forms.Padding(3);
			this.tpSteps.Size = new System.Drawing.Size(473, 316);
			this.tpSteps.TabIndex = 1;
			this.tpSteps.Text = "Steps";
			this.tpSteps.UseVisualStyleBackColor = true;
			// 
			// ucSteps
			// 
			this.ucSteps.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.ucSteps.Location = new System.Drawing.Point(3, 2);
			this.ucSteps.Name = "ucSteps";
			this.ucSteps.OwnerNestedControl = null;
			this.ucSteps.ReadOnly = false;
			this.ucSteps.Size = new System.Drawing.Size(467, 313);
			this.ucSteps.TabIndex = 5;
			this.ucSteps.EditProperty += new System.EventHandler<MisaZo.Win.Forms.Events.EditPropertyEventArgs>(this.ucSteps_EditProperty);
			this.ucSteps.ObjectModified += new System.EventHandler(this.ucSteps_ObjectModified);
			this.ucSteps.NestedEvent += new System.EventHandler<MisaZo.Win.Forms.Events.NestedEventArgs>(this.ucSteps_NestedEvent);
			// 
			// tpSchedules
			// 
			this.tpSchedules.Controls.Add(this.ucSchedules);
			this.tpSchedules.Location = new System.Drawing.Point(4, 22);
			this.tpSchedules.Name = "tpSchedules";
			this.tpSchedules.Size = new System.Drawing.Size(473, 316);
			this.tpSchedules.TabIndex = 2;
			this.tpSchedules.Text = "Schedules";
			this.tpSchedules.UseVisualStyleBackColor = true;
			// 
			// ucSchedules
			// 
			this.ucSchedules.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.ucSchedules.Location = new System.Drawing.Point(3, 2);
			this.ucSchedules.Name = "ucSchedules";
			this.ucSchedules.OwnerNestedControl = null;
			this.ucSchedules.ReadOnly = false;
			this.ucSchedules.Size = new System.Drawing.Size(467, 313);
			this.ucSchedules.TabIndex = 5;
			this.ucSchedules.EditProperty += new System.EventHandler<MisaZo.Win.Forms.Events.EditPropertyEventArgs>(this.ucSchedules_EditProperty);
			this.ucSchedules.NestedEvent += new System.EventHandler<MisaZo.Win.Forms.Events.NestedEventArgs>(this.ucSchedules_NestedEvent);
			// 
			// JobUC
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tc);
			this.Controls.Add(this.ucSaveButton);
			this.Name = "JobUC";
			this.Size = new System.Drawing.Size(487, 377);
			this.tc.ResumeLayout(false);
			this.tpGeneral.ResumeLayout(false);
			this.tpSteps.ResumeLayout(false);
			this.tpSchedules.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
