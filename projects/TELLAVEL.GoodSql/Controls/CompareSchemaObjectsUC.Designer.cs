using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TELLAVEL.GoodSql.Business.Types;
using MisaZo;
using TELLAVEL.Entities;
using TELLAVEL.Databases.Objects;

namespace TELLAVEL.GoodSql.Controls
{
  partial class CompareSchemaObjectsUC
  {
    private MisaZo.Win.Forms.Controls.ListViewEx lv;
    private ColumnHeader chType;
    private ColumnHeader chLeftSchema;
    private ColumnHeader chLeftName;
    private ColumnHeader chRightName;
    private ColumnHeader chRightSchema;
    private Button btnCompare;
    private CheckBox cbAll;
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

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.lv = new MisaZo.Win.Forms.Controls.ListViewEx();
      this.chType = new System.Windows.Forms.ColumnHeader();
      this.chLeftSchema = new System.Windows.Forms.ColumnHeader();
      this.chLeftName = new System.Windows.Forms.ColumnHeader();
      this.chRightName = new System.Windows.Forms.ColumnHeader();
      this.chRightSchema = new System.Windows.Forms.ColumnHeader();
      this.btnCompare = new System.Windows.Forms.Button();
      this.cbAll = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // lv
      // 
      this.lv.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.lv.CheckBoxes = true;
      this.lv.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chType,
            this.chLeftSchema,
            this.chLeftName,
            this.chRightName,
            this.chRightSchema});
      this.lv.FullRowSelect = true;
      this.lv.GridLines = true;
      this.lv.HideSelection = false;
      this.lv.Location = new System.Drawing.Point(0, 0);
      this.lv.Name = "lv";
      this.lv.SelectionBackColor = null;
      this.lv.SelectionForeColor = null;
      this.lv.SelectionInactiveBackColor = null;
      this.lv.SelectionInactiveForeColor = null;
      this.lv.Size = new System.Drawing.Size(556, 381);
      this.lv.TabIndex = 0;
      this.lv.UseCompatibleStateImageBehavior = false;
      this.lv.View = System.Windows.Forms.View.Details;
      this.lv.SelectedIndexChanged += new System.EventHandler(this.lv_SelectedIndexChanged);
      // 
      // chType
      // 
      this.chType.Text = "Type";
      // 
      // chLeftSchema
      // 
      this.chLeftSchema.Text = "Schema";
      // 
      // chLeftName
      // 
      this.chLeftName.Text = "Name";
      this.chLeftName.Width = 157;
      // 
      // chRightName
      // 
      this.chRightName.Text = "Name";
      this.chRightName.Width = 172;
      // 
      // chRightSchema
      // 
      this.chRightSchema.Text = "Schema";
      // 
      // btnCompare
      // 
      this.btnCompare.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.btnCompare.Location = new System.Drawing.Point(0, 384);
      this.btnCompare.Name = "btnCompare";
      this.btnCompare.Size = new System.Drawing.Size(75, 23);
      this.btnCompare.TabIndex = 2;
      this.btnCompare.Text = "Compare ...";
      this.btnCompare.UseVisualStyleBackColor = true;
      this.btnCompare.Click += new System.EventHandler(this.btnCompare_Click);
      // 
      // cbAll
      // 
      this.cbAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.cbAll.AutoSize = true;
      this.cbAll.Location = new System.Drawing.Point(81, 388);
      this.cbAll.Name = "cbAll";
      this.cbAll.Size = new System.Drawing.Size(69, 17);
      this.cbAll.TabIndex = 3;
      this.cbAll.Text = "Select all";
      this.cbAll.UseVisualStyleBackColor = true;
      this.cbAll.CheckedChanged += new System.EventHandler(this.cbAll_CheckedChanged);
      // 
      // CompareSchemaObjectsUC
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.cbAll);
      this.Controls.Add(this.btnCompare);
      this.Controls.Add(this.lv);
      this.Name = "CompareSchemaObjectsUC";
      this.Size = new System.Drawing.Size(556, 407);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
