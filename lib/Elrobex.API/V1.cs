/*
 * Typed GET calls on a model dimension's REST routes. Each public method builds its own route
 * suffix and passes it to GetAsync. GetAsync joins the suffix onto the instance URL with the model
 * and dimension ids escaped, fetches the body through api.Request, and deserializes the JSON into
 * the response classes below.
 */
using System;
using System.Threading.Tasks;
using Elrobex.API.v1.Responses.DimensionRoutes;
using Newtonsoft.Json;

namespace Elrobex.API.v1.Requests.Models
{
	/// <summary>The REST routes {instance}api.service/v1/models/{model}/dimensions/{dimension}/….</summary>
	public static class DimensionRoutes
	{
		public static Task<DimensionData> GetDimension(ElrobexAPI api, string modelId, string dimensionId, bool aliases)
		{
			// The aliases flag is always sent explicitly, as ?aliases=true or ?aliases=false.
			return GetAsync<DimensionData>(api, modelId, dimensionId, "?aliases=" + (aliases ? "true" : "false"));
		}

		public static Task<Hierarchy[]> GetHierarchies(ElrobexAPI api, string modelId, string dimensionId)
		{
			return GetAsync<Hierarchy[]>(api, modelId, dimensionId, "/hierarchies");
		}

		/// <summary>The elements depth-first; aliasName null for none.</summary>
		public static Task<Element[]> GetElementsFlat(ElrobexAPI api, string modelId, string dimensionId, string hierarchyId, string aliasName)
		{
			// The hierarchy id and alias are escaped, so a hierarchy "A/B" becomes "A%2FB" and
			// stays a single path segment. When aliasName is null the alias query is left off
			// entirely.
			string route = "/hierarchies/" + Uri.EscapeDataString(hierarchyId) + "/elements" + (aliasName == null ? "" : "?alias=" + Uri.EscapeDataString(aliasName));
			return GetAsync<Element[]>(api, modelId, dimensionId, route);
		}

		static async Task<T> GetAsync<T>(ElrobexAPI api, string modelId, string dimensionId, string route)
		{
			// InstanceUrl is joined with no separator, so it must already end with '/' for the
			// path to be well formed.
			string url = $"{api.InstanceUrl}api.service/v1/models/{Uri.EscapeDataString(modelId)}/dimensions/{Uri.EscapeDataString(dimensionId)}{route}";
			// ConfigureAwait(false) lets deserialization continue without returning to the
			// caller's synchronization context.
			return JsonConvert.DeserializeObject<T>(await api.Request.GetAsync(url).ConfigureAwait(false));
		}
	}
}

namespace Elrobex.API.v1.Responses.DimensionRoutes
{
	public class DimensionData
	{
		[JsonProperty("id")] public string Id { get; set; }
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("aliases")] public Alias[] Aliases { get; set; }
	}

	public class Hierarchy
	{
		[JsonProperty("id")] public string Id { get; set; }
		[JsonProperty("name")] public string Name { get; set; }
	}

	public class Alias
	{
		[JsonProperty("id")] public string Id { get; set; }
		[JsonProperty("name")] public string Name { get; set; }
	}

	public class Element
	{
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("principal")] public string Principal { get; set; }
		[JsonProperty("type")] public string Type { get; set; }
		[JsonProperty("depth")] public int Depth { get; set; }
	}
}
