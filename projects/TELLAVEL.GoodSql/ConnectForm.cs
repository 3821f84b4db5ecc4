/*
 * A modal dialog that creates or edits a Connection record: a name, a database type picked from
 * radio buttons, a connection string entered in the embedded connection string control, and a
 * production flag. SetTypes fills the type panel, and SelectedType reads the checked button from
 * it when New or Edit accepts the dialog. The name box copies the server box text while
 * _nameFollowsServer is true, and any change to the name box clears that flag. New returns a fresh
 * Connection, or null on cancel. Edit writes back into the object it was given, but only when the
 * dialog ends with OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using TELLAVEL.GoodSql.Data.Interfaces;
using MisaZo.Exceptions;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Settings;

namespace TELLAVEL.GoodSql
{
    public class ConnectForm : DialogFormBase
    {
        private MisaZo.Win.Forms.Controls.ConnectionStringUC uc;
        private System.Windows.Forms.TextBox tbName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.Panel pnlType;
        private System.Windows.Forms.CheckBox cbProduction;
        /// <summary>
        /// True while the name box should mirror the server text; New sets it back to true, and
        /// Edit sets it from the record it loads.
        /// </summary>
        private bool _nameFollowsServer = true;
        private System.ComponentModel.IContainer components = null;

        public ConnectForm()
        {
            InitializeComponent();

            // Each change to the server text goes to the same handler, which copies it into the
            // name box while the name still follows the server.
            this.uc.ServerComboBox.TextChanged += new EventHandler(ServerComboBox_TextChanged);
            this.uc.ServerComboBox.SelectedIndexChanged += new EventHandler(ServerComboBox_TextChanged); // a server picked from the list: Mono raises no TextChanged when it picks one picked before
            this.tbName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
        }

        /// <summary>
        /// Replaces the panel's buttons with one radio button for each key, placed side by side;
        /// for example, buttons 100 pixels wide land at 0, 100 and 200.
        /// </summary>
        public void SetTypes(IEnumerable<KeyValuePair<string, IDatabaseEditor>> databaseEditorTypes)
        {
            this.pnlType.Controls.Clear();

            int right = 0;

            foreach (var value in databaseEditorTypes)
            {
                // Only the first button starts at left 0, so it is the one checked by default.
                var radioButton = new RadioButton { Text = value.Key, Left = right, Checked = right == 0 };

                pnlType.Controls.Add(radioButton);
                right += radioButton.Width;
            }
        }

        public Connection New()
        {
            this.tbName.Text = "";
            _nameFollowsServer = true; // after the name is cleared, whose TextChanged stops it following
            this.cbProduction.Checked = false;
            // Clears the connection string so values from an earlier run don't appear.
            this.uc.Value = null;

            this.uc.ServerComboBox.Focus();

            // On cancel no Connection is built at all.
            if (this.ShowDialog() != DialogResult.OK)
                return null;

            return new Connection
            {
                Name = tbName.Text,
                Type = this.SelectedType,
                String = this.uc.Value,
                Production = this.cbProduction.Checked,
            };
        }

        public bool Edit(Connection value)
        {
            this.tbName.Text = value.Name;
            // This must come after the name is set, because that write fires the name handler,
            // which clears the flag; the name follows the server only if the two match exactly,
            // for example "db1" and "db1".
            _nameFollowsServer = string.Equals(value.Name, value.String.Server);
            this.cbProduction.Checked = value.Production;
            this.uc.Value = value.String;
            // If no button's text matches the stored type, whichever button was already checked
            // stays checked.
            foreach (RadioButton rb in pnlType.Controls)
                if (rb.Text == value.Type)
                    rb.Checked = true;

            this.uc.ServerComboBox.Focus();

            if (this.ShowDialog() != DialogResult.OK)
                return false;

            // Reached only on OK; a cancel leaves the passed object as it was.
            value.Name = tbName.Text;
            value.Type = this.SelectedType;
            value.String = this.uc.Value;
            value.Production = this.cbProduction.Checked;

            return true;
        }

        protected string SelectedType
        {
            get
            {
                // First throws InvalidOperationException if no button is checked, for example when
                // the panel is empty.
                return pnlType.Controls.Cast<RadioButton>().First(rb => rb.Checked).Text;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Restores this form's saved settings once the base load has run.
            this.LoadSettings(SettingsProvider<Settings>.Settings.ConnectForm);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            _nameFollowsServer = false;
        }

        private void ServerComboBox_TextChanged(object sender, EventArgs e)
        {
            if (_nameFollowsServer)
            {
                // The handler is unhooked while the name is copied, so that this write doesn't
                // mark the name as typed by the user.
                this.tbName.TextChanged -= new System.EventHandler(this.txtName_TextChanged);
                this.tbName.Text = this.uc.ServerComboBox.Text;
                this.tbName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
            }
        }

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
            MisaZo.Types.ConnectionString connectionString1 = new MisaZo.Types.ConnectionString();
            this.uc = new MisaZo.Win.Forms.Controls.ConnectionStringUC();
            this.tbName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblType = new System.Windows.Forms.Label();
            this.pnlType = new System.Windows.Forms.Panel();
            this.cbProduction = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(224, 293);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(305, 293);
            // 
            // uc
            // 
            this.uc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.uc.Location = new System.Drawing.Point(13, 65);
            this.uc.MinimumSize = new System.Drawing.Size(300, 189);
            this.uc.Name = "uc";
            this.uc.ShowDatabaseBox = false;
            this.uc.Size = new System.Drawing.Size(367, 189);
            this.uc.TabIndex = 3;
            connectionString1.ApplicationName = "";
            connectionString1.AuthType = MisaZo.Enums.DatabaseAuthType.OS;
            connectionString1.Database = "";
            connectionString1.Instance = "";
            connectionString1.Password = "";
            connectionString1.Server = "";
            connectionString1.Username = "";
            this.uc.Value = connectionString1;
            // 
            // tbName
            // 
            this.tbName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbName.Location = new System.Drawing.Point(113, 13);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(267, 20);
            this.tbName.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(72, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 1000004;
            this.label1.Text = "Name";
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(72, 42);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(31, 13);
            this.lblType.TabIndex = 1000004;
            this.lblType.Text = "Type";
            // 
            // pnlType
            // 
            this.pnlType.Location = new System.Drawing.Point(113, 39);
            this.pnlType.Name = "pnlType";
            this.pnlType.Size = new System.Drawing.Size(267, 20);
            this.pnlType.TabIndex = 2;
            // 
            // cbProduction
            // 
            this.cbProduction.AutoSize = true;
            this.cbProduction.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbProduction.Location = new System.Drawing.Point(50, 262);
            this.cbProduction.Name = "cbProduction";
            this.cbProduction.Size = new System.Drawing.Size(77, 17);
            this.cbProduction.TabIndex = 1000005;
            this.cbProduction.Text = "Production";
            this.cbProduction.UseVisualStyleBackColor = true;
            // 
            // ConnectForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 328);
            this.Controls.Add(this.cbProduction);
            this.Controls.Add(this.tbName);
            this.Controls.Add(this.uc);
            this.Controls.Add(this.pnlType);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblType);
            this.MaximumSize = new System.Drawing.Size(10000, 366);
            this.MinimumSize = new System.Drawing.Size(16, 366);
            this.Name = "ConnectForm";
            this.Text = "ConnectForm";
            this.Controls.SetChildIndex(this.lblType, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.pnlType, 0);
            this.Controls.SetChildIndex(this.uc, 0);
            this.Controls.SetChildIndex(this.tbName, 0);
            this.Controls.SetChildIndex(this.btnCancel, 0);
            this.Controls.SetChildIndex(this.btnOk, 0);
            this.Controls.SetChildIndex(this.cbProduction, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
