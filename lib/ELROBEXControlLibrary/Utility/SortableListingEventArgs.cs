using System;

namespace ELROBEXControlLibrary.Utility
{
	/// <summary>
	/// ItemButtonClick: ButtonIndex counts from 1 in the order of the images given to ItemAdd.
	/// </summary>
	public class SortableListingButtonEventArgs : EventArgs
	{
		public SortableListingButtonEventArgs(int buttonIndex, SortableListingItem item)
		{
			ButtonIndex = buttonIndex;
			Item = item;
		}

		public int ButtonIndex { get; }

		public SortableListingItem Item { get; }
	}

	/// <summary>
	/// ItemMoveEnd: Index is the moved entry's new position in Items (groups counted). Setting Cancel puts it back at once.
	/// </summary>
	public class SortableListingItemMoveEndEventArgs : EventArgs
	{
		private readonly Action _undo;
		private bool _cancel;

		public SortableListingItemMoveEndEventArgs(int index, Action undo)
		{
			Index = index;
			_undo = undo;
		}

		public int Index { get; }

		public bool Cancel
		{
			get { return _cancel; }
			set
			{
				if (value && !_cancel) _undo();
				_cancel = value;
			}
		}
	}
}
