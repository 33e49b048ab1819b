// Stand-in for the ELROBEX planning server, written for this project (not the real server).
// Tasks.cs: the answers to the tasks of lib/Elrobex.API/PROTOCOL.md, read from and written to Server.Data,
// and the jobs (workview execution, cell audit), which finish at once.

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElrobexServer
{
	public sealed partial class Server
	{
		const int AuditPageSize = 2;
		const int LargeVariable = 200;

		JObject Run(string name, JObject task)
		{
			try
			{
				switch (name)
				{
					case "home.directory": return Ok(new JObject { ["activities"] = Data["activities"].DeepClone(), ["models"] = ModelList() });
					case "model.list": return Ok(new JObject { ["models"] = ModelList() });
					case "functions.list.set": return Ok(new JObject { ["content"] = Data["functions"]["set"].ToString(Formatting.None) });
					case "functions.list.formula": return Ok(new JObject { ["content"] = Data["functions"]["formula"].DeepClone() });
					case "model.variable.list": return VariableList(task);
					case "model.variable.set": return VariableSet(task);
					case "model.variable.delete": return VariableDelete(task);
					case "variable.get": return Ok(new JObject { ["value"] = VariableOrFail(ModelOf(task), (string)task["variable"])["value"] });
					case "cube.value": return CubeValue(task);
					case "cube.update": return CubeUpdate(task);
					case "dimension.hierarchy.child.count": return Ok(new JObject { ["value"] = Related(task, true).Count });
					case "dimension.hierarchy.parent.count": return Ok(new JObject { ["value"] = Related(task, false).Count });
					case "dimension.hierarchy.child.get": return Ok(new JObject { ["value"] = Nth(Related(task, true), (int?)task["index"] ?? 0) });
					case "dimension.hierarchy.parent.get": return Ok(new JObject { ["value"] = Nth(Related(task, false), (int?)task["index"] ?? 0) });
					case "dimension.alias.get": return AliasGet(task);
					case "dimension.hierarchy.get": return HierarchyGet(task);
					case "dimension.hierarchy.search": return HierarchySearch(task);
					case "dimension.set.evaluate": return SetEvaluate(task);
					case "workview.get": return WorkviewGet(task);
					case "workview.metadata": return WorkviewMetadata(task);
					case "workview.execute": return WorkviewExecute(task);
					case "cube.cell.audit": return CellAudit(task);
					case "workview.execute.return":
					case "cube.cell.audit.return": return JobReturn(task);
					case "cube.value.trace": return ValueTrace(task);
					case "cube.formula.get": return Ok(new JObject { ["formula"] = CubeOf(task)["formulas"]?.DeepClone() ?? new JArray() });
					default: return new JObject { ["result"] = "0", ["error"] = "Unknown task: " + name };
				}
			}
			catch (Exception ex) // TaskFailed, or a task whose fields have unexpected types
			{
				return Fail(ex.Message);
			}
		}

		#region Model lookups

		/// <summary>The task's model: "id", else the model of the application in "activityid", else the only model.</summary>
		Model ModelOf(JObject task)
		{
			string id = (string)task["id"];
			if (!string.IsNullOrEmpty(id)) return Model.Find(Data, id) ?? throw new TaskFailed("Model not found.");
			string activityId = (string)task["activityid"];
			if (!string.IsNullOrEmpty(activityId))
			{
				var activity = Names.FindIn(Data["activities"], activityId) ?? throw new TaskFailed("Application not found.");
				return Model.Find(Data, (string)activity["modelid"]) ?? throw new TaskFailed("Model not found.");
			}
			var models = (JArray)Data["models"];
			if (models.Count == 1) return new Model((JObject)models[0]);
			throw new TaskFailed("Model not found.");
		}

		JObject CubeOf(JObject task) => ModelOf(task).CubeOrFail((string)task["cubeid"]);

		JArray ModelList() => new JArray(((JArray)Data["models"]).Select(m => new JObject
		{
			["id"] = m["id"],
			["name"] = m["name"],
			["dimensions"] = new JArray(m["dimensions"].Select(d => new JObject
			{
				["id"] = d["id"],
				["name"] = d["name"],
				["type"] = d["type"],
				["hierarchies"] = IdsAndNames(d["hierarchies"]),
				["aliases"] = IdsAndNames(d["aliases"])
			})),
			["cubes"] = new JArray(m["cubes"].Select(c => new JObject { ["id"] = c["id"], ["name"] = c["name"], ["dimensions"] = c["dimensions"].DeepClone() })),
			["workviews"] = new JArray(m["workviews"].Select(w => new JObject { ["id"] = w["id"], ["name"] = w["name"], ["cube"] = w["cube"] })),
			["styles"] = m["styles"]?.DeepClone() ?? new JArray(),
			["variables"] = new JArray(((JArray)m["variables"] ?? new JArray()).Select(v => new JObject { ["key"] = v["key"], ["value"] = v["value"] }))
		}));

		#endregion
		#region Variables

		static JObject FindVariable(Model model, string name) =>
			model.Variables.OfType<JObject>().FirstOrDefault(v => Names.Same((string)v["key"], name));

		static JObject VariableOrFail(Model model, string name) => FindVariable(model, name) ?? throw new TaskFailed("Variable not found.");

		JObject VariableList(JObject task)
		{
			bool omitLarge = (bool?)task["omitlarge"] ?? false;
			var variables = ModelOf(task).Variables.Select(v =>
			{
				string value = (string)v["value"] ?? "";
				bool omitted = omitLarge && value.Length >= LargeVariable;
				return new JObject { ["key"] = v["key"], ["value"] = omitted ? "" : value, ["omitted"] = omitted };
			});
			return Ok(new JObject { ["variables"] = new JArray(variables) });
		}

		JObject VariableSet(JObject task)
		{
			var model = ModelOf(task);
			string name = (string)task["name"];
			if (string.IsNullOrEmpty(name)) throw new TaskFailed("A variable needs a name.");
			var variable = FindVariable(model, name);
			if (variable == null) model.Variables.Add(variable = new JObject { ["key"] = name });
			variable["value"] = (string)task["value"] ?? "";
			return Ok();
		}

		JObject VariableDelete(JObject task)
		{
			var model = ModelOf(task);
			VariableOrFail(model, (string)task["name"]).Remove();
			return Ok();
		}

		#endregion
		#region Cubes

		JObject CubeValue(JObject task)
		{
			var model = ModelOf(task);
			var cube = model.CubeOrFail((string)task["cubeid"]);
			var result = Ok();
			model.Read(cube, model.Coordinates(cube, Names.SplitElements((string)task["elements"]))).WriteTo(result);
			return result;
		}

		JObject CubeUpdate(JObject task)
		{
			var model = ModelOf(task);
			var cube = model.CubeOrFail((string)task["cubeid"]);
			var errors = new JObject();
			var updates = (Names.At(task, "definition", "updates") as JArray) ?? new JArray();
			for (int i = 0; i < updates.Count; i++)
			{
				string error;
				try
				{
					var elements = ((updates[i]["elements"] as JArray) ?? new JArray()).Select(e => Names.Unescape((string)e)).ToList();
					var coordinates = model.Coordinates(cube, elements);
					error = model.Write(cube, coordinates, updates[i]["value"]);
					if (error == null) AddAudit(cube, coordinates, updates[i]["value"]);
				}
				catch (TaskFailed failed)
				{
					error = failed.Message;
				}
				if (error != null) errors[i.ToString()] = error;
			}
			return Ok(new JObject { ["update_errors"] = errors });
		}

		void AddAudit(JObject cube, List<Node> coordinates, JToken value)
		{
			var audit = (JObject)(cube["audit"] ?? (cube["audit"] = new JObject()));
			string key = Model.Key(coordinates);
			var records = (JArray)(audit[key] ?? (audit[key] = new JArray()));
			records.Insert(0, new JObject
			{
				["timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
				["user"] = Data["user"]["name"],
				["value"] = value == null || value.Type == JTokenType.Null ? "" : (string)value
			});
		}

		/// <summary>A cell audit job: one page of the cell's records, newest first; fileinfo {offset} pages on.</summary>
		JObject CellAudit(JObject task)
		{
			var model = ModelOf(task);
			var cube = model.CubeOrFail((string)task["cubeid"]);
			var elements = ((task["elements"] as JArray) ?? new JArray()).Select(e => Names.Unescape((string)e)).ToList();
			var coordinates = model.Coordinates(cube, elements);
			var records = (Names.At(cube, "audit", Model.Key(coordinates)) as JArray) ?? new JArray();
			int offset = (int?)Names.At(task, "fileinfo", "offset") ?? 0;
			int next = Math.Min(offset + AuditPageSize, records.Count);
			var audit = new JObject
			{
				["records"] = new JArray(records.Skip(offset).Take(AuditPageSize).Select(r => r.DeepClone())),
				["hasMore"] = next < records.Count,
				["byteReadLimit"] = false,
				["fileInfo"] = new JObject { ["offset"] = next }
			};
			return Ok(new JObject { ["jobid"] = NewJob(new JObject { ["status"] = "finished", ["audit"] = audit }) });
		}

		/// <summary>The cell's value, the cube's trace entries for it, and the leaves of a consolidation, with results from the cube.</summary>
		JObject ValueTrace(JObject task)
		{
			var model = ModelOf(task);
			var cube = model.CubeOrFail((string)task["cubeid"]);
			var coordinates = model.Coordinates(cube, Names.SplitElements((string)task["elements"]));
			var value = model.Read(cube, coordinates);
			string location = string.Join("|", coordinates.Select(n => n.FullName));

			var trace = new JArray { new JObject { ["event"] = "Value", ["location"] = location, ["result"] = value.Token, ["cubeName"] = cube["name"] } };
			if (Names.At(cube, "traces", Model.Key(coordinates)) is JArray entries)
				foreach (var entry in entries) trace.Add(entry.DeepClone());
			if (value.Type == "consolidation")
			{
				var leaves = coordinates.Select(n => n.Leaves().ToList()).ToList();
				foreach (var combination in Model.Combinations(leaves).Where(c => Names.At(cube, "cells", Model.Key(c)) != null))
					trace.Add(new JObject { ["event"] = "Value", ["location"] = Model.Key(combination), ["cubeName"] = cube["name"] });
			}
			FillResults(model, cube, trace);

			var result = Ok(new JObject { ["trace"] = trace });
			value.WriteTo(result);
			return result;
		}

		/// <summary>Sets "result" of each trace event that has a location to the cell's current value.</summary>
		void FillResults(Model model, JObject cube, JArray events)
		{
			foreach (JObject e in events)
			{
				string location = (string)e["location"];
				if (location != null && e["result"] == null)
				{
					try
					{
						var source = e["cubeName"] != null ? model.CubeOrFail((string)e["cubeName"]) : cube;
						e["result"] = model.Read(source, model.Coordinates(source, Names.SplitElements(location))).Token;
					}
					catch (TaskFailed) { }
				}
				if (e["subtrace"] is JArray subtrace) FillResults(model, cube, subtrace);
			}
		}

		#endregion
		#region Dimensions

		/// <summary>The children or the parents of the task's element in its hierarchy (null: the default one).</summary>
		List<string> Related(JObject task, bool children)
		{
			var dimension = ModelOf(task).DimensionOrFail((string)task["dimension"]);
			string element = Names.Unescape((string)task["element"]) ?? "";
			string hierarchyName = (string)task["hierarchy"];
			int split = element.IndexOf('»');
			if (split >= 0)
			{
				hierarchyName = element.Substring(0, split);
				element = element.Substring(split + 1);
			}
			var hierarchy = dimension.HierarchyOrFail(hierarchyName);
			var node = hierarchy.Find(element) ?? throw new TaskFailed("Element not found.");
			return children ? node.Children.Select(c => c.Name).ToList() : hierarchy.ParentsOf(node.Name).Select(p => p.Name).ToList();
		}

		static string Nth(List<string> names, int index) => index >= 1 && index <= names.Count ? names[index - 1] : "0";

		JObject AliasGet(JObject task)
		{
			var dimension = ModelOf(task).DimensionOrFail((string)task["dimension"]);
			var alias = dimension.FindAlias((string)task["alias"]) ?? throw new TaskFailed("Alias not found.");
			return Ok(new JObject { ["value"] = Dimension.AliasValue(alias, dimension.ResolveOrFail((string)task["element"])) });
		}

		JObject HierarchyGet(JObject task)
		{
			var dimension = ModelOf(task).DimensionOrFail((string)task["dimensionid"]);
			var hierarchy = dimension.HierarchyOrFail((string)task["hierarchyid"]);
			int left = (int?)task["limit"] is int limit && limit > 0 ? limit : int.MaxValue;
			JArray Tree(IEnumerable<Node> nodes)
			{
				var array = new JArray();
				foreach (var node in nodes)
				{
					if (left-- <= 0) break;
					array.Add(new JObject { ["name"] = node.Name, ["type"] = node.Type, ["children"] = Tree(node.Children) });
				}
				return array;
			}
			return Ok(new JObject { ["root"] = Tree(hierarchy.Roots) });
		}

		JObject HierarchySearch(JObject task)
		{
			var dimension = ModelOf(task).DimensionOrFail((string)task["dimensionid"]);
			var hierarchy = dimension.HierarchyOrFail((string)task["hierarchyid"]);
			string pattern = (string)task["pattern"] ?? "";
			int limit = (int?)task["limit"] is int l && l > 0 ? l : int.MaxValue;
			var found = hierarchy.All.Where(n => n.Name.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0)
				.GroupBy(n => n.Name).Select(g => g.First()).Take(limit);
			return Ok(new JObject
			{
				["elements"] = new JArray(found.Select(n => new JObject
				{
					["name"] = n.Name,
					["type"] = n.Type,
					["childrenCount"] = n.Children.Count,
					["children"] = new JArray()
				}))
			});
		}

		JObject SetEvaluate(JObject task)
		{
			var dimension = ModelOf(task).DimensionOrFail((string)task["dimensionid"]);
			var items = Sets.Evaluate(dimension, task["instructions"] as JArray, false).Where(i => i.Node != null);
			return Ok(new JObject { ["elements"] = new JArray(items.Select(i => new JObject { ["name"] = i.Node.FullName, ["level"] = i.Level })) });
		}

		#endregion
		#region Workviews

		JObject WorkviewGet(JObject task)
		{
			var workview = ModelOf(task).WorkviewOrFail((string)task["workviewid"]);
			return Ok(new JObject
			{
				["name"] = workview["name"],
				["cubeid"] = workview["cube"],
				["titles"] = workview["titles"]?.DeepClone() ?? new JObject(),
				["positioning"] = workview["positioning"]?.DeepClone() ?? new JObject(),
				["dimensions"] = workview["dimensions"]?.DeepClone() ?? new JObject()
			});
		}

		JObject WorkviewMetadata(JObject task)
		{
			var model = ModelOf(task);
			var cube = model.CubeOrFail((string)model.WorkviewOrFail((string)task["workviewid"])["cube"]);
			var dimensions = model.CubeDimensions(cube).Select(d => new JObject
			{
				["id"] = d.ID,
				["name"] = d.Name,
				["elements"] = new JArray(d.Default.All.Select(n => n.Name).Distinct().Select(n => new JObject { ["name"] = n }))
			});
			return Ok(new JObject { ["metadata"] = new JObject { ["dimensions"] = new JArray(dimensions) } });
		}

		/// <summary>Builds the grid of the sent definition (or the stored one) at once; the job is then finished.</summary>
		JObject WorkviewExecute(JObject task)
		{
			var model = ModelOf(task);
			var stored = model.WorkviewOrFail((string)task["workviewid"]);
			var definition = task["definition"] as JObject ?? (JObject)WorkviewGet(task).DeepClone();
			var cube = model.CubeOrFail((string)definition["cubeid"] ?? (string)stored["cube"]);
			var dimensions = model.CubeDimensions(cube);
			var positioning = definition["positioning"] as JObject ?? new JObject();

			var columns = BuildAxis(model, definition, positioning["columns"] as JArray);
			var rows = BuildAxis(model, definition, positioning["rows"] as JArray);

			// Dimensions on neither axis: the title sent with the task, else the positioning's or title's element, else the first root.
			var fixedElements = new Dictionary<string, Node>();
			foreach (var dimension in dimensions.Where(d => !columns.Has(d.ID) && !rows.Has(d.ID)))
			{
				var sent = ((task["titles"] as JArray) ?? new JArray()).FirstOrDefault(t => (string)Names.At(t, "id") == dimension.ID);
				var entry = new[] { "titles", "hidden" }.SelectMany(p => (positioning[p] as JArray) ?? new JArray()).FirstOrDefault(e => (string)Names.At(e, "id") == dimension.ID);
				var title = Names.At(definition, "titles", dimension.ID);
				string element = NonEmpty((string)Names.At(sent, "element"), (string)Names.At(entry, "element"), (string)Names.At(title, "default", "name"), (string)Names.At((Names.At(title, "elements") as JArray)?.FirstOrDefault(), "name"));
				fixedElements[dimension.ID] = element != null ? dimension.ResolveOrFail(element) : dimension.Default.Roots.FirstOrDefault() ?? throw new TaskFailed("Element not found.");
			}

			var cells = new JObject();
			for (int i = 0; i < columns.Tuples.Count; i++)
				for (int j = 0; j < rows.Tuples.Count; j++)
				{
					if (columns.IsLine(i) || rows.IsLine(j)) continue;
					var coordinates = dimensions.Select(d => columns.Element(i, d.ID) ?? rows.Element(j, d.ID) ?? fixedElements[d.ID]).ToList();
					var value = model.Read(cube, coordinates);
					var json = new JObject { ["type"] = value.Type };
					value.WriteTo(json);
					cells[$"c{i}r{j}"] = new JObject
					{
						["value"] = json,
						["format"] = cube["format"],
						["styles"] = null,
						["elements"] = new JArray(coordinates.Select(n => n.FullName))
					};
				}

			var ids = new JArray(dimensions.Select(d => d.ID));
			var job = new JObject
			{
				["status"] = "finished",
				["columns"] = columns.Tuples.Count,
				["rows"] = rows.Tuples.Count,
				["processed"] = columns.Tuples.Count * rows.Tuples.Count,
				["workview"] = new JObject
				{
					["cubeName"] = cube["name"],
					["dimensions"] = ids,
					["references"] = new JObject { [(string)cube["name"]] = ids.DeepClone() },
					["columns"] = columns.Lines(),
					["rows"] = rows.Lines(),
					["cells"] = cells
				}
			};
			return Ok(new JObject { ["jobid"] = NewJob(job) });
		}

		static string NonEmpty(params string[] values) => values.FirstOrDefault(v => !string.IsNullOrEmpty(v));

		Axis BuildAxis(Model model, JObject definition, JArray entries)
		{
			var axis = new Axis();
			foreach (JObject entry in entries ?? new JArray())
			{
				string id = (string)entry["id"];
				List<SetItem> items = null;
				if ((string)entry["type"] != "header")
				{
					var instructions = Names.At((Names.At(definition, "dimensions", id, "set") as JArray)?.FirstOrDefault(), "instructions") as JArray;
					items = Sets.Evaluate(model.DimensionOrFail(id), instructions, true);
				}
				axis.Entries.Add((entry, items));
			}
			axis.Tuples = Model.Combinations(axis.Entries.Where(e => e.Items != null).Select(e => e.Items).ToList()).ToList();
			return axis;
		}

		#endregion
		#region Jobs

		readonly HashSet<JObject> _started = new HashSet<JObject>();

		string NewJob(JObject job)
		{
			string id = Guid.NewGuid().ToString("N");
			_jobs[id] = job;
			return id;
		}

		JObject JobReturn(JObject task)
		{
			if (!_jobs.TryGetValue((string)task["jobid"] ?? "", out var job)) throw new TaskFailed("Job does not exist.");
			if ((bool?)task["cancel"] == true)
			{
				job["status"] = "aborted";
				job.Remove("workview");
				job.Remove("audit");
			}
			else if (_started.Add(job))
			{
				// The first poll finds the job still running.
				var started = (JObject)job.DeepClone();
				started["status"] = "started";
				started["processed"] = 0;
				started.Remove("workview");
				started.Remove("audit");
				return Ok(new JObject { ["job"] = started });
			}
			return Ok(new JObject { ["job"] = job.DeepClone() });
		}

		#endregion
	}

	/// <summary>The data columns or rows of a workview: the cross product of its dimension entries' sets.</summary>
	internal sealed class Axis
	{
		public readonly List<(JObject Entry, List<SetItem> Items)> Entries = new List<(JObject, List<SetItem>)>();
		public List<List<SetItem>> Tuples;

		public bool Has(string dimensionId) => Entries.Any(e => e.Items != null && (string)e.Entry["id"] == dimensionId);

		public bool IsLine(int index) => Tuples[index].Any(i => i.Spacer || i.Formula != null);

		/// <summary>The element of a dimension in a data column or row, or null when the dimension is not on this axis.</summary>
		public Node Element(int index, string dimensionId)
		{
			int position = 0;
			foreach (var (entry, items) in Entries)
			{
				if (items == null) continue;
				if ((string)entry["id"] == dimensionId) return Tuples[index][position].Node;
				position++;
			}
			return null;
		}

		public JArray Lines()
		{
			var lines = new JArray();
			int position = 0;
			foreach (var (entry, items) in Entries)
			{
				var members = new JArray();
				foreach (var tuple in Tuples)
				{
					var spacer = tuple.Any(i => i.Spacer);
					var formula = tuple.Select(i => i.Formula).FirstOrDefault(f => f != null);
					var item = items != null ? tuple[position] : null;
					string name = spacer ? null : formula ?? item?.Node.FullName ?? (string)entry["element"];
					members.Add(new JObject
					{
						["name"] = name,
						["principal"] = spacer ? null : formula ?? item?.Node.Name ?? (string)entry["element"],
						["level"] = spacer || formula != null ? 0 : item?.Level ?? 0,
						["labeled"] = false,
						["spacer"] = spacer ? 1 : 0,
						["style"] = null,
						["formula"] = formula
					});
				}
				if (items != null) position++;
				lines.Add(new JObject { ["id"] = entry["id"], ["type"] = entry["type"] ?? "dimension", ["members"] = members });
			}
			return lines;
		}
	}
}
