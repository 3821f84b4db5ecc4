/*
 * Shows text written through a TextWriter in a read-only, multiline text box window.
 * ShowCommandLineHelp passes the check a factory that creates and shows the form only on its first
 * call. The nested Writer raises Written after its string and char-array writes, and the text box
 * is then refilled with everything written so far.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Win.Forms.Controls;

namespace MisaZo.Win.Forms.Forms
{
    public class ConsoleOutputForm : Form
    {
        private MisaZo.Win.Forms.Controls.TextBoxEx textBoxEx1;

        public static bool ShowCommandLineHelp(string title, Func<Func<System.IO.TextWriter>, bool> checkHelp)
        {
            ConsoleOutputForm form = null;
            // ReSharper disable AccessToModifiedClosure
            if (checkHelp(() =>
                {
                    if (form == null)
                    {
                        form = new ConsoleOutputForm() { Text = title };
                        form.Show();
                        // DoEvents lets the new window appear before the check goes on writing.
                        Application.DoEvents();
                    }
                    return form.TextWriter;
                }))
            // ReSharper restore AccessToModifiedClosure
            {
                return true;
            }
            if (form != null)
            {
                Application.Run(form);
            }
            return false;
        }

        private readonly Writer _sw = new Writer();
        private System.ComponentModel.IContainer components = null;

        public ConsoleOutputForm()
        {
            this.InitializeComponent();
            this._sw.Written += this._sw_Written;
        }

        public TextWriter TextWriter { get { return this._sw; } }

        void _sw_Written(object sender, EventArgs e)
        {
            // If the caret sat at Length - 1, it is put back at the new Length - 1 after the
            // refill so the view follows new output; otherwise the previous selection is restored.
            var end = this.textBoxEx1.SelectionStart == this.textBoxEx1.Text.Length - 1;
            var sel = this.textBoxEx1.GetSelectionDirected();
            this.textBoxEx1.Text = this._sw.ToString();
            if (end)
            {
                this.textBoxEx1.Select(this.textBoxEx1.Text.Length - 1, 0);
            }
            else
            {
                this.textBoxEx1.Select(sel);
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

        private void InitializeComponent()
        {
            this.textBoxEx1 = new MisaZo.Win.Forms.Controls.TextBoxEx();
            this.SuspendLayout();
            // 
            // textBoxEx1
            // 
            this.textBoxEx1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxEx1.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxEx1.Location = new System.Drawing.Point(0, 0);
            this.textBoxEx1.Multiline = true;
            this.textBoxEx1.Name = "textBoxEx1";
            this.textBoxEx1.ReadOnly = true;
            this.textBoxEx1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxEx1.Size = new System.Drawing.Size(284, 262);
            this.textBoxEx1.TabIndex = 0;
            // 
            // ConsoleOutputForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.textBoxEx1);
            this.Name = "ConsoleOutputForm";
            this.Text = "ConsoleOutputForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private class Writer : StringWriter
        {
            public event EventHandler Written;
            public override void Write(string value)
            {
                base.Write(value);
                this.Written(this, null);
            }
            public override void Write(char[] buffer, int index, int count)
            {
                base.Write(buffer, index, count);
                this.Written(this, null);
            }
        }
    }
}
