using System.Collections.Generic;
using System.Linq;
using Elrobex.API.Responses.Workview;

namespace Elrobex.API.Data.Workview
{
	/// <summary>
	/// An executed workview laid out as the sheet shows it, Cells[column, row]:
	/// the column lines are rows [RowsBeforeHeader, +ColumnHeaderCount) over the data columns,
	/// the row lines are columns [ColumnsBeforeHeader, +RowHeaderCount) beside the data rows, one per positioning entry, in order;
	/// the corner between them is null, the rest are data cells. Nothing comes before the headers, so both "before" counts are 0.
	/// A data cell of a spacer line has no value and no elements; one of a formula line has no value, an empty element list
	/// and the line's formula in ColumnFormula or RowFormula; any other takes the job's cell "c{i}r{j}" (no value when missing).
	/// </summary>
	public class TransformedWorkview
	{
		public Definition Definition { get; private set; }
		public TransformedCell[,] Cells { get; private set; }
		public int RowCount { get; private set; }
		public int ColumnCount { get; private set; }
		public int RowsBeforeHeader { get; private set; }
		public int ColumnsBeforeHeader { get; private set; }
		public int RowHeaderCount { get; private set; }
		public int ColumnHeaderCount { get; private set; }

		public static TransformedWorkview Transform(Definition definition, ExecuteJob job)
		{
			var workview = job.Workview;
			var grid = new TransformedWorkview()
			{
				Definition = definition,
				ColumnHeaderCount = definition.Positioning.Columns?.Length ?? 0,
				RowHeaderCount = definition.Positioning.Rows?.Length ?? 0
			};
			int left = grid.ColumnsBeforeHeader + grid.RowHeaderCount, top = grid.RowsBeforeHeader + grid.ColumnHeaderCount;
			grid.ColumnCount = left + job.Columns;
			grid.RowCount = top + job.Rows;
			grid.Cells = new TransformedCell[grid.ColumnCount, grid.RowCount];

			for (int i = 0; i < job.Columns; i++)
			{
				var column = Members(workview.Columns, grid.ColumnHeaderCount, i);
				for (int d = 0; d < column.Count; d++) grid.Cells[left + i, grid.RowsBeforeHeader + d] = new TransformedCell() { HeaderData = column[d] };

				for (int j = 0; j < job.Rows; j++)
				{
					var row = Members(workview.Rows, grid.RowHeaderCount, j);
					if (i == 0)
					{
						for (int d = 0; d < row.Count; d++) grid.Cells[grid.ColumnsBeforeHeader + d, top + j] = new TransformedCell() { HeaderData = row[d] };
					}

					var cell = new TransformedCell() { ColumnFormula = Formula(column), RowFormula = Formula(row) };
					if (column.Concat(row).Any(m => m.Spacer == 1)) cell.CellData = new CellData();
					else if (cell.ColumnFormula != null || cell.RowFormula != null) cell.CellData = new CellData() { Elements = new List<string>() };
					else cell.CellData = workview.Cells.TryGetValue($"c{i}r{j}", out var data) ? data : new CellData();
					grid.Cells[left + i, top + j] = cell;
				}
			}
			return grid;
		}

		static List<HeaderData> Members(List<HeaderLine> lines, int count, int index)
		{
			return Enumerable.Range(0, count).Select(d => lines[d].Members[index]).ToList();
		}

		static string Formula(List<HeaderData> members)
		{
			return members.Select(m => m.Formula).FirstOrDefault(f => f != null);
		}
	}

	/// <summary>A header cell (HeaderData) or a data cell (CellData).</summary>
	public class TransformedCell
	{
		public HeaderData HeaderData { get; set; }
		public CellData CellData { get; set; }
		public string ColumnFormula { get; set; }
		public string RowFormula { get; set; }
	}
}
