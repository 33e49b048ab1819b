/*
 * Json.NET shapes for cube updates, model variables and model metadata, each property bound to the
 * lowercase key in its attribute.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrobex.API.Data
{
	public class CubeUpdateDefinition
	{
		/// <summary>
		/// One entry per cell to write, sent as the definition of a cube.update task.
		/// </summary>
		[JsonProperty("updates")] public List<CubeUpdateData> Updates { get; set; }
	}

	public class CubeUpdateData
	{
		/// <summary>
		/// Elements locate one cell; the value to write is always a string.
		/// </summary>
		[JsonProperty("elements")] public List<string> Elements { get; set; }
		[JsonProperty("value")] public string Value { get; set; }
	}

	public class Variable
	{
		[JsonProperty("key")] public string Key { get; set; }
		[JsonProperty("value")] public string Value { get; set; }
		[JsonProperty("omitted")] public bool Omitted { get; set; }
	}
}

namespace Elrobex.API.Data.Model
{
	public class Model
	{
		[JsonProperty("id")] public string ID { get; set; }
		[JsonProperty("name")] public string Name { get; set; }
		/// <summary>
		/// Arrays stay null when the reply lacks the key.
		/// </summary>
		[JsonProperty("dimensions")] public Dimension[] Dimensions { get; set; }
		[JsonProperty("styles")] public Style[] Styles { get; set; }
		[JsonProperty("variables")] public Variable[] Variables { get; set; }
	}

	public class Dimension
	{
		[JsonProperty("id")] public string ID { get; set; }
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("type")] public string Type { get; set; }
		/// <summary>
		/// Hierarchies and aliases share the NamedItem id/name shape.
		/// </summary>
		[JsonProperty("hierarchies")] public NamedItem[] Hierarchies { get; set; }
		[JsonProperty("aliases")] public NamedItem[] Aliases { get; set; }
	}

	public class NamedItem
	{
		[JsonProperty("id")] public string ID { get; set; }
		[JsonProperty("name")] public string Name { get; set; }
	}

	public class Style
	{
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("css")] public string CSS { get; set; }
	}
}
