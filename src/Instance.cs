/*
 * Connects the add-in to one remote planning server. It keeps that server's description and
 * credentials, logs in with a password, an optional six-digit two-factor code or an existing JWT,
 * and loads home-directory data, the model list and function definitions. Small builder methods
 * produce task objects for the server's JSON protocol, and a static API client, shared by every
 * instance, sends them. BatchProcessAsync runs a spreadsheet refresh: it collects the queued
 * remote calls one function type at a time, sends each type as one request, writes each result
 * back into its call object, recalculates, and reports access errors. The role taken from login or
 * from the token decides which service workviews use and whether modeller data is loaded.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using DrateTra.Utility;
using DrateTra.Forms;
using Elrobex.API;
using Elrobex.API.Data.Model;
using Elrobex.API.Responses;
using Elrobex.API.Http.JWT;
using Elrobex.API.Responses.Data;
using Elrobex.API.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using DrateTra.Workviews;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace DrateTra
{
	/// <summary>
	/// One connection to a server. Constructing an Instance replaces the shared static client, so
	/// the most recently constructed Instance decides the instance URL that every caller of
	/// ElrobexApi uses.
	/// </summary>
	public class Instance
	{
		/// <summary>
		/// Static, so every Instance shares it. The constructor overwrites it, and the lazy getter
		/// only fills it when no Instance has been built yet.
		/// </summary>
		private static ElrobexAPI s_elrobexApi = null;

		/// <summary>
		/// Creates the client on first use, tagged with the add-in build number and carrying
		/// whatever JWT Manager currently holds. Static callers such as Manager.Login reach it here
		/// before any server is chosen, so at that point it has no instance URL.
		/// </summary>
		internal static ElrobexAPI ElrobexApi
		{
			get {
				if (s_elrobexApi == null) {
					s_elrobexApi = new ElrobexAPI(Manager.BuildNumber());
					s_elrobexApi.JwtToken = Manager.JwtToken;
				}

				return s_elrobexApi;
			}
		}

		/// <summary>
		/// Server description from the login response or from Manager.LoginInstance. GetURL and
		/// GetInstanceURL read "codename" and "url", and GetCodename reads "name".
		/// </summary>
		JObject server;
		string username;
		/// <summary>
		/// The plain credentials are kept so that LoginIfRequired can log in again before each
		/// batch request.
		/// </summary>
		string password;

		/// <summary>
		/// Models keyed by model ID. UpdateDataFromHome replaces the whole set and FetchModelList
		/// merges into it. Models exposes this same dictionary, so readers should hold ModelLock
		/// while they enumerate it.
		/// </summary>
		Dictionary<string, Elrobex.API.Data.Model.Model> _models = new Dictionary<string, Elrobex.API.Data.Model.Model>();

		public Dictionary<string, Elrobex.API.Data.Model.Model> Models => _models;

		/// <summary>
		/// Set true only after a successful login or when a JWT already exists. GetElrobexInstance
		/// treats a false value as not logged in.
		/// </summary>
		bool _isAuthed = false;

		public bool IsAuthed => _isAuthed;

		/// <summary>
		/// Raw home-directory task results. The collaborator home is loaded for every role. The
		/// modeller home is loaded only for Modeller and Analyst roles and stays null otherwise.
		/// </summary>
		JObject homeCollaborator = null, homeModeller = null;
		
		/// <summary>
		/// Stays Planner until a login response or the token's scopes claim supplies a role.
		/// </summary>
		Utility.UserRole _role = Utility.UserRole.Planner;

		public UserRole Role => _role;

		/// <summary>
		/// Case-insensitive match, so "Modeller" and "MODELLER" both map to Modeller. Any
		/// unrecognised string falls back to Planner. role must not be null, because ToLower is
		/// called on it.
		/// </summary>
		void SetRole(string role)
		{
			switch (role.ToLower())
			{
				case "modeller":
					_role = UserRole.Modeller;
					break;
				case "analyst":
					_role = UserRole.Analyst;
					break;
				case "collaborator":
					_role = UserRole.Collaborator;
					break;
				default:
					_role = UserRole.Planner;
					break;
			}
		}

		/// <summary>
		/// Modeller and Analyst work through the model service; every other role uses the
		/// collaborator service.
		/// </summary>
		public string WorkviewService => (_role == Utility.UserRole.Modeller || _role == Utility.UserRole.Analyst) ? "model.service" : "collaborator.service";

		public bool IsModellerOrAnalyst => _role == Utility.UserRole.Modeller || _role == Utility.UserRole.Analyst;

		/// <summary>
		/// Guards _models. DimensionIDFromName, UpdateDataFromHome and FetchModelList all take this
		/// lock before touching the dictionary.
		/// </summary>
		public object ModelLock = new object();

		/// <summary>
		/// Always builds a fresh shared client, replacing the one from any earlier Instance. When
		/// instanceURL is null or empty, the URL is derived from the server's "codename".
		/// AddinModule.CurrentInstance must exist, because the instance label is updated at the
		/// end.
		/// </summary>
		public Instance(JObject server, string username, string password, string instanceURL = null)
		{
			s_elrobexApi = new ElrobexAPI(Manager.BuildNumber());
			s_elrobexApi.JwtToken = Manager.JwtToken;

			this.server = server;
			this.username = username;
			this.password = password;
			if (string.IsNullOrEmpty(instanceURL)) s_elrobexApi.SetInstanceURL(GetInstanceURL());
			else s_elrobexApi.SetInstanceURL(instanceURL);
			AddinModule.CurrentInstance.UpdateInstanceLabel(s_elrobexApi.InstanceUrl);
		}

		/// <summary>
		/// Each task builder returns a single task object. To send it, the caller must wrap it in a
		/// {"tasks":[...]} packet, as Activate and LoadModellerHome do.
		/// </summary>
		internal JObject HierarchyGetTask(string id, string dimensionid, string hierarchyid, string alias, int limit)
		{
			JObject item = new JObject();
			item.Add("task", "dimension.hierarchy.get");
			item.Add("id", id);
			item.Add("dimensionid", dimensionid);
			item.Add("hierarchyid", hierarchyid);
			item.Add("alias", alias);
			item.Add("limit", limit);

			return item;
		}

		internal JObject SetInstructionTask( string format )
		{
			JObject item = new JObject();
			item.Add("task", "functions.list.set");
			item.Add("format", format);
			return item;
		}

		internal JObject HomeTask()
		{
			JObject item = new JObject();
			item.Add("task", "home.directory");
			// full=1 asks for the full home directory; ActivateAsync sends the same flag through
			// the typed HomeDirectory call.
			item.Add("full", 1);
			return item;
		}

		internal JObject LoginTask()
		{
			JObject item = new JObject();
			item.Add("task", "login");
			item.Add("username", username);
			item.Add("password", password);
			// The first login attempt always carries a null tfa value; LoginIfRequired does not
			// use this builder.
			item.Add("tfa", null);
			return item;
		}

		internal JObject CubeValueTrace( string app, string cube, string elements)
		{
			JObject item = new JObject();
			item.Add("task", "cube.value.trace");
			item.Add("id", null);
			item.Add("activityid", app);
			item.Add("cubeid", cube);
			item.Add("elements", elements);
			return item;
		}

		internal JObject CubeFormulaGet(string app, string cube)
		{
			JObject item = new JObject();
			item.Add("task", "cube.formula.get");
			item.Add("id", null);
			item.Add("activityid", app);
			item.Add("cubeid", cube);
			return item;
		}

		/// <summary>
		/// Despite its name this runs synchronously. It blocks inside RequestBlocking and then
		/// calls back on the same thread with the tag and the payload, which is null when the
		/// request failed.
		/// </summary>
		internal void Async(string tag, CallbackInterface callback, Manager.Service service, JObject packet)
		{
			JObject payload = RequestBlocking(service, packet);
			callback.Response(tag, payload);
		}

		/// <summary>
		/// Decodes the access token's claims and takes the role from the "scopes" claim. A missing
		/// claim throws. When no token is present, the role is left unchanged.
		/// </summary>
		internal void SetRoleFromToken()
		{
			if (s_elrobexApi.JwtToken != null) {
				var handler = new JwtSecurityTokenHandler();
				var jwtSecurityToken = handler.ReadJwtToken(s_elrobexApi.JwtToken.AccessToken);
				var scopesClaim = jwtSecurityToken.Claims.FirstOrDefault(claim => claim.Type == "scopes");
				if (scopesClaim == null) {
					throw new Exception("No scopes claim");
				}
				SetRole (scopesClaim.Value);
			}
		}


		/// <summary>
		/// With a JWT, the role comes from the token and no network call is made. Otherwise it logs
		/// in with the password; "session already established" counts as success and keeps the
		/// current role. When TFA is requested, it prompts on the invoker's thread and retries with
		/// the code. Because awaits use ConfigureAwait(false), later field changes are marshalled
		/// back through InvokeWhenRequired.
		/// </summary>
		internal async Task<bool> LoginIfRequiredAsync(Control invoker, bool rethrow = false)
		{
			try {
				if (s_elrobexApi.JwtToken != null) {
					SetRoleFromToken ();
					_isAuthed = true;
					return true;
				}

				LoginResponse loginResponse = await s_elrobexApi.Server.LoginAsync(username, password, null).ConfigureAwait(false);
				// Matched against the exact message text; any other wording falls through to the
				// TFA check and then to the Success check.
				if (loginResponse.Message == "The session is already established.")
				{
					invoker.InvokeWhenRequired(form => _isAuthed = true);
					return true;
				}
				else if (loginResponse.TFA == 1)
				{
					string code = "";
					invoker.InvokeWhenRequired(form =>
					{
						using (InputBox inputBox = new InputBox("Enter Two Factor Authentication Code", "ELROBEX Instance Authentication", "", 6, "lock"))
						{
							code = inputBox.Result;
						}
					});

					// Only a code of exactly six characters is retried. A cancelled or shorter
					// entry logs the whole add-in out. A second attempt that fails falls through
					// to the final unauthenticated return.
					if (code != null && code.Length == 6)
					{
						loginResponse = await s_elrobexApi.Server.LoginAsync(username, password, code).ConfigureAwait(false);

						if (loginResponse.Success)
						{
							invoker.InvokeWhenRequired(form => {
								SetRole(loginResponse.Role);
								_isAuthed = true;
							});
							return true;
						}
					}
					else {
						invoker.InvokeWhenRequired(form =>
						{
							Manager.Logout();
							_isAuthed = false;
						});
						return false;
					}
				}
				else
				{
					if (loginResponse.Success)
					{
						invoker.InvokeWhenRequired(form => {
							SetRole(loginResponse.Role);
							_isAuthed = true;
						});
						return true;
					}
				}
			}
			catch (HttpError err)
			{
				// With rethrow, _isAuthed is cleared directly, not through the invoker, and the
				// exception reaches the caller, as LoginInstance expects. Without rethrow, control
				// falls to the final return false.
				System.Console.WriteLine(string.Format("Http Error: {0}\n\n{1}", err.Code, err.Content));
				if (rethrow){
					_isAuthed = false;
					throw;
				}
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.Message);
				if (rethrow)
				{
					_isAuthed = false;
					throw;
				}
			}

			// Reached by any unsuccessful response and by every exception that was not rethrown.
			invoker.InvokeWhenRequired(form => {
				_isAuthed = false;
			});
			return false;
		}

		/// <summary>
		/// Blocking counterpart of LoginIfRequiredAsync, with the same decision order. It waits on
		/// each login call with .Result and shows the TFA prompt on the calling thread, so no state
		/// change here is marshalled.
		/// </summary>
		internal bool LoginIfRequired(bool rethrow = false)
		{
			try
			{
				if (s_elrobexApi.JwtToken != null) {
					SetRoleFromToken ();
					_isAuthed = true;
					return true;
				}

				LoginResponse loginResponse = s_elrobexApi.Server.LoginAsync(username, password, null).Result;
				if (loginResponse.Message == "The session is already established.")
				{
					_isAuthed = true;
					return true;
				}
				else if (loginResponse.TFA == 1)
				{
					string code = "";
					using (InputBox inputBox = new InputBox("Enter Two Factor Authentication Code", "ELROBEX Instance Authentication", "", 6, "lock"))
					{
						code = inputBox.Result; 
					}

					if (code != null && code.Length == 6)
					{
						loginResponse = s_elrobexApi.Server.LoginAsync(username, password, code).Result;

						if (loginResponse.Success)
						{
							SetRole(loginResponse.Role);
							_isAuthed = true;
							return true;
						}
					}
					else {
						Manager.Logout();
						_isAuthed = false;
						return false;
					}
				}
				else
				{
					if (loginResponse.Success)
					{
						SetRole(loginResponse.Role);
						_isAuthed = true;
						return true;
					}
				}
			}
			catch (HttpError err)
			{
				System.Console.WriteLine(string.Format("Http Error: {0}\n\n{1}", err.Code, err.Content));
				if (rethrow) throw;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.Message);
				if (rethrow) throw;
			}

			_isAuthed = false;
			return false;
		}

		// Call this method to check users credentials against the server. If successful
		// the validation check will occur which identifies the user.
		public async Task ActivateAsync(Control invoker, string serverCodeName = null)
		{
			// Stops quietly when login fails; nothing is cleared or registered in that case.
			if (!await LoginIfRequiredAsync(invoker, false)) return;

			// Clears queued remote calls and the writeback cache, then registers this instance,
			// all on the invoker's thread. This happens after login, so a failed login leaves the
			// previous instance's batch intact.
			invoker.InvokeWhenRequired(form => {
				if (ELROBEXLib.CurrentInstance != null)
				{
					ELROBEXLib.CurrentInstance.BatchClear(null);
				}

				Manager.CacheVoid();
				if (ELROBEXLib.CurrentInstance != null)
				{
					ELROBEXLib.CurrentInstance.RegisterInstance(this);
				}
				else
				{
					Logging.GetDefaultInstance().Error("Instance", "Activate", "ELROBEXLib.CurrentInstance == null");
				}
			});

			try
			{
				// Only the cloud path passes a server code name. The refresh token is exchanged
				// for a token for that server. The new token is stored in both Manager and the
				// client, so later clients start with it, and the role is re-read because it comes
				// from the token's scopes.
				if (s_elrobexApi.JwtToken != null && serverCodeName != null)
				{
					string responseString = await ElrobexApi.Request.PostRawAsync("https://api.planning-cloud.example/api/v1/server/" + serverCodeName + "/reauthorize",
						"{ \"refresh_token\": \"" + s_elrobexApi.JwtToken.RefreshToken + "\" }",
						"Bearer " + s_elrobexApi.JwtToken.AccessToken);

					Token token = JsonConvert.DeserializeObject<Token>(responseString);
					// A response without an access token is treated as a failure; the catch below
					// logs it and rethrows.
					if (String.IsNullOrEmpty(token.AccessToken)) throw new Exception("Something went wrong getting token");
					Manager.JwtToken = token;
					s_elrobexApi.JwtToken = token;

					SetRoleFromToken ();
				}

				// The collaborator home is fetched for every role. A failed response throws, so
				// modeller data is never loaded without it.
				HomeDirectory response = await ElrobexApi.Server.HomeDirectory(1, "collaborator.service").ConfigureAwait(false);
				if (!response.Success) throw new Exception("Could not get HomeDirectory");
				invoker.InvokeWhenRequired(form => {
					homeCollaborator = JObject.FromObject(response);
				});

				if (IsModellerOrAnalyst)
				{
					// Results come back by position, so this list's order is relied on below:
					// index 0 is the home directory, 1 the set-instruction list and 2 the formula
					// list.
					List<Elrobex.API.Tasks.IElrobexTask> tasks = new List<Elrobex.API.Tasks.IElrobexTask>() {
						new Elrobex.API.Tasks.HomeDirectory() { Full = 1 },
						new Elrobex.API.Tasks.Functions.List.Set() { Format = "json" },
						new Elrobex.API.Tasks.Functions.List.Formula() { Format = "json" }
					};

					Elrobex.API.Tasks.ElrobexRequest request = Elrobex.API.Tasks.ElrobexRequest.Create(tasks);
					JObject responses = await request.PostAndGetJsonObjectAsync("server.service", ElrobexApi.Request, true);

					var results = responses["results"];
					var homeTask = results[0];
					var functionsListSetTask = results[1];
					var functionFormulasTask = results[2];

					// Each task result reports success as the string "1". A failed task leaves the
					// matching field unchanged instead of aborting activation.
					if ((string) (homeTask["result"]) == "1") {
						invoker.InvokeWhenRequired (form => {
							homeModeller = JObject.FromObject (homeTask);
							UpdateDataFromHome(homeModeller);
						});
					}
					if ((string) (functionsListSetTask["result"]) == "1") {
						invoker.InvokeWhenRequired (form => {
							// The list arrives as a JSON string inside "content", so it is parsed
							// a second time before it is converted.
							SetInstructions = JObject.Parse(((string) functionsListSetTask ["content"])).ToObject<Elrobex.API.Responses.Functions.List.Set>();
						});
					}
					if ((string)(functionFormulasTask["result"]) == "1") {
						invoker.InvokeWhenRequired(form => {
							WorkviewFunctions.LoadFromTask(functionFormulasTask.ToObject<Elrobex.API.Responses.Functions.List.Formula>());
						});
					}
				}
			}
			catch (Exception ex)
			{
				// Logged on the UI thread and rethrown, so callers such as SetActiveByCodename and
				// LoginInstance see the failure.
				invoker.InvokeWhenRequired(form => {
					Logging.GetDefaultInstance().Error("Instance", "ActivateAsync", ex.Message);
				});
				throw;
			}
		}

		// Call this method to check users credentials against the server. If successful
		// the validation check will occur which identifies the user.
		public void Activate()
		{
			// Unlike ActivateAsync, this clears the batch and writeback cache before login, so a
			// failed login still leaves them empty.
			if (ELROBEXLib.CurrentInstance != null)
			{
				ELROBEXLib.CurrentInstance.BatchClear(null);
			}

			Manager.CacheVoid();

			if (!LoginIfRequired(false)) return;

			if (ELROBEXLib.CurrentInstance != null)
			{
				ELROBEXLib.CurrentInstance.RegisterInstance(this);
			}
			else
			{
				Logging.GetDefaultInstance().Error("Instance", "Activate", "ELROBEXLib.CurrentInstance == null");
			}

			// Load up the user home information.
			JObject Packet = new JObject();
			JArray tasks = new JArray();

			tasks.Add(HomeTask());

			Packet.Add("tasks", tasks);

			// RequestBlocking returns null on any failure. In that case homeCollaborator keeps its
			// previous value and modeller data is not loaded.
			JObject response = RequestBlocking(Manager.Service.collaborator, Packet);
			if (response != null)
			{
				JArray results = (JArray)response["results"];
				JObject homeTask = (JObject)results[0];
				homeCollaborator = homeTask;
				// The modeller home is loaded only after the collaborator home arrived, and only
				// for roles that use the model service.
				if (_role == Utility.UserRole.Modeller || _role == Utility.UserRole.Analyst)
				{
					LoadModellerHome();
				}
			}
		}

		/// <summary>
		/// Sends the home and set-instruction tasks in one packet to the server service. The
		/// results are read by position: index 0 is home and index 1 is the list.
		/// </summary>
		void LoadModellerHome()
		{
			JObject Packet = new JObject();
			JArray tasks = new JArray();

			tasks.Add(HomeTask());
			tasks.Add(SetInstructionTask("json"));

			Packet.Add("tasks", tasks);

			JObject response = RequestBlocking(Manager.Service.server, Packet);
			if (response != null)
			{
				JArray results = (JArray)response["results"];
				JObject homeTask = (JObject)results[0];

				string result = (string)homeTask["result"];
				// The home is applied only when its result is "1", which also refreshes the model
				// cache.
				if (result.Equals("1"))
				{
					homeModeller = homeTask;
					UpdateDataFromHome(homeTask);
				}

				JObject setTask = (JObject)results[1];
				SetInstructions = JObject.Parse((string)setTask["content"]).ToObject<Elrobex.API.Responses.Functions.List.Set>();
			}
		}

		/// <summary>
		/// Blocks the calling thread until the response arrives. It returns null instead of
		/// throwing, both for HTTP errors and for any other failure, including a response that is
		/// not a JSON object. Example: a body "[1]" fails the JObject cast, so the method returns
		/// null.
		/// </summary>
		public JObject RequestBlocking(Manager.Service service, JObject payload)
		{
			string url = GetURL(service);
			string packet = payload.ToString();

			try
			{
				string responseString;
				Logging.GetDefaultInstance().Info("Instance", "RequestBlocking", "Payload size is: " + packet.Length.ToString() + " bytes");
				responseString = ElrobexApi.Request.PostAsync(url, packet, false, false).Result;

				return (JObject)JToken.Parse(responseString);
			}
			catch (HttpError err)
			{
				System.Console.WriteLine(string.Format("Http Error: {0}\n\n{1}", err.Code, err.Content));
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("Exception occured while talking to an instance.");
				System.Console.WriteLine(ex.Message);
			}

			return null;
		}

		internal string GetCodename() {
			string codename = (string)server["name"];
			return codename;
		}

		internal string GetURL(Manager.Service service)
		{
			string codename = (string)server["codename"];
			if (string.IsNullOrEmpty(codename)) {
				string url = (string)server["url"];
				if (!string.IsNullOrEmpty(url)) {
					if (url.Substring (url.Length - 1, 1) == "/") {
						url = url.Substring (0, url.Length - 1);
					}
				}
				return string.Format ("{0}/{1}.service", url, service);
			}
			else return string.Format ("https://{0}.planning-cloud.example:8090/{1}.service", codename, service);
		}

		/// <summary>
		/// Always derived from "codename" and ending in a slash. The constructor uses it only when
		/// no explicit URL was given.
		/// </summary>
		internal string GetInstanceURL()
		{
			return "https://" 
				+ (string)server["codename"] 
				+ ".planning-cloud.example:8090/";
		}

		internal JObject GetHomeModeller()
		{
			return homeModeller;
		}

		internal JObject GetHomeCollaborator()
		{
			return homeCollaborator;
		}

		// Depending on requirements this could become a service however for lists like so
		// it would seem as though it is not fit for purpose since it through away the id
		// and return just the name.
		public string GetActivityName(string activityID)
		{
			// Linear scan of the collaborator home's activities. It returns the first matching
			// name, or null when the home is not loaded or no id matches.
			if (homeCollaborator != null)
			{
				JArray activities = (JArray)homeCollaborator["activities"];
				for (int group = 0; group < activities.Count; group++)
				{
					JObject act = (JObject)activities[group];
					if (act != null)
					{
						if ((string)act["id"] == activityID)
						{
							return ((string)act["name"]);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// "workviewid" is always written, even as null, while "activityid" is added only when
		/// given.
		/// </summary>
		internal JToken WorkviewGet(string modelId, string activityId = null, string workviewId = null)
		{
			JObject items = new JObject();
			items.Add("task", "workview.get");
			items.Add("id", modelId);
			items.Add("workviewid", workviewId);
			if (activityId != null) {
				items.Add("activityid", activityId);
			}
			return items;
		}

		/// <summary>
		/// Each title becomes a dimension selection of id, type and element. A null title list
		/// produces an empty "titles" array, and "options" is always an empty object.
		/// </summary>
		internal JObject WorkviewExecute(string modelId, string activityId = null, string workviewId = null, List<WorkviewTitle> titles = null)
		{
			JObject items = new JObject();
			items.Add("task", "workview.execute");
			items.Add("id", modelId);
			items.Add("workviewid", workviewId);
			if (activityId != null) {
				items.Add("activityid", activityId);
			}

			JArray JSONTitles = new JArray();
			for (int i = 0; titles != null && i < titles.Count; i++)
			{
				WorkviewTitle title = titles[i];
				JObject JSONTitle = new JObject();
				JSONTitle.Add("id", title.GetDimensionId());
				JSONTitle.Add("type", "dimension");
				JSONTitle.Add("element", title.GetSelection());
				JSONTitles.Add(JSONTitle);
			}
			items.Add("titles", JSONTitles);
			items.Add("options", new JObject());

			return items;
		}

		/// <summary>
		/// Builds a cube.update carrying exactly one update. Its element path keeps the order of
		/// elms, and elms must not be null.
		/// </summary>
		internal JObject CellPut(string app, string cube, string[] elms, string value)
		{
			JObject items = new JObject(), definition = new JObject(), update = new JObject();
			JArray JUpdates = new JArray(), JElms = new JArray();

			items.Add("task", "cube.update");
			items.Add("activityid", app);
			items.Add("cubeid", cube);
			items.Add("definition", definition);
			definition.Add("updates", JUpdates);

			for (int i = 0; i < elms.Length; ++i)
			{
				JElms.Add(elms[i]);
			}
			update.Add("elements", JElms);
			update.Add("value", value);
			JUpdates.Add(update);

			return items;
		}

		/// <summary>
		/// Same shape as CellPut plus "tag", which comes back on the result so a response can be
		/// matched to its input.
		/// </summary>
		internal JObject CellPutSend(string input, string app, string cube, string[] elms, string value)
		{
			JObject items = new JObject(), definition = new JObject(), update = new JObject();
			JArray JUpdates = new JArray(), JElms = new JArray();

			items.Add("task", "cube.update");
			items.Add("activityid", app);
			items.Add("tag", input);
			items.Add("cubeid", cube);
			items.Add("definition", definition);
			definition.Add("updates", JUpdates);

			for (int i = 0; i < elms.Length; ++i)
			{
				JElms.Add(elms[i]);
			}
			update.Add("elements", JElms);
			update.Add("value", value);
			JUpdates.Add(update);

			return items;
		}

		/// <summary>
		/// Set-instruction list from the server service. It stays null unless the modeller or
		/// analyst activation path loaded it.
		/// </summary>
		public Elrobex.API.Responses.Functions.List.Set SetInstructions {
			get;
			private set;
		}

		/// <summary>
		/// Flattens the nested batch lists from the registered calls, keeping only calls of one
		/// function. A null worksheetKey means every sheet, and null sub-lists are skipped. The
		/// original order is kept, because BatchSetRequestAsync pairs results to calls by index.
		/// </summary>
		private List<ELROBEXLib.XLLContainer.RemoteCall> gatherRemoteCallsOfType(ELROBEXLib.XLLContainer.RemoteCall.Function func, string worksheetKey)
		{
			List<ELROBEXLib.XLLContainer.RemoteCall> listOfRemoteCalls = new List<ELROBEXLib.XLLContainer.RemoteCall>();
			List<List<ELROBEXLib.XLLContainer.RemoteCall>> batch = ELROBEXLib.CurrentInstance.BatchAll();

			for (int listNo = 0; listNo < batch.Count; listNo++)
			{
				List<ELROBEXLib.XLLContainer.RemoteCall> currentBatch = batch[listNo];
				if (currentBatch != null)
				{
					for (int callNo = 0; callNo < currentBatch.Count; callNo++)
					{
						ELROBEXLib.XLLContainer.RemoteCall call = currentBatch[callNo];

						if (worksheetKey == null || call.IsOnWorksheet(worksheetKey))
						{
							if (call.GetFunction() == func)
							{
								listOfRemoteCalls.Add(call);
							}
						}
					}
				}
			}

			return listOfRemoteCalls;
		}

		// Returns the names of sheets with CubeSets in current queue.
		internal HashSet<string> hasCubeSetsInBatch(string worksheetKey)
		{
			List<List<ELROBEXLib.XLLContainer.RemoteCall>> batch = ELROBEXLib.CurrentInstance.BatchAll();
			HashSet<string> result = new HashSet<string>();

			for (int listNo = 0; listNo < batch.Count; listNo++)
			{
				List<ELROBEXLib.XLLContainer.RemoteCall> currentBatch = batch[listNo];
				if (currentBatch != null)
				{
					for (int callNo = 0; callNo < currentBatch.Count; callNo++)
					{
						ELROBEXLib.XLLContainer.RemoteCall call = currentBatch[callNo];

						if (worksheetKey == null || call.IsOnWorksheet(worksheetKey))
						{
							if (call.GetFunction() == ELROBEXLib.XLLContainer.RemoteCall.Function.CubeSet)
							{
								foreach (var sheetName in call.Worksheets)
								{
									if (!string.IsNullOrEmpty(sheetName)) result.Add(sheetName);
								}
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Runs one request per function type, in this fixed order, and recalculates after each.
		/// Because the batch is read again on the next pass, calls queued by that recalculation for
		/// later types are sent in the same refresh. CubeSet comes before CubeGet, so gets are
		/// requested after the writes were sent.
		/// </summary>
		internal async Task BatchProcessAsync(Excel._Application excelApp, bool refreshWorkbook, string worksheetKey, FormAwait frmWaiting, bool removeCubeSends)
		{
			ELROBEXLib.XLLContainer.RemoteCall.Function[] orderOfProcessing = new ELROBEXLib.XLLContainer.RemoteCall.Function[]
			{
				ELROBEXLib.XLLContainer.RemoteCall.Function.VariableGet,
				ELROBEXLib.XLLContainer.RemoteCall.Function.ParentCount,
				ELROBEXLib.XLLContainer.RemoteCall.Function.ParentGet,
				ELROBEXLib.XLLContainer.RemoteCall.Function.ChildCount,
				ELROBEXLib.XLLContainer.RemoteCall.Function.ChildGet,
				ELROBEXLib.XLLContainer.RemoteCall.Function.AliasGet,
				ELROBEXLib.XLLContainer.RemoteCall.Function.CubeGetFirst,
				ELROBEXLib.XLLContainer.RemoteCall.Function.CubeSet,
				ELROBEXLib.XLLContainer.RemoteCall.Function.CubeGet
			};

			// When the user declined sending, the CubeSet phase is dropped and those calls are not
			// sent in this refresh.
			if (removeCubeSends) orderOfProcessing = orderOfProcessing.Where(x => x != ELROBEXLib.XLLContainer.RemoteCall.Function.CubeSet).ToArray();

			var accessErrors = new List<string>();

			for (int batchFunction = 0; batchFunction < orderOfProcessing.Length; batchFunction++)
			{
				List<ELROBEXLib.XLLContainer.RemoteCall> currentBatch = gatherRemoteCallsOfType(orderOfProcessing[batchFunction], worksheetKey);
				if (currentBatch.Count > 0)
				{
					// Errors from each phase are collected. A "Not Authenticated" exception from
					// BatchSetRequestAsync ends the loop and reaches Recalculate's handler.
					accessErrors.AddRange(await BatchSetRequestAsync(currentBatch, orderOfProcessing[batchFunction]));
					frmWaiting.InvokeWhenRequired(form => {
						if (refreshWorkbook)
						{
							Manager.RecalculateWorkbook(excelApp, null);
						}
						else
						{
							Manager.RecalculateWorksheet(excelApp);
						}
					});
				}
			}

			// Errors are sorted and the first five are listed with a count of the rest. Example: 8
			// errors give five lines plus "And 3 more errors...".
			if (accessErrors != null && accessErrors.Count > 0)
			{
				accessErrors.Sort();
				StringBuilder errorMessage = new StringBuilder();
				errorMessage.AppendLine("Error occurred while processing cell values:");
				errorMessage.AppendLine();
				errorMessage.AppendLine($"Total Errors: {accessErrors.Count}");
				errorMessage.AppendLine();

				// Add the first few errors to the message
				int maxErrorsToShow = 5;
				int errorsShown = 0;

				foreach (var error in accessErrors)
				{
					errorMessage.AppendLine("- " + error);
					if (++errorsShown >= maxErrorsToShow)
						break;
				}

				if (accessErrors.Count > maxErrorsToShow)
				{
					int remainingErrors = accessErrors.Count - maxErrorsToShow;
					errorMessage.AppendLine($"And {remainingErrors} more errors...");
				}

				errorMessage.Append("\n\nWould you like to open the error logs to view more details?");

				frmWaiting.InvokeWhenRequired(form => {
					if (MsgBox.Show(errorMessage.ToString(), "Error", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == DialogResult.Yes)
					{
						// Opens the ACCESS log file through the shell, where each failed call was
						// written in detail.
						System.Diagnostics.Process.Start(Utility.Logging.GetInstance("ACCESS").Filename);
					}
				});
			}
		}

		/// <summary>
		/// Builds one task per call, all of one function type, and sends them as a single request
		/// to the collaborator service. The i-th result is applied to the i-th call, so both lists
		/// must be the same length and in the same order. It returns the messages meant for the
		/// user.
		/// </summary>
		private async Task<List<string>> BatchSetRequestAsync(List<ELROBEXLib.XLLContainer.RemoteCall> currentBatch, ELROBEXLib.XLLContainer.RemoteCall.Function func)
		{
			// Return a list of any messages.
			List<string> accessErrors = new List<string>();

			// Before we run the query, to ensure we do not have login issues,
			// which is more than likely on high demand calls (this prevents the
			// reactive login)
			if (!LoginIfRequired(false)) throw new Exception("Not Authenticated");

			// Every branch below copies the call's input as the task tag, so the server's result
			// can carry it back for logging.
			List<Elrobex.API.Tasks.IElrobexTask> tasks = new List<Elrobex.API.Tasks.IElrobexTask>();
			switch (func)
			{
				case ELROBEXLib.XLLContainer.RemoteCall.Function.CubeGet:
					{
						for (int i = 0; i < currentBatch.Count; i++)
						{
							ELROBEXLib.XLLContainer.RemoteCallCubeGet call = (ELROBEXLib.XLLContainer.RemoteCallCubeGet)currentBatch[i];
							// The element path is joined with "|" and each "»" is replaced by the
							// literal text "&raquo". Example: elements {"A","B»C"} become
							// "A|B&raquoC".
							tasks.Add(new Elrobex.API.Tasks.CubeValue()
							{
								Tag = call.GetInput(),
								ActivityID = call.GetApplication(),
								CubeID = call.GetCube(),
								Elements = string.Join("|", call.GetElms()).Replace("»", "&raquo") // Needed
							});
						}
					}
					break;
				case ELROBEXLib.XLLContainer.RemoteCall.Function.CubeGetFirst:
					{
						for (int i = 0; i < currentBatch.Count; i++)
						{
							ELROBEXLib.XLLContainer.RemoteCallCubeGetFirst call = (ELROBEXLib.XLLContainer.RemoteCallCubeGetFirst)currentBatch[i];
							tasks.Add(new Elrobex.API.Tasks.CubeValue()
							{
								Tag = call.GetInput(),
								ActivityID = call.GetApplication(),
								CubeID = call.GetCube(),
								Elements = string.Join("|", call.GetElms()).Replace("»", "&raquo") // Needed
							});
						}
					}
					break;
				case ELROBEXLib.XLLContainer.RemoteCall.Function.CubeSet:
					for (int i = 0; i < currentBatch.Count; i++)
					{
						ELROBEXLib.XLLContainer.RemoteCallCubeSet call = (ELROBEXLib.XLLContainer.RemoteCallCubeSet)currentBatch[i];
						tasks.Add(new Elrobex.API.Tasks.CubeUpdate()
						{
							Tag = call.GetInput(),
							ActivityID = call.GetApplication(),
							CubeID = call.GetCube(),
							Definition = new Elrobex.API.Data.CubeUpdateDefinition()
							{
								Updates = new List<Elrobex.API.Data.CubeUpdateData>()
								{
									new Elrobex.API.Data.CubeUpdateData()
									{
										// Unlike reads, a write sends its elements as a list
										// instead of a joined string.
										Elements = call.GetElms().ToList<string>(),
										Value = call.GetValue()
									}
								}
							}
						});
					}
					break;
				case ELROBEXLib.XLLContainer.RemoteCall.Function.VariableGet:
					for (int i = 0; i < currentBatch.Count; i++)
					{
						ELROBEXLib.XLLContainer.RemoteCallVariableGet call = (ELROBEXLib.XLLContainer.RemoteCallVariableGet)currentBatch[i];
						tasks.Add(new Elrobex.API.Tasks.VariableGet()
						{
							Tag = call.GetInput(),
							ActivityID = call.GetApplication(),
							Variable = call.GetVariable()
						});
					}
					break;
				case ELROBEXLib.XLLContainer.RemoteCall.Function.ChildCount:
					for (int i = 0; i < currentBatch.Count; i++)
					{
						ELROBEXLib.XLLContainer.RemoteCallChildCount call = (ELROBEXLib.XLLContainer.RemoteCallChildCount)currentBatch[i];
						tasks.Add(new Elrobex.API.Tasks.DimensionHierarchyChildCount()
						{
							Tag = call.GetInput(),
							ActivityID = call.GetApplication(),
							Dimension = call.GetDimension(),
							Hierarchy = call.GetHierarchy(),
							Element = call.GetElement()
						});
					}
					break;
				case ELROBEXLib.XLLContainer.RemoteCall.Function.ChildGet:
					for (int i = 0; i < currentBatch.Count; i++)
					{
						ELROBEXLib.XLLContainer.RemoteCallChildGet call = (ELROBEXLib.XLLContainer.RemoteCallChildGet)currentBatch[i];
						tasks.Add(new Elrobex.API.Tasks.DimensionHierarchyChildGet()
						{
							Tag = call.GetInput(),
							ActivityID = call.GetApplication(),
							Dimension = call.GetDimension(),
							Hierarchy = call.GetHierarchy(),
							Element = call.GetElement(),
							Index = call.GetIndex()
						});
					}
					break;
				case ELROBEXLib.XLLContainer.RemoteCall.Function.ParentCount:
					for (int i = 0; i < currentBatch.Count; i++)
					{
						ELROBEXLib.XLLContainer.RemoteCallParentCount call = (ELROBEXLib.XLLContainer.RemoteCallParentCount)currentBatch[i];
						tasks.Add(new Elrobex.API.Tasks.DimensionHierarchyParentCount()
						{
							Tag = call.GetInput(),
							ActivityID = call.GetApplication(),
							Dimension = call.GetDimension(),
							Hierarchy = call.GetHierarchy(),
							Element = call.GetElement()
						});
					}
					break;
				case ELROBEXLib.XLLContainer.RemoteCall.Function.ParentGet:
					for (int i = 0; i < currentBatch.Count; i++)
					{
						ELROBEXLib.XLLContainer.RemoteCallParentGet call = (ELROBEXLib.XLLContainer.RemoteCallParentGet)currentBatch[i];
						tasks.Add(new Elrobex.API.Tasks.DimensionHierarchyParentGet()
						{
							Tag = call.GetInput(),
							ActivityID = call.GetApplication(),
							Dimension = call.GetDimension(),
							Hierarchy = call.GetHierarchy(),
							Element = call.GetElement(),
							Index = call.GetIndex()
						});
					}
					break;
				case ELROBEXLib.XLLContainer.RemoteCall.Function.AliasGet:
					for (int i = 0; i < currentBatch.Count; i++)
					{
						ELROBEXLib.XLLContainer.RemoteCallAliasGet call = (ELROBEXLib.XLLContainer.RemoteCallAliasGet)currentBatch[i];
						tasks.Add(new Elrobex.API.Tasks.DimensionAliasGet()
						{
							Tag = call.GetInput(),
							ActivityID = call.GetApplication(),
							Dimension = call.GetDimension(),
							Alias = call.GetAlias(),
							Element = call.GetElement()
						});
					}
					break;
			}
			Elrobex.API.Tasks.ElrobexRequest request = Elrobex.API.Tasks.ElrobexRequest.Create(tasks);
			// After this await, the rest of the method runs off the UI thread, because of
			// ConfigureAwait(false).
			ElrobexResponse responses = await request.PostAndGetElrobexResponseAsync("collaborator.service", ElrobexApi.Request, true).ConfigureAwait(false);

			if (responses != null)
			{
				// Turns the queueing flag off once a response exists, before any values are
				// written back.
				BatchQueueing(false);

				for (int i = 0; i < currentBatch.Count; i++)
				{
					ELROBEXLib.XLLContainer.RemoteCall call = currentBatch[i];
					IElrobexTaskResponse result = responses.Results[i];

					switch (call.GetFunction())
					{
						// A successful read ends up as the number when one is present, otherwise
						// as the string, otherwise as 0. A failed read gets "*ERROR".
						case ELROBEXLib.XLLContainer.RemoteCall.Function.CubeGet:
							ELROBEXLib.XLLContainer.RemoteCallCubeGet rcCGet = (ELROBEXLib.XLLContainer.RemoteCallCubeGet)call;
							if (!result.Success)
							{
								rcCGet.SetValue("*ERROR");
							}
							else
							{
								// Apply value.
								if (result.Fields.ContainsKey("string"))
								{
									rcCGet.SetValue((string)result.Fields["string"]);
								}

								if (result.Fields.ContainsKey("number"))
								{
									rcCGet.SetValue((double)result.Fields["number"]);
								}
								else if (result.Fields.ContainsKey("string"))
								{
									rcCGet.SetValue((string)result.Fields["string"]);
								}
								else
								{
									rcCGet.SetValue(0);
								}
								CacheForWriteback(rcCGet);
							}
							break;

						case ELROBEXLib.XLLContainer.RemoteCall.Function.CubeGetFirst:
							ELROBEXLib.XLLContainer.RemoteCallCubeGetFirst rcCGetF = (ELROBEXLib.XLLContainer.RemoteCallCubeGetFirst)call;
							if (!result.Success)
							{
								rcCGetF.SetValue("*ERROR");
							}
							else
							{
								// Apply value.
								if (result.Fields.ContainsKey("number"))
								{
									rcCGetF.SetValue((double)result.Fields["number"]);
								}
								else if (result.Fields.ContainsKey("string"))
								{
									rcCGetF.SetValue((string)result.Fields["string"]);
								}
								else
								{
									rcCGetF.SetValue(0);
								}
								CacheForWriteback(rcCGetF);
							}
							break;

						// Alias, count and variable failures write "*ERROR", while child and
						// parent name failures write an empty string.
						case ELROBEXLib.XLLContainer.RemoteCall.Function.AliasGet:
							ELROBEXLib.XLLContainer.RemoteCallAliasGet rcAG = (ELROBEXLib.XLLContainer.RemoteCallAliasGet)call;
							if (!result.Success)
							{
								rcAG.SetValue("*ERROR");
							}
							else
							{
								rcAG.SetValue((string)result.Fields["value"]);
							}
							break;

						case ELROBEXLib.XLLContainer.RemoteCall.Function.ChildCount:
							ELROBEXLib.XLLContainer.RemoteCallChildCount rcCC = (ELROBEXLib.XLLContainer.RemoteCallChildCount)call;
							if (!result.Success)
							{
								rcCC.SetValue("*ERROR");
							}
							else
							{
								rcCC.SetValue((int)result.Fields["value"]);
							}
							break;

						case ELROBEXLib.XLLContainer.RemoteCall.Function.ParentCount:
							ELROBEXLib.XLLContainer.RemoteCallParentCount rcPC = (ELROBEXLib.XLLContainer.RemoteCallParentCount)call;
							if (!result.Success)
							{
								rcPC.SetValue("*ERROR");
							}
							else
							{
								rcPC.SetValue((int)result.Fields["value"]);
							}
							break;

						case ELROBEXLib.XLLContainer.RemoteCall.Function.CubeSet:
							ELROBEXLib.XLLContainer.RemoteCallCubeSet rcCS = (ELROBEXLib.XLLContainer.RemoteCallCubeSet)call;
							
						    // A write can report errors inside an otherwise successful response.
						    // The first entry of "update_errors" becomes the message and Result
						    // "0" marks it failed, so the reporting below treats it like any other
						    // failure.
						    if (result.Fields != null && result.Fields.TryGetValue("update_errors", out var tokenValue)) {
                                if (tokenValue is JObject errorsObject && errorsObject.HasValues) {
                                    result.Message = errorsObject.Properties().First().Value.ToString();
                                    result.Result = "0";
                                }
                            }

							if (!result.Success)
							{
								rcCS.SetValue(false);
							}
							else
							{
								rcCS.SetValue(true);
							}
                            break;

						case ELROBEXLib.XLLContainer.RemoteCall.Function.ChildGet:
							ELROBEXLib.XLLContainer.RemoteCallChildGet rcCG = (ELROBEXLib.XLLContainer.RemoteCallChildGet)call;
							if (!result.Success)
							{
								rcCG.SetValue("");
							}
							else
							{
								rcCG.SetValue((string)result.Fields["value"]);
							}
							break;
						case ELROBEXLib.XLLContainer.RemoteCall.Function.ParentGet:
							ELROBEXLib.XLLContainer.RemoteCallParentGet rcPG = (ELROBEXLib.XLLContainer.RemoteCallParentGet)call;
							if (!result.Success)
							{
								rcPG.SetValue("");
							}
							else
							{
								rcPG.SetValue((string)result.Fields["value"]);
							}
							break;

						case ELROBEXLib.XLLContainer.RemoteCall.Function.VariableGet:
							ELROBEXLib.XLLContainer.RemoteCallVariableGet rcVG = (ELROBEXLib.XLLContainer.RemoteCallVariableGet)call;
							if (!result.Success)
							{
								rcVG.SetValue("*ERROR");
							}
							else
							{
								rcVG.SetValue((string)result.Fields["value"]);
							}
							break;
					}

					// Every failure is written to the ACCESS log with its tag and, when known,
					// every cell as column:row. Only calls with addresses also add a short message
					// for the user, built from the first cell plus a count of the others.
					if (!result.Success)
					{
						if (call.Addresses != null && call.Addresses.Count > 0) {
							List<string> cells = new List<string>();
							foreach (CallerAddress address in call.Addresses) {
								cells.Add(string.Format("{0}:{1}", Utility.Utilities.GetExcelColumnName(address.Column1), address.Row1));
							}
							string cellReferences = string.Join(", ", cells);
							string errorMessage = result.Message ?? result.Error ?? string.Empty;
							string logMessage = errorMessage + (string.IsNullOrEmpty(result.Tag) ? "" : "\n\t\t\t\t" + result.Tag) + "\n\t\t\t\tCells: " + cellReferences;
							Utility.Logging.GetInstance("ACCESS").Error("Instance", call.GetFunction().ToString(), logMessage);
						} else {
							string errorMessage = result.Message ?? result.Error ?? string.Empty;
							string logMessage = errorMessage + (string.IsNullOrEmpty(result.Tag) ? "" : "\n\t\t\t\t" + result.Tag);
							Utility.Logging.GetInstance("ACCESS").Error("Instance", call.GetFunction().ToString(), logMessage);
						}
						if (call.Addresses != null && call.Addresses.Count > 0)
						{
							if (result.Message != null)
							{
								if (result.Message.Contains("No access available"))
								{
									// Example: addresses B3, B4 and B5 give "No access on cell
									// [B:3] and 2 more..". Any text from "Most restrictive item:"
									// onward is appended after that.
									string errorMessage = $"No access on cell [{Utility.Utilities.GetExcelColumnName(call.Addresses[0].Column1)}:{call.Addresses[0].Row1}]{(call.Addresses.Count > 1 ? $" and {call.Addresses.Count - 1} more." : "")}.";
									int indexOfMostRestrictiveItem = result.Message.IndexOf("Most restrictive item:");
									if (indexOfMostRestrictiveItem != -1)
									{
										// Extract the error message
										string mostRestrictiveItem = result.Message.Substring(indexOfMostRestrictiveItem);
										errorMessage += " " + mostRestrictiveItem;
									}
									accessErrors.Add(errorMessage);
								}
								else
								{
									accessErrors.Add($"{call.GetFunction()} error ({result.Message}) on cell [{Utility.Utilities.GetExcelColumnName(call.Addresses[0].Column1)}:{call.Addresses[0].Row1}]{(call.Addresses.Count > 1 ? $" and {call.Addresses.Count - 1} more." : "")}.");
								}
							}
							else if (result.Error != null)
							{
								accessErrors.Add($"{call.GetFunction()} error ({result.Error}) on cell [{Utility.Utilities.GetExcelColumnName(call.Addresses[0].Column1)}:{call.Addresses[0].Row1}]{(call.Addresses.Count > 1 ? $" and {call.Addresses.Count - 1} more." : "")}.");
							}
						}
					}
				}
			}
			
			return accessErrors;
		}
		
		internal DateTime BatchLastCall()
		{
			return batchLastCall;
		}
		/// <summary>
		/// Set once when the Instance is created and returned unchanged by BatchLastCall.
		/// </summary>
		private DateTime batchLastCall = DateTime.Now;

		public void BatchQueueing(bool value)
		{
			batchQueueing = value;
		}
		bool batchQueueing = true;
		bool batchProcessing = false;

		ELROBEXLib.XLLContainer.RemoteCall.Function batchProcessingSet = ELROBEXLib.XLLContainer.RemoteCall.Function.Unknown;

		private void CacheForWriteback(ELROBEXLib.XLLContainer.RemoteCall c)
		{
		}

		// Given a model and dimension this method returns its ID.
		// The lists are cache interally and are only update automatically
		// on a successfuly login event.
		public string DimensionIDFromName(string modelID, string name)
		{
			lock (ModelLock)
			{
				// Exact, case-sensitive name match within one model; the first match wins. It
				// returns null when the model is not cached, has no dimensions, or has no such
				// name.
				if (_models.TryGetValue(modelID, out var m)) {
					if (m.Dimensions != null) {
						foreach (var d in m.Dimensions) {
							if (d.Name == name) {
								return d.ID;
							}
						}
					}
				}
			}
			return null;
		}
		// Given a JSON task update the class data structures
		// for models, and dimensions.
		private void UpdateDataFromHome(JObject task)
		{
			// A home task without "models" leaves the cache untouched. Otherwise it is fully
			// replaced. A duplicate model ID in the array makes Dictionary.Add throw part-way
			// through.
			if (task.ContainsKey("models"))
			{
				JArray mods = (JArray)task["models"];

				lock (ModelLock)
				{
					_models.Clear();

					for (int i = 0; i < mods.Count; ++i)
					{
						Elrobex.API.Data.Model.Model m = JsonConvert.DeserializeObject<Elrobex.API.Data.Model.Model>(mods[i].ToString());
						_models.Add(m.ID, m);
					}
				}
			}
		}

		/// <summary>
		/// Forces refetch of models for instance.
		/// </summary>
		public async Task<bool> FetchModelList()
		{
			// Get updated list of models (so we know if have permissions to models).
			try
			{
				// Merges rather than replaces. New IDs are added and IDs no longer listed are
				// removed. Models already cached keep their existing objects. Keys to remove are
				// collected first, because removing entries while enumerating a dictionary throws.
				ModelListResponse models = await ElrobexApi.Model.ModelListAsync();
				if (models.Success)
				{
					lock (ModelLock)
					{
						foreach (var m in models.Models)
						{
							if (!_models.ContainsKey(m.ID))
							{
								_models.Add(m.ID, m);
							}
						}
						var keysToRemove = new List<string>();

						foreach (var pair in _models)
						{
							bool found = false;
							foreach (var m in models.Models)
							{
								if (pair.Key == m.ID)
								{
									found = true;
									break;
								}
							}
							if (!found)
							{
								keysToRemove.Add(pair.Key);
							}
						}
						foreach (var key in keysToRemove) _models.Remove(key);
						return true;
					}
				}
			}
			catch(Exception)
			{
				// Any failure shows a message box and returns false. An unsuccessful response
				// returns false silently.
				MessageBox.Show("Failed to fetch Model List.", "ELROBEX", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return false;
		}

		/// <summary>
		/// Returns Manager's active instance only when it is logged in. Otherwise it returns null,
		/// optionally after warning the user.
		/// </summary>
		public static Instance GetElrobexInstance(bool showError = false) {
			Instance elrobex = Manager.GetActiveInstance();
			if (elrobex == null || !elrobex.IsAuthed) {
                if (showError) MessageBox.Show("The user is not authenticated with the active instance.", "ELROBEX", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            } else {
                return elrobex;
            }
		}
	}
}
