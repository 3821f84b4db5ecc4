/*
 * A context menu with two items, "New query tab ..." and "Clipboard". Each click raises the
 * matching public event, QueryTab or Clipboard. Any exception that escapes a handler is shown in
 * an error window rather than propagating out of the click.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

using TELLAVEL.GoodSql.Objects;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Forms.Properties;
using MisaZo.Win.Settings;

namespace TELLAVEL.GoodSql.Controls;

[ClassInterface(ClassInterfaceType.AutoDispatch)]
[ComVisible(true)]
[DefaultEvent("Opening")]
public class ScriptToCM : ContextMenuStrip
{
	#region Constructors

	public ScriptToCM()
	{
		InitializeComponent();
	}
	/// <summary>
	/// The container overload lets the designer register the menu with a component container, which
	/// disposes it with the owning form.
	/// </summary>
	public ScriptToCM(System.ComponentModel.IContainer container) : base(container)
	{
		InitializeComponent();
	}

	#endregion

	public event EventHandler QueryTab;
	public event EventHandler Clipboard;

	#region Event members

	private void miQueryTab_Click(object s, EventArgs e)
	{
		try
		{
			// Subscribers do the actual script generation, so their failures surface here.
			QueryTab(this, EventArgs.Empty);
		}
		catch (Exception ex)
		{
			ExceptionForm.Show(ex, "Error occurred while generating script.");
		}
	}

	private void miClipboard_Click(object s, EventArgs e)
	{
		try
		{
			Clipboard(this, EventArgs.Empty);
		}
		catch (Exception ex)
		{
			ExceptionForm.Show(ex, "Error occurred while generating script.");
		}
	}

	#endregion

	#region UI

	#region Designer

	private System.Windows.Forms.ToolStripMenuItem miQueryTab;
	private System.Windows.Forms.ToolStripMenuItem miClipboard;

	private void InitializeComponent()
	{
		this.miQueryTab = new System.Windows.Forms.ToolStripMenuItem();
		this.miClipboard = new System.Windows.Forms.ToolStripMenuItem();
		this.SuspendLayout();
		// 
		// miScriptToQueryTab
		// 
		this.miQueryTab.Name = "miScriptToQueryTab";
		this.miQueryTab.Size = new System.Drawing.Size(160, 22);
		this.miQueryTab.Text = "New query tab ...";
		this.miQueryTab.Click += new System.EventHandler(this.miQueryTab_Click);
		// 
		// miScriptToClipboard
		// 
		this.miClipboard.Name = "miScriptToClipboard";
		this.miClipboard.Size = new System.Drawing.Size(160, 22);
		this.miClipboard.Text = "Clipboard";
		this.miClipboard.Click += new System.EventHandler(this.miClipboard_Click);
		// 
		// cmScriptTo
		// 
		this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miQueryTab,
            this.miClipboard});
		this.Name = "cmScriptTo";
		this.Size = new System.Drawing.Size(161, 70);
		this.ResumeLayout(false);
	}

	#endregion

	#endregion
}
