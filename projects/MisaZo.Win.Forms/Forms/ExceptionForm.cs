/*
 * Shows an exception in a dialog: a label with a message and the exception's message, and a
 * read-only text box with the exception's full text. The static Show and ShowDialog reuse one
 * shared instance, which is created again after it has been disposed. Both fill it through
 * SetException before showing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Forms
{
	/// <summary> Shows an error: a message, the exception's message and, folded out, its details. </summary>
	public class ExceptionForm : Form
	{
		private static ExceptionForm _one;
		private readonly Label _lblMessage;
		private readonly TextBox _txtDetails;

		public ExceptionForm()
		{
			Text = "Error";
			ClientSize = new Size(560, 360);
			StartPosition = FormStartPosition.CenterParent;
			_lblMessage = new Label { Location = new Point(12, 12), Size = new Size(536, 60), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
			_txtDetails = new TextBox
			{
				Location = new Point(12, 78),
				Size = new Size(536, 235),
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Both,
				WordWrap = false,
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
			};
			var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(473, 325), Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			Controls.Add(_lblMessage);
			Controls.Add(_txtDetails);
			Controls.Add(btnOk);
			// OK is both the accept and the cancel button, so Enter and Escape both close the
			// dialog.
			AcceptButton = CancelButton = btnOk;
		}

		/// <summary> The form that the static calls show. </summary>
		public static ExceptionForm One => _one == null || _one.IsDisposed ? _one = new ExceptionForm() : _one;

		public string Message => _lblMessage.Text;

		public string Details => _txtDetails.Text;

		/// <summary> Shows the exception; the message says what was being done ("Error occurred while ..."). </summary>
		public DialogResult ShowDialog(Exception exception, string message)
		{
			SetException(exception, message);
			return ShowDialog();
		}

		/// <summary>
		/// Uses no owner window and discards the dialog result.
		/// </summary>
		public static void Show(Exception exception, string message) => One.ShowDialog(exception, message);

		public static DialogResult ShowDialog(Exception exception, string message, IWin32Window owner = null)
		{
			One.SetException(exception, message);
			return One.ShowDialog(owner);
		}

		public void SetException(Exception exception, string message)
		{
			// A message starting with a space continues the phrase; for example, " while saving"
			// gives "Error occurred while saving". Any other message is used as it is, and the
			// exception's message follows on a new line.
			_lblMessage.Text = (message.StartsWith(" ") ? "Error occurred" + message : message) + Environment.NewLine + exception.Message;
			// Line ends are first made "\n" and then the platform newline, so the multiline box
			// breaks lines whichever line ends the text had.
			_txtDetails.Text = exception.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
		}
	}
}
