using System.Drawing;

namespace ELROBEXControlLibrary
{
	/// <summary>
	/// One row of a SortableListing: a coloured bar with a title and image buttons.
	/// </summary>
	public class SortableListingItem
	{
		private readonly string _code;
		private readonly string _title;
		internal readonly Color Color;
		internal readonly bool Movable;
		internal readonly Image[] Buttons;
		internal readonly Color[] ButtonColors;
		internal readonly Color[] ButtonHoverColors;

		internal SortableListingItem(string code, string title, Color color, bool movable, Image[] buttons, object tag)
		{
			_code = code;
			_title = title;
			Color = color;
			Movable = movable;
			Buttons = buttons ?? new Image[0];
			ButtonColors = new Color[Buttons.Length];
			ButtonHoverColors = new Color[Buttons.Length];
			Tag = tag;
		}

		public object Tag { get; }

		public string getCode()
		{
			return _code;
		}

		public string getDisplayName()
		{
			return _title;
		}

		/// <summary>
		/// Sets the background of the button at buttonIndex (0-based, in the order of the images): normal and under the mouse.
		/// </summary>
		public void SetButtonColors(int buttonIndex, Color color, Color hoverColor)
		{
			ButtonColors[buttonIndex] = color;
			ButtonHoverColors[buttonIndex] = hoverColor;
		}
	}

	/// <summary>
	/// A header row: the items below it, up to the next group, belong to it.
	/// </summary>
	public class SortableListingGroup : SortableListingItem
	{
		internal SortableListingGroup(string code, string title, Color color, bool movable, Image[] buttons, object tag)
			: base(code, title, color, movable, buttons, tag)
		{
		}
	}
}
