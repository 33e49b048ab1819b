/*
 * Draws a tree of ElrobexTreeNode roots itself rather than using a Windows tree control. Relayout
 * flattens the expanded part of the tree into _rows with a pre-order walk that also numbers every
 * node, and painting and hit-testing both index _rows by NodeHeight. Mouse handling keeps
 * _selected, an anchor for Shift ranges, and a pending left press. That press either becomes a
 * drag of the selection or, on release, narrows the selection to the pressed row. Callers batch
 * Add or SetExpand between BeginUpdate and EndUpdate so the layout is rebuilt once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ELROBEXControlLibrary.Treeview
{
	/// <summary>
	/// A drawn tree with multi-selection (click, Ctrl+click, Shift+click). Only the visible rows are painted.
	/// Dragging the selection starts a drag of a List&lt;ElrobexTreeNode&gt; in display order.
	/// </summary>
	public class ElrobexTreeview : UserControl
	{
		public class ElrobexTreeNode
		{
			/// <summary>
			/// Children are laid out under this node only while Expanded; hidden descendants keep
			/// their Selected flag.
			/// </summary>
			internal readonly List<ElrobexTreeNode> Children = new List<ElrobexTreeNode>();
			internal bool Expanded;
			internal bool Selected;
			/// <summary>
			/// Walk rewrites Depth and Order on each relayout. Depth is the nesting level, 0 at the
			/// roots. Order is the pre-order position counted over all nodes, visible or not.
			/// </summary>
			internal int Depth;
			internal int Order;

			public string Text { get; set; }

			public object Value { get; set; }

			/// <summary>
			/// Index into the tree's ImageList; -1 draws no icon.
			/// </summary>
			public int ImageIndex { get; set; } = -1;

			public void Add(ElrobexTreeNode child)
			{
				Children.Add(child);
			}
		}

		private readonly List<ElrobexTreeNode> _roots = new List<ElrobexTreeNode>();
		/// <summary>
		/// Visible rows from top to bottom; row i is drawn at i * NodeHeight before scrolling.
		/// </summary>
		private readonly List<ElrobexTreeNode> _rows = new List<ElrobexTreeNode>();
		/// <summary>
		/// Kept sorted by Order, so it lists the selected nodes in tree order even after expansion
		/// changes.
		/// </summary>
		private readonly List<ElrobexTreeNode> _selected = new List<ElrobexTreeNode>();
		private bool _updating;
		/// <summary>
		/// _anchor is where a Shift range starts. _downNode and _downPoint hold a left press that
		/// may still become a drag or a single-selection click.
		/// </summary>
		private ElrobexTreeNode _anchor;
		private ElrobexTreeNode _downNode;
		private Point _downPoint;
		private bool _dragging;

		public ElrobexTreeview()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
			AutoScroll = true;
			BackColor = SystemColors.Window;
		}

		public new event Action OnDoubleClick;
		public event Action<Point> OnRightClick;

		public int DepthIndent { get; set; } = 16;
		public int NodeHeight { get; set; } = 16;
		/// <summary>
		/// Kept for the designer; text is drawn with Font.
		/// </summary>
		public int FontSize { get; set; } = 16;
		public ImageList ImageList { get; set; }
		public Color SelectedColor { get; set; } = SystemColors.Highlight;
		public Color SelectedTextColor { get; set; } = SystemColors.HighlightText;
		/// <summary>
		/// Fill of the selected rows while they are being dragged.
		/// </summary>
		public Color DragColor { get; set; } = SystemColors.GradientActiveCaption;

		/// <summary>
		/// The selected nodes in display order.
		/// </summary>
		public IReadOnlyList<ElrobexTreeNode> SelectedNodes => _selected;

		public void BeginUpdate()
		{
			_updating = true;
		}

		public void EndUpdate()
		{
			_updating = false;
			Relayout();
		}

		public void Clear()
		{
			_roots.Clear();
			// Clearing through Select resets the Selected flag of each previously selected node.
			Select(new ElrobexTreeNode[0]);
			_anchor = _downNode = null;
			Relayout();
		}

		public void Add(ElrobexTreeNode node)
		{
			_roots.Add(node);
			Relayout();
		}

		/// <summary>
		/// Expands or collapses every node.
		/// </summary>
		public void SetExpand(bool expand)
		{
			// An iterative depth-first walk over all nodes, collapsed ones included, so nested
			// children are set too.
			var stack = new Stack<ElrobexTreeNode>(_roots);
			while (stack.Count > 0)
			{
				var node = stack.Pop();
				node.Expanded = expand;
				node.Children.ForEach(stack.Push);
			}
			Relayout();
		}

		private void Relayout()
		{
			// While updating, changes only touch the node lists; EndUpdate rebuilds everything
			// once.
			if (_updating) return;
			_rows.Clear();
			int order = 0;
			// Order counts every node, hidden ones too, so sorting by it gives tree order for
			// selections inside collapsed branches.
			Walk(_roots, 0, true, ref order);
			_selected.Sort((a, b) => a.Order.CompareTo(b.Order));
			// Only the height is declared, which sets the vertical scroll range: 20 rows at
			// NodeHeight 16 give 320 pixels.
			AutoScrollMinSize = new Size(0, _rows.Count * NodeHeight);
			Invalidate();
		}

		private void Walk(List<ElrobexTreeNode> nodes, int depth, bool visible, ref int order)
		{
			foreach (var node in nodes)
			{
				node.Depth = depth;
				node.Order = order++;
				if (visible) _rows.Add(node);
				Walk(node.Children, depth + 1, visible && node.Expanded, ref order);
			}
		}

		private ElrobexTreeNode NodeAt(int y)
		{
			// AutoScrollPosition.Y is zero or negative. With it at -40 and NodeHeight 16, y = 10
			// maps to (10 + 40) / 16 = row 3. Points above the content or below the last row
			// return null.
			int row = (y - AutoScrollPosition.Y) / NodeHeight;
			return y - AutoScrollPosition.Y >= 0 && row < _rows.Count ? _rows[row] : null;
		}

		private void Select(IEnumerable<ElrobexTreeNode> nodes)
		{
			// The flag is cleared on the old selection before it is set on the new one, so nodes
			// in both stay selected.
			_selected.ForEach(n => n.Selected = false);
			_selected.Clear();
			_selected.AddRange(nodes);
			_selected.ForEach(n => n.Selected = true);
			_selected.Sort((a, b) => a.Order.CompareTo(b.Order));
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			var node = NodeAt(e.Y);
			_downNode = null;
			if (node == null)
			{
				if (e.Button == MouseButtons.Left) Select(new ElrobexTreeNode[0]);
				return;
			}
			// x is measured from the left of the node's indent column; the first DepthIndent
			// pixels there are the expander. At Depth 2 with DepthIndent 16 and no horizontal
			// scroll, e.X from 32 to 47 toggles a node that has children.
			int x = e.X - AutoScrollPosition.X - node.Depth * DepthIndent;
			if (e.Button == MouseButtons.Left && x >= 0 && x < DepthIndent && node.Children.Count > 0)
			{
				node.Expanded = !node.Expanded;
				Relayout();
				return;
			}
			if (e.Button == MouseButtons.Left && (ModifierKeys & Keys.Control) != 0)
			{
				// Ctrl+click toggles the node in a copy of the selection and makes it the new
				// anchor.
				var nodes = new List<ElrobexTreeNode>(_selected);
				if (!nodes.Remove(node)) nodes.Add(node);
				Select(nodes);
				_anchor = node;
			}
			else if (e.Button == MouseButtons.Left && (ModifierKeys & Keys.Shift) != 0 && _rows.Contains(_anchor))
			{
				// The range is taken from the visible rows: with the anchor at row 5 and a click
				// at row 2, rows 2 through 5 are selected. The anchor stays put, so later Shift
				// clicks pivot on the same row.
				int a = _rows.IndexOf(_anchor), b = _rows.IndexOf(node);
				Select(_rows.GetRange(Math.Min(a, b), Math.Abs(a - b) + 1));
			}
			else if (!node.Selected)
			{
				// Pressing a row that is already selected keeps the whole selection so it can be
				// dragged; OnMouseUp narrows it if no drag follows.
				Select(new[] { node });
				_anchor = node;
			}
			// Right presses stop here after adjusting the selection; OnMouseUp raises
			// OnRightClick.
			if (e.Button != MouseButtons.Left) return;
			if (e.Clicks == 2)
			{
				// Expander clicks returned earlier, so this fires only for a row's body.
				OnDoubleClick?.Invoke();
				return;
			}
			_downNode = node;
			_downPoint = e.Location;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			// Only a pending left press on a row that is still selected can start a drag; a
			// Ctrl+click that deselected the row cannot.
			if (_downNode == null || e.Button != MouseButtons.Left || !_downNode.Selected) return;
			var size = SystemInformation.DragSize;
			// The pointer must move more than half the system drag size along either axis.
			if (Math.Abs(e.X - _downPoint.X) <= size.Width / 2 && Math.Abs(e.Y - _downPoint.Y) <= size.Height / 2) return;
			// Clearing _downNode stops OnMouseUp from narrowing the selection after the drag.
			_downNode = null;
			_dragging = true;
			// Refresh paints the DragColor fill at once, because DoDragDrop runs its own loop
			// until the drop ends; the data passed is a copy of the selection in display order.
			Refresh();
			DoDragDrop(new List<ElrobexTreeNode>(_selected), DragDropEffects.Move | DragDropEffects.Copy);
			_dragging = false;
			Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// A plain click inside a multi-selection selects that node alone once it is clear no drag follows.
			if (e.Button == MouseButtons.Left && _downNode != null && ModifierKeys == Keys.None)
			{
				Select(new[] { _downNode });
				_anchor = _downNode;
			}
			_downNode = null;
			if (e.Button == MouseButtons.Right) OnRightClick?.Invoke(e.Location);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var g = e.Graphics;
			int h = NodeHeight;
			// Starts at the first row that reaches into view: scrolled 40 pixels with h 16, row 2
			// is drawn at y = -8 and is partly visible.
			for (int i = Math.Max(0, -AutoScrollPosition.Y / h); i < _rows.Count; i++)
			{
				int y = i * h + AutoScrollPosition.Y;
				if (y > ClientSize.Height) break;
				var node = _rows[i];
				int x = node.Depth * DepthIndent + AutoScrollPosition.X;
				if (node.Children.Count > 0)
				{
					// The box is at most 8 pixels and centred in the indent column. A horizontal
					// bar is always drawn, and a vertical one turns it into a plus while the node
					// is collapsed.
					int s = Math.Min(8, h - 4), gx = x + (DepthIndent - s) / 2, gy = y + (h - s) / 2;
					g.DrawRectangle(SystemPens.ControlDark, gx, gy, s, s);
					g.DrawLine(SystemPens.ControlText, gx + 2, gy + s / 2, gx + s - 2, gy + s / 2);
					if (!node.Expanded) g.DrawLine(SystemPens.ControlText, gx + s / 2, gy + 2, gx + s / 2, gy + s - 2);
				}
				x += DepthIndent;
				// An out-of-range ImageIndex draws nothing and leaves no gap.
				if (ImageList != null && node.ImageIndex >= 0 && node.ImageIndex < ImageList.Images.Count)
				{
					using (var image = ImageList.Images[node.ImageIndex]) g.DrawImage(image, x, y, h, h);
					x += h + 2;
				}
				var text = node.Text ?? "";
				var size = TextRenderer.MeasureText(g, text, Font, Size.Empty, TextFormatFlags.NoPrefix);
				// The highlight covers only the measured text width, not the whole row.
				var rect = new Rectangle(x, y, size.Width, h);
				bool selected = node.Selected;
				if (selected)
				{
					using (var brush = new SolidBrush(_dragging ? DragColor : SelectedColor)) g.FillRectangle(brush, rect);
				}
				// During a drag, selected rows show ForeColor text on DragColor.
				TextRenderer.DrawText(g, text, Font, rect, selected && !_dragging ? SelectedTextColor : ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
			}
		}
	}
}
