namespace MisaZo.Win.Forms.Controls
{
    partial class ExpressionFullUC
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
            this.flp = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlAdvanced = new System.Windows.Forms.Panel();
            this.btnPaste = new System.Windows.Forms.Button();
            this.btnCopy = new System.Windows.Forms.Button();
            this.ckbCast = new System.Windows.Forms.CheckBox();
            this.cbConvertType = new ComboBoxEx();
            this.cbType = new ComboBoxEx();
            this.label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.TextBox textBox2 = new System.Windows.Forms.TextBox();
            this.pnlAdvanced.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox2
            // 
            textBox2.Location = new System.Drawing.Point(220, 29);
            textBox2.Name = "textBox2";
            textBox2.Size = new System.Drawing.Size(100, 20);
            textBox2.TabIndex = 0;
            textBox2.Visible = false;
            // 
            // flp
            // 
            this.flp.AutoSize = true;
            this.flp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flp.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flp.Location = new System.Drawing.Point(0, 0);
            this.flp.Name = "flp";
            this.flp.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.flp.Size = new System.Drawing.Size(0, 3);
            this.flp.TabIndex = 0;
            this.flp.SizeChanged += new System.EventHandler(this.flp_SizeChanged);
            // 
            // pnlAdvanced
            // 
            this.pnlAdvanced.Controls.Add(this.btnPaste);
            this.pnlAdvanced.Controls.Add(textBox2);
            this.pnlAdvanced.Controls.Add(this.btnCopy);
            this.pnlAdvanced.Controls.Add(this.ckbCast);
            this.pnlAdvanced.Controls.Add(this.cbConvertType);
            this.pnlAdvanced.Controls.Add(this.cbType);
            this.pnlAdvanced.Controls.Add(this.label1);
            this.pnlAdvanced.Location = new System.Drawing.Point(0, 0);
            this.pnlAdvanced.Margin = new System.Windows.Forms.Padding(0);
            this.pnlAdvanced.Name = "pnlAdvanced";
            this.pnlAdvanced.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.pnlAdvanced.Size = new System.Drawing.Size(300, 54);
            this.pnlAdvanced.TabIndex = 6;
            // 
            // btnPaste
            // 
            this.btnPaste.Location = new System.Drawing.Point(166, 27);
            this.btnPaste.Name = "btnPaste";
            this.btnPaste.Size = new System.Drawing.Size(60, 23);
            this.btnPaste.TabIndex = 3;
            this.btnPaste.Text = "Paste";
            this.btnPaste.UseVisualStyleBackColor = true;
            this.btnPaste.Click += new System.EventHandler(this.btnPaste_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.Location = new System.Drawing.Point(100, 27);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(60, 23);
            this.btnCopy.TabIndex = 3;
            this.btnCopy.Text = "Copy";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // ckbCast
            // 
            this.ckbCast.AutoSize = true;
            this.ckbCast.Location = new System.Drawing.Point(100, 4);
            this.ckbCast.Name = "ckbCast";
            this.ckbCast.Size = new System.Drawing.Size(47, 17);
            this.ckbCast.TabIndex = 5;
            this.ckbCast.Text = "Cast";
            this.ckbCast.UseVisualStyleBackColor = true;
            this.ckbCast.CheckedChanged += new System.EventHandler(this.ckbCast_CheckedChanged);
            // 
            // cbConvertType
            // 
            this.cbConvertType.DisplayMember = "Type";
            this.cbConvertType.DisplayMemberEx = "TypeName";
            this.cbConvertType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbConvertType.Location = new System.Drawing.Point(220, 2);
            this.cbConvertType.Name = "cbConvertType";
            this.cbConvertType.Size = new System.Drawing.Size(80, 21);
            this.cbConvertType.TabIndex = 4;
            this.cbConvertType.ValueMember = "Type";
            this.cbConvertType.Visible = false;
            this.cbConvertType.SelectedIndexChanged += new System.EventHandler(this.cbConvertType_SelectedIndexChanged);
            // 
            // cbType
            // 
            this.cbType.DisplayMemberEx = null;
            this.cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbType.FormattingEnabled = true;
            this.cbType.Location = new System.Drawing.Point(148, 2);
            this.cbType.Name = "cbType";
            this.cbType.Size = new System.Drawing.Size(152, 21);
            this.cbType.TabIndex = 1;
            this.cbType.ItemTextNeeded += new System.EventHandler<MisaZo.Win.Forms.Events.ItemTextEventArgs>(this.cbType_ItemTextNeeded);
            this.cbType.SelectedIndexChanged += new System.EventHandler(this.cbType_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(63, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(31, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Type";
            // 
            // ExpressionFullUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.pnlAdvanced);
            this.Controls.Add(this.flp);
            this.Name = "ExpressionFullUC";
            this.Size = new System.Drawing.Size(667, 53);
            this.pnlAdvanced.ResumeLayout(false);
            this.pnlAdvanced.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flp;
        private ComboBoxEx cbType;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnCopy;
        private System.Windows.Forms.Button btnPaste;
        private ComboBoxEx cbConvertType;
        private System.Windows.Forms.CheckBox ckbCast;
        private System.Windows.Forms.Panel pnlAdvanced;
    }
}
