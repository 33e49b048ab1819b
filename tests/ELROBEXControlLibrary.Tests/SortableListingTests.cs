/*
 * Tests SortableListing by calling its protected mouse handlers from a subclass, in the same way a
 * user's drag or click would. Row positions come from RowHeight, with row i starting at y = i ×
 * RowHeight. Items includes the group headers, so every index counts group rows as well as items.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ELROBEXControlLibrary.Utility;
using Xunit;

namespace ELROBEXControlLibrary.Tests
{
	public class SortableListingTests
	{
		// Laid out as PivotPanel does: group, items, group, item. Driven with the mouse like a user.
		private class Listing : SortableListing
		{
			public Listing()
			{
				Size = new Size(300, 400);
				// The rows are: 0 On Rows, 1 A, 2 B, 3 On Columns, 4 C. A is given two images,
				// which gives it two button slots.
				GroupAdd("code", "On Rows", Color.Transparent, false, new Image[0], null);
				ItemAdd("a", "A", Color.White, true, new Image[] { null, null }, null);
				ItemAdd("b", "B", Color.White, true, new Image[0], null);
				GroupAdd("code", "On Columns", Color.Transparent, false, new Image[0], null);
				ItemAdd("c", "C", Color.White, true, new Image[0], null);
			}

			public string Order => string.Join(",", Items.Select(i => i.getDisplayName()));

			// Drags row `from` by its middle and drops it just below the top edge of row `onto`.
			public void Drag(int from, int onto)
			{
				// The press is at the middle of row from. The move and release happen 2 pixels
				// below the top edge of row onto.
				Mouse(10, from * RowHeight + RowHeight / 2, 10, onto * RowHeight + 2);
			}

			// Clicks the button slot `slot` (0 = rightmost) of row `row`.
			public void ClickButton(int row, int slot)
			{
				// Slot 0 is centred half a row from the right edge, and slot 1 lies one RowHeight
				// further left. For example, with a 300-pixel client width and RowHeight 20, the
				// clicks are at x = 290 and x = 270.
				int x = ClientSize.Width - slot * RowHeight - RowHeight / 2, y = row * RowHeight + RowHeight / 2;
				Mouse(x, y, x, y);
			}

			private void Mouse(int x, int y, int toX, int toY)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
				OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, toX, toY, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, toX, toY, 0));
			}
		}

		[Fact]
		public void DraggingAnItemPastAGroupHeader_ReportsItsNewIndexUnderThatGroup()
		{
			var listing = new Listing();
			int index = -1;
			listing.ItemMoveEnd += (s, e) => index = ((SortableListingItemMoveEndEventArgs)e).Index;

			// A, at row 1, is dropped onto row 4. It lands under On Columns, so its reported index
			// is 3.
			listing.Drag(1, 4);

			Assert.Equal(3, index);
			Assert.Equal("On Rows,B,On Columns,A,C", listing.Order);
		}

		[Fact]
		public void CancellingAMove_PutsTheItemBack()
		{
			var listing = new Listing();
			int index = -1;
			listing.ItemMoveEnd += (s, e) =>
			{
				var move = (SortableListingItemMoveEndEventArgs)e;
				index = move.Index;
				move.Cancel = true;
			};

			// C is dropped onto row 1, so the event reports index 1. The handler sets Cancel, so C
			// goes back to its old place.
			listing.Drag(4, 1);

			Assert.Equal(1, index);
			Assert.Equal("On Rows,A,B,On Columns,C", listing.Order);
		}

		[Fact]
		public void ButtonIndex_CountsFromOneInImageOrder()
		{
			var listing = new Listing();
			var clicks = new System.Collections.Generic.List<SortableListingButtonEventArgs>();
			listing.ItemButtonClick += (s, e) => clicks.Add((SortableListingButtonEventArgs)e);

			// Both clicks are on row 1, which is A. The rightmost slot reports ButtonIndex 1 and
			// the next slot reports 2.
			listing.ClickButton(1, 0);
			listing.ClickButton(1, 1);

			Assert.Equal(new[] { 1, 2 }, clicks.Select(c => c.ButtonIndex));
			Assert.All(clicks, c => Assert.Same(listing.Items[1], c.Item));
		}

		[Fact]
		public void ItemsClearInsideABatch_LeavesAnEmptyList()
		{
			var listing = new Listing();

			// Clearing between BatchStart and BatchStop must leave both Items and ItemCount at
			// zero.
			listing.BatchStart();
			listing.ItemsClear();
			listing.BatchStop();

			Assert.Empty(listing.Items);
			Assert.Equal(0, listing.ItemCount());
		}
	}
}
