using System.Drawing;
using System.Windows.Forms;

namespace TELLAVEL.UrlAnalyzer
{
    partial class MainForm
    {
        #region Fields (9) 

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private MisaZo.Win.Forms.Controls.TextBoxEx tbUrl;
        private TextBox txtScheme;
        private TextBox txtDomain;
        private TextBox txtPath;
        private ListView lvQueryString;
        private SplitContainer splQueryHash;
        private ListView lvHashString;
        private Button btnPaste;

        #endregion Fields 

        #region Methods (2) 

        // Protected Methods (1) 

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Private Methods (1) 

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Label lblScheme;
            System.Windows.Forms.Label lblDomain;
            System.Windows.Forms.Label lblPath;
            System.Windows.Forms.ColumnHeader columnHeader1;
            System.Windows.Forms.ColumnHeader columnHeader2;
            System.Windows.Forms.Label lblUrl;
            System.Windows.Forms.Label lblQueryString;
            System.Windows.Forms.Label lblHashString;
            System.Windows.Forms.ColumnHeader columnHeader3;
            System.Windows.Forms.ColumnHeader columnHeader4;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.tbUrl = new MisaZo.Win.Forms.Controls.TextBoxEx();
            this.txtScheme = new System.Windows.Forms.TextBox();
            this.txtDomain = new System.Windows.Forms.TextBox();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.lvQueryString = new System.Windows.Forms.ListView();
            this.splQueryHash = new System.Windows.Forms.SplitContainer();
            this.lvHashString = new System.Windows.Forms.ListView();
            this.btnPaste = new System.Windows.Forms.Button();
            lblScheme = new System.Windows.Forms.Label();
            lblDomain = new System.Windows.Forms.Label();
            lblPath = new System.Windows.Forms.Label();
            columnHeader1 = new System.Windows.Forms.ColumnHeader();
            columnHeader2 = new System.Windows.Forms.ColumnHeader();
            lblUrl = new System.Windows.Forms.Label();
            lblQueryString = new System.Windows.Forms.Label();
            lblHashString = new System.Windows.Forms.Label();
            columnHeader3 = new System.Windows.Forms.ColumnHeader();
            columnHeader4 = new System.Windows.Forms.ColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.splQueryHash)).BeginInit();
            this.splQueryHash.Panel1.SuspendLayout();
            this.splQueryHash.Panel2.SuspendLayout();
            this.splQueryHash.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblScheme
            // 
            lblScheme.AutoSize = true;
            lblScheme.Location = new System.Drawing.Point(57, 142);
            lblScheme.Name = "lblScheme";
            lblScheme.Size = new System.Drawing.Size(46, 13);
            lblScheme.TabIndex = 1;
            lblScheme.Text = "Scheme";
            // 
            // lblDomain
            // 
            lblDomain.AutoSize = true;
            lblDomain.Location = new System.Drawing.Point(60, 168);
            lblDomain.Name = "lblDomain";
            lblDomain.Size = new System.Drawing.Size(43, 13);
            lblDomain.TabIndex = 1;
            lblDomain.Text = "Domain";
            // 
            // lblPath
            // 
            lblPath.AutoSize = true;
            lblPath.Location = new System.Drawing.Point(74, 194);
            lblPath.Name = "lblPath";
            lblPath.Size = new System.Drawing.Size(29, 13);
            lblPath.TabIndex = 1;
            lblPath.Text = "Path";
            // 
            // columnHeader1
            // 
            columnHeader1.Text = "Name";
            columnHeader1.Width = 78;
            // 
            // columnHeader2
            // 
            columnHeader2.Text = "Value";
            columnHeader2.Width = 156;
            // 
            // lblUrl
            // 
            lblUrl.AutoSize = true;
            lblUrl.Location = new System.Drawing.Point(12, 9);
            lblUrl.Name = "lblUrl";
            lblUrl.Size = new System.Drawing.Size(32, 13);
            lblUrl.TabIndex = 4;
            lblUrl.Text = "URL:";
            // 
            // lblQueryString
            // 
            lblQueryString.AutoSize = true;
            lblQueryString.Location = new System.Drawing.Point(3, 0);
            lblQueryString.Name = "lblQueryString";
            lblQueryString.Size = new System.Drawing.Size(35, 13);
            lblQueryString.TabIndex = 4;
            lblQueryString.Text = "Query";
            // 
            // lblHashString
            // 
            lblHashString.AutoSize = true;
            lblHashString.Location = new System.Drawing.Point(3, 0);
            lblHashString.Name = "lblHashString";
            lblHashString.Size = new System.Drawing.Size(32, 13);
            lblHashString.TabIndex = 6;
            lblHashString.Text = "Hash";
            // 
            // columnHeader3
            // 
            columnHeader3.Text = "Name";
            columnHeader3.Width = 78;
            // 
            // columnHeader4
            // 
            columnHeader4.Text = "Value";
            columnHeader4.Width = 156;
            // 
            // tbUrl
            // 
            this.tbUrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbUrl.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbUrl.Location = new System.Drawing.Point(12, 25);
            this.tbUrl.Multiline = true;
            this.tbUrl.Name = "tbUrl";
            this.tbUrl.Size = new System.Drawing.Size(446, 108);
            this.tbUrl.TabIndex = 0;
            this.tbUrl.TextChanged += new System.EventHandler(this.txtUrl_TextChanged);
            // 
            // txtScheme
            // 
            this.txtScheme.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtScheme.Location = new System.Drawing.Point(109, 139);
            this.txtScheme.Name = "txtScheme";
            this.txtScheme.ReadOnly = true;
            this.txtScheme.Size = new System.Drawing.Size(349, 20);
            this.txtScheme.TabIndex = 2;
            // 
            // txtDomain
            // 
            this.txtDomain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDomain.Location = new System.Drawing.Point(109, 165);
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.ReadOnly = true;
            this.txtDomain.Size = new System.Drawing.Size(349, 20);
            this.txtDomain.TabIndex = 2;
            // 
            // txtPath
            // 
            this.txtPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPath.Location = new System.Drawing.Point(109, 191);
            this.txtPath.Name = "txtPath";
            this.txtPath.ReadOnly = true;
            this.txtPath.Size = new System.Drawing.Size(349, 20);
            this.txtPath.TabIndex = 2;
            // 
            // lvQueryString
            // 
            this.lvQueryString.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvQueryString.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader1,
            columnHeader2});
            this.lvQueryString.FullRowSelect = true;
            this.lvQueryString.GridLines = true;
            this.lvQueryString.HideSelection = false;
            this.lvQueryString.Location = new System.Drawing.Point(0, 16);
            this.lvQueryString.Name = "lvQueryString";
            this.lvQueryString.Size = new System.Drawing.Size(446, 187);
            this.lvQueryString.TabIndex = 3;
            this.lvQueryString.UseCompatibleStateImageBehavior = false;
            this.lvQueryString.View = System.Windows.Forms.View.Details;
            this.lvQueryString.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvQueryString_KeyDown);
            // 
            // splQueryHash
            // 
            this.splQueryHash.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splQueryHash.Location = new System.Drawing.Point(12, 217);
            this.splQueryHash.Name = "splQueryHash";
            this.splQueryHash.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splQueryHash.Panel1
            // 
            this.splQueryHash.Panel1.Controls.Add(lblQueryString);
            this.splQueryHash.Panel1.Controls.Add(this.lvQueryString);
            // 
            // splQueryHash.Panel2
            // 
            this.splQueryHash.Panel2.Controls.Add(lblHashString);
            this.splQueryHash.Panel2.Controls.Add(this.lvHashString);
            this.splQueryHash.Size = new System.Drawing.Size(446, 413);
            this.splQueryHash.SplitterDistance = 205;
            this.splQueryHash.TabIndex = 5;
            // 
            // lvHashString
            // 
            this.lvHashString.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvHashString.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader3,
            columnHeader4});
            this.lvHashString.FullRowSelect = true;
            this.lvHashString.GridLines = true;
            this.lvHashString.HideSelection = false;
            this.lvHashString.Location = new System.Drawing.Point(0, 16);
            this.lvHashString.Name = "lvHashString";
            this.lvHashString.Size = new System.Drawing.Size(446, 188);
            this.lvHashString.TabIndex = 5;
            this.lvHashString.UseCompatibleStateImageBehavior = false;
            this.lvHashString.View = System.Windows.Forms.View.Details;
            this.lvHashString.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvHashString_KeyDown);
            // 
            // btnPaste
            // 
            this.btnPaste.Location = new System.Drawing.Point(383, 1);
            this.btnPaste.Name = "btnPaste";
            this.btnPaste.Size = new System.Drawing.Size(75, 23);
            this.btnPaste.TabIndex = 6;
            this.btnPaste.Text = "Paste";
            this.btnPaste.UseVisualStyleBackColor = true;
            this.btnPaste.Click += new System.EventHandler(this.btnPaste_Click);
            // 
            // MainForm
            // 
            this.AccessibleDescription = "ic";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(470, 642);
            this.Controls.Add(this.btnPaste);
            this.Controls.Add(this.splQueryHash);
            this.Controls.Add(lblUrl);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(lblPath);
            this.Controls.Add(this.txtDomain);
            this.Controls.Add(lblDomain);
            this.Controls.Add(this.txtScheme);
            this.Controls.Add(lblScheme);
            this.Controls.Add(this.tbUrl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "URL Analyzer";
            this.splQueryHash.Panel1.ResumeLayout(false);
            this.splQueryHash.Panel1.PerformLayout();
            this.splQueryHash.Panel2.ResumeLayout(false);
            this.splQueryHash.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splQueryHash)).EndInit();
            this.splQueryHash.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Methods 
    }
}
