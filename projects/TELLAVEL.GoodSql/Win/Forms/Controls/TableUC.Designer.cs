namespace TELLAVEL.GoodSql.Win.Forms.Controls
{
	partial class TableUC
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.sc = new System.Windows.Forms.SplitContainer();
			this.dgv = new MisaZo.Win.Forms.Controls.DataGridViewEx();
			this.dgvcName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dgvcType = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.bsSystemType = new System.Windows.Forms.BindingSource(this.components);
			this.dgvcLength = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dgvcNullable = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.dgvcDefault = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.tbIdentityStep = new MisaZo.Win.Forms.Controls.TextBoxEx();
			this.bsIdentity = new System.Windows.Forms.BindingSource(this.components);
			this.tbIdentityStart = new MisaZo.Win.Forms.Controls.TextBoxEx();
			this.cbIdentityColumn = new MisaZo.Win.Forms.Controls.ComboBoxEx();
			this.lblIdentityColumn = new System.Windows.Forms.Label();
			this.btnConstraints = new System.Windows.Forms.Button();
			this.btnIndexes = new System.Windows.Forms.Button();
			this.tbName = new System.Windows.Forms.TextBox();
			this.bs = new System.Windows.Forms.BindingSource(this.components);
			this.cbSchema = new System.Windows.Forms.ComboBox();
			this.bsColumns = new System.Windows.Forms.BindingSource(this.components);
			this.cmColumns = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miPrimaryKeySet = new System.Windows.Forms.ToolStripMenuItem();
			this.miPrimaryKeyRemove = new System.Windows.Forms.ToolStripMenuItem();
			this.miInsertBefore = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.sc)).BeginInit();
			this.sc.Panel1.SuspendLayout();
			this.sc.Panel2.SuspendLayout();
			this.sc.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgv)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.bsSystemType)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.bsIdentity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.bs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.bsColumns)).BeginInit();
			this.cmColumns.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			label1.Location = new System.Drawing.Point(50, 1);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(14, 20);
			label1.TabIndex = 4;
			label1.Text = ".";
			// 
			// sc
			// 
			this.sc.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sc.Location = new System.Drawing.Point(0, 0);
			this.sc.Name = "sc";
			// 
			// sc.Panel1
			// 
			this.sc.Panel1.Controls.Add(this.dgv);
			// 
			// sc.Panel2
			// 
			this.sc.Panel2.Controls.Add(this.tbIdentityStep);
			this.sc.Panel2.Controls.Add(this.tbIdentityStart);
			this.sc.Panel2.Controls.Add(this.cbIdentityColumn);
			this.sc.Panel2.Controls.Add(this.lblIdentityColumn);
			this.sc.Panel2.Controls.Add(this.btnConstraints);
			this.sc.Panel2.Controls.Add(this.btnIndexes);
			this.sc.Panel2.Controls.Add(this.tbName);
			this.sc.Panel2.Controls.Add(this.cbSchema);
			this.sc.Panel2.Controls.Add(label1);
			this.sc.Size = new System.Drawing.Size(627, 457);
			this.sc.SplitterDistance = 326;
			this.sc.TabIndex = 2;
			// 
			// dgv
			// 
			this.dgv.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgv.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.dgvcName,
			this.dgvcType,
			this.dgvcLength,
			this.dgvcNullable,
			this.dgvcDefault});
			this.dgv.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dgv.Location = new System.Drawing.Point(0, 0);
			this.dgv.Name = "dgv";
			this.dgv.Size = new System.Drawing.Size(326, 457);
			this.dgv.TabIndex = 0;
			this.dgv.VirtualMode = true;
			this.dgv.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellEndEdit);
			this.dgv.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellValueChanged);
			this.dgv.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.dgv_CellValueNeeded);
			this.dgv.CellValuePushed += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.dgv_CellValuePushed);
			this.dgv.NewRowNeeded += new System.Windows.Forms.DataGridViewRowEventHandler(this.dgv_NewRowNeeded);
			this.dgv.RowContextMenuStripNeeded += new System.Windows.Forms.DataGridViewRowContextMenuStripNeededEventHandler(this.dgv_RowContextMenuStripNeeded);
			this.dgv.SelectionChanged += new System.EventHandler(this.dgv_SelectionChanged);
			this.dgv.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dgv_UserDeletingRow);
			// 
			// dgvcName
			// 
			this.dgvcName.DataPropertyName = "Name";
			this.dgvcName.HeaderText = "Name";
			this.dgvcName.Name = "dgvcName";
			// 
			// dgvcType
			// 
			this.dgvcType.DataSource = this.bsSystemType;
			this.dgvcType.DisplayMember = "Name";
			this.dgvcType.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
			this.dgvcType.HeaderText = "Type";
			this.dgvcType.Name = "dgvcType";
			this.dgvcType.ValueMember = "Name";
			this.dgvcType.Width = 80;
			// 
			// bsSystemType
			// 
			this.bsSystemType.DataSource = typeof(TELLAVEL.Databases.Objects.SystemType);
			// 
			// dgvcLength
			// 
			this.dgvcLength.HeaderText = "Length";
			this.dgvcLength.Name = "dgvcLength";
			this.dgvcLength.Width = 45;
			// 
			// dgvcNullable
			// 
			this.dgvcNullable.DataPropertyName = "Nullable";
			this.dgvcNullable.HeaderText = "Null";
			this.dgvcNullable.Name = "dgvcNullable";
			this.dgvcNullable.Width = 28;
			// 
			// dgvcDefault
			// 
			this.dgvcDefault.HeaderText = "Default";
			this.dgvcDefault.Name = "dgvcDefault";
			// 
			// tbIdentityStep
			// 
			this.tbIdentityStep.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bsIdentity, "Step", true));
			this.tbIdentityStep.Location = new System.Drawing.Point(175, 79);
			this.tbIdentityStep.Name = "tbIdentityStep";
			this.tbIdentityStep.Size = new System.Drawing.Size(40, 20);
			this.tbIdentityStep.TabIndex = 23;
			// 
			// bsIdentity
			// 
			this.bsIdentity.DataSource = typeof(TELLAVEL.Databases.Objects.Identity);
			// 
			// tbIdentityStart
			// 
			this.tbIdentityStart.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bsIdentity, "Start", true));
			this.tbIdentityStart.Location = new System.Drawing.Point(129, 79);
			this.tbIdentityStart.Name = "tbIdentityStart";
			this.tbIdentityStart.Size = new System.Drawing.Size(40, 20);
			this.tbIdentityStart.TabIndex = 22;
			// 
			// cbIdentityColumn
			// 
			this.cbIdentityColumn.DataBindings.Add(new System.Windows.Forms.Binding("SelectedItem", this.bsIdentity, "Column", true));
			this.cbIdentityColumn.DisplayMember = "Name";
			this.cbIdentityColumn.DisplayMemberEx = null;
			this.cbIdentityColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbIdentityColumn.FormattingEnabled = true;
			this.cbIdentityColumn.Location = new System.Drawing.Point(3, 79);
			this.cbIdentityColumn.Name = "cbIdentityColumn";
			this.cbIdentityColumn.Size = new System.Drawing.Size(120, 21);
			this.cbIdentityColumn.TabIndex = 21;
			this.cbIdentityColumn.SelectedIndexChanged += new System.EventHandler(this.cbIdentityColumn_SelectedIndexChanged);
			// 
			// lblIdentityColumn
			// 
			this.lblIdentityColumn.AutoSize = true;
			this.lblIdentityColumn.Location = new System.Drawing.Point(3, 63);
			this.lblIdentityColumn.Name = "lblIdentityColumn";
			this.lblIdentityColumn.Size = new System.Drawing.Size(78, 13);
			this.lblIdentityColumn.TabIndex = 6;
			this.lblIdentityColumn.Text = "Identity column";
			// 
			// btnConstraints
			// 
			this.btnConstraints.Image = global::TELLAVEL.GoodSql.Win.Forms.Properties.Resources.ToolbarIndexes;
			this.btnConstraints.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnConstraints.Location = new System.Drawing.Point(109, 30);
			this.btnConstraints.Name = "btnConstraints";
			this.btnConstraints.Size = new System.Drawing.Size(100, 26);
			this.btnConstraints.TabIndex = 12;
			this.btnConstraints.Text = "Constraints ...";
			this.btnConstraints.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.btnConstraints.UseVisualStyleBackColor = true;
			this.btnConstraints.Click += new System.EventHandler(this.btnConstraints_Click);
			// 
			// btnIndexes
			// 
			this.btnIndexes.Image = global::TELLAVEL.GoodSql.Win.Forms.Properties.Resources.ToolbarIndexes;
			this.btnIndexes.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnIndexes.Location = new System.Drawing.Point(3, 30);
			this.btnIndexes.Name = "btnIndexes";
			this.btnIndexes.Size = new System.Drawing.Size(100, 26);
			this.btnIndexes.TabIndex = 11;
			this.btnIndexes.Text = "Indexes ...";
			this.btnIndexes.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.btnIndexes.UseVisualStyleBackColor = true;
			this.btnIndexes.Click += new System.EventHandler(this.btnIndexes_Click);
			// 
			// tbName
			// 
			this.tbName.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bs, "Name", true));
			this.tbName.Location = new System.Drawing.Point(62, 3);
			this.tbName.Name = "tbName";
			this.tbName.Size = new System.Drawing.Size(100, 20);
			this.tbName.TabIndex = 3;
			// 
			// bs
			// 
			this.bs.DataSource = typeof(TELLAVEL.Databases.Objects.Table);
			// 
			// cbSchema
			// 
			this.cbSchema.FormattingEnabled = true;
			this.cbSchema.Location = new System.Drawing.Point(3, 3);
			this.cbSchema.Name = "cbSchema";
			this.cbSchema.Size = new System.Drawing.Size(49, 21);
			this.cbSchema.TabIndex = 2;
			this.cbSchema.TextChanged += new System.EventHandler(this.cbSchema_TextChanged);
			// 
			// bsColumns
			// 
			this.bsColumns.DataSource = typeof(TELLAVEL.Databases.Objects.Column);
			// 
			// cmColumns
			// 
			this.cmColumns.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.miPrimaryKeySet,
			this.miPrimaryKeyRemove,
			this.miInsertBefore});
			this.cmColumns.Name = "cmColumns";
			this.cmColumns.Size = new System.Drawing.Size(183, 92);
			// 
			// miPrimaryKeySet
			// 
			this.miPrimaryKeySet.Name = "miPrimaryKeySet";
			this.miPrimaryKeySet.Size = new System.Drawing.Size(182, 22);
			this.miPrimaryKeySet.Text = "Set primary key";
			this.miPrimaryKeySet.Click += new System.EventHandler(this.miPrimaryKeySet_Click);
			// 
			// miPrimaryKeyRemove
			// 
			this.miPrimaryKeyRemove.Name = "miPrimaryKeyRemove";
			this.miPrimaryKeyRemove.Size = new System.Drawing.Size(182, 22);
			this.miPrimaryKeyRemove.Text = "Remove primary key";
			this.miPrimaryKeyRemove.Click += new System.EventHandler(this.miPrimaryKeyRemove_Click);
			// 
			// miInsertBefore
			// 
			this.miInsertBefore.Name = "miInsertBefore";
			this.miInsertBefore.Size = new System.Drawing.Size(182, 22);
			this.miInsertBefore.Text = "Insert before";
			this.miInsertBefore.Click += new System.EventHandler(this.miInsertBefore_Click);
			// 
			// TableUC
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.sc);
			this.Name = "TableUC";
			this.Size = new System.Drawing.Size(627, 457);
			this.sc.Panel1.ResumeLayout(false);
			this.sc.Panel2.ResumeLayout(false);
			this.sc.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.sc)).EndInit();
			this.sc.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dgv)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.bsSystemType)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.bsIdentity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.bs)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.bsColumns)).EndInit();
			this.cmColumns.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.SplitContainer sc;
		private MisaZo.Win.Forms.Controls.DataGridViewEx dgv;
		private System.Windows.Forms.BindingSource bsSystemType;
		private System.Windows.Forms.BindingSource bsColumns;
		private System.Windows.Forms.ContextMenuStrip cmColumns;
		private System.Windows.Forms.ToolStripMenuItem miPrimaryKeySet;
		private System.Windows.Forms.ToolStripMenuItem miPrimaryKeyRemove;
		private System.Windows.Forms.BindingSource bs;
		private System.Windows.Forms.TextBox tbName;
		private System.Windows.Forms.ComboBox cbSchema;
		private System.Windows.Forms.Button btnIndexes;
		private System.Windows.Forms.Button btnConstraints;
		private MisaZo.Win.Forms.Controls.ComboBoxEx cbIdentityColumn;
		private System.Windows.Forms.Label lblIdentityColumn;
		private MisaZo.Win.Forms.Controls.TextBoxEx tbIdentityStep;
		private MisaZo.Win.Forms.Controls.TextBoxEx tbIdentityStart;
		private System.Windows.Forms.BindingSource bsIdentity;
		private System.Windows.Forms.DataGridViewTextBoxColumn dgvcName;
		private System.Windows.Forms.DataGridViewComboBoxColumn dgvcType;
		private System.Windows.Forms.DataGridViewTextBoxColumn dgvcLength;
		private System.Windows.Forms.DataGridViewCheckBoxColumn dgvcNullable;
		private System.Windows.Forms.DataGridViewTextBoxColumn dgvcDefault;
		private System.Windows.Forms.ToolStripMenuItem miInsertBefore;
	}
}
