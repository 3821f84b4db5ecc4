namespace TELLAVEL.GoodSql.Controls
{
	partial class CompareSchemaUC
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
			this.tc = new System.Windows.Forms.TabControl();
			this.tpIdentical = new System.Windows.Forms.TabPage();
			this.ucIdentical = new TELLAVEL.GoodSql.Controls.CompareSchemaObjectsUC();
			this.tpDifferent = new System.Windows.Forms.TabPage();
			this.ucDifferent = new TELLAVEL.GoodSql.Controls.CompareSchemaObjectsUC();
			this.tpCreated = new System.Windows.Forms.TabPage();
			this.ucCreated = new TELLAVEL.GoodSql.Controls.CompareSchemaObjectsUC();
			this.tpDeleted = new System.Windows.Forms.TabPage();
			this.ucDeleted = new TELLAVEL.GoodSql.Controls.CompareSchemaObjectsUC();
			this.sc = new System.Windows.Forms.SplitContainer();
			this.scView = new System.Windows.Forms.SplitContainer();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.btnEdit = new System.Windows.Forms.ToolStripButton();
			this.btnReCompare = new System.Windows.Forms.ToolStripButton();
			this.btnGenerateScript = new System.Windows.Forms.ToolStripButton();
			this.btnCancel = new System.Windows.Forms.ToolStripButton();
			this.stbLeft = new TELLAVEL.GoodSql.Win.Forms.Sql.Controls.SqlTextBox();
			this.stbRight = new TELLAVEL.GoodSql.Win.Forms.Sql.Controls.SqlTextBox();
			this.tc.SuspendLayout();
			this.tpIdentical.SuspendLayout();
			this.tpDifferent.SuspendLayout();
			this.tpCreated.SuspendLayout();
			this.tpDeleted.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.sc)).BeginInit();
			this.sc.Panel1.SuspendLayout();
			this.sc.Panel2.SuspendLayout();
			this.sc.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.scView)).BeginInit();
			this.scView.Panel1.SuspendLayout();
			this.scView.Panel2.SuspendLayout();
			this.scView.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tc
			// 
			this.tc.Controls.Add(this.tpIdentical);
			this.tc.Controls.Add(this.tpDifferent);
			this.tc.Controls.Add(this.tpCreated);
			this.tc.Controls.Add(this.tpDeleted);
			this.tc.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tc.Location = new System.Drawing.Point(0, 0);
			this.tc.Name = "tc";
			this.tc.SelectedIndex = 0;
			this.tc.Size = new System.Drawing.Size(617, 373);
			this.tc.TabIndex = 0;
			this.tc.SelectedIndexChanged += new System.EventHandler(this.tc_SelectedIndexChanged);
			// 
			// tpIdentical
			// 
			this.tpIdentical.Controls.Add(this.ucIdentical);
			this.tpIdentical.Location = new System.Drawing.Point(4, 22);
			this.tpIdentical.Name = "tpIdentical";
			this.tpIdentical.Size = new System.Drawing.Size(609, 347);
			this.tpIdentical.TabIndex = 0;
			this.tpIdentical.Text = "Identical";
			this.tpIdentical.UseVisualStyleBackColor = true;
			// 
			// ucIdentical
			// 
			this.ucIdentical.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ucIdentical.Location = new System.Drawing.Point(0, 0);
			this.ucIdentical.Name = "ucIdentical";
			this.ucIdentical.Size = new System.Drawing.Size(609, 347);
			this.ucIdentical.TabIndex = 0;
			this.ucIdentical.SelectedObjectChanged += new System.EventHandler(this.ucIdentical_SelectedObjectChanged);
			this.ucIdentical.CompareNeeded += new System.EventHandler(this.ucIdentical_CompareNeeded);
			// 
			// tpDifferent
			// 
			this.tpDifferent.Controls.Add(this.ucDifferent);
			this.tpDifferent.Location = new System.Drawing.Point(4, 22);
			this.tpDifferent.Name = "tpDifferent";
			this.tpDifferent.Size = new System.Drawing.Size(609, 347);
			this.tpDifferent.TabIndex = 1;
			this.tpDifferent.Text = "Different";
			this.tpDifferent.UseVisualStyleBackColor = true;
			// 
			// ucDifferent
			// 
			this.ucDifferent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ucDifferent.Location = new System.Drawing.Point(0, 0);
			this.ucDifferent.Name = "ucDifferent";
			this.ucDifferent.Size = new System.Drawing.Size(609, 347);
			this.ucDifferent.TabIndex = 1;
			this.ucDifferent.SelectedObjectChanged += new System.EventHandler(this.ucDifferent_SelectedObjectChanged);
			this.ucDifferent.CompareNeeded += new System.EventHandler(this.ucDifferent_CompareNeeded);
			// 
			// tpCreated
			// 
			this.tpCreated.Controls.Add(this.ucCreated);
			this.tpCreated.Location = new System.Drawing.Point(4, 22);
			this.tpCreated.Name = "tpCreated";
			this.tpCreated.Size = new System.Drawing.Size(609, 347);
			this.tpCreated.TabIndex = 2;
			this.tpCreated.Text = "Created";
			this.tpCreated.UseVisualStyleBackColor = true;
			// 
			// ucCreated
			// 
			this.ucCreated.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ucCreated.Location = new System.Drawing.Point(0, 0);
			this.ucCreated.Name = "ucCreated";
			this.ucCreated.Size = new System.Drawing.Size(609, 347);
			this.ucCreated.TabIndex = 1;
			this.ucCreated.SelectedObjectChanged += new System.EventHandler(this.ucCreated_SelectedObjectChanged);
			this.ucCreated.CompareNeeded += new System.EventHandler(this.ucCreated_CompareNeeded);
			// 
			// tpDeleted
			// 
			this.tpDeleted.Controls.Add(this.ucDeleted);
			this.tpDeleted.Location = new System.Drawing.Point(4, 22);
			this.tpDeleted.Name = "tpDeleted";
			this.tpDeleted.Size = new System.Drawing.Size(609, 347);
			this.tpDeleted.TabIndex = 3;
			this.tpDeleted.Text = "Deleted";
			this.tpDeleted.UseVisualStyleBackColor = true;
			// 
			// ucDeleted
			// 
			this.ucDeleted.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ucDeleted.Location = new System.Drawing.Point(0, 0);
			this.ucDeleted.Name = "ucDeleted";
			this.ucDeleted.Size = new System.Drawing.Size(609, 347);
			this.ucDeleted.TabIndex = 1;
			this.ucDeleted.SelectedObjectChanged += new System.EventHandler(this.ucDeleted_SelectedObjectChanged);
			this.ucDeleted.CompareNeeded += new System.EventHandler(this.ucDeleted_CompareNeeded);
			// 
			// sc
			// 
			this.sc.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.sc.Location = new System.Drawing.Point(0, 25);
			this.sc.Name = "sc";
			this.sc.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// sc.Panel1
			// 
			this.sc.Panel1.Controls.Add(this.tc);
			// 
			// sc.Panel2
			// 
			this.sc.Panel2.Controls.Add(this.scView);
			this.sc.Size = new System.Drawing.Size(617, 505);
			this.sc.SplitterDistance = 373;
			this.sc.TabIndex = 1;
			// 
			// scView
			// 
			this.scView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scView.Location = new System.Drawing.Point(0, 0);
			this.scView.Name = "scView";
			// 
			// scView.Panel1
			// 
			this.scView.Panel1.Controls.Add(this.stbLeft);
			// 
			// scView.Panel2
			// 
			this.scView.Panel2.Controls.Add(this.stbRight);
			this.scView.Size = new System.Drawing.Size(617, 128);
			this.scView.SplitterDistance = 308;
			this.scView.TabIndex = 0;
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btnEdit,
			this.btnReCompare,
			this.btnGenerateScript,
			this.btnCancel});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(617, 25);
			this.toolStrip1.TabIndex = 2;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// btnEdit
			// 
			this.btnEdit.Image = global::TELLAVEL.GoodSql.Properties.Resources.ToolbarEdit;
			this.btnEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(59, 22);
			this.btnEdit.Text = "Edit ...";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnReCompare
			// 
			this.btnReCompare.Image = global::TELLAVEL.GoodSql.Properties.Resources.ToolbarObjectsRefresh;
			this.btnReCompare.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnReCompare.Name = "btnReCompare";
			this.btnReCompare.Size = new System.Drawing.Size(92, 22);
			this.btnReCompare.Text = "Re-compare";
			this.btnReCompare.Click += new System.EventHandler(this.btnReCompare_Click);
			// 
			// btnGenerateScript
			// 
			this.btnGenerateScript.Image = global::TELLAVEL.GoodSql.Properties.Resources.ToolbarGenerateScript;
			this.btnGenerateScript.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnGenerateScript.Name = "btnGenerateScript";
			this.btnGenerateScript.Size = new System.Drawing.Size(118, 22);
			this.btnGenerateScript.Text = "Generate script ...";
			this.btnGenerateScript.Click += new System.EventHandler(this.btnGenerateScript_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(47, 22);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Visible = false;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// stbLeft
			// 
			this.stbLeft.AcceptsTab = true;
			this.stbLeft.AutoCompleteCommitChars = new char[] {
		'\t',
		'.',
		',',
		'+',
		'-',
		'*',
		'/',
		'{',
		'}',
		'[',
		']',
		'(',
		')',
		';',
		':',
		'%',
		'&',
		'=',
		'<',
		'>'};
			this.stbLeft.Database = null;
			this.stbLeft.Dock = System.Windows.Forms.DockStyle.Fill;
			this.stbLeft.Font = new System.Drawing.Font("Courier New", 10F);
			this.stbLeft.HideSelection = false;
			this.stbLeft.LineNumbersBackColor = System.Drawing.Color.White;
			this.stbLeft.LineNumbersFont = new System.Drawing.Font("Courier New", 10F);
			this.stbLeft.LineNumbersForeColor = System.Drawing.Color.Blue;
			this.stbLeft.Location = new System.Drawing.Point(0, 0);
			this.stbLeft.Name = "stbLeft";
			this.stbLeft.Size = new System.Drawing.Size(308, 128);
			this.stbLeft.TabIndex = 0;
			this.stbLeft.Text = "";
			this.stbLeft.WordWrap = false;
			// 
			// stbRight
			// 
			this.stbRight.AcceptsTab = true;
			this.stbRight.AutoCompleteCommitChars = new char[] {
		'\t',
		'.',
		',',
		'+',
		'-',
		'*',
		'/',
		'{',
		'}',
		'[',
		']',
		'(',
		')',
		';',
		':',
		'%',
		'&',
		'=',
		'<',
		'>'};
			this.stbRight.Database = null;
			this.stbRight.Dock = System.Windows.Forms.DockStyle.Fill;
			this.stbRight.Font = new System.Drawing.Font("Courier New", 10F);
			this.stbRight.HideSelection = false;
			this.stbRight.LineNumbersBackColor = System.Drawing.Color.White;
			this.stbRight.LineNumbersFont = new System.Drawing.Font("Courier New", 10F);
			this.stbRight.LineNumbersForeColor = System.Drawing.Color.Blue;
			this.stbRight.Location = new System.Drawing.Point(0, 0);
			this.stbRight.Name = "stbRight";
			this.stbRight.Size = new System.Drawing.Size(305, 128);
			this.stbRight.TabIndex = 0;
			this.stbRight.Text = "";
			this.stbRight.WordWrap = false;
			// 
			// CompareSchemaUC
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.sc);
			this.Name = "CompareSchemaUC";
			this.Size = new System.Drawing.Size(617, 530);
			this.tc.ResumeLayout(false);
			this.tpIdentical.ResumeLayout(false);
			this.tpDifferent.ResumeLayout(false);
			this.tpCreated.ResumeLayout(false);
			this.tpDeleted.ResumeLayout(false);
			this.sc.Panel1.ResumeLayout(false);
			this.sc.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.sc)).EndInit();
			this.sc.ResumeLayout(false);
			this.scView.Panel1.ResumeLayout(false);
			this.scView.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.scView)).EndInit();
			this.scView.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.TabControl tc;
		private System.Windows.Forms.TabPage tpIdentical;
		private System.Windows.Forms.TabPage tpDifferent;
		private System.Windows.Forms.TabPage tpCreated;
		private System.Windows.Forms.TabPage tpDeleted;
		private System.Windows.Forms.SplitContainer sc;
		private CompareSchemaObjectsUC ucIdentical;
		private CompareSchemaObjectsUC ucDifferent;
		private CompareSchemaObjectsUC ucCreated;
		private CompareSchemaObjectsUC ucDeleted;
		private System.Windows.Forms.SplitContainer scView;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton btnReCompare;
		private System.Windows.Forms.ToolStripButton btnGenerateScript;
		private System.Windows.Forms.ToolStripButton btnEdit;
		private System.Windows.Forms.ToolStripButton btnCancel;
		private TELLAVEL.GoodSql.Win.Forms.Sql.Controls.SqlTextBox stbLeft;
		private TELLAVEL.GoodSql.Win.Forms.Sql.Controls.SqlTextBox stbRight;
	}
}
