/*
 * JSON shapes for workview responses, mapped to and from JSON by Newtonsoft.Json through their
 * JsonProperty names. Definition describes a workview's titles, the placement of dimensions among
 * titles, rows, columns and hidden, and each dimension's set instructions. ExecuteReturn carries
 * the computed grid. Its header lines on rows and columns list a member per data row or column,
 * and its cells are looked up by a "c{column}r{row}" key, each with elements ordered like the
 * result's dimension ids.
 */
using System.Collections.Generic;
using Elrobex.API.Utility;
using Newtonsoft.Json;

namespace Elrobex.API.Responses.Workview
{
	/// <summary>The result of workview.get; also sent back with workview.execute and kept in the live-workview sheet.</summary>
	public class Definition : ElrobexTaskResponse
	{
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("cubeid")] public string CubeID { get; set; }
		/// <summary>
		/// Uses the OrderedDictionary from Utility, so titles keep the order they had in the JSON
		/// object when the definition is serialized again.
		/// </summary>
		[JsonProperty("titles")] public OrderedDictionary<string, Title> Titles { get; set; }
		[JsonProperty("positioning")] public Positioning Positioning { get; set; }
		/// <summary>
		/// Unlike Titles, this is a plain Dictionary, so no key order is promised when it is
		/// written back.
		/// </summary>
		[JsonProperty("dimensions")] public Dictionary<string, Dimension> Dimensions { get; set; }
	}

	public class Title
	{
		[JsonProperty("dimension")] public string Dimension { get; set; }
		[JsonProperty("elements")] public List<TitleData> Elements { get; set; }
		[JsonProperty("default")] public TitleData Default { get; set; }
	}

	public class TitleData
	{
		[JsonProperty("name")] public string Name { get; set; }
	}

	public class Positioning
	{
		[JsonProperty("titles")] public PositioningData[] Titles { get; set; }
		[JsonProperty("rows")] public PositioningData[] Rows { get; set; }
		[JsonProperty("columns")] public PositioningData[] Columns { get; set; }
		[JsonProperty("hidden")] public PositioningData[] Hidden { get; set; }
	}

	public class PositioningData
	{
		[JsonProperty("id")] public string ID { get; set; }
		[JsonProperty("type")] public string Type { get; set; }
		[JsonProperty("element")] public string Element { get; set; }
	}

	public class Dimension
	{
		[JsonProperty("positioning")] public string Positioning { get; set; }
		[JsonProperty("set")] public DimensionSet[] Set { get; set; }
	}

	public class DimensionSet
	{
		[JsonProperty("instructions")] public SetInstruction[] Instructions { get; set; }
	}

	public class SetInstruction
	{
		[JsonProperty("action")] public string Action { get; set; }
		[JsonProperty("set")] public SetData[] Set { get; set; }

		/// <summary>
		/// Makes a deep copy through a JSON round trip, so the copy shares no Set array with the
		/// original. Only JsonProperty-mapped members are carried over, and here that is every
		/// member.
		/// </summary>
		public SetInstruction Clone() => JsonConvert.DeserializeObject<SetInstruction>(JsonConvert.SerializeObject(this));
	}

	public class SetData
	{
		[JsonProperty("hierarchy")] public string Hierarchy { get; set; }
		[JsonProperty("name")] public string Name { get; set; }
	}

	public class ExecuteReturn : ElrobexTaskResponse
	{
		[JsonProperty("job")] public ExecuteJob Job { get; set; }
	}

	public class ExecuteJob
	{
		[JsonProperty("status")] public string Status { get; set; }
		/// <summary>Data columns and rows, spacer and formula lines included.</summary>
		[JsonProperty("columns")] public int Columns { get; set; }
		[JsonProperty("rows")] public int Rows { get; set; }
		[JsonProperty("processed")] public int Processed { get; set; }
		[JsonProperty("workview")] public WorkviewResult Workview { get; set; }
	}

	public class WorkviewResult
	{
		[JsonProperty("cubeName")] public string CubeName { get; set; }
		/// <summary>The cube's dimension ids, in the order of a cell's elements.</summary>
		[JsonProperty("dimensions")] public List<string> Dimensions { get; set; }
		[JsonProperty("references")] public Dictionary<string, List<string>> References { get; set; }
		[JsonProperty("columns")] public List<HeaderLine> Columns { get; set; }
		[JsonProperty("rows")] public List<HeaderLine> Rows { get; set; }
		/// <summary>Keyed "c{column}r{row}" over data columns and rows.</summary>
		[JsonProperty("cells")] public Dictionary<string, CellData> Cells { get; set; }
	}

	/// <summary>One positioning entry on rows or columns, with a member per data row or column.</summary>
	public class HeaderLine
	{
		[JsonProperty("id")] public string ID { get; set; }
		[JsonProperty("type")] public string Type { get; set; }
		[JsonProperty("members")] public List<HeaderData> Members { get; set; }
	}

	public class HeaderData
	{
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("principal")] public string Principal { get; set; }
		[JsonProperty("level")] public int Level { get; set; }
		[JsonProperty("labeled")] public bool Labeled { get; set; }
		[JsonProperty("spacer")] public int Spacer { get; set; }
		/// <summary>
		/// The JSON key is "style", although the property is named StyleHeading.
		/// </summary>
		[JsonProperty("style")] public string StyleHeading { get; set; }
		[JsonProperty("formula")] public string Formula { get; set; }
	}

	public class CellData
	{
		/// <summary>
		/// Value arrives as an object with type, number, string and cube fields, not as a bare JSON
		/// value. A field missing from the JSON leaves Number at 0 and the strings null.
		/// </summary>
		[JsonProperty("value")] public CellValue Value { get; set; }
		[JsonProperty("format")] public string Format { get; set; }
		[JsonProperty("styles")] public string Styles { get; set; }
		/// <summary>
		/// Lines up by position with WorkviewResult.Dimensions: Elements[i] is this cell's element
		/// in dimension Dimensions[i].
		/// </summary>
		[JsonProperty("elements")] public List<string> Elements { get; set; }
	}

	public class CellValue
	{
		[JsonProperty("type")] public string Type { get; set; }
		[JsonProperty("number")] public double Number { get; set; }
		[JsonProperty("string")] public string String { get; set; }
		[JsonProperty("cube")] public string Cube { get; set; }
	}
}
