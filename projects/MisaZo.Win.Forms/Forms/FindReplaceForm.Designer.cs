namespace MisaZo.Win.Forms.Forms
{
	partial class FindReplaceForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tbFind = new MisaZo.Win.Forms.Controls.TextBoxEx();
			this.bs = new System.Windows.Forms.BindingSource(this.components);
			this.lblFind = new System.Windows.Forms.Label();
			this.sc = new System.Windows.Forms.SplitContainer();
			this.cbFindMultiLine = new System.Windows.Forms.CheckBox();
			this.cbReplaceMultiLine = new System.Windows.Forms.CheckBox();
			this.lblReplace = new System.Windows.Forms.Label();
			this.tbReplace = new MisaZo.Win.Forms.Controls.TextBoxEx();
			this.pnlMode = new System.Windows.Forms.Panel();
			this.rbRegex = new System.Windows.Forms.RadioButton();
			this.rbText = new System.Windows.Forms.RadioButton();
			this.tbModeHidden = new MisaZo.Win.Forms.Controls.TextBoxEx();
			this.tbTextHiddenMiddle = new MisaZo.Win.Forms.Controls.TextBoxEx();
			this.btnFind = new System.Windows.Forms.Button();
			this.btnReplace = new System.Windows.Forms.Button();
			this.btnReplaceAll = new System.Windows.Forms.Button();
			this.pnlText = new System.Windows.Forms.Panel();
			this.cbMatchCase = new System.Windows.Forms.CheckBox();
			this.tbTextHiddenTop = new MisaZo.Win.Forms.Controls.TextBoxEx();
			this.tbTextHiddenBottom = new MisaZo.Win.Forms.Controls.TextBoxEx();
			this.tbBottomHidden = new MisaZo.Win.Forms.Controls.TextBoxEx();
			this.cbSource = new MisaZo.Win.Forms.Controls.ComboBoxEx();
			this.lblSource = new System.Windows.Forms.Label();
			this.lblResult = new System.Windows.Forms.Label();
			this.pnlBottom = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.bs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sc)).BeginInit();
			this.sc.Panel1.SuspendLayout();
			this.sc.Panel2.SuspendLayout();
			this.sc.SuspendLayout();
			this.pnlMode.SuspendLayout();
			this.pnlText.SuspendLayout();
			this.pnlBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// tbFind
			// 
			this.tbFind.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.tbFind.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.tbFind.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.tbFind.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bs, "Find", true));
			this.tbFind.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.tbFind.Location = new System.Drawing.Point(0, 16);
			this.tbFind.Name = "tbFind";
			this.tbFind.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.tbFind.Size = new System.Drawing.Size(268, 20);
			this.tbFind.TabIndex = 0;
			this.tbFind.WordWrap = false;
			this.tbFind.Enter += new System.EventHandler(this.tbFind_Enter);
			this.tbFind.Leave += new System.EventHandler(this.tbFind_Leave);
			// 
			// bs
			// 
			this.bs.DataSource = typeof(MisaZo.FindReplace.FindReplaceOptions);
			this.bs.CurrentChanged += new System.EventHandler(this.bs_CurrentChanged);
			this.bs.CurrentItemChanged += new System.EventHandler(this.bs_CurrentItemChanged);
			// 
			// lblFind
			// 
			this.lblFind.AutoSize = true;
			this.lblFind.Location = new System.Drawing.Point(0, 0);
			this.lblFind.Name = "lblFind";
			this.lblFind.Size = new System.Drawing.Size(27, 13);
			this.lblFind.TabIndex = 1;
			this.lblFind.Text = "Fi&nd";
			// 
			// sc
			// 
			this.sc.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.sc.Location = new System.Drawing.Point(12, 12);
			this.sc.Name = "sc";
			this.sc.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.sc.Panel1.Controls.Add(this.cbFindMultiLine);
			this.sc.Panel1.Controls.Add(this.lblFind);
			this.sc.Panel1.Controls.Add(this.tbFind);
			this.sc.Panel2.Controls.Add(this.cbReplaceMultiLine);
			this.sc.Panel2.Controls.Add(this.lblReplace);
			this.sc.Panel2.Controls.Add(this.tbReplace);
			this.sc.Size = new System.Drawing.Size(268, 160);
			this.sc.SplitterDistance = 78;
			this.sc.TabIndex = 2;
			this.sc.TabStop = false;
			// 
			// cbFindMultiLine
			// 
			this.cbFindMultiLine.AutoSize = true;
			this.cbFindMultiLine.Location = new System.Drawing.Point(202, -1);
			this.cbFindMultiLine.Name = "cbFindMultiLine";
			this.cbFindMultiLine.Size = new System.Drawing.Size(66, 17);
			this.cbFindMultiLine.TabIndex = 10;
			this.cbFindMultiLine.TabStop = false;
			this.cbFindMultiLine.Text = "multi-line";
			this.cbFindMultiLine.UseVisualStyleBackColor = true;
			this.cbFindMultiLine.CheckedChanged += new System.EventHandler(this.cbFindMultiLine_CheckedChanged);
			// 
			// cbReplaceMultiLine
			// 
			this.cbReplaceMultiLine.AutoSize = true;
			this.cbReplaceMultiLine.Location = new System.Drawing.Point(202, -1);
			this.cbReplaceMultiLine.Name = "cbReplaceMultiLine";
			this.cbReplaceMultiLine.Size = new System.Drawing.Size(66, 17);
			this.cbReplaceMultiLine.TabIndex = 11;
			this.cbReplaceMultiLine.TabStop = false;
			this.cbReplaceMultiLine.Text = "multi-line";
			this.cbReplaceMultiLine.UseVisualStyleBackColor = true;
			this.cbReplaceMultiLine.CheckedChanged += new System.EventHandler(this.cbReplaceMultiLine_CheckedChanged);
			// 
			// lblReplace
			// 
			this.lblReplace.AutoSize = true;
			this.lblReplace.Location = new System.Drawing.Point(0, 0);
			this.lblReplace.Name = "lblReplace";
			this.lblReplace.Size = new System.Drawing.Size(47, 13);
			this.lblReplace.TabIndex = 3;
			this.lblReplace.Text = "Re&place";
			// 
			// tbReplace
			// 
			this.tbReplace.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.tbReplace.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bs, "Replace", true));
			this.tbReplace.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.tbReplace.Location = new System.Drawing.Point(0, 16);
			this.tbReplace.Name = "tbReplace";
			this.tbReplace.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.tbReplace.Size = new System.Drawing.Size(268, 20);
			this.tbReplace.TabIndex = 1;
			this.tbReplace.WordWrap = false;
			this.tbReplace.Enter += new System.EventHandler(this.tbReplace_Enter);
			this.tbReplace.Leave += new System.EventHandler(this.tbReplace_Leave);
			// 
			// pnlMode
			// 
			this.pnlMode.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pnlMode.Controls.Add(this.rbRegex);
			this.pnlMode.Controls.Add(this.rbText);
			this.pnlMode.Controls.Add(this.tbModeHidden);
			this.pnlMode.Location = new System.Drawing.Point(0, 26);
			this.pnlMode.Name = "pnlMode";
			this.pnlMode.Size = new System.Drawing.Size(268, 20);
			this.pnlMode.TabIndex = 20;
			// 
			// rbRegex
			// 
			this.rbRegex.AutoSize = true;
			this.rbRegex.Location = new System.Drawing.Point(55, 1);
			this.rbRegex.Name = "rbRegex";
			this.rbRegex.Size = new System.Drawing.Size(56, 17);
			this.rbRegex.TabIndex = 1;
			this.rbRegex.Text = "R&egex";
			this.rbRegex.UseVisualStyleBackColor = true;
			// 
			// rbText
			// 
			this.rbText.AutoSize = true;
			this.rbText.Checked = true;
			this.rbText.Location = new System.Drawing.Point(3, 1);
			this.rbText.Name = "rbText";
			this.rbText.Size = new System.Drawing.Size(46, 17);
			this.rbText.TabIndex = 0;
			this.rbText.TabStop = true;
			this.rbText.Text = "T&ext";
			this.rbText.UseVisualStyleBackColor = true;
			this.rbText.CheckedChanged += new System.EventHandler(this.rbText_CheckedChanged);
			// 
			// tbModeHidden
			// 
			this.tbModeHidden.Location = new System.Drawing.Point(240, 0);
			this.tbModeHidden.Name = "tbModeHidden";
			this.tbModeHidden.Size = new System.Drawing.Size(100, 20);
			this.tbModeHidden.TabIndex = 4;
			this.tbModeHidden.Visible = false;
			// 
			// tbTextHiddenMiddle
			// 
			this.tbTextHiddenMiddle.Location = new System.Drawing.Point(240, 26);
			this.tbTextHiddenMiddle.Name = "tbTextHiddenMiddle";
			this.tbTextHiddenMiddle.Size = new System.Drawing.Size(100, 20);
			this.tbTextHiddenMiddle.TabIndex = 5;
			this.tbTextHiddenMiddle.Visible = false;
			// 
			// btnFind
			// 
			this.btnFind.Location = new System.Drawing.Point(0, 122);
			this.btnFind.Name = "btnFind";
			this.btnFind.Size = new System.Drawing.Size(75, 23);
			this.btnFind.TabIndex = 100;
			this.btnFind.Text = "&Find";
			this.btnFind.UseVisualStyleBackColor = true;
			this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
			// 
			// btnReplace
			// 
			this.btnReplace.Location = new System.Drawing.Point(81, 122);
			this.btnReplace.Name = "btnReplace";
			this.btnReplace.Size = new System.Drawing.Size(75, 23);
			this.btnReplace.TabIndex = 101;
			this.btnReplace.Text = "&Replace";
			this.btnReplace.UseVisualStyleBackColor = true;
			this.btnReplace.Click += new System.EventHandler(this.btnReplace_Click);
			// 
			// btnReplaceAll
			// 
			this.btnReplaceAll.Location = new System.Drawing.Point(162, 122);
			this.btnReplaceAll.Name = "btnReplaceAll";
			this.btnReplaceAll.Size = new System.Drawing.Size(75, 23);
			this.btnReplaceAll.TabIndex = 102;
			this.btnReplaceAll.Text = "Replace &all";
			this.btnReplaceAll.UseVisualStyleBackColor = true;
			this.btnReplaceAll.Click += new System.EventHandler(this.btnReplaceAll_Click);
			// 
			// pnlText
			// 
			this.pnlText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pnlText.Controls.Add(this.cbMatchCase);
			this.pnlText.Controls.Add(this.tbTextHiddenTop);
			this.pnlText.Controls.Add(this.tbTextHiddenMiddle);
			this.pnlText.Controls.Add(this.tbTextHiddenBottom);
			this.pnlText.Location = new System.Drawing.Point(0, 56);
			this.pnlText.Name = "pnlText";
			this.pnlText.Size = new System.Drawing.Size(268, 60);
			this.pnlText.TabIndex = 30;
			// 
			// cbMatchCase
			// 
			this.cbMatchCase.AutoSize = true;
			this.cbMatchCase.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bs, "MatchCase", true));
			this.cbMatchCase.Location = new System.Drawing.Point(0, 2);
			this.cbMatchCase.Name = "cbMatchCase";
			this.cbMatchCase.Size = new System.Drawing.Size(82, 17);
			this.cbMatchCase.TabIndex = 0;
			this.cbMatchCase.Text = "Match &case";
			this.cbMatchCase.UseVisualStyleBackColor = true;
			// 
			// tbTextHiddenTop
			// 
			this.tbTextHiddenTop.Location = new System.Drawing.Point(240, 0);
			this.tbTextHiddenTop.Name = "tbTextHiddenTop";
			this.tbTextHiddenTop.Size = new System.Drawing.Size(100, 20);
			this.tbTextHiddenTop.TabIndex = 5;
			this.tbTextHiddenTop.Visible = false;
			// 
			// tbTextHiddenBottom
			// 
			this.tbTextHiddenBottom.Location = new System.Drawing.Point(240, 52);
			this.tbTextHiddenBottom.Name = "tbTextHiddenBottom";
			this.tbTextHiddenBottom.Size = new System.Drawing.Size(100, 20);
			this.tbTextHiddenBottom.TabIndex = 5;
			this.tbTextHiddenBottom.Visible = false;
			// 
			// tbBottomHidden
			// 
			this.tbBottomHidden.Location = new System.Drawing.Point(240, 134);
			this.tbBottomHidden.Name = "tbBottomHidden";
			this.tbBottomHidden.Size = new System.Drawing.Size(100, 20);
			this.tbBottomHidden.TabIndex = 5;
			this.tbBottomHidden.Visible = false;
			// 
			// cbSource
			// 
			this.cbSource.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.cbSource.DisplayMemberEx = null;
			this.cbSource.FormattingEnabled = true;
			this.cbSource.Items.AddRange(new object[] {
			"Current document",
			"Selection",
			"All open documents"});
			this.cbSource.Location = new System.Drawing.Point(48, 0);
			this.cbSource.Name = "cbSource";
			this.cbSource.Size = new System.Drawing.Size(220, 21);
			this.cbSource.TabIndex = 10;
			this.cbSource.Text = "Current document";
			// 
			// lblSource
			// 
			this.lblSource.AutoSize = true;
			this.lblSource.Location = new System.Drawing.Point(0, 3);
			this.lblSource.Name = "lblSource";
			this.lblSource.Size = new System.Drawing.Size(42, 13);
			this.lblSource.TabIndex = 9;
			this.lblSource.Text = "Look in";
			// 
			// lblResult
			// 
			this.lblResult.Location = new System.Drawing.Point(0, 152);
			this.lblResult.Name = "lblResult";
			this.lblResult.Size = new System.Drawing.Size(268, 23);
			this.lblResult.TabIndex = 103;
			// 
			// pnlBottom
			// 
			this.pnlBottom.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pnlBottom.Controls.Add(this.cbSource);
			this.pnlBottom.Controls.Add(this.lblResult);
			this.pnlBottom.Controls.Add(this.pnlMode);
			this.pnlBottom.Controls.Add(this.btnFind);
			this.pnlBottom.Controls.Add(this.btnReplaceAll);
			this.pnlBottom.Controls.Add(this.lblSource);
			this.pnlBottom.Controls.Add(this.btnReplace);
			this.pnlBottom.Controls.Add(this.pnlText);
			this.pnlBottom.Controls.Add(this.tbBottomHidden);
			this.pnlBottom.Location = new System.Drawing.Point(12, 178);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Size = new System.Drawing.Size(268, 172);
			this.pnlBottom.TabIndex = 104;
			// 
			// FindReplaceForm
			// 
			this.AcceptButton = this.btnFind;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 353);
			this.Controls.Add(this.pnlBottom);
			this.Controls.Add(this.sc);
			this.Name = "FindReplaceForm";
			this.Text = "Find/replace";
			((System.ComponentModel.ISupportInitialize)(this.bs)).EndInit();
			this.sc.Panel1.ResumeLayout(false);
			this.sc.Panel1.PerformLayout();
			this.sc.Panel2.ResumeLayout(false);
			this.sc.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.sc)).EndInit();
			this.sc.ResumeLayout(false);
			this.pnlMode.ResumeLayout(false);
			this.pnlMode.PerformLayout();
			this.pnlText.ResumeLayout(false);
			this.pnlText.PerformLayout();
			this.pnlBottom.ResumeLayout(false);
			this.pnlBottom.PerformLayout();
			this.ResumeLayout(false);
		}

		private MisaZo.Win.Forms.Controls.TextBoxEx tbFind;
		private System.Windows.Forms.Label lblFind;
		private System.Windows.Forms.SplitContainer sc;
		private System.Windows.Forms.Label lblReplace;
		private MisaZo.Win.Forms.Controls.TextBoxEx tbReplace;
		private System.Windows.Forms.Panel pnlMode;
		private System.Windows.Forms.RadioButton rbRegex;
		private System.Windows.Forms.RadioButton rbText;
		private MisaZo.Win.Forms.Controls.TextBoxEx tbModeHidden;
		private MisaZo.Win.Forms.Controls.TextBoxEx tbTextHiddenMiddle;
		private System.Windows.Forms.Button btnFind;
		private System.Windows.Forms.Button btnReplace;
		private System.Windows.Forms.Button btnReplaceAll;
		private System.Windows.Forms.Panel pnlText;
		private MisaZo.Win.Forms.Controls.TextBoxEx tbTextHiddenBottom;
		private MisaZo.Win.Forms.Controls.TextBoxEx tbBottomHidden;
		private System.Windows.Forms.CheckBox cbMatchCase;
		private System.Windows.Forms.BindingSource bs;
		private MisaZo.Win.Forms.Controls.ComboBoxEx cbSource;
		private MisaZo.Win.Forms.Controls.TextBoxEx tbTextHiddenTop;
		private System.Windows.Forms.Label lblSource;
		private System.Windows.Forms.Label lblResult;
		private System.Windows.Forms.Panel pnlBottom;
		private System.Windows.Forms.CheckBox cbFindMultiLine;
		private System.Windows.Forms.CheckBox cbReplaceMultiLine;
	}
}
