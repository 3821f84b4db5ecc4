/*
 * Edits one ConnectionString object through a BindingSource that holds exactly that object, with
 * every field bound two-way to one of its properties: server, instance, database, auth type, user
 * name, password and application name. The constructor links the instance box to the server box
 * and the database box to the instance box. It then seeds the binding source, so Value can always
 * read item 0. Each field's change handler raises ValueChanged. Choosing OS authentication
 * disables the user name and password fields.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MisaZo.Enums;
using MisaZo.Types;

namespace MisaZo.Win.Forms.Controls
{
	public class ConnectionStringUC : UserControl
	{
		private SqlServerComboBox cmbServer;
		private Label lblInstanceDefault;
		private Label lblInstance;
		private Label lblServer;
		private TextBox txtApplicationName;
		private Label lblDatabase;
		private TextBox txtUsername;
		private Label lblWindowsAuth;
		private Label lblApplicationName;
		private Label lblUsername;
		private Label lblPassword;
		private SqlInstanceComboBox cmbInstance;
		private SqlDatabaseComboBox cmbDatabase;
		private Panel pnlDatabase;
		private DatabaseAuthTypeRBL rblDatabaseAuthType;
		private PasswordUC ucPassword;
		private BindingSource bs;
		private System.ComponentModel.IContainer components = null;

		public ConnectionStringUC()
		{
			InitializeComponent();
			cmbInstance.ServerComboBox = cmbServer;
			cmbDatabase.InstanceComboBox = cmbInstance;
			// The Value getter reads bs[0], so the source must hold this one item before anything
			// reads Value.
			this.bs.Add(new ConnectionString());
		}

		public SqlServerComboBox ServerComboBox
		{
			get
			{
				return this.cmbServer;
			}
		}

		[Bindable(true, BindingDirection.TwoWay)]
		public ConnectionString Value
		{
			get
			{
				// Returns the bound object itself, so field edits pushed through the bindings show
				// up on it.
				return (ConnectionString)bs[0];
			}
			set
			{
				// Null is replaced with a fresh ConnectionString, so bs[0] always exists.
				if (value == null)
					value = new ConnectionString();
				// Suspending around Clear and Add keeps the bound controls from reacting while the
				// list is briefly empty.
				bs.SuspendBinding();
				bs.Clear();
				bs.Add(value);
				bs.ResumeBinding();
			}
		}

		[DefaultValue(true)]
		public bool ShowDatabaseBox
		{
			get
			{
				return pnlDatabase.Visible;
			}
			set
			{
				pnlDatabase.Visible = value;
			}
		}

		public event EventHandler ValueChanged;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (!this.DesignMode)
			{
				try
				{
					// Runs only at run time. Any failure while loading saved machines is
					// swallowed, so the control still loads with an empty server list.
					cmbServer.Bind(cmbServer.GetSavedMachines());
				}
				catch
				{ }
			}
		}

		private void UpdateInstance()
		{
			// The grey "Default" label sits over the instance box and shows only while the
			// instance text is empty.
			lblInstanceDefault.Visible = string.IsNullOrEmpty(cmbInstance.Text);
		}

		private void UpdateUsernamePassword()
		{
			// OS authentication disables both fields; every other auth type enables them.
			txtUsername.Enabled = ucPassword.Enabled = (rblDatabaseAuthType.Value != DatabaseAuthType.OS);
		}

		protected virtual void OnValueChanged(EventArgs e)
		{
			ValueChanged?.Invoke(this, e);
		}

		private void lblInstanceDefault_Click(object sender, EventArgs e)
		{
			// The overlay label covers part of the instance box, so a click on it passes the focus
			// on to that box.
			cmbInstance.Focus();
		}

		private void cmbServer_TextChanged(object sender, EventArgs e)
		{
			OnValueChanged(EventArgs.Empty);
		}

		private void cmbInstance_TextChanged(object sender, EventArgs e)
		{
			UpdateInstance();
			OnValueChanged(EventArgs.Empty);
		}

		private void cmbDatabase_TextChanged(object sender, EventArgs e)
		{
			OnValueChanged(EventArgs.Empty);
		}

		private void txtUsername_TextChanged(object sender, EventArgs e)
		{
			OnValueChanged(EventArgs.Empty);
		}

		private void txtPassword_TextChanged(object sender, EventArgs e)
		{
			OnValueChanged(EventArgs.Empty);
		}

		private void txtApplicationName_TextChanged(object sender, EventArgs e)
		{
			OnValueChanged(EventArgs.Empty);
		}

		private void rblDatabaseAuthType_ValueChanged(object sender, EventArgs e)
		{
			// The enabled state is refreshed before listeners hear of the change.
			UpdateUsernamePassword();
			OnValueChanged(EventArgs.Empty);
		}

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
			this.lblInstanceDefault = new System.Windows.Forms.Label();
			this.lblInstance = new System.Windows.Forms.Label();
			this.lblServer = new System.Windows.Forms.Label();
			this.txtApplicationName = new System.Windows.Forms.TextBox();
			this.lblDatabase = new System.Windows.Forms.Label();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.lblWindowsAuth = new System.Windows.Forms.Label();
			this.lblApplicationName = new System.Windows.Forms.Label();
			this.lblUsername = new System.Windows.Forms.Label();
			this.lblPassword = new System.Windows.Forms.Label();
			this.pnlDatabase = new System.Windows.Forms.Panel();
			this.ucPassword = new MisaZo.Win.Forms.Controls.PasswordUC();
			this.bs = new System.Windows.Forms.BindingSource(this.components);
			this.cmbDatabase = new MisaZo.Win.Forms.Controls.SqlDatabaseComboBox();
			this.cmbServer = new MisaZo.Win.Forms.Controls.SqlServerComboBox();
			this.rblDatabaseAuthType = new MisaZo.Win.Forms.Controls.DatabaseAuthTypeRBL();
			this.cmbInstance = new MisaZo.Win.Forms.Controls.SqlInstanceComboBox();
			this.pnlDatabase.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.bs)).BeginInit();
			this.SuspendLayout();
			// 
			// lblInstanceDefault
			// 
			this.lblInstanceDefault.AutoSize = true;
			this.lblInstanceDefault.BackColor = System.Drawing.Color.White;
			this.lblInstanceDefault.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.lblInstanceDefault.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblInstanceDefault.ForeColor = System.Drawing.Color.Gray;
			this.lblInstanceDefault.Location = new System.Drawing.Point(112, 30);
			this.lblInstanceDefault.Name = "lblInstanceDefault";
			this.lblInstanceDefault.Size = new System.Drawing.Size(50, 16);
			this.lblInstanceDefault.TabIndex = 144;
			this.lblInstanceDefault.Text = "Default";
			this.lblInstanceDefault.Click += new System.EventHandler(this.lblInstanceDefault_Click);
			// 
			// lblInstance
			// 
			this.lblInstance.AutoSize = true;
			this.lblInstance.Location = new System.Drawing.Point(46, 31);
			this.lblInstance.Name = "lblInstance";
			this.lblInstance.Size = new System.Drawing.Size(48, 13);
			this.lblInstance.TabIndex = 126;
			this.lblInstance.Text = "Instance";
			// 
			// lblServer
			// 
			this.lblServer.AutoSize = true;
			this.lblServer.Location = new System.Drawing.Point(56, 3);
			this.lblServer.Name = "lblServer";
			this.lblServer.Size = new System.Drawing.Size(38, 13);
			this.lblServer.TabIndex = 128;
			this.lblServer.Text = "Server";
			// 
			// txtApplicationName
			// 
			this.txtApplicationName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtApplicationName.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bs, "ApplicationName", true));
			this.txtApplicationName.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtApplicationName.Location = new System.Drawing.Point(100, 167);
			this.txtApplicationName.Name = "txtApplicationName";
			this.txtApplicationName.Size = new System.Drawing.Size(210, 22);
			this.txtApplicationName.TabIndex = 31;
			this.txtApplicationName.TextChanged += new System.EventHandler(this.txtApplicationName_TextChanged);
			// 
			// lblDatabase
			// 
			this.lblDatabase.AutoSize = true;
			this.lblDatabase.Location = new System.Drawing.Point(41, 3);
			this.lblDatabase.Name = "lblDatabase";
			this.lblDatabase.Size = new System.Drawing.Size(53, 13);
			this.lblDatabase.TabIndex = 125;
			this.lblDatabase.Text = "Database";
			// 
			// txtUsername
			// 
			this.txtUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtUsername.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bs, "Username", true));
			this.txtUsername.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtUsername.Location = new System.Drawing.Point(100, 111);
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.Size = new System.Drawing.Size(210, 22);
			this.txtUsername.TabIndex = 21;
			this.txtUsername.TextChanged += new System.EventHandler(this.txtUsername_TextChanged);
			// 
			// lblWindowsAuth
			// 
			this.lblWindowsAuth.AutoSize = true;
			this.lblWindowsAuth.Location = new System.Drawing.Point(16, 87);
			this.lblWindowsAuth.Name = "lblWindowsAuth";
			this.lblWindowsAuth.Size = new System.Drawing.Size(78, 13);
			this.lblWindowsAuth.TabIndex = 124;
			this.lblWindowsAuth.Text = "Windows auth.";
			// 
			// lblApplicationName
			// 
			this.lblApplicationName.AutoSize = true;
			this.lblApplicationName.Location = new System.Drawing.Point(4, 171);
			this.lblApplicationName.Name = "lblApplicationName";
			this.lblApplicationName.Size = new System.Drawing.Size(90, 13);
			this.lblApplicationName.TabIndex = 127;
			this.lblApplicationName.Text = "Application Name";
			// 
			// lblUsername
			// 
			this.lblUsername.AutoSize = true;
			this.lblUsername.Location = new System.Drawing.Point(36, 115);
			this.lblUsername.Name = "lblUsername";
			this.lblUsername.Size = new System.Drawing.Size(58, 13);
			this.lblUsername.TabIndex = 130;
			this.lblUsername.Text = "User name";
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(41, 143);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(53, 13);
			this.lblPassword.TabIndex = 129;
			this.lblPassword.Text = "Password";
			// 
			// pnlDatabase
			// 
			this.pnlDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlDatabase.Controls.Add(this.cmbDatabase);
			this.pnlDatabase.Controls.Add(this.lblDatabase);
			this.pnlDatabase.Location = new System.Drawing.Point(0, 56);
			this.pnlDatabase.Name = "pnlDatabase";
			this.pnlDatabase.Size = new System.Drawing.Size(310, 21);
			this.pnlDatabase.TabIndex = 3;
			// 
			// ucPassword
			// 
			this.ucPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.ucPassword.DataBindings.Add(new System.Windows.Forms.Binding("Value", bs, "Password", true));
			this.ucPassword.Location = new System.Drawing.Point(100, 139);
			this.ucPassword.Name = "ucPassword";
			this.ucPassword.Size = new System.Drawing.Size(210, 20);
			this.ucPassword.TabIndex = 22;
			this.ucPassword.Value = "";
			this.ucPassword.ValueChanged += new System.EventHandler(this.txtPassword_TextChanged);
			// 
			// bs
			// 
			this.bs.DataSource = typeof(MisaZo.Types.ConnectionString);
			// 
			// cmbDatabase
			// 
			this.cmbDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cmbDatabase.DataBindings.Add(new System.Windows.Forms.Binding("Text", bs, "Database", true));
			this.cmbDatabase.DisplayMemberEx = null;
			this.cmbDatabase.FormattingEnabled = true;
			this.cmbDatabase.Location = new System.Drawing.Point(100, 0);
			this.cmbDatabase.Name = "cmbDatabase";
			this.cmbDatabase.Size = new System.Drawing.Size(210, 21);
			this.cmbDatabase.TabIndex = 3;
			this.cmbDatabase.TextChanged += new System.EventHandler(this.cmbDatabase_TextChanged);
			// 
			// cmbServer
			// 
			this.cmbServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cmbServer.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bs, "Server", true));
			this.cmbServer.DisplayMemberEx = null;
			this.cmbServer.FormattingEnabled = true;
			this.cmbServer.Location = new System.Drawing.Point(100, 0);
			this.cmbServer.Name = "cmbServer";
			this.cmbServer.Size = new System.Drawing.Size(210, 21);
			this.cmbServer.TabIndex = 1;
			this.cmbServer.TextChanged += new System.EventHandler(this.cmbServer_TextChanged);
			// 
			// rblDatabaseAuthType
			// 
			this.rblDatabaseAuthType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.rblDatabaseAuthType.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.bs, "AuthType", true));
			this.rblDatabaseAuthType.Location = new System.Drawing.Point(100, 83);
			this.rblDatabaseAuthType.Name = "rblDatabaseAuthType";
			this.rblDatabaseAuthType.Size = new System.Drawing.Size(210, 20);
			this.rblDatabaseAuthType.TabIndex = 145;
			this.rblDatabaseAuthType.Value = MisaZo.Enums.DatabaseAuthType.DBLogin;
			this.rblDatabaseAuthType.ValueChanged += new System.EventHandler(this.rblDatabaseAuthType_ValueChanged);
			// 
			// cmbInstance
			// 
			this.cmbInstance.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cmbInstance.DataBindings.Add(new System.Windows.Forms.Binding("Text", bs, "Instance", true));
			this.cmbInstance.DisplayMemberEx = null;
			this.cmbInstance.FormattingEnabled = true;
			this.cmbInstance.Location = new System.Drawing.Point(100, 28);
			this.cmbInstance.Name = "cmbInstance";
			this.cmbInstance.Size = new System.Drawing.Size(210, 21);
			this.cmbInstance.TabIndex = 2;
			this.cmbInstance.TextChanged += new System.EventHandler(this.cmbInstance_TextChanged);
			// 
			// ConnectionStringUC
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.ucPassword);
			this.Controls.Add(this.pnlDatabase);
			this.Controls.Add(this.cmbServer);
			this.Controls.Add(this.lblInstanceDefault);
			this.Controls.Add(this.lblInstance);
			this.Controls.Add(this.lblServer);
			this.Controls.Add(this.txtApplicationName);
			this.Controls.Add(this.txtUsername);
			this.Controls.Add(this.lblWindowsAuth);
			this.Controls.Add(this.rblDatabaseAuthType);
			this.Controls.Add(this.lblApplicationName);
			this.Controls.Add(this.lblUsername);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.cmbInstance);
			this.MinimumSize = new System.Drawing.Size(310, 189);
			this.Name = "ConnectionStringUC";
			this.Size = new System.Drawing.Size(310, 189);
			this.pnlDatabase.ResumeLayout(false);
			this.pnlDatabase.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.bs)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
