/*
 * A Form base that raises WindowStateChanging when a maximize, minimize or restore system command
 * arrives, before the form handles it. It also raises the event after a resize drag that ends in a
 * different state. It remembers the last state other than minimized, so restoring a window that
 * was minimized from maximized is turned into a maximize.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using MisaZo.Events;

namespace MisaZo.Win.Forms.Forms
{
	public class FormBase : Form
	{
		public event EventHandler<ParameterEventArgs<FormWindowState>> WindowStateChanging;

		/// <summary>
		/// Maps system-command values to the state each one leads to.
		/// </summary>
		private static readonly Dictionary<int, FormWindowState> _statesBySysCommands = new Dictionary<int, FormWindowState>()
		{
			{0xF030, FormWindowState.Maximized},
			{0xF020, FormWindowState.Minimized},
			{0xF120, FormWindowState.Normal}
		};

		private FormWindowState _resizeBeginWindowState;
		private FormWindowState _lastState = FormWindowState.Normal;
		private FormWindowState _lastStateOtherThanMinimized = FormWindowState.Normal;

		public FormBase()
		{
			this._lastStateOtherThanMinimized = this.WindowState;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this._lastState = this._lastStateOtherThanMinimized = this.WindowState;
		}

		protected override void WndProc(ref Message m)
		{
			const int WM_SYSCOMMAND = 0x0112;

			if(m.Msg == WM_SYSCOMMAND)
			{
				// The low four bits are masked off before lookup, as Win32 uses them internally.
				int sysCommand = m.WParam.ToInt32() & 0xfff0;
				FormWindowState state;
				if(_statesBySysCommands.TryGetValue(sysCommand, out state))
				{
					if(state != FormWindowState.Minimized)
					{
						// In the case Maximized, then Minimized, then Restore, the message is
						// rewritten to the maximize command, keeping the low bits, so base.WndProc
						// maximizes the window and the event reports Maximized.
						if(this._lastState == FormWindowState.Minimized && state == FormWindowState.Normal && this._lastStateOtherThanMinimized == FormWindowState.Maximized)
						{
							m.WParam = (IntPtr)((m.WParam.ToInt32() & 0x000f) | 0xF030);
							state = FormWindowState.Maximized;
						}
						else
						{
							this._lastStateOtherThanMinimized = state;
						}
					}

					this._lastState = state;
					// This is raised before base.WndProc, so handlers see the state that is about
					// to be applied.
					this.OnWindowStateChanging(new ParameterEventArgs<FormWindowState>(state));
				}
			}
			base.WndProc(ref m);
		}

		protected virtual void OnWindowStateChanging(ParameterEventArgs<FormWindowState> e)
		{
			this.WindowStateChanging?.Invoke(this, e);
		}

		protected override void OnResizeBegin(EventArgs e)
		{
			base.OnResizeBegin(e);
			this._resizeBeginWindowState = this.WindowState;
		}

		protected override void OnResizeEnd(EventArgs e)
		{
			base.OnResizeEnd(e);
			// A drag only raises the event when the state at the end differs from the state at the
			// start.
			if(this._resizeBeginWindowState != this.WindowState)
			{
				this.OnWindowStateChanging(new ParameterEventArgs<FormWindowState>(this.WindowState));
			}
		}
	}
}
