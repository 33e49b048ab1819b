/*
 * Defines the task objects serialized into {"tasks":[...]} requests and ElrobexRequest, which
 * posts them. Each ElrobexTask writes its "task" key first and carries a ResponseType naming the
 * class its result is read into, which PostAndGetElrobexResponseAsync uses by position. RunAsync
 * accepts any object, so the route classes also send anonymous task objects. Every path goes
 * through PostAsync, which serializes the tasks, posts them to InstanceUrl plus the service and
 * parses the whole reply as one JObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elrobex.API.Http;
using Elrobex.API.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elrobex.API.Tasks
{
	/// <summary>A task object of a {"tasks":[...]} request; ResponseType is the class its result is read into.</summary>
	public interface IElrobexTask
	{
		Type ResponseType { get; }
	}

	public abstract class ElrobexTask : IElrobexTask
	{
		protected ElrobexTask(string name, Type responseType = null)
		{
			TaskName = name;
			// Without a type, results read into the base response class.
			ResponseType = responseType ?? typeof(ElrobexTaskResponse);
		}

		/// <summary>
		/// Order -2 sorts it ahead of properties with no Order, so "task" is the first key on the
		/// wire.
		/// </summary>
		[JsonProperty("task", Order = -2)] public string TaskName { get; }
		/// <summary>
		/// JsonIgnore keeps the type out of the JSON.
		/// </summary>
		[JsonIgnore] public Type ResponseType { get; }
	}

	/// <summary>The worksheet-function tasks: addressed by activity, echoed by tag.</summary>
	public abstract class CellTask : ElrobexTask
	{
		protected CellTask(string name) : base(name) { }

		/// <summary>
		/// The server echoes the tag back in the result.
		/// </summary>
		[JsonProperty("tag")] public string Tag { get; set; }
		[JsonProperty("activityid")] public string ActivityID { get; set; }
	}

	public abstract class HierarchyTask : CellTask
	{
		protected HierarchyTask(string name) : base(name) { }

		[JsonProperty("dimension")] public string Dimension { get; set; }
		[JsonProperty("hierarchy")] public string Hierarchy { get; set; }
		[JsonProperty("element")] public string Element { get; set; }
	}

	public class ElrobexRequest
	{
		readonly List<IElrobexTask> _tasks;

		/// <summary>
		/// ToList copies the tasks, so later changes to the caller's sequence do not alter the
		/// request or the result-to-task matching.
		/// </summary>
		ElrobexRequest(IEnumerable<IElrobexTask> tasks) { _tasks = tasks.ToList(); }

		public static ElrobexRequest Create(params IElrobexTask[] tasks) => new ElrobexRequest(tasks);

		public static ElrobexRequest Create(IEnumerable<IElrobexTask> tasks) => new ElrobexRequest(tasks);

		/// <summary>Posts {"tasks":[...]} to {instance}{service}; authorize sends the bearer token when one is set.</summary>
		public async Task<JObject> PostAndGetJsonObjectAsync(string service, Request request, bool authorize = true)
		{
			return await PostAsync(request, service, _tasks, authorize).ConfigureAwait(false);
		}

		/// <summary>As PostAndGetJsonObjectAsync, with Results[i] read into the response class of task i.</summary>
		public async Task<ElrobexResponse> PostAndGetElrobexResponseAsync(string service, Request request, bool authorize = true)
		{
			// Assumes "results" has one entry per task, in task order: entry i is read with the
			// ResponseType of task i.
			var results = (JArray)(await PostAsync(request, service, _tasks, authorize).ConfigureAwait(false))["results"];
			return new ElrobexResponse() { Results = results.Select((r, i) => (IElrobexTaskResponse)r.ToObject(_tasks[i].ResponseType)).ToList() };
		}

		internal static async Task<T> RunAsync<T>(Request request, string service, object task)
		{
			// Always sends the bearer token when one is set, and reads only the first result.
			return (await PostAsync(request, service, new[] { task }, true).ConfigureAwait(false))["results"][0].ToObject<T>();
		}

		static async Task<JObject> PostAsync(Request request, string service, IEnumerable<object> tasks, bool authorize)
		{
			// The anonymous wrapper produces {"tasks":[...]}; each task is serialized by its
			// runtime type, so subclass properties are included.
			string body = JsonConvert.SerializeObject(new { tasks });
			// authorize is negated into Request's anonymous flag; a failing HTTP status throws
			// HttpError.
			return JObject.Parse(await request.PostAsync(request.InstanceUrl + service, body, !authorize).ConfigureAwait(false));
		}
	}

	public class HomeDirectory : ElrobexTask
	{
		/// <summary>
		/// Its result is read into Responses.Data.HomeDirectory.
		/// </summary>
		public HomeDirectory() : base("home.directory", typeof(Responses.Data.HomeDirectory)) { }

		[JsonProperty("full")] public int Full { get; set; }
	}

	public class ModelVariableList : ElrobexTask
	{
		public ModelVariableList() : base("model.variable.list", typeof(VariableListResponse)) { }

		[JsonProperty("id")] public string ModelID { get; set; }
		/// <summary>
		/// Written as "omitlarge"; IncludeSystem is written as "system".
		/// </summary>
		[JsonProperty("omitlarge")] public bool OmmitLarge { get; set; }
		[JsonProperty("system")] public bool IncludeSystem { get; set; }
	}

	public class CubeValue : CellTask
	{
		public CubeValue() : base("cube.value") { }

		[JsonProperty("cubeid")] public string CubeID { get; set; }
		/// <summary>Element names joined by "|", "»" written as "&amp;raquo".</summary>
		[JsonProperty("elements")] public string Elements { get; set; }
	}

	public class CubeUpdate : CellTask
	{
		public CubeUpdate() : base("cube.update") { }

		[JsonProperty("cubeid")] public string CubeID { get; set; }
		[JsonProperty("definition")] public Data.CubeUpdateDefinition Definition { get; set; }
	}

	public class VariableGet : CellTask
	{
		public VariableGet() : base("variable.get") { }

		[JsonProperty("variable")] public string Variable { get; set; }
	}

	/// <summary>
	/// The hierarchy tasks share the dimension, hierarchy and element keys; only the task name
	/// differs.
	/// </summary>
	public class DimensionHierarchyChildCount : HierarchyTask
	{
		public DimensionHierarchyChildCount() : base("dimension.hierarchy.child.count") { }
	}

	public class DimensionHierarchyParentCount : HierarchyTask
	{
		public DimensionHierarchyParentCount() : base("dimension.hierarchy.parent.count") { }
	}

	public class DimensionHierarchyChildGet : HierarchyTask
	{
		public DimensionHierarchyChildGet() : base("dimension.hierarchy.child.get") { }

		/// <summary>
		/// Which child to return.
		/// </summary>
		[JsonProperty("index")] public int Index { get; set; }
	}

	public class DimensionHierarchyParentGet : HierarchyTask
	{
		public DimensionHierarchyParentGet() : base("dimension.hierarchy.parent.get") { }

		/// <summary>
		/// Which parent to return.
		/// </summary>
		[JsonProperty("index")] public int Index { get; set; }
	}

	public class DimensionAliasGet : CellTask
	{
		public DimensionAliasGet() : base("dimension.alias.get") { }

		[JsonProperty("dimension")] public string Dimension { get; set; }
		[JsonProperty("alias")] public string Alias { get; set; }
		[JsonProperty("element")] public string Element { get; set; }
	}
}

namespace Elrobex.API.Tasks.Workview
{
	public abstract class WorkviewTask : ElrobexTask
	{
		protected WorkviewTask(string name, Type responseType = null) : base(name, responseType) { }

		[JsonProperty("id")] public string ModelID { get; set; }
		[JsonProperty("workviewid")] public string WorkviewID { get; set; }
		[JsonProperty("activityid")] public string ActivityID { get; set; }
	}

	public class Get : WorkviewTask
	{
		/// <summary>
		/// Reads the reply into the Definition class.
		/// </summary>
		public Get() : base("workview.get", typeof(Responses.Workview.Definition)) { }
	}

	public class Metadata : WorkviewTask
	{
		public Metadata() : base("workview.metadata") { }
	}

	/// <summary>The element chosen for a title dimension, sent with workview.execute.</summary>
	public class Title
	{
		[JsonProperty("id")] public string ID { get; set; }
		[JsonProperty("type")] public string Type { get; set; }
		[JsonProperty("element")] public string Element { get; set; }
	}
}

namespace Elrobex.API.Tasks.Functions.List
{
	public class Set : ElrobexTask
	{
		public Set() : base("functions.list.set") { }

		[JsonProperty("format")] public string Format { get; set; }
	}

	public class Formula : ElrobexTask
	{
		public Formula() : base("functions.list.formula", typeof(Responses.Functions.List.Formula)) { }

		[JsonProperty("format")] public string Format { get; set; }
	}
}

namespace Elrobex.API.Tasks.Cube.Value
{
	public class Trace : ElrobexTask
	{
		public Trace() : base("cube.value.trace") { }

		[JsonProperty("id")] public string ModelID { get; set; }
		[JsonProperty("activityid")] public string ActivityID { get; set; }
		[JsonProperty("cubeid")] public string CubeID { get; set; }
		/// <summary>
		/// A single string, as in CubeValue, not the list that CubeUpdateData uses.
		/// </summary>
		[JsonProperty("elements")] public string Elements { get; set; }
	}
}

namespace Elrobex.API.Tasks.Cube.Formula
{
	public class Get : ElrobexTask
	{
		public Get() : base("cube.formula.get") { }

		[JsonProperty("id")] public string ModelID { get; set; }
		[JsonProperty("activityid")] public string ActivityID { get; set; }
		[JsonProperty("cubeid")] public string CubeID { get; set; }
	}
}
