namespace MisaZo.Win.Forms.Controls;

partial class ExpressionFieldUC
	{
	private System.ComponentModel.IContainer components = null;

	protected override void Dispose(bool disposing)
		{
		if (disposing && components != null)
			components.Dispose();

		base.Dispose(disposing);
		}

	private void InitializeComponent()
		{
		this.SuspendLayout();
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Name = "ExpressionFieldUC";
		this.Size = new System.Drawing.Size(150, 20);
		this.ResumeLayout(false);
		}
	}
