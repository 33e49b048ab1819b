// Stand-in for the ELROBEX planning server, written for this project (not the real server).
// Model.cs: views over the in-memory model (Server.Data, loaded from model.json): dimensions and their
// hierarchy trees, cube cells with consolidation by summing leaves, and set instruction evaluation.
// The views are built from the JObject on every request, so a change to Data is seen at once.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ElrobexServer
{
	/// <summary>A task that cannot be done: it is answered with "result":"0" and this message.</summary>
	internal sealed class TaskFailed : Exception
	{
		public TaskFailed(string message) : base(message) { }
	}

	/// <summary>One occurrence of an element in a hierarchy tree.</summary>
	internal sealed class Node
	{
		public string Name;
		public string Type; // "n" number, "s" string, "c" consolidation
		public int Level;
		public Hierarchy Hierarchy;
		public readonly List<Node> Children = new List<Node>();

		/// <summary>The name cells and members use: "Hierarchy»Element" outside the default hierarchy.</summary>
		public string FullName => Hierarchy.IsDefault ? Name : Hierarchy.Name + "»" + Name;

		public IEnumerable<Node> Leaves() => Children.Count == 0 ? new[] { this } : Children.SelectMany(c => c.Leaves());

		public IEnumerable<Node> Descendants() => Children.SelectMany(c => new[] { c }.Concat(c.Descendants()));
	}

	internal sealed class Hierarchy
	{
		public string ID, Name;
		public bool IsDefault;
		public readonly List<Node> Roots = new List<Node>();
		public readonly List<Node> All = new List<Node>(); // depth-first

		public Hierarchy(JObject json, bool isDefault)
		{
			ID = (string)json["id"];
			Name = (string)json["name"] ?? ID;
			IsDefault = isDefault;
			foreach (var token in (json["elements"] as JArray) ?? new JArray()) Roots.Add(Build(token, 0));
		}

		Node Build(JToken token, int level)
		{
			var node = new Node { Hierarchy = this, Level = level };
			All.Add(node);
			if (token.Type == JTokenType.String)
			{
				node.Name = (string)token;
				node.Type = "n";
				return node;
			}
			node.Name = (string)token["name"];
			foreach (var child in (token["children"] as JArray) ?? new JArray()) node.Children.Add(Build(child, level + 1));
			node.Type = node.Children.Count > 0 ? "c" : ((string)token["type"] ?? "n");
			return node;
		}

		public Node Find(string name) => All.FirstOrDefault(n => Names.Same(n.Name, name));

		public List<Node> ParentsOf(string name) => All.Where(n => n.Children.Any(c => Names.Same(c.Name, name))).ToList();
	}

	internal sealed class Dimension
	{
		public readonly JObject Json;
		public readonly List<Hierarchy> Hierarchies = new List<Hierarchy>();

		public Dimension(JObject json)
		{
			Json = json;
			foreach (JObject h in (json["hierarchies"] as JArray) ?? new JArray()) Hierarchies.Add(new Hierarchy(h, Hierarchies.Count == 0));
		}

		public string ID => (string)Json["id"];
		public string Name => (string)Json["name"];
		public Hierarchy Default => Hierarchies[0];

		/// <summary>A hierarchy by id or name; null or empty is the default one.</summary>
		public Hierarchy FindHierarchy(string idOrName)
		{
			if (string.IsNullOrEmpty(idOrName)) return Default;
			return Hierarchies.FirstOrDefault(h => Names.Same(h.ID, idOrName) || Names.Same(h.Name, idOrName));
		}

		public Hierarchy HierarchyOrFail(string idOrName) => FindHierarchy(idOrName) ?? throw new TaskFailed("Hierarchy not found.");

		/// <summary>
		/// An element given as "Element" or "Hierarchy»Element" (» may come as &amp;raquo). A named hierarchy is
		/// searched alone; otherwise the default one first, then the others. Null when not found.
		/// </summary>
		public Node Resolve(string element, string hierarchy = null)
		{
			if (element == null) return null;
			element = Names.Unescape(element);
			int split = element.IndexOf('»');
			if (split >= 0)
			{
				hierarchy = element.Substring(0, split);
				element = element.Substring(split + 1);
			}
			if (!string.IsNullOrEmpty(hierarchy)) return FindHierarchy(hierarchy)?.Find(element);
			return Hierarchies.Select(h => h.Find(element)).FirstOrDefault(n => n != null);
		}

		public Node ResolveOrFail(string element, string hierarchy = null) => Resolve(element, hierarchy) ?? throw new TaskFailed("Element not found.");

		public JObject FindAlias(string idOrName) =>
			((Json["aliases"] as JArray) ?? new JArray()).OfType<JObject>()
				.FirstOrDefault(a => Names.Same((string)a["id"], idOrName) || Names.Same((string)a["name"], idOrName));

		public static string AliasValue(JObject alias, Node node) => (string)Names.At(alias, "values", node.Name) ?? node.Name;
	}

	internal sealed class CellValue
	{
		public string Type; // "number", "string" or "consolidation"
		public double Number;
		public string String;

		public void WriteTo(JObject target)
		{
			if (Type == "string") target["string"] = String;
			else target["number"] = Number;
		}

		public JToken Token => Type == "string" ? (JToken)String : Number;
	}

	/// <summary>A model of Data["models"] and the lookups the tasks share.</summary>
	internal sealed class Model
	{
		public readonly JObject Json;

		public Model(JObject json) { Json = json; }

		public string ID => (string)Json["id"];

		public static Model Find(JObject data, string idOrName)
		{
			var json = Names.FindIn(data["models"], idOrName);
			return json == null ? null : new Model(json);
		}

		public Dimension FindDimension(string idOrName)
		{
			var json = Names.FindIn(Json["dimensions"], idOrName);
			return json == null ? null : new Dimension(json);
		}

		public Dimension DimensionOrFail(string idOrName) => FindDimension(idOrName) ?? throw new TaskFailed("Dimension not found.");

		public JObject CubeOrFail(string idOrName) => Names.FindIn(Json["cubes"], idOrName) ?? throw new TaskFailed("Cube not found.");

		public JObject WorkviewOrFail(string id) => Names.FindIn(Json["workviews"], id) ?? throw new TaskFailed("Workview not found.");

		public JArray Variables => (JArray)(Json["variables"] ?? (Json["variables"] = new JArray()));

		public List<Dimension> CubeDimensions(JObject cube) =>
			((JArray)cube["dimensions"]).Select(d => DimensionOrFail((string)d["id"])).ToList();

		/// <summary>The cube's coordinates for element names given in cube dimension order.</summary>
		public List<Node> Coordinates(JObject cube, IList<string> elements)
		{
			var dimensions = CubeDimensions(cube);
			if (elements == null || elements.Count != dimensions.Count) throw new TaskFailed($"The cube has {dimensions.Count} dimensions.");
			return dimensions.Select((d, i) => d.ResolveOrFail(elements[i])).ToList();
		}

		public static string Key(IEnumerable<Node> leaves) => string.Join("|", leaves.Select(n => n.Name));

		static JObject Cells(JObject cube) => (JObject)(cube["cells"] ?? (cube["cells"] = new JObject()));

		/// <summary>A cell: stored for leaves, the sum of the leaves' numbers for consolidations.</summary>
		public CellValue Read(JObject cube, IList<Node> coordinates)
		{
			var cells = Cells(cube);
			bool isString = coordinates.Any(n => n.Type == "s");
			bool consolidated = coordinates.Any(n => n.Children.Count > 0);
			if (!consolidated)
			{
				var stored = cells[Key(coordinates)];
				if (isString || stored?.Type == JTokenType.String) return new CellValue { Type = "string", String = (string)stored ?? "" };
				return new CellValue { Type = "number", Number = stored == null ? 0 : (double)stored };
			}
			if (isString) return new CellValue { Type = "string", String = "" };
			double sum = 0;
			foreach (var combination in Combinations(coordinates.Select(n => n.Leaves().ToList()).ToList()))
			{
				var stored = cells[Key(combination)];
				if (stored != null && (stored.Type == JTokenType.Integer || stored.Type == JTokenType.Float)) sum += (double)stored;
			}
			return new CellValue { Type = "consolidation", Number = sum };
		}

		/// <summary>Stores a value into a leaf cell; an empty value clears it. Returns an error message or null.</summary>
		public string Write(JObject cube, IList<Node> coordinates, JToken value)
		{
			if (coordinates.Any(n => n.Children.Count > 0)) return "Cannot write to a consolidated cell.";
			var cells = Cells(cube);
			string key = Key(coordinates);
			string text = value == null || value.Type == JTokenType.Null ? "" : (string)value;
			if (text == "") cells.Remove(key);
			else if (coordinates.Any(n => n.Type == "s")) cells[key] = text;
			else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) cells[key] = number;
			else return "Value is not a number.";
			return null;
		}

		public static IEnumerable<List<T>> Combinations<T>(List<List<T>> lists, int index = 0)
		{
			if (index == lists.Count)
			{
				yield return new List<T>();
				yield break;
			}
			foreach (var item in lists[index])
				foreach (var rest in Combinations(lists, index + 1))
				{
					rest.Insert(0, item);
					yield return rest;
				}
		}
	}

	/// <summary>One line of an evaluated set: an element, or a spacer or formula line.</summary>
	internal sealed class SetItem
	{
		public Node Node;
		public int Level;
		public bool Spacer;
		public string Formula;
	}

	internal static class Sets
	{
		/// <summary>
		/// Evaluates set instructions. With no instructions: every element of the default hierarchy, depth-first.
		/// set, spacer and formula:{name} always; for a workview only those (PROTOCOL.md), otherwise also expand,
		/// expand-all, drill-down (no change), remove (its own set, or else the next set), reset-indents and
		/// remove-all-consolidations. Other instructions are ignored.
		/// </summary>
		public static List<SetItem> Evaluate(Dimension dimension, JArray instructions, bool workview)
		{
			if (instructions == null || instructions.Count == 0)
				return dimension.Default.All.Select(n => new SetItem { Node = n, Level = n.Level }).ToList();

			var items = new List<SetItem>();
			bool removeNext = false;
			foreach (JObject instruction in instructions)
			{
				string action = (string)instruction["action"] ?? "";
				var named = ((instruction["set"] as JArray) ?? new JArray())
					.Select(s => dimension.ResolveOrFail((string)s["name"], (string)s["hierarchy"])).ToList();

				if (action == "set")
				{
					if (removeNext) items.RemoveAll(i => named.Any(n => Same(n, i.Node)));
					else items = named.Select(n => new SetItem { Node = n }).ToList();
					removeNext = false;
				}
				else if (action == "spacer") items.Add(new SetItem { Spacer = true });
				else if (action.StartsWith("formula:")) items.Add(new SetItem { Formula = Uri.UnescapeDataString(action.Substring(8)) });
				else if (workview) continue;
				else if (action == "expand" || action == "expand-all")
				{
					var expanded = new List<SetItem>();
					foreach (var item in items)
					{
						expanded.Add(item);
						if (item.Node == null) continue;
						var added = action == "expand" ? item.Node.Children : item.Node.Descendants();
						expanded.AddRange(added.Select(n => new SetItem { Node = n, Level = item.Level + n.Level - item.Node.Level }));
					}
					items = expanded;
				}
				else if (action == "remove")
				{
					if (named.Count > 0) items.RemoveAll(i => named.Any(n => Same(n, i.Node)));
					else removeNext = true;
				}
				else if (action == "reset-indents") items.ForEach(i => i.Level = 0);
				else if (action == "remove-all-consolidations") items.RemoveAll(i => i.Node != null && i.Node.Children.Count > 0);
			}
			return items;
		}

		static bool Same(Node a, Node b) => b != null && a.Hierarchy == b.Hierarchy && Names.Same(a.Name, b.Name);
	}

	internal static class Names
	{
		public static bool Same(string a, string b) => a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

		/// <summary>Cube and dimension tasks send » as &amp;raquo.</summary>
		public static string Unescape(string s) => s?.Replace("&raquo;", "»").Replace("&raquo", "»");

		/// <summary>The object of an array whose id or name matches.</summary>
		public static JObject FindIn(JToken array, string idOrName) =>
			string.IsNullOrEmpty(idOrName) ? null : ((array as JArray) ?? new JArray()).OfType<JObject>()
				.FirstOrDefault(o => Same((string)o["id"], idOrName) || Same((string)o["name"], idOrName));

		/// <summary>The token at a path of object keys, or null where one is missing or not an object.</summary>
		public static JToken At(JToken token, params string[] path)
		{
			foreach (string key in path) token = (token as JObject)?[key];
			return token;
		}

		public static List<string> SplitElements(string pipeJoined) =>
			(pipeJoined ?? "").Split('|').Select(Unescape).ToList();
	}
}
