/*
 * Holds the state of one connection (build number, token, base URL) and exposes route groups that
 * build one task object each. A route sends its task through ElrobexRequest.RunAsync, which posts
 * {"tasks":[task]} to InstanceUrl plus the service name and reads results[0] into the requested
 * response class. SetInstanceURL has to be called before any route, since the URL is built by
 * plain concatenation. Until JwtToken is set, requests go without an Authorization header.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrobex.API.Http;
using Elrobex.API.Responses;
using Elrobex.API.Responses.Data;
using Elrobex.API.Responses.Model;
using Elrobex.API.Responses.Workview;
using Elrobex.API.Tasks;
using Newtonsoft.Json.Linq;

namespace Elrobex.API
{
	/// <summary>Client of one ELROBEX instance; the wire format is in PROTOCOL.md.</summary>
	public class ElrobexAPI
	{
		/// <summary>
		/// BuildNumber has to be assigned before Request is built, because the Request constructor
		/// reads it for the User-Agent header.
		/// </summary>
		public ElrobexAPI(string buildNumber)
		{
			BuildNumber = buildNumber;
			Request = new Request(this);
			Server = new ServerRoutes(this);
			Model = new ModelRoutes(this);
		}

		public string BuildNumber { get; }
		/// <summary>
		/// Read on every authorized request, so replacing it takes effect on the next call.
		/// </summary>
		public Token JwtToken { get; set; }
		public string InstanceUrl { get; private set; }
		public Request Request { get; }
		public ServerRoutes Server { get; }
		public ModelRoutes Model { get; }

		public void SetInstanceURL(string baseUrl)
		{
			// Ensures a trailing slash so that service names append as a path segment: "x" becomes
			// "x/", "x/" is kept.
			InstanceUrl = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
		}
	}

	public class ServerRoutes
	{
		readonly ElrobexAPI _api;

		internal ServerRoutes(ElrobexAPI api) { _api = api; }

		public Task<LoginResponse> LoginAsync(string username, string password, string tfa = null)
		{
			// Anonymous property names become JSON keys as written; a null tfa goes out as "tfa":
			// null under Json.NET's default settings.
			return ElrobexRequest.RunAsync<LoginResponse>(_api.Request, "server.service", new { task = "login", username, password, tfa });
		}

		public Task<Responses.Data.HomeDirectory> HomeDirectory(int full, string service)
		{
			// The caller chooses the service here, unlike LoginAsync.
			return ElrobexRequest.RunAsync<Responses.Data.HomeDirectory>(_api.Request, service, new Tasks.HomeDirectory() { Full = full });
		}
	}

	public class ModelRoutes
	{
		const string Service = "model.service";
		readonly ElrobexAPI _api;

		internal ModelRoutes(ElrobexAPI api) { _api = api; }

		/// <summary>
		/// Defaults to model.service; routes that target another service pass it explicitly.
		/// </summary>
		Task<T> Run<T>(object task, string service = Service)
		{
			return ElrobexRequest.RunAsync<T>(_api.Request, service, task);
		}

		public Task<ModelListResponse> ModelListAsync()
		{
			// Listing models goes to server.service, not model.service.
			return Run<ModelListResponse>(new { task = "model.list" }, "server.service");
		}

		public Task<VariableListResponse> VariableListAsync(string modelId, bool omitLarge, bool includeSystem)
		{
			// A typed task writes "task":"model.variable.list" followed by the keys from its
			// attributes.
			return Run<VariableListResponse>(new ModelVariableList() { ModelID = modelId, OmmitLarge = omitLarge, IncludeSystem = includeSystem });
		}

		public Task<ElrobexTaskResponse> VariableSetAsync(string modelId, string name, string value)
		{
			return Run<ElrobexTaskResponse>(new { task = "model.variable.set", id = modelId, name, value });
		}

		public Task<ElrobexTaskResponse> VariableDeleteAsync(string modelId, string name)
		{
			return Run<ElrobexTaskResponse>(new { task = "model.variable.delete", id = modelId, name });
		}

		public Task<Responses.Dimension.Hierarchy.Get> DimensionHierarchyGetAsync(string modelId, string hierarchyId, string dimensionId, string alias, int limit)
		{
			// hierarchyId precedes dimensionId in the parameter list, so positional callers must
			// keep that order.
			return Run<Responses.Dimension.Hierarchy.Get>(new { task = "dimension.hierarchy.get", id = modelId, dimensionid = dimensionId, hierarchyid = hierarchyId, alias, limit });
		}

		public Task<Responses.Dimension.Hierarchy.Search> DimensionHierarchySearchAsync(string modelId, string hierarchyId, string dimensionId, string alias, string pattern, int limit)
		{
			return Run<Responses.Dimension.Hierarchy.Search>(new { task = "dimension.hierarchy.search", id = modelId, dimensionid = dimensionId, hierarchyid = hierarchyId, alias, pattern, limit });
		}

		public Task<Responses.Dimension.Set.Evaluate> DimensionSetEvaluateAsync(string modelId, string dimensionId, SetInstruction[] instructions)
		{
			return Run<Responses.Dimension.Set.Evaluate>(new { task = "dimension.set.evaluate", id = modelId, dimensionid = dimensionId, instructions });
		}

		public Task<JobResponse> WorkviewExecuteExAsync(string modelId, string workviewId, string activityId, List<Tasks.Workview.Title> titles, Definition definition, JObject options, bool job, string service = Service)
		{
			// Starts a job; the jobid in the reply is what WorkviewExecuteReturnAsync takes to
			// fetch or cancel it.
			return Run<JobResponse>(new { task = "workview.execute", id = modelId, workviewid = workviewId, activityid = activityId, titles, definition, options, job }, service);
		}

		public Task<ExecuteReturn> WorkviewExecuteReturnAsync(string jobId, bool cancel = false, string service = Service)
		{
			return Run<ExecuteReturn>(new { task = "workview.execute.return", jobid = jobId, cancel }, service);
		}

		public Task<ElrobexTaskResponse> WorkviewMetadataAsync(string modelId, string workviewId, string activityId = null, string service = Service)
		{
			return Run<ElrobexTaskResponse>(new Tasks.Workview.Metadata() { ModelID = modelId, WorkviewID = workviewId, ActivityID = activityId }, service);
		}

		public Task<JobResponse> CubeCellAuditAsync(string activityId, string cubeId, string modelId, string[] elements, JObject fileInfo = null, string service = Service)
		{
			// For the first page fileInfo is null and is sent as "fileinfo": null.
			return Run<JobResponse>(new { task = "cube.cell.audit", activityid = activityId, cubeid = cubeId, id = modelId, elements, fileinfo = fileInfo }, service);
		}

		public Task<Responses.Cube.Cell.AuditReturn> CubeCellAuditReturnAsync(string jobId, bool cancel = false, string service = Service)
		{
			return Run<Responses.Cube.Cell.AuditReturn>(new { task = "cube.cell.audit.return", jobid = jobId, cancel }, service);
		}
	}
}
