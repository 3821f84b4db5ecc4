/*
 * Draws list view items itself when owner drawing is on. Selected items are filled with the
 * selection colours while the control is focused and with the inactive ones otherwise, each
 * falling back to system colours when unset. In Details view each cell is drawn separately, and
 * the first column also draws the small image; in other views the item text is drawn whole. Column
 * headers keep the default drawing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Controls
{
	/// <summary>
	/// A list view that, when owner-drawn, paints selected items in its own colours (the inactive ones while it has no focus),
	/// and can keep the selected item scrolled into view.
	/// </summary>
	public class ListViewEx : ListView
	{
		[DefaultValue(null)] public Color? SelectionBackColor { get; set; }
		[DefaultValue(null)] public Color? SelectionForeColor { get; set; }
		[DefaultValue(null)] public Color? SelectionInactiveBackColor { get; set; }
		[DefaultValue(null)] public Color? SelectionInactiveForeColor { get; set; }
		[DefaultValue(false)] public bool AutoScrollSelectedItemIntoView { get; set; }

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			if (AutoScrollSelectedItemIntoView && SelectedIndices.Count > 0)
				EnsureVisible(SelectedIndices[0]);
		}

		protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
		{
			e.DrawDefault = true;
			base.OnDrawColumnHeader(e);
		}

		protected override void OnDrawItem(DrawListViewItemEventArgs e)
		{
			if (View != View.Details)
				DrawItemText(e.Graphics, e.Item, e.Bounds, e.Item.Text);
			base.OnDrawItem(e);
		}

		protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
		{
			var bounds = e.Bounds;
			// The full cell is filled first with no text, so the image and text are drawn over its
			// background.
			DrawItemText(e.Graphics, e.Item, bounds, "");
			if (e.ColumnIndex == 0 && SmallImageList != null && e.Item.ImageIndex >= 0 && e.Item.ImageIndex < SmallImageList.Images.Count)
			{
				e.Graphics.DrawImage(SmallImageList.Images[e.Item.ImageIndex], bounds.X, bounds.Y + (bounds.Height - SmallImageList.ImageSize.Height) / 2);
				// Text starts after the image plus a 2-pixel gap; for example, 16-pixel images
				// shift it by 18.
				bounds = new Rectangle(bounds.X + SmallImageList.ImageSize.Width + 2, bounds.Y, bounds.Width - SmallImageList.ImageSize.Width - 2, bounds.Height);
			}
			DrawItemText(e.Graphics, e.Item, bounds, e.SubItem.Text, false);
			base.OnDrawSubItem(e);
		}

		private void DrawItemText(Graphics graphics, ListViewItem item, Rectangle bounds, string text, bool fill = true)
		{
			var back = item.BackColor;
			var fore = item.ForeColor;
			if (item.Selected)
			{
				back = Focused ? SelectionBackColor ?? SystemColors.Highlight : SelectionInactiveBackColor ?? SystemColors.Control;
				// The inactive foreground falls back to the control's ForeColor, not the item's.
				fore = Focused ? SelectionForeColor ?? SystemColors.HighlightText : SelectionInactiveForeColor ?? ForeColor;
			}
			if (fill)
				using (var brush = new SolidBrush(back))
					graphics.FillRectangle(brush, bounds);
			TextRenderer.DrawText(graphics, text, item.Font ?? Font, bounds, fore, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
		}
	}
}
