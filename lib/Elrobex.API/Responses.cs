/*
 * Json.NET targets for the results array of a reply. ElrobexTaskResponse carries result, message,
 * error and tag, and its JsonExtensionData dictionary keeps every other key; subclasses add typed
 * properties for specific tasks. A task names its class through ResponseType, and RunAsync through
 * its type argument.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elrobex.API.Responses
{
	public interface IElrobexTaskResponse
	{
		bool Success { get; }
		string Result { get; set; }
		string Message { get; set; }
		string Error { get; }
		string Tag { get; }
		IDictionary<string, JToken> Fields { get; }
	}

	/// <summary>One task result; the fields no property maps stay in Fields and are written back out at top level.</summary>
	public class ElrobexTaskResponse : IElrobexTaskResponse
	{
		/// <summary>
		/// Only the exact string "1" counts as success; any other value, including null when the
		/// key is absent, is failure.
		/// </summary>
		[JsonIgnore] public bool Success => Result == "1";
		[JsonProperty("result")] public string Result { get; set; }
		[JsonProperty("message")] public string Message { get; set; }
		[JsonProperty("error")] public string Error { get; set; }
		[JsonProperty("tag")] public string Tag { get; set; }
		/// <summary>
		/// Initialised so Fields is never null, even when the reply has no extra keys.
		/// </summary>
		[JsonExtensionData] public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
	}

	public class ElrobexResponse
	{
		/// <summary>
		/// Each entry is the ResponseType class of its task; cast to that class to reach its typed
		/// properties.
		/// </summary>
		public IList<IElrobexTaskResponse> Results { get; set; }
	}

	public class VariableListResponse : ElrobexTaskResponse
	{
		[JsonProperty("variables")] public API.Data.Variable[] Variables { get; set; }
	}
}

namespace Elrobex.API.Responses.Data
{
	public class LoginResponse : ElrobexTaskResponse
	{
		/// <summary>
		/// Bound as an int, so the reply must carry a number here.
		/// </summary>
		[JsonProperty("tfa")] public int TFA { get; set; }
		[JsonProperty("role")] public string Role { get; set; }
	}

	/// <summary>activities and models stay in Fields.</summary>
	public class HomeDirectory : ElrobexTaskResponse { }

	public class ModelListResponse : ElrobexTaskResponse
	{
		[JsonProperty("models")] public API.Data.Model.Model[] Models { get; set; }
	}
}

namespace Elrobex.API.Responses.Model
{
	/// <summary>The start of a job (workview.execute, cube.cell.audit).</summary>
	public class JobResponse : ElrobexTaskResponse
	{
		/// <summary>
		/// Passed as jobid to the matching .return task.
		/// </summary>
		[JsonProperty("jobid")] public string JobID { get; set; }
	}
}

namespace Elrobex.API.Responses.Platform
{
	// Holds no API; src/AddIn/PivotPanel.cs imports the namespace.
	internal static class NamespaceHolder { }
}

namespace Elrobex.API.Responses.Functions.List
{
	public class Set
	{
		[JsonProperty("groups")] public FunctionGroup[] Groups { get; set; }
	}

	public class FunctionGroup
	{
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("functions")] public Function[] Functions { get; set; }
		/// <summary>
		/// JsonIgnore keeps this alias of Name out of serialization.
		/// </summary>
		[JsonIgnore] public string GetTitleName => Name;
	}

	public class Function
	{
		[JsonProperty("code")] public string Code { get; set; }
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("type")] public string Type { get; set; }
		[JsonProperty("description")] public string Description { get; set; }
		[JsonIgnore] public string GetTitleName => Name;
	}

	/// <summary>
	/// Unlike Set, this class derives from ElrobexTaskResponse and so also exposes result, message
	/// and the extra Fields.
	/// </summary>
	public class Formula : ElrobexTaskResponse
	{
		[JsonProperty("content")] public FormulaContent Content { get; set; }
	}

	public class FormulaContent
	{
		[JsonProperty("groups")] public FormulaGroup[] Groups { get; set; }
	}

	public class FormulaGroup
	{
		[JsonProperty("functions")] public FormulaFunction[] Functions { get; set; }
	}

	public class FormulaFunction
	{
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("description")] public string Description { get; set; }
		[JsonProperty("arguments")] public FormulaArgument[] Arguments { get; set; }
	}

	public class FormulaArgument
	{
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("description")] public string Description { get; set; }
		[JsonProperty("mandatory")] public bool Mandatory { get; set; }
	}
}

namespace Elrobex.API.Responses.Dimension.Hierarchy
{
	public class Get : ElrobexTaskResponse
	{
		/// <summary>Root elements {name, type, children}, left as JSON for the tree view to extend.</summary>
		[JsonProperty("root")] public JArray Root { get; set; }
	}

	public class Search : ElrobexTaskResponse
	{
		[JsonProperty("elements")] public Element[] Elements { get; set; }
	}

	public class Element
	{
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("type")] public string Type { get; set; }
		/// <summary>
		/// Bound from "childrenCount"; Children holds the nested elements of the same shape.
		/// </summary>
		[JsonProperty("childrenCount")] public int ChildCount { get; set; }
		[JsonProperty("children")] public Element[] Children { get; set; }
	}
}

namespace Elrobex.API.Responses.Dimension.Set
{
	public class Evaluate : ElrobexTaskResponse
	{
		[JsonProperty("elements")] public EvaluatedElement[] Elements { get; set; }
	}

	public class EvaluatedElement
	{
		[JsonProperty("name")] public string Name { get; set; }
		/// <summary>
		/// Depth of the element in the evaluated set.
		/// </summary>
		[JsonProperty("level")] public int Level { get; set; }
	}
}

namespace Elrobex.API.Responses.Cube.Cell
{
	public class AuditReturn : ElrobexTaskResponse
	{
		/// <summary>
		/// Job state with one page of audit records.
		/// </summary>
		[JsonProperty("job")] public AuditJob Job { get; set; }
	}

	public class AuditJob
	{
		[JsonProperty("status")] public string Status { get; set; }
		[JsonProperty("audit")] public AuditResult Audit { get; set; }
	}

	public class AuditResult
	{
		[JsonProperty("records")] public List<AuditRecord> Records { get; set; }
		/// <summary>
		/// HasMore tells whether another page follows; it is fetched by sending FileInfo back.
		/// </summary>
		[JsonProperty("hasMore")] public bool HasMore { get; set; }
		[JsonProperty("byteReadLimit")] public bool ByteReadLimit { get; set; }
		/// <summary>Paging cursor, sent back with the next cube.cell.audit.</summary>
		[JsonProperty("fileInfo")] public JObject FileInfo { get; set; }
	}

	public class AuditRecord
	{
		[JsonProperty("timestamp")] public string Timestamp { get; set; }
		[JsonProperty("user")] public string User { get; set; }
		[JsonProperty("value")] public string Value { get; set; }
	}
}
