/*
 * Shows a hierarchy of RawDataItem objects as a flat ListView of TreeNode rows. The TreeData
 * setter and UpdateFlattenedTree walk the roots depth-first and emit children only under expanded
 * items, so any expand or collapse works by changing IsExpanded and rebuilding the whole row list.
 * The mouse handlers share _isSelecting, _isClick and _selectionStartPoint. A press starts a
 * rubber-band rectangle and captures the mouse, moves resize it and decide click versus drag, and
 * the release either selects intersecting rows or replays the click on the row or toggle button
 * under the pointer. Context-menu and Ctrl+C handlers copy item names to the clipboard as
 * tab-indented text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DrateTra.Forms.Set_Editor.ElementTree
{
    public partial class ElementTree : UserControl
    {
        /// <summary>
        /// The rows currently bound to TreeListView; replaced by a new list on every rebuild rather
        /// than edited in place.
        /// </summary>
        private List<TreeNode<RawDataItem>> _flattenedTree;
        /// <summary>
        /// Set true on each press and cleared by MouseMove once the pointer passes the drag
        /// threshold; read on release to choose between click and rubber-band selection.
        /// </summary>
        private bool _isClick;
        /// <summary>
        /// True only between a press and its release; MouseMove ignores movement while it is false.
        /// </summary>
        private bool _isSelecting;
        /// <summary>
        /// Press position in TreeListView coordinates, the same space the release handler uses for
        /// hit tests and row bounds.
        /// </summary>
        private Point _selectionStartPoint;
        /// <summary>
        /// Root items of the built tree; stays null until TreeData is assigned, and the expand-all
        /// paths need it set.
        /// </summary>
        private List<RawDataItem> _treeData;
        /// <summary>
        /// Row that received the last ListViewItem_MouseLeftButtonDown.
        /// </summary>
        private ListViewItem clickedListViewItem;

        public ElementTree()
        {
            InitializeComponent();
            // Makes the control its own binding source so XAML bindings resolve against its
            // properties.
            DataContext = this;
        }

        /// <summary>
        /// Assigning replaces the roots and rebuilds the visible rows at once; the value must be
        /// non-null and already linked through Children (for example by BuildTree), because
        /// flattening follows only Children.
        /// </summary>
        public List<RawDataItem> TreeData
        {
            get => _treeData;
            set
            {
                _treeData = value;
                _flattenedTree = FlattenTree(_treeData);
                TreeListView.ItemsSource = _flattenedTree;
            }
        }

        private void TreeListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on the scrollbar is left to the scrollbar
            for (var source = e.OriginalSource as Visual; source != null; source = VisualTreeHelper.GetParent(source) as Visual)
                if (source is System.Windows.Controls.Primitives.ScrollBar) return;

            // Starts a rubber-band gesture; _isClick stays true until MouseMove sees enough
            // movement.
            _isSelecting = true;
            _selectionStartPoint = e.GetPosition(TreeListView);
            _isClick = true; // Assume it's a click initially

            SelectionRectangle.Width = 0;
            SelectionRectangle.Height = 0;
            SelectionRectangle.Margin = new Thickness(_selectionStartPoint.X, _selectionStartPoint.Y, 0, 0);
            SelectionRectangle.Visibility = System.Windows.Visibility.Visible;
            // Capture keeps move and release events coming to the list even when the pointer
            // leaves it mid-drag.
            TreeListView.CaptureMouse();

            // Marking the press handled stops the ListView's own selection on press; the click is
            // replayed on release instead.
            e.Handled = true;
        }

        /// <summary>
        /// Depth-first search of the visual tree that tests depObj itself first and returns the
        /// first ScrollViewer met, or null when there is none.
        /// </summary>
        private ScrollViewer FindScrollViewer(DependencyObject depObj)
        {
            if (depObj is ScrollViewer sv)
                return sv;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                var result = FindScrollViewer(child);
                if (result != null)
                    return result;
            }

            return null;
        }
        
        /// <summary>
        /// Returns 0 when TreeListView has no ScrollViewer below it, otherwise the viewer's
        /// vertical offset multiplied by 32.
        /// </summary>
        private double GetVerticalScrollOffset()
        {
            ScrollViewer scrollViewer = FindScrollViewer(TreeListView);

            if (scrollViewer != null)
            {
                return scrollViewer.VerticalOffset * 32;
            }

            return 0;
        }

        private void TreeListView_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isSelecting)
            {
                var currentPoint = e.GetPosition(TreeListView);
                var width = currentPoint.X - _selectionStartPoint.X;
                var height = currentPoint.Y - _selectionStartPoint.Y;

                // Width and Height cannot be negative, so a leftward drag moves the left edge to
                // the pointer: start X 100 and current X 60 give width -40, hence Width 40 and
                // left margin 60.
                if (width < 0)
                {
                    SelectionRectangle.Width = -width;
                    SelectionRectangle.Margin = new Thickness(currentPoint.X, _selectionStartPoint.Y, 0, 0);
                }
                else
                {
                    SelectionRectangle.Width = width;
                    SelectionRectangle.Margin = new Thickness(_selectionStartPoint.X, _selectionStartPoint.Y, 0, 0);
                }

                if (height < 0)
                {
                    SelectionRectangle.Height = -height;
                    // Only the top edge changes here; the left margin already chosen by the
                    // horizontal branch is kept.
                    SelectionRectangle.Margin = new Thickness(SelectionRectangle.Margin.Left, currentPoint.Y, 0, 0);
                }
                else
                {
                    SelectionRectangle.Height = height;
                }

                // If mouse moved significantly or vertically beyond a certain threshold, it's a drag, not a click
                if (Math.Abs(currentPoint.X - _selectionStartPoint.X) > 5 ||
                    Math.Abs(currentPoint.Y - _selectionStartPoint.Y) > 10)
                {
                    _isClick = false;
                }
            }
            else
            {
                e.Handled = false;
            }
        }

        private void TreeListView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSelecting)
            {
                _isSelecting = false;
                // Capture and the rectangle are released before either branch runs, so both click
                // and drag end the gesture the same way.
                TreeListView.ReleaseMouseCapture();
                SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;

                // Check if it's not a single click by checking the flag
                if (!_isClick)
                {
                    // Rect built from two corners normalizes them, so the drag direction does not
                    // matter.
                    var selectionRect = new Rect(_selectionStartPoint, e.GetPosition(TreeListView));

                    // Loop for dragging
                    foreach (var item in _flattenedTree)
                    {
                        // Rows that have no generated container return null and are skipped, so
                        // only rows with a container can be drag-selected.
                        var container = (ListViewItem)TreeListView.ItemContainerGenerator.ContainerFromItem(item);
                        if (container != null)
                        {
                            // Converts the row's top-left corner into TreeListView coordinates so
                            // it can be compared with selectionRect.
                            var transform = container.TransformToAncestor(TreeListView);
                            var itemBounds = new Rect(transform.Transform(new Point(0, 0)), container.RenderSize);

                            if (selectionRect.IntersectsWith(itemBounds))
                            {
                                // Rows are added to the existing selection; nothing is deselected
                                // first.
                                TreeListView.SelectedItems.Add(item);
                            }
                        }
                    }
                    e.Handled = true;
                }
                else
                {
                    e.Handled = true;
                    // For a click, hit-tests the release point and climbs to the nearest row or
                    // expander toggle above the element hit.
                    var mousePos = Mouse.GetPosition(TreeListView);
                    var hitResult = TreeListView.InputHitTest(mousePos);

                    if (hitResult is UIElement uiElement)
                    {
                        var targetElement = FindParentListViewItemOrToggleButton(uiElement);

                        if (targetElement != null)
                        {
                            if (targetElement is ListViewItem listViewItem)
                            {
                                // The original press was marked handled, so a synthetic
                                // left-button MouseDown is raised on the row to let its handlers
                                // run.
                                var downArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, e.Timestamp, MouseButton.Left)
                                {
                                    RoutedEvent = UIElement.MouseDownEvent
                                };
                                targetElement.RaiseEvent(downArgs);
                            }
                            else if (targetElement is System.Windows.Controls.Primitives.ToggleButton toggleButton)
                            {
                                var treeNode = (TreeNode<RawDataItem>)toggleButton.DataContext;
                                var dataItem = treeNode.Item;
                                // The press was swallowed, so IsChecked still shows the old state
                                // and its inverse becomes the new one: false gives expanded true;
                                // null negates to null and GetValueOrDefault gives false.
                                dataItem.IsExpanded = (!toggleButton.IsChecked).GetValueOrDefault();
                                UpdateFlattenedTree();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts at the element's parent, so the element itself is never matched; returns null
        /// when the root is reached without finding either type.
        /// </summary>
        private UIElement FindParentListViewItemOrToggleButton(UIElement element)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(element);

            while (parent != null && !(parent is ListViewItem) && !(parent is System.Windows.Controls.Primitives.ToggleButton))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return (UIElement)parent;
        }

        public void ExpandAll() => SetExpansionForAllNodes(true);

        public void CollapseAll() => SetExpansionForAllNodes(false);

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // By the time Click fires, IsChecked already holds the new state, so it is copied
            // directly without inversion.
            var toggleButton = (System.Windows.Controls.Primitives.ToggleButton)sender;
            var treeNode = (TreeNode<RawDataItem>)toggleButton.DataContext;
            treeNode.Item.IsExpanded = toggleButton.IsChecked.GetValueOrDefault();
            UpdateFlattenedTree();
        }

        /// <summary>
        /// Uses the instance FlattenNode, which ignores IsExpanded, so items at every depth are
        /// changed, including those under collapsed parents; requires _treeData to be non-null.
        /// </summary>
        private void SetExpansionForAllNodes(bool isExpanded)
        {
            foreach (var item in _treeData.SelectMany(root => FlattenNode(root)))
                item.IsExpanded = isExpanded;

            UpdateFlattenedTree();
        }

        /// <summary>
        /// Every call creates new TreeNode wrappers, so row objects from before a rebuild are not
        /// the ones in the new list.
        /// </summary>
        private void UpdateFlattenedTree()
        {
            _flattenedTree = FlattenTree(_treeData);
            TreeListView.ItemsSource = _flattenedTree;
        }

        /// <summary>
        /// Links a depth-first list into a tree using Depth alone; the stack holds the chain of
        /// open ancestors. Depths 0,1,2,1,0 for A–E: A is a root, B goes under A, C under B, D pops
        /// C and B and goes under A, and E pops everything and becomes a root. Children are
        /// appended to existing lists, so building the same items twice adds them twice.
        /// </summary>
        public static List<RawDataItem> BuildTree(List<RawDataItem> flatData)
        {
            var rootNodes = new List<RawDataItem>();
            var stack = new Stack<RawDataItem>();

            foreach (var item in flatData)
            {
                // Pop the stack until we find the parent node for the current item
                while (stack.Count > 0 && stack.Peek().Depth >= item.Depth)
                {
                    stack.Pop();
                }

                if (stack.Count == 0)
                {
                    // If the stack is empty, this is a top-level node
                    rootNodes.Add(item);
                }
                else
                {
                    // Otherwise, it's a child of the node on the top of the stack
                    stack.Peek().Children.Add(item);
                }

                // Push the current node onto the stack
                stack.Push(item);
            }

            return rootNodes;
        }

        /// <summary>
        /// Static pre-order flattening of the roots into rows, descending only through expanded
        /// items; Parent on the new rows is left unset.
        /// </summary>
        public static List<TreeNode<RawDataItem>> FlattenTree(List<RawDataItem> originalTree)
        {
            var flattenedTree = new List<TreeNode<RawDataItem>>();

            foreach (var item in originalTree)
            {
                FlattenNode(item, flattenedTree);
            }

            return flattenedTree;
        }

        private static void FlattenNode(RawDataItem item, List<TreeNode<RawDataItem>> flattenedTree)
        {
            // The row copies Depth from the item, so indentation follows the source data, not the
            // recursion depth.
            var node = new TreeNode<RawDataItem> { Item = item, Depth = item.Depth };
            flattenedTree.Add(node);

            if (item.IsExpanded)
            {
                foreach (var child in item.Children)
                {
                    FlattenNode(child, flattenedTree);
                }
            }
        }

        

        /// <summary>
        /// Same gesture start as the preview press handler, plus remembering the row, but with no
        /// scroll-bar check.
        /// </summary>
        private void ListViewItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            clickedListViewItem = sender as ListViewItem;
            _isSelecting = true;
            _selectionStartPoint = e.GetPosition(TreeListView);
            _isClick = true; // Assume it's a click initially

            SelectionRectangle.Width = 0;
            SelectionRectangle.Height = 0;
            SelectionRectangle.Margin = new Thickness(_selectionStartPoint.X, _selectionStartPoint.Y, 0, 0);
            SelectionRectangle.Visibility = System.Windows.Visibility.Visible;
            TreeListView.CaptureMouse();

            e.Handled = true;
        }

        public void SelectAllNodes()
        {
            TreeListView.SelectAll();
        }

        public void CopyNodeToClipboard(RawDataItem node)
        {
            // Copies only this item's name, without descendants or indentation.
            Clipboard.SetText(node.Name);
        }

        /// <summary>
        /// Copies the whole subtree regardless of expansion, with tabs relative to the shallowest
        /// node: a parent at depth 2 and its child at depth 3 give "Parent" and then "\tChild".
        /// </summary>
        public void CopyNodeAndChildrenToClipboard(RawDataItem parentNode)
        {
            IEnumerable<RawDataItem> nodesToCopy = FlattenNode(parentNode);

            // Find the minimum depth among the nodes to copy
            int minDepth = nodesToCopy.Min(n => n.Depth);

            // Generate indented text with relative tab count
            string indentedText = string.Join(Environment.NewLine, nodesToCopy.Select(n => new string('\t', n.Depth - minDepth) + n.Name));

            Clipboard.SetText(indentedText);
        }

        /// <summary>
        /// Like CopyNodeAndChildrenToClipboard but descends only through expanded items; a
        /// collapsed parent yields just its own line.
        /// </summary>
        public void CopyNodeAndExpandedChildrenToClipboard(RawDataItem parentNode)
        {
            List<RawDataItem> nodesToCopy = new List<RawDataItem>();
            AddNodeAndChildrenToCopy(parentNode, nodesToCopy);

            // Find the minimum depth among the nodes to copy
            int minDepth = nodesToCopy.Min(n => n.Depth);

            // Generate indented text with relative tab count
            string indentedText = string.Join(Environment.NewLine, nodesToCopy.Select(n => new string('\t', n.Depth - minDepth) + n.Name));

            Clipboard.SetText(indentedText);
        }

        private void AddNodeAndChildrenToCopy(RawDataItem node, List<RawDataItem> nodesToCopy)
        {
            nodesToCopy.Add(node);

            if (node.IsExpanded)
            {
                foreach (var child in node.Children)
                {
                    AddNodeAndChildrenToCopy(child, nodesToCopy);
                }
            }
        }

        /// <summary>
        /// Stops at null and at nodes already in the set, so a node reachable by several paths is
        /// added and walked once.
        /// </summary>
        private void AddNodeAndChildrenToCopy(RawDataItem node, HashSet<RawDataItem> nodesToCopy)
        {
            if (node == null || nodesToCopy == null || nodesToCopy.Contains(node))
                return;

            nodesToCopy.Add(node);
            foreach (var child in node.Children)
            {
                AddNodeAndChildrenToCopy(child, nodesToCopy);
            }
        }

        /// <summary>
        /// Unlike the static overload, this collects every descendant regardless of IsExpanded and
        /// returns the items themselves rather than rows.
        /// </summary>
        private IEnumerable<RawDataItem> FlattenNode(RawDataItem node)
        {
            List<RawDataItem> flattenedNodes = new List<RawDataItem>();
            FlattenNodeRecursive(node, flattenedNodes);
            return flattenedNodes;
        }

        private void FlattenNodeRecursive(RawDataItem node, List<RawDataItem> flattenedNodes)
        {
            flattenedNodes.Add(node);
            foreach (var child in node.Children)
            {
                FlattenNodeRecursive(child, flattenedNodes);
            }
        }

        /// <summary>
        /// Finds the row a context menu was opened on via PlacementTarget; returns null when the
        /// menu item is not a direct child of a ContextMenu or the target is not a ListViewItem,
        /// and the menu handlers then do nothing.
        /// </summary>
        private TreeNode<RawDataItem> GetClickedNode(object sender)
        {
            if (sender is System.Windows.Controls.MenuItem menuItem && menuItem.Parent is System.Windows.Controls.ContextMenu contextMenu)
            {
                if (contextMenu.PlacementTarget is System.Windows.Controls.ListViewItem listViewItem)
                {
                    return listViewItem.DataContext as TreeNode<RawDataItem>;
                }
            }
            return null;
        }

        private void CopyNode_Click(object sender, RoutedEventArgs e)
        {
            var node = GetClickedNode(sender);
            if (node != null)
            {
                CopyNodeToClipboard(node.Item);
            }
        }

        private void CopyNodeAndChildren_Click(object sender, RoutedEventArgs e)
        {
            var node = GetClickedNode(sender);
            if (node != null)
            {
                CopyNodeAndChildrenToClipboard(node.Item);
            }
        }

        private void CopyExpandedNodes_Click(object sender, RoutedEventArgs e)
        {
            var node = GetClickedNode(sender);
            if (node != null)
            {
                CopyNodeAndExpandedChildrenToClipboard(node.Item);
            }
        }

        private void ExpandAllChildren_Click(object sender, RoutedEventArgs e)
        {
            var node = GetClickedNode(sender);
            if (node != null)
            {
                ExpandAllChildren(node);
            }
        }

        /// <summary>
        /// Sets the node and all its descendants expanded with an explicit stack instead of
        /// recursion; visiting order is irrelevant since every node gets the same value.
        /// </summary>
        private void ExpandAllChildren(TreeNode<RawDataItem> parentNode)
        {
            var stack = new Stack<RawDataItem>();
            stack.Push(parentNode.Item);

            while (stack.Count > 0)
            {
                var currentNode = stack.Pop();
                currentNode.IsExpanded = true;

                foreach (var child in currentNode.Children)
                {
                    stack.Push(child);
                }
            }

            UpdateFlattenedTree();
        }

        private void UnexpandAllChildren_Click(object sender, RoutedEventArgs e)
        {
            var node = GetClickedNode(sender);
            if (node != null)
            {
                UnexpandAllChildren(node);
            }
        }

        /// <summary>
        /// Mirror of ExpandAllChildren, clearing IsExpanded on the node and every descendant before
        /// the rows are rebuilt.
        /// </summary>
        private void UnexpandAllChildren(TreeNode<RawDataItem> parentNode)
        {
            var stack = new Stack<RawDataItem>();
            stack.Push(parentNode.Item);

            while (stack.Count > 0)
            {
                var currentNode = stack.Pop();
                currentNode.IsExpanded = false;

                foreach (var child in currentNode.Children)
                {
                    stack.Push(child);
                }
            }

            UpdateFlattenedTree();
        }

        /// <summary>
        /// Copies every item under every root, ignoring expansion and selection, indented by
        /// absolute Depth: a depth-0 root gets no tab and a depth-2 item two tabs. When _treeData
        /// is null an empty string is copied.
        /// </summary>
        private void CopyDimension_Click(object sender, RoutedEventArgs e)
        {
            List<RawDataItem> nodesToCopy = new List<RawDataItem>();

            // All root nodes are copied together with their descendants
            if (_treeData != null)
            {
                foreach (RawDataItem rootNode in _treeData)
                {
                    nodesToCopy.Add(rootNode); // Add root node
                    AddChildrenToCopy(rootNode, nodesToCopy);
                }
            }

            // Generate indented text
            string indentedText = string.Join(Environment.NewLine, nodesToCopy.Select(node => new string('\t', node.Depth) + node.Name));

            // Copy to clipboard
            Clipboard.SetText(indentedText);
        }

        /// <summary>
        /// Pre-order walk that adds the descendants but not parentNode itself, which the caller
        /// adds first.
        /// </summary>
        private void AddChildrenToCopy(RawDataItem parentNode, List<RawDataItem> nodes)
        {
            foreach (RawDataItem child in parentNode.Children)
            {
                nodes.Add(child); // Add child node
                AddChildrenToCopy(child, nodes); // Recursively add children
            }
        }

        /// <summary>
        /// Copies the selected rows in SelectedItems order, indented by absolute Depth; an empty
        /// selection copies an empty string.
        /// </summary>
        private void CopySelected_Click(object sender, RoutedEventArgs e)
        {
            // Retrieve selected nodes from the TreeListView
            IEnumerable<RawDataItem> nodesToCopy = TreeListView.SelectedItems.Cast<TreeNode<RawDataItem>>().Select(node => node.Item);

            // Generate indented text for copying
            string indentedText = string.Join(Environment.NewLine, nodesToCopy.Select(node => new string('\t', node.Depth) + node.Name));

            // Copy generated text to clipboard
            Clipboard.SetText(indentedText);
        }

        /// <summary>
        /// Adds only rows currently in the list, so items hidden under collapsed parents stay
        /// unselected.
        /// </summary>
        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Iterate over all items in the TreeListView and select them
            foreach (var item in TreeListView.Items)
            {
                if (item is TreeNode<RawDataItem> node)
                {
                    TreeListView.SelectedItems.Add(node);
                }
            }
        }

        /// <summary>
        /// Expands just the selected items, one level; their children keep their own IsExpanded
        /// values.
        /// </summary>
        private void ExpandSelected_Click(object sender, RoutedEventArgs e)
        {
            // Iterate over selected items in the TreeListView and expand each one
            foreach (var item in TreeListView.SelectedItems)
            {
                if (item is TreeNode<RawDataItem> node)
                {
                    // Expand the selected item
                    node.Item.IsExpanded = true;
                }
            }

            // Update the TreeListView to reflect the changes
            UpdateFlattenedTree();
        }

        /// <summary>
        /// Collapses just the selected items; their descendants keep their own flags and show again
        /// when the item is expanded.
        /// </summary>
        private void UnexpandSelected_Click(object sender, RoutedEventArgs e)
        {
            // Iterate over selected items in the TreeListView and unexpand each one
            foreach (var item in TreeListView.SelectedItems)
            {
                if (item is TreeNode<RawDataItem> node)
                {
                    // Unexpand the selected item
                    node.Item.IsExpanded = false;
                }
            }

            // Update the TreeListView to reflect the changes
            UpdateFlattenedTree();
        }

        private void TreeListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must be exactly Control, so Ctrl+Shift+C does not match; the key event is
            // not marked handled.
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Call the copy function when Ctrl+C is pressed
                CopySelected_Click(sender, e);
            }
        }
    }

    // Represents a raw data item from which the tree is built
    public class RawDataItem
    {
        /// <summary>
        /// Nesting level with roots at 0; BuildTree uses it for parenting and the copy methods for
        /// tab counts.
        /// </summary>
        public int Depth { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }

        public string Principal { get; set; }

        /// <summary>
        /// Defaults to false, so a freshly built tree shows only its roots.
        /// </summary>
        public bool IsExpanded { get; set; } // Initialized collapsed by default
        /// <summary>
        /// Starts empty and is filled by BuildTree; the flattening and copy walks follow only this
        /// list.
        /// </summary>
        public List<RawDataItem> Children { get; set; } = new List<RawDataItem>();
    }

    // Represents a node in the hierarchical tree structure
    public class TreeNode<T>
    {
        /// <summary>
        /// The wrapped item; rows share it, so changes to it reach the data tree.
        /// </summary>
        public T Item { get; set; }
        /// <summary>
        /// Copied from the item when the row is built.
        /// </summary>
        public int Depth { get; set; }
        public TreeNode<T> Parent { get; set; }
    }
}
