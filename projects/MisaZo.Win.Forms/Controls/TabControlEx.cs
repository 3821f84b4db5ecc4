/*
 * Adds per-tab mouse events and an optional selected-tab header color to a tab control. Each mouse
 * move is hit-tested against the tab header rectangles. The index of the tab last entered is kept,
 * so a leave for the old tab is raised before an enter for the new one, and leaving the control
 * raises a final leave. Clicks on a header raise a click event carrying the tab index.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MisaZo.Events;
using MisaZo.Win.Forms.Events;

namespace MisaZo.Win.Forms.Controls
{
	public class TabControlEx : TabControl
	{
		/// <summary>
		/// Null while the pointer is over no header, so each enter is followed by one leave.
		/// </summary>
		private int? _currentMouseEnterTabIndex;
		private Color? _activeTabHeaderColor;

		public Color? SelectedTabHeaderColor
		{
			get => _activeTabHeaderColor;
		set
		{
			_activeTabHeaderColor = value;
			// A color turns on owner drawing so OnDrawItem paints the headers; null restores
			// normal drawing.
			this.DrawMode = value.HasValue ? TabDrawMode.OwnerDrawFixed : TabDrawMode.Normal;
			this.Invalidate();
		} }

		public int GetTabIndexByLocation(Point location)
		{
			for (int i = 0; i < this.TabCount; i++)
				if (this.GetTabRect(i).Contains(location))
					return i;
			return -1;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			int currentLocationTabIndex = GetTabIndexByLocation(e.Location);
			// Moving from tab 1 to tab 2 raises leave(1) then enter(2); moving onto the page area
			// raises only leave(1).
			if (_currentMouseEnterTabIndex != currentLocationTabIndex && _currentMouseEnterTabIndex != null)
			{
				OnTabMouseLeave(new ParameterEventArgs<int>(_currentMouseEnterTabIndex.Value));
				_currentMouseEnterTabIndex = null;
			}
			if (_currentMouseEnterTabIndex != currentLocationTabIndex && currentLocationTabIndex != -1)
			{
				OnTabMouseEnter(new TabControlMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta, currentLocationTabIndex));
				_currentMouseEnterTabIndex = currentLocationTabIndex;
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);

			if (_currentMouseEnterTabIndex != null)
			{
				OnTabMouseLeave(new ParameterEventArgs<int>(_currentMouseEnterTabIndex.Value));
				_currentMouseEnterTabIndex = null;
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);

			int currentLocationTabIndex = GetTabIndexByLocation(e.Location);
			if (currentLocationTabIndex == -1) return;

			OnTabMouseClick(new TabControlMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta, currentLocationTabIndex));
		}

		public event System.EventHandler<TabControlMouseEventArgs> TabMouseClick;

		protected virtual void OnTabMouseClick(TabControlMouseEventArgs e)
		{
			TabMouseClick?.Invoke(this, e);
		}

		public event System.EventHandler<TabControlMouseEventArgs> TabMouseEnter;

		protected virtual void OnTabMouseEnter(TabControlMouseEventArgs e)
		{
			TabMouseEnter?.Invoke(this, e);
		}

		public event System.EventHandler<ParameterEventArgs<int>> TabMouseLeave;

		protected virtual void OnTabMouseLeave(ParameterEventArgs<int> e)
		{
			TabMouseLeave?.Invoke(this, e);
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			base.OnDrawItem(e);

			// The color setter turns on owner drawing only when given a color, and the selected
			// tab is filled with that color; other tabs use the system control color.
			using (Brush brBackground = new SolidBrush(e.Index == this.SelectedIndex ? this.SelectedTabHeaderColor.Value : System.Drawing.SystemColors.Control))
			{
				e.Graphics.FillRectangle(brBackground, e.Bounds);
				SizeF fSize = e.Graphics.MeasureString(this.TabPages[e.Index].Text, e.Font);
				e.Graphics.DrawString(TabPages[e.Index].Text, e.Font, Brushes.Black, e.Bounds.Left + (e.Bounds.Width - fSize.Width) / 2, e.Bounds.Top + (e.Bounds.Height - fSize.Height) / 2 + 1);
				Rectangle rbnds = e.Bounds;
				rbnds.Offset(0, 1);
				// Offsetting and then inflating puts the border's top two pixels below the top of
				// the bounds and its bottom on the bottom of the bounds.
				rbnds.Inflate(0, -1);
				e.Graphics.DrawRectangle(System.Drawing.Pens.DarkGray, rbnds);
				e.DrawFocusRectangle();
			}
		}
	}
}
