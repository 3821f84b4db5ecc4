namespace TELLAVEL.RDPManager
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.ilIcons = new System.Windows.Forms.ImageList(this.components);
            this.sc = new System.Windows.Forms.SplitContainer();
            this.pnlSize = new System.Windows.Forms.Panel();
            this.rbScreen = new System.Windows.Forms.RadioButton();
            this.rbWindow = new System.Windows.Forms.RadioButton();
            this.rbPanel = new System.Windows.Forms.RadioButton();
            this.btnDisconnect = new System.Windows.Forms.Button();
            this.btnSettings = new System.Windows.Forms.Button();
            this.tv = new MisaZo.Win.Forms.Controls.TreeViewEx();
            this.tmrFocus = new System.Windows.Forms.Timer(this.components);
            this.btnToggle = new System.Windows.Forms.Button();
            this.cmSend = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miSendPassword = new System.Windows.Forms.ToolStripMenuItem();
            this.miSendCtrlAltDel = new System.Windows.Forms.ToolStripMenuItem();
            this.miSendPrtScn = new System.Windows.Forms.ToolStripMenuItem();
            this.miAltPrtScn = new System.Windows.Forms.ToolStripMenuItem();
            this.btnSend2 = new System.Windows.Forms.Button();
            this.cmConnection = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miConnectionConnect = new System.Windows.Forms.ToolStripMenuItem();
            this.miConnectionConnectAdmin = new System.Windows.Forms.ToolStripMenuItem();
            this.miConnectAs = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.sc)).BeginInit();
            this.sc.Panel1.SuspendLayout();
            this.sc.SuspendLayout();
            this.pnlSize.SuspendLayout();
            this.cmSend.SuspendLayout();
            this.cmConnection.SuspendLayout();
            this.SuspendLayout();
            // 
            // ilIcons
            // 
            this.ilIcons.Images.Add("IconFolder.bmp", (System.Drawing.Image)resources.GetObject("IconFolder.bmp"));
            this.ilIcons.Images.Add("IconConnection.bmp", (System.Drawing.Image)resources.GetObject("IconConnection.bmp"));
            this.ilIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.ilIcons.Images.SetKeyName(0, "IconFolder.bmp");
            this.ilIcons.Images.SetKeyName(1, "IconConnection.bmp");
            // 
            // sc
            // 
            this.sc.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sc.Location = new System.Drawing.Point(20, 12);
            this.sc.Name = "sc";
            // 
            // sc.Panel1
            // 
            this.sc.Panel1.Controls.Add(this.pnlSize);
            this.sc.Panel1.Controls.Add(this.btnDisconnect);
            this.sc.Panel1.Controls.Add(this.btnSettings);
            this.sc.Panel1.Controls.Add(this.tv);
            this.sc.Size = new System.Drawing.Size(1262, 857);
            this.sc.SplitterDistance = 233;
            this.sc.TabIndex = 2;
            // 
            // pnlSize
            // 
            this.pnlSize.Controls.Add(this.rbScreen);
            this.pnlSize.Controls.Add(this.rbWindow);
            this.pnlSize.Controls.Add(this.rbPanel);
            this.pnlSize.Location = new System.Drawing.Point(0, 32);
            this.pnlSize.Name = "pnlSize";
            this.pnlSize.Size = new System.Drawing.Size(232, 20);
            this.pnlSize.TabIndex = 4;
            this.pnlSize.Visible = false;
            // 
            // rbScreen
            // 
            this.rbScreen.AutoSize = true;
            this.rbScreen.Location = new System.Drawing.Point(131, 0);
            this.rbScreen.Name = "rbScreen";
            this.rbScreen.Size = new System.Drawing.Size(59, 17);
            this.rbScreen.TabIndex = 0;
            this.rbScreen.Text = "Screen";
            this.rbScreen.UseVisualStyleBackColor = true;
            // 
            // rbWindow
            // 
            this.rbWindow.AutoSize = true;
            this.rbWindow.Checked = true;
            this.rbWindow.Location = new System.Drawing.Point(61, 0);
            this.rbWindow.Name = "rbWindow";
            this.rbWindow.Size = new System.Drawing.Size(64, 17);
            this.rbWindow.TabIndex = 0;
            this.rbWindow.TabStop = true;
            this.rbWindow.Text = "Window";
            this.rbWindow.UseVisualStyleBackColor = true;
            // 
            // rbPanel
            // 
            this.rbPanel.AutoSize = true;
            this.rbPanel.Location = new System.Drawing.Point(3, 0);
            this.rbPanel.Name = "rbPanel";
            this.rbPanel.Size = new System.Drawing.Size(52, 17);
            this.rbPanel.TabIndex = 0;
            this.rbPanel.Text = "Panel";
            this.rbPanel.UseVisualStyleBackColor = true;
            // 
            // btnDisconnect
            // 
            this.btnDisconnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDisconnect.Location = new System.Drawing.Point(135, 3);
            this.btnDisconnect.Name = "btnDisconnect";
            this.btnDisconnect.Size = new System.Drawing.Size(95, 23);
            this.btnDisconnect.TabIndex = 3;
            this.btnDisconnect.Text = "Dis&connect";
            this.btnDisconnect.UseVisualStyleBackColor = true;
            this.btnDisconnect.Click += new System.EventHandler(this.btnDisconnect_Click);
            // 
            // btnSettings
            // 
            this.btnSettings.Location = new System.Drawing.Point(3, 3);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new System.Drawing.Size(75, 23);
            this.btnSettings.TabIndex = 2;
            this.btnSettings.Text = "&Settings ...";
            this.btnSettings.UseVisualStyleBackColor = true;
            this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // tv
            // 
            this.tv.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tv.FullRowSelect = true;
            this.tv.HideSelection = false;
            this.tv.ImageIndex = 0;
            this.tv.ImageList = this.ilIcons;
            this.tv.Location = new System.Drawing.Point(3, 58);
            this.tv.Name = "tv";
            this.tv.SelectedImageIndex = 0;
            this.tv.Size = new System.Drawing.Size(227, 796);
            this.tv.TabIndex = 1;
            this.tv.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tv_NodeMouseClick);
            this.tv.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tv_NodeMouseDoubleClick);
            this.tv.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tv_KeyDown);
            // 
            // tmrFocus
            // 
            this.tmrFocus.Enabled = true;
            this.tmrFocus.Tick += new System.EventHandler(this.tmrFocus_Tick);
            // 
            // btnToggle
            // 
            this.btnToggle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.btnToggle.FlatAppearance.BorderSize = 0;
            this.btnToggle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnToggle.Location = new System.Drawing.Point(2, 12);
            this.btnToggle.Name = "btnToggle";
            this.btnToggle.Size = new System.Drawing.Size(14, 857);
            this.btnToggle.TabIndex = 3;
            this.btnToggle.Text = "<\r\n<\r\n<\r\n<\r\n<\r\n<\r\n<\r\n<\r\n<\r\n<\r\n<\r\n<\r\n<\r\n<";
            this.btnToggle.UseVisualStyleBackColor = true;
            this.btnToggle.Click += new System.EventHandler(this.btnToggle_Click);
            // 
            // cmSend
            // 
            this.cmSend.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSendPassword,
            this.miSendCtrlAltDel,
            this.miSendPrtScn,
            this.miAltPrtScn});
            this.cmSend.Name = "cmSend";
            this.cmSend.Size = new System.Drawing.Size(136, 92);
            // 
            // miSendPassword
            // 
            this.miSendPassword.Name = "miSendPassword";
            this.miSendPassword.Size = new System.Drawing.Size(135, 22);
            this.miSendPassword.Text = "&Password";
            this.miSendPassword.Click += new System.EventHandler(this.miSendPassword_Click);
            // 
            // miSendCtrlAltDel
            // 
            this.miSendCtrlAltDel.Name = "miSendCtrlAltDel";
            this.miSendCtrlAltDel.Size = new System.Drawing.Size(135, 22);
            this.miSendCtrlAltDel.Text = "&Ctrl-Alt-Del";
            this.miSendCtrlAltDel.Click += new System.EventHandler(this.miSendCtrlAltDel_Click);
            // 
            // miSendPrtScn
            // 
            this.miSendPrtScn.Name = "miSendPrtScn";
            this.miSendPrtScn.Size = new System.Drawing.Size(135, 22);
            this.miSendPrtScn.Text = "P&rtScn";
            this.miSendPrtScn.Click += new System.EventHandler(this.miSendPrtScn_Click);
            // 
            // miAltPrtScn
            // 
            this.miAltPrtScn.Name = "miAltPrtScn";
            this.miAltPrtScn.Size = new System.Drawing.Size(135, 22);
            this.miAltPrtScn.Text = "&Alt-PrtScn";
            this.miAltPrtScn.Click += new System.EventHandler(this.miAltPrtScn_Click);
            // 
            // btnSend2
            // 
            this.btnSend2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSend2.FlatAppearance.BorderSize = 0;
            this.btnSend2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSend2.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSend2.Location = new System.Drawing.Point(20, -7);
            this.btnSend2.Name = "btnSend2";
            this.btnSend2.Size = new System.Drawing.Size(1262, 23);
            this.btnSend2.TabIndex = 4;
            this.btnSend2.Text = "S E N D";
            this.btnSend2.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnSend2.UseVisualStyleBackColor = true;
            this.btnSend2.Click += new System.EventHandler(this.btnSend2_Click);
            // 
            // cmConnection
            // 
            this.cmConnection.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miConnectionConnect,
            this.miConnectionConnectAdmin,
            this.miConnectAs});
            this.cmConnection.Name = "cmConnection";
            this.cmConnection.Size = new System.Drawing.Size(157, 70);
            // 
            // miConnectionConnect
            // 
            this.miConnectionConnect.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.miConnectionConnect.Name = "miConnectionConnect";
            this.miConnectionConnect.Size = new System.Drawing.Size(156, 22);
            this.miConnectionConnect.Text = "&Connect";
            this.miConnectionConnect.Click += new System.EventHandler(this.miConnectionConnect_Click);
            // 
            // miConnectionConnectAdmin
            // 
            this.miConnectionConnectAdmin.Name = "miConnectionConnectAdmin";
            this.miConnectionConnectAdmin.Size = new System.Drawing.Size(156, 22);
            this.miConnectionConnectAdmin.Text = "Connect &admin";
            this.miConnectionConnectAdmin.Click += new System.EventHandler(this.miConnectionConnectAdmin_Click);
            // 
            // miConnectAs
            // 
            this.miConnectAs.Name = "miConnectAs";
            this.miConnectAs.Size = new System.Drawing.Size(156, 22);
            this.miConnectAs.Text = "Connect as";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1294, 881);
            this.Controls.Add(this.btnToggle);
            this.Controls.Add(this.sc);
            this.Controls.Add(this.btnSend2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "TELLAVEL RDP Manager";
            this.sc.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc)).EndInit();
            this.sc.ResumeLayout(false);
            this.pnlSize.ResumeLayout(false);
            this.pnlSize.PerformLayout();
            this.cmSend.ResumeLayout(false);
            this.cmConnection.ResumeLayout(false);
            this.ResumeLayout(false);

		}

        #endregion
        private System.Windows.Forms.ImageList ilIcons;
        private System.Windows.Forms.SplitContainer sc;
        private MisaZo.Win.Forms.Controls.TreeViewEx tv;
        private System.Windows.Forms.Button btnSettings;
        private System.Windows.Forms.Timer tmrFocus;
        private System.Windows.Forms.Button btnDisconnect;
        private System.Windows.Forms.Button btnToggle;
        private System.Windows.Forms.Panel pnlSize;
        private System.Windows.Forms.RadioButton rbPanel;
        private System.Windows.Forms.RadioButton rbScreen;
        private System.Windows.Forms.RadioButton rbWindow;
        private System.Windows.Forms.ContextMenuStrip cmSend;
        private System.Windows.Forms.ToolStripMenuItem miSendPassword;
        private System.Windows.Forms.ToolStripMenuItem miSendCtrlAltDel;
        private System.Windows.Forms.Button btnSend2;
        private System.Windows.Forms.ToolStripMenuItem miSendPrtScn;
        private System.Windows.Forms.ToolStripMenuItem miAltPrtScn;
        private System.Windows.Forms.ContextMenuStrip cmConnection;
        private System.Windows.Forms.ToolStripMenuItem miConnectionConnect;
        private System.Windows.Forms.ToolStripMenuItem miConnectionConnectAdmin;
        private System.Windows.Forms.ToolStripMenuItem miConnectAs;
    }
}
