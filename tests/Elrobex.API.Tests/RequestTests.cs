/*
 * Tests ElrobexRequest batches against a new server for each test. xUnit builds one instance of
 * this class per test and calls Dispose afterwards. The constructor points the API at the server's
 * URL and takes the first activity and that activity's model from the server's data. Every batch
 * is posted to "model.service".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elrobex.API.Http;
using Elrobex.API.Responses;
using Elrobex.API.Responses.Workview;
using Elrobex.API.Tasks;
using Elrobex.API.Tasks.Workview;
using ElrobexServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elrobex.API.Tests
{
	public class RequestTests : IDisposable
	{
		readonly Server _server = Server.Start();
		readonly ElrobexAPI _api = new ElrobexAPI("1.0.0.0");
		readonly JToken _activity, _model;

		public RequestTests()
		{
			_api.SetInstanceURL(_server.Url);
			_activity = _server.Data["activities"][0];
			_model = _server.Data["models"].First(m => (string)m["id"] == (string)_activity["modelid"]);
		}

		public void Dispose() => _server.Dispose();

		/// <summary>
		/// Logs in with the name, password and two-factor value held in the server's data. The
		/// authenticated tests call this first.
		/// </summary>
		async Task LoginAsync()
		{
			var user = _server.Data["user"];
			Assert.True((await _api.Server.LoginAsync((string)user["name"], (string)user["password"], (string)user["tfa"])).Success);
		}

		/// <summary>
		/// All the given tasks are sent in one ElrobexRequest.
		/// </summary>
		Task<ElrobexResponse> PostAsync(params IElrobexTask[] tasks)
		{
			return ElrobexRequest.Create(tasks).PostAndGetElrobexResponseAsync("model.service", _api.Request, true);
		}

		[Fact]
		public async Task MixedBatchComesBackTypedPerTaskInOrder()
		{
			await LoginAsync();
			string modelId = (string)_model["id"], workviewId = (string)_model["workviews"][0]["id"];
			var variable = _model["variables"][0];

			// Four tasks go out in one post, and the results come back in task order, each typed
			// for its task. VariableGet gets a plain ElrobexTaskResponse that echoes its Tag. The
			// variable list gets a VariableListResponse, and Get gets a Definition. Metadata's
			// data is read from raw Fields.
			var results = (await PostAsync(
				new VariableGet() { Tag = "A1", ActivityID = (string)_activity["id"], Variable = (string)variable["key"] },
				new ModelVariableList() { ModelID = modelId },
				new Get() { ModelID = modelId, WorkviewID = workviewId },
				new Metadata() { ModelID = modelId, WorkviewID = workviewId })).Results;

			Assert.Equal(4, results.Count);
			Assert.True(results.All(r => r.Success));
			Assert.Equal(typeof(ElrobexTaskResponse), results[0].GetType());
			Assert.Equal("A1", results[0].Tag);
			Assert.Equal((string)variable["value"], (string)results[0].Fields["value"]);
			Assert.Contains(((VariableListResponse)results[1]).Variables, v => v.Key == (string)variable["key"]);
			Assert.NotNull(((Definition)results[2]).Positioning);
			Assert.True(results[3].Fields["metadata"]["dimensions"].Any());
		}

		[Fact]
		public async Task FailedTaskGivesSuccessFalseAndItsMessage()
		{
			await LoginAsync();

			// An unknown variable fails only its own task: the result has Success false and the
			// server's message. No exception is thrown.
			var result = (await PostAsync(new VariableGet() { ActivityID = (string)_activity["id"], Variable = "no such variable" })).Results[0];

			Assert.False(result.Success);
			Assert.Equal("Variable not found.", result.Message);
		}

		[Fact]
		public async Task FailingStatusRaisesHttpError()
		{
			// No login is made, so the server answers with status 401. The call throws an
			// HttpError that carries the status code and the response body.
			var error = await Assert.ThrowsAsync<HttpError>(() => _api.Model.ModelListAsync());

			Assert.Equal(401, error.Code);
			Assert.Contains("Not authenticated.", error.Content);
		}
	}
}
