using TELLAVEL.GoodSql.Objects;
using MisaZo.Win.Forms;

namespace TELLAVEL.GoodSql.Controls
{
    partial class SchemaUC
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private TELLAVEL.Databases.Objects.Schema _original;
        private Databases.Objects.Schema _edited;
        TELLAVEL.Databases.Objects.Database _database;

        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TextBox tbName;
        private System.Windows.Forms.BindingSource bs;
		private Win.Forms.Controls.SaveButtonUC ucSaveButton;


		public SchemaUC()
        {
            InitializeComponent();

            ucSaveButton.GenerateScript += btnGenerateScript_Click;
            ucSaveButton.Save += btnSave_Click;
		}

		public void Edit(Connection connection, TELLAVEL.Databases.Objects.Database database, TELLAVEL.Databases.Objects.Schema schema)
        {
            DatabaseEditor = MainForm.GetDatabaseEditor(connection.Type);

            _connectionString = connection.String;
            _database = database;
            _original = schema;

            if (schema == null)
            {
                _edited = new TELLAVEL.Databases.Objects.Schema();
            }
            else
            {
                _edited = new TELLAVEL.Databases.Objects.Schema(_original);
            }

            bs.Clear();
            bs.Add(_edited);

            UpdateTabPageText();
        }

        public override bool ProcessCommand_Save()
        {
            try
            {
                DatabaseEditor.ExecuteReader(_connectionString, _database, GetSaveScript());

                _original = new(_edited);

                UpdateModifiedFlag();

                MainForm.DisplayMessage("Schema changes saved.");

                return true;
            }
            catch (Exception ex)
            {
                ExceptionForm.ShowDialog(ex, "Error occurred while executing the save script.");
                return false;
            }
        }

        protected override string GetSaveScript()
        {
            if (_original != null)
            {
                return DatabaseEditor
                    .GetSchemaSaveScript(_original, _edited);
            }
            else
                return DatabaseEditor.GetSchemaCreateScript(_edited);
        }

        protected override bool GetModifiedFlag()
        {
            var current = new TELLAVEL.Databases.Objects.Schema(_edited);
            var comparer = new MisaZo.Types.ObjectComparer<TELLAVEL.Databases.Objects.Schema>();

            return !comparer.Compare(_original ?? new TELLAVEL.Databases.Objects.Schema(), current);
        }

        protected override string GetTabPageText() => _original != null ? _original.Name : "(new schema)";

        private void bs_CurrentItemChanged(object sender, EventArgs e)
		{
            UpdateModifiedFlag();
        }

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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			this.lblName = new System.Windows.Forms.Label();
			this.tbName = new System.Windows.Forms.TextBox();
			this.bs = new System.Windows.Forms.BindingSource(this.components);
			this.ucSaveButton = new TELLAVEL.GoodSql.Win.Forms.Controls.SaveButtonUC();
			((System.ComponentModel.ISupportInitialize)(this.bs)).BeginInit();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.Location = new System.Drawing.Point(59, 35);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(35, 13);
			this.lblName.TabIndex = 0;
			this.lblName.Text = "Name";
			// 
			// tbName
			// 
			this.tbName.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bs, "Name", true));
			this.tbName.Location = new System.Drawing.Point(100, 32);
			this.tbName.Name = "tbName";
			this.tbName.Size = new System.Drawing.Size(100, 20);
			this.tbName.TabIndex = 1;
			// 
			// bs
			// 
			this.bs.DataSource = typeof(TELLAVEL.Databases.Objects.Schema);
			this.bs.CurrentItemChanged += new System.EventHandler(this.bs_CurrentItemChanged);
			// 
			// ucSaveButton
			// 
			this.ucSaveButton.Location = new System.Drawing.Point(3, 3);
			this.ucSaveButton.Name = "ucSaveButton";
			this.ucSaveButton.Size = new System.Drawing.Size(49, 23);
			this.ucSaveButton.TabIndex = 3;
			// 
			// DatabaseUC
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.ucSaveButton);
			this.Controls.Add(this.tbName);
			this.Controls.Add(this.lblName);
			this.Name = "DatabaseUC";
			this.Size = new System.Drawing.Size(487, 377);
			((System.ComponentModel.ISupportInitialize)(this.bs)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion
    }
}
