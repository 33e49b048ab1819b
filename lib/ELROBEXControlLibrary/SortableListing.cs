/*
 * Draws a scrollable list of coloured rows, with square image buttons on the right of each row,
 * and turns mouse input into button clicks and drag-and-drop reorders. Items holds the rows in
 * display order. The add, remove, clear and batch methods call Changed, which sizes the scroll
 * area at one RowHeight per row and repaints. A mouse press records either a pressed button or a
 * drag candidate, moves update the hover or drop-gap state, and the release clears that state
 * before raising ItemButtonClick or moving the row and raising ItemMoveEnd with an undo action.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ELROBEXControlLibrary.Utility;

namespace ELROBEXControlLibrary
{
	/// <summary>
	/// A drawn, scrollable list of items and group headers. Movable items are reordered by dragging them with the mouse;
	/// each item shows its image buttons on the right, the first image rightmost.
	/// </summary>
	public class SortableListing : UserControl
	{
		/// <summary>
		/// Set between BatchStart and BatchStop; while set, Changed neither resizes the scroll area
		/// nor repaints.
		/// </summary>
		private bool _batch;
		/// <summary>
		/// Row under the mouse and the index of its button there (0 = rightmost, -1 = none);
		/// OnPaint highlights that button.
		/// </summary>
		private SortableListingItem _hoverItem;
		private int _hoverButton = -1;
		/// <summary>
		/// Recorded on press; the release raises a click only if it lands on this same row and
		/// button.
		/// </summary>
		private SortableListingItem _pressedItem;
		private int _pressedButton = -1;
		/// <summary>
		/// A movable row pressed outside its buttons; it stays set until release, even if the mouse
		/// never moves.
		/// </summary>
		private SortableListingItem _dragItem;
		private Point _dragStart;
		/// <summary>
		/// Gap index from 0 to Items.Count where the dragged row would land, or -1 while the mouse
		/// is still within the drag threshold; drawn as a bar.
		/// </summary>
		private int _dropGap = -1;

		public SortableListing()
		{
			// ResizeRedraw is needed because buttons are placed from the right edge, so any width
			// change moves them.
			DoubleBuffered = true;
			ResizeRedraw = true;
			AutoScroll = true;
		}

		public event EventHandler ItemButtonClick;
		public event EventHandler ItemMoveEnd;

		/// <summary>
		/// Items and groups in display order.
		/// </summary>
		public List<SortableListingItem> Items { get; } = new List<SortableListingItem>();

		/// <summary>
		/// Also the width of each square button cell, so row and button hit tests divide by the
		/// same value; e.g. Font.Height 15 gives 25 px.
		/// </summary>
		protected int RowHeight => Font.Height + 10;

		public SortableListingItem ItemAdd(string code, string title, Color color, bool movable, Image[] buttons, object tag)
		{
			return Append(new SortableListingItem(code, title, color, movable, buttons, tag));
		}

		public SortableListingGroup GroupAdd(string code, string title, Color color, bool movable, Image[] buttons, object tag)
		{
			// The cast holds because Append returns the object it was given.
			return (SortableListingGroup)Append(new SortableListingGroup(code, title, color, movable, buttons, tag));
		}

		public void ItemRemove(SortableListingItem item)
		{
			Items.Remove(item);
			Changed();
		}

		public void ItemsClear()
		{
			Items.Clear();
			// Drops references to cleared rows, so a pending press or drag cannot act on them at
			// release.
			ResetMouse();
			Changed();
		}

		public int ItemCount()
		{
			return Items.Count;
		}

		/// <summary>
		/// Suspends layout and repaint until BatchStop.
		/// </summary>
		public void BatchStart()
		{
			// Not counted: a single BatchStop ends any number of BatchStart calls.
			_batch = true;
		}

		public void BatchStop()
		{
			_batch = false;
			Changed();
		}

		private SortableListingItem Append(SortableListingItem item)
		{
			Items.Add(item);
			Changed();
			return item;
		}

		private void Changed()
		{
			if (_batch) return;
			// E.g. 12 rows of 25 px give a 300 px scroll height; width 0 means no horizontal
			// scrolling.
			AutoScrollMinSize = new Size(0, Items.Count * RowHeight);
			Invalidate();
		}

		private int RowAt(int y)
		{
			// AutoScrollPosition.Y is zero or negative, so subtracting it gives content y;
			// scrolled 50 px, y 10, rows 25 → (10+50)/25 = row 2.
			int row = (y - AutoScrollPosition.Y) / RowHeight;
			// The sign check matters because integer division truncates toward zero: -10/25 would
			// otherwise give row 0.
			return y - AutoScrollPosition.Y >= 0 && row < Items.Count ? row : -1;
		}

		private int ButtonAt(SortableListingItem item, int x)
		{
			// Counted from the right edge: width 300, RowHeight 25, x 290 → button 0 (first
			// image), x 260 → 1.
			int button = (ClientSize.Width - x) / RowHeight;
			return x <= ClientSize.Width && button < item.Buttons.Length ? button : -1;
		}

		// The gap before the first row whose middle lies below y (Items.Count after the last row); never above a fixed first row.
		private int GapAt(int y)
		{
			// Adding half a row rounds to the nearest row boundary: content y 30 with 25 px rows →
			// (30+12)/25 = gap 1.
			int gap = Math.Max(0, Math.Min(Items.Count, (y - AutoScrollPosition.Y + RowHeight / 2) / RowHeight));
			return gap == 0 && Items.Count > 0 && !Items[0].Movable ? 1 : gap;
		}

		private void ResetMouse()
		{
			Capture = false;
			_hoverItem = _pressedItem = _dragItem = null;
			_hoverButton = _pressedButton = _dropGap = -1;
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			int row = RowAt(e.Y);
			if (e.Button != MouseButtons.Left || row < 0) return;
			var item = Items[row];
			// A press on a button wins over dragging, so a row cannot be dragged by its button
			// area.
			_pressedButton = ButtonAt(item, e.X);
			if (_pressedButton >= 0)
			{
				_pressedItem = item;
			}
			else if (item.Movable)
			{
				_dragItem = item;
				_dragStart = e.Location;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (_dragItem != null)
			{
				var size = SystemInformation.DragSize;
				// Until the pointer leaves a DragSize box centred on the press point nothing
				// happens; once a gap exists, every move updates it.
				if (_dropGap < 0 && Math.Abs(e.X - _dragStart.X) <= size.Width / 2 && Math.Abs(e.Y - _dragStart.Y) <= size.Height / 2) return;
				_dropGap = GapAt(e.Y);
				Invalidate();
				return;
			}
			int row = RowAt(e.Y);
			var item = row < 0 ? null : Items[row];
			int button = item == null ? -1 : ButtonAt(item, e.X);
			if (item == _hoverItem && button == _hoverButton) return;
			_hoverItem = item;
			_hoverButton = button;
			Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			_hoverItem = null;
			Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Copied first because ResetMouse clears these fields; it also repaints, which removes
			// the drop bar.
			var pressedItem = _pressedItem;
			int pressedButton = _pressedButton;
			var dragItem = _dragItem;
			int gap = _dropGap;
			ResetMouse();
			int row = RowAt(e.Y);
			if (pressedItem != null && row >= 0 && Items[row] == pressedItem && ButtonAt(pressedItem, e.X) == pressedButton)
			{
				ItemButtonClick?.Invoke(this, new SortableListingButtonEventArgs(pressedButton + 1, pressedItem));
			}
			else if (dragItem != null && gap >= 0)
			{
				int from = Items.IndexOf(dragItem);
				// Removing the row first shifts later gaps down by one: row 1 dropped at gap 4
				// lands at index 3; gap 1 or 2 gives to == from, so no move and no event.
				int to = gap > from ? gap - 1 : gap;
				if (from < 0 || to == from) return;
				Items.RemoveAt(from);
				Items.Insert(to, dragItem);
				Changed();
				ItemMoveEnd?.Invoke(this, new SortableListingItemMoveEndEventArgs(to, () =>
				{
					// Undo puts the row back at its old index, clamped if the list has shrunk; if
					// a handler already removed it, nothing happens.
					if (!Items.Remove(dragItem)) return;
					Items.Insert(Math.Min(from, Items.Count), dragItem);
					Changed();
				}));
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var g = e.Graphics;
			int h = RowHeight;
			int width = ClientSize.Width;
			// Skips rows scrolled above the top; the loop stops at the first row below the bottom.
			int first = Math.Max(0, -AutoScrollPosition.Y / h);
			for (int i = first; i < Items.Count; i++)
			{
				int y = i * h + AutoScrollPosition.Y;
				if (y > ClientSize.Height) break;
				var item = Items[i];
				var row = new Rectangle(2, y + 1, width - 4, h - 2);
				using (var brush = new SolidBrush(item.Color)) g.FillRectangle(brush, row);
				for (int b = 0; b < item.Buttons.Length; b++)
				{
					// Button b is inset 2 px inside the square b+1 row heights from the right, the
					// square ButtonAt hits.
					var cell = new Rectangle(width - (b + 1) * h + 2, y + 2, h - 4, h - 4);
					bool hover = item == _hoverItem && b == _hoverButton;
					using (var brush = new SolidBrush(hover ? item.ButtonHoverColors[b] : item.ButtonColors[b])) g.FillRectangle(brush, cell);
					var image = item.Buttons[b];
					if (image != null) g.DrawImage(image, cell.X + (cell.Width - image.Width) / 2, cell.Y + (cell.Height - image.Height) / 2, image.Width, image.Height);
				}
				var text = new Rectangle(8, y, width - 12 - item.Buttons.Length * h, h);
				// Groups are drawn bold; the using disposes only that created font, and a null
				// font is not disposed.
				using (var font = item is SortableListingGroup ? new Font(Font, FontStyle.Bold) : null)
				{
					// NoPrefix shows "&" literally; EndEllipsis trims titles that reach the
					// buttons.
					TextRenderer.DrawText(g, item.getDisplayName(), font ?? Font, text, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
				}
			}
			if (_dropGap >= 0)
			{
				// A 3 px bar centred on the top edge of row _dropGap.
				g.FillRectangle(SystemBrushes.Highlight, 2, _dropGap * h + AutoScrollPosition.Y - 1, width - 4, 3);
			}
		}
	}
}
