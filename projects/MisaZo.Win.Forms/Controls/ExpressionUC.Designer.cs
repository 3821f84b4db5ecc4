namespace MisaZo.Win.Forms.Controls
{
    partial class ExpressionUC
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
            this.btnViewField = new System.Windows.Forms.Button();
            this.btnViewFull = new System.Windows.Forms.Button();
            this.btnViewAdvanced = new System.Windows.Forms.Button();
            this.pnlToggle = new System.Windows.Forms.Panel();
            this.fieldUC = new MisaZo.Win.Forms.Controls.ExpressionFieldUC();
            this.pnlToggle.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnViewField
            // 
            this.btnViewField.FlatAppearance.BorderSize = 0;
            this.btnViewField.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnViewField.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnViewField.Location = new System.Drawing.Point(0, 0);
            this.btnViewField.Name = "btnViewField";
            this.btnViewField.Size = new System.Drawing.Size(16, 20);
            this.btnViewField.TabIndex = 1;
            this.btnViewField.TabStop = false;
            this.btnViewField.Text = "─";
            this.btnViewField.UseVisualStyleBackColor = true;
            this.btnViewField.Click += new System.EventHandler(this.btnViewField_Click);
            // 
            // btnViewFull
            // 
            this.btnViewFull.FlatAppearance.BorderSize = 0;
            this.btnViewFull.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnViewFull.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnViewFull.Location = new System.Drawing.Point(12, 0);
            this.btnViewFull.Name = "btnViewFull";
            this.btnViewFull.Size = new System.Drawing.Size(16, 20);
            this.btnViewFull.TabIndex = 2;
            this.btnViewFull.TabStop = false;
            this.btnViewFull.Text = "▀";
            this.btnViewFull.UseVisualStyleBackColor = true;
            this.btnViewFull.Click += new System.EventHandler(this.btnViewFull_Click);
            // 
            // btnViewAdvanced
            // 
            this.btnViewAdvanced.BackColor = System.Drawing.SystemColors.Control;
            this.btnViewAdvanced.FlatAppearance.BorderSize = 0;
            this.btnViewAdvanced.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.btnViewAdvanced.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.btnViewAdvanced.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnViewAdvanced.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnViewAdvanced.Location = new System.Drawing.Point(24, 0);
            this.btnViewAdvanced.Name = "btnViewAdvanced";
            this.btnViewAdvanced.Size = new System.Drawing.Size(16, 20);
            this.btnViewAdvanced.TabIndex = 3;
            this.btnViewAdvanced.TabStop = false;
            this.btnViewAdvanced.Text = "█";
            this.btnViewAdvanced.UseVisualStyleBackColor = false;
            this.btnViewAdvanced.Click += new System.EventHandler(this.btnViewAdvanced_Click);
            // 
            // pnlToggle
            // 
            this.pnlToggle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlToggle.Controls.Add(this.btnViewAdvanced);
            this.pnlToggle.Controls.Add(this.btnViewFull);
            this.pnlToggle.Controls.Add(this.btnViewField);
            this.pnlToggle.Location = new System.Drawing.Point(217, 0);
            this.pnlToggle.Name = "pnlToggle";
            this.pnlToggle.Size = new System.Drawing.Size(40, 20);
            this.pnlToggle.TabIndex = 4;
            // 
            // fieldUC
            // 
            this.fieldUC.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fieldUC.Location = new System.Drawing.Point(0, 0);
            this.fieldUC.Name = "fieldUC";
            this.fieldUC.Size = new System.Drawing.Size(211, 20);
            this.fieldUC.TabIndex = 0;
            this.fieldUC.Value = null;
            this.fieldUC.ValueChanged += new System.EventHandler(this.fieldUC_ValueChanged);
            // 
            // ExpressionUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fieldUC);
            this.Controls.Add(this.pnlToggle);
            this.Name = "ExpressionUC";
            this.Size = new System.Drawing.Size(253, 20);
            this.pnlToggle.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ExpressionFieldUC fieldUC;
        private System.Windows.Forms.Button btnViewField;
        private System.Windows.Forms.Button btnViewFull;
        private System.Windows.Forms.Button btnViewAdvanced;
        private System.Windows.Forms.Panel pnlToggle;
    }
}
