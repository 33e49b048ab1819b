/*
 * Tests TransformedWorkview.Transform on a definition and a 3×3 job written by hand. One header
 * column and one header row are added in front of the data, giving a 4×4 grid addressed as
 * Cells[column, row].
 */
using Elrobex.API.Data.Workview;
using Elrobex.API.Responses.Workview;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elrobex.API.Tests
{
	public class TransformedWorkviewTests
	{
		[Fact]
		public void LaysOutHeadersSpacerAndRowFormula()
		{
			var definition = JObject.Parse("{positioning:{titles:[],hidden:[],rows:[{id:'acc',type:'dimension'}],columns:[{id:'mon',type:'dimension'}]}}").ToObject<Definition>();
			var job = JObject.Parse(@"{status:'finished',columns:3,rows:3,workview:{cubeName:'PnL',dimensions:['acc','mon'],
				columns:[{id:'mon',type:'dimension',members:[{name:'Jan'},{spacer:1},{name:'Feb'}]}],
				rows:[{id:'acc',type:'dimension',members:[{name:'Revenue'},{name:'Cost'},{name:'Margin',formula:'relative.variance'}]}],
				cells:{c0r0:{value:{type:'number',number:10},elements:['Revenue','Jan']},c2r1:{value:{type:'number',number:4},elements:['Cost','Feb']}}}}").ToObject<ExecuteJob>();

			// Job cell cXrY lands at Cells[X+1, Y+1], so c2r1 (Cost, Feb) lands at Cells[3,2].
			// Grid column 2 is the spacer, so its cells have neither a value nor elements. The
			// formula row's cells carry RowFormula and have empty, non-null elements.
			var grid = TransformedWorkview.Transform(definition, job);

			Assert.Equal(new[] { 4, 4, 0, 0, 1, 1 }, new[] { grid.ColumnCount, grid.RowCount, grid.RowsBeforeHeader, grid.ColumnsBeforeHeader, grid.RowHeaderCount, grid.ColumnHeaderCount });
			Assert.Null(grid.Cells[0, 0]);
			Assert.Equal("Jan", grid.Cells[1, 0].HeaderData.Name);
			Assert.Equal(1, grid.Cells[2, 0].HeaderData.Spacer);
			Assert.Equal("Margin", grid.Cells[0, 3].HeaderData.Name);
			Assert.Equal(10, grid.Cells[1, 1].CellData.Value.Number);
			Assert.Equal(new[] { "Cost", "Feb" }, grid.Cells[3, 2].CellData.Elements);
			Assert.Null(grid.Cells[1, 2].CellData.Value);
			Assert.Null(grid.Cells[2, 1].CellData.Value);
			Assert.Null(grid.Cells[2, 1].CellData.Elements);
			Assert.Equal("relative.variance", grid.Cells[1, 3].RowFormula);
			Assert.Null(grid.Cells[1, 3].CellData.Value);
			Assert.Empty(grid.Cells[1, 3].CellData.Elements);
			Assert.Null(grid.Cells[1, 3].ColumnFormula);
			Assert.Null(grid.Cells[2, 3].CellData.Elements);
		}
	}
}
