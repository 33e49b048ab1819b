// Stand-in for the ELROBEX planning server, written for this project (not the real server).
// Server.cs: the HTTP side of lib/Elrobex.API/PROTOCOL.md on 127.0.0.1: the task services
// (server/model/collaborator.service), the session cookie, and the v1 dimension routes of api.service.
// Run as a program (`mono ElrobexServer.exe [port] [model.json]`) or in a test process (Server.Start()).

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElrobexServer
{
	public sealed partial class Server : IDisposable
	{
		static readonly string[] Services = { "/server.service", "/model.service", "/collaborator.service" };

		readonly HttpListener _listener = new HttpListener();
		readonly HashSet<string> _sessions = new HashSet<string>();
		readonly Dictionary<string, JObject> _jobs = new Dictionary<string, JObject>();

		/// <summary>"http://127.0.0.1:{port}/".</summary>
		public string Url { get; }

		/// <summary>The live in-memory model, loaded from model.json; tasks read and change it.</summary>
		public JObject Data { get; }

		Server(int port, JObject data)
		{
			Data = data;
			Url = $"http://127.0.0.1:{port}/";
			_listener.Prefixes.Add(Url);
			_listener.Start();
			new Thread(Listen) { IsBackground = true, Name = "ElrobexServer" }.Start();
		}

		/// <summary>Starts serving the embedded model.json on the port (0: a free one).</summary>
		public static Server Start(int port = 0) => Start(port, LoadEmbedded());

		internal static Server Start(int port, JObject data) => new Server(port == 0 ? FreePort() : port, data);

		public void Dispose()
		{
			if (!_listener.IsListening) return;
			_listener.Stop();
			_listener.Close();
		}

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
			var data = args.Length > 1 ? JObject.Parse(File.ReadAllText(args[1])) : LoadEmbedded();
			using (var server = Start(port, data))
			{
				Console.WriteLine(server.Url);
				Console.WriteLine("ELROBEX stand-in server: press Enter or Ctrl+C to stop.");
				if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite); // no console input: serve until killed
			}
		}

		static JObject LoadEmbedded()
		{
			using (var stream = typeof(Server).Assembly.GetManifestResourceStream("ElrobexServer.model.json"))
			using (var reader = new StreamReader(stream, Encoding.UTF8))
				return JObject.Parse(reader.ReadToEnd());
		}

		static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		void Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try { context = _listener.GetContext(); }
				catch (Exception) { return; } // stopped
				ThreadPool.QueueUserWorkItem(_ => Handle(context));
			}
		}

		void Handle(HttpListenerContext context)
		{
			var request = context.Request;
			string path = request.Url.AbsolutePath;
			int status;
			JToken body;
			try
			{
				lock (Data)
				{
					if (request.HttpMethod == "POST" && Services.Contains(path)) (status, body) = HandleTasks(context);
					else if (request.HttpMethod == "GET" && path.StartsWith("/api.service/v1/")) (status, body) = HandleV1(context, path);
					else (status, body) = (404, Error("Not found."));
				}
			}
			catch (Exception ex)
			{
				(status, body) = (500, Error(ex.Message));
			}
			var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		static JObject Error(string message) => new JObject { ["error"] = message };

		string Session(HttpListenerRequest request)
		{
			string id = request.Cookies["session"]?.Value;
			return id != null && _sessions.Contains(id) ? id : null;
		}

		bool HasBearer(HttpListenerRequest request)
		{
			string header = request.Headers["Authorization"];
			return header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && header.Substring(7).Trim().Length > 0;
		}

		(int, JToken) HandleTasks(HttpListenerContext context)
		{
			JArray tasks;
			try
			{
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					tasks = JObject.Parse(reader.ReadToEnd())["tasks"] as JArray;
			}
			catch (JsonException ex)
			{
				return (400, Error("The body is not JSON: " + ex.Message));
			}
			if (tasks == null || tasks.Any(t => !(t is JObject))) return (400, Error("The body must be {\"tasks\":[{\"task\":…}, …]}."));

			bool hasSession = Session(context.Request) != null;
			bool authed = hasSession || HasBearer(context.Request);
			if (!authed && !tasks.Any(t => (string)t["task"] == "login")) return (401, Error("Not authenticated."));

			var results = new JArray();
			foreach (JObject task in tasks)
			{
				string name = (string)task["task"];
				JObject result;
				if (name == "login") result = Login(task, hasSession, context.Response, ref authed);
				else if (!authed) result = Fail("Not authenticated.");
				else result = Run(name, task);
				if (task["tag"] != null) result["tag"] = task["tag"];
				results.Add(result);
			}
			return (200, new JObject { ["results"] = results });
		}

		JObject Login(JObject task, bool hasSession, HttpListenerResponse response, ref bool authed)
		{
			var user = (JObject)Data["user"];
			if (hasSession) return Ok(new JObject { ["message"] = "The session is already established.", ["role"] = user["role"] });
			if (!Names.Same((string)task["username"], (string)user["name"]) || (string)task["password"] != (string)user["password"])
				return Fail("Invalid username or password.");
			string code = (string)user["tfa"];
			if (!string.IsNullOrEmpty(code) && (string)task["tfa"] != code)
			{
				var result = Fail("A two-factor authentication code is required.");
				result["tfa"] = 1;
				return result;
			}
			string session = Guid.NewGuid().ToString("N");
			_sessions.Add(session);
			response.AppendHeader("Set-Cookie", $"session={session}; Path=/");
			authed = true;
			return Ok(new JObject { ["role"] = user["role"] });
		}

		static JObject Ok(JObject fields = null)
		{
			var result = new JObject { ["result"] = "1" };
			if (fields != null) result.Merge(fields);
			return result;
		}

		static JObject Fail(string message) => new JObject { ["result"] = "0", ["message"] = message };

		/// <summary>GET api.service/v1/models/{model}/dimensions/{dimension}[/hierarchies[/{hierarchy}/elements]].</summary>
		(int, JToken) HandleV1(HttpListenerContext context, string path)
		{
			var request = context.Request;
			if (Session(request) == null && !HasBearer(request)) return (401, Error("Not authenticated."));
			var parts = path.Substring("/api.service/v1/".Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
			if (parts.Length < 4 || parts[0] != "models" || parts[2] != "dimensions") return (404, Error("Not found."));
			var dimension = Model.Find(Data, parts[1])?.FindDimension(parts[3]);
			if (dimension == null) return (404, Error("Not found."));

			if (parts.Length == 4)
			{
				bool aliases = string.Equals(request.QueryString["aliases"], "true", StringComparison.OrdinalIgnoreCase);
				return (200, new JObject
				{
					["id"] = dimension.ID,
					["name"] = dimension.Name,
					["type"] = dimension.Json["type"],
					["aliases"] = aliases ? IdsAndNames(dimension.Json["aliases"]) : new JArray()
				});
			}
			if (parts[4] != "hierarchies") return (404, Error("Not found."));
			if (parts.Length == 5) return (200, IdsAndNames(dimension.Json["hierarchies"]));

			var hierarchy = dimension.FindHierarchy(parts[5]);
			if (hierarchy == null || parts.Length != 7 || parts[6] != "elements") return (404, Error("Not found."));
			string aliasName = request.QueryString["alias"];
			var alias = string.IsNullOrEmpty(aliasName) ? null : dimension.FindAlias(aliasName);
			if (!string.IsNullOrEmpty(aliasName) && alias == null) return (404, Error("Not found."));
			return (200, new JArray(hierarchy.All.Select(n => new JObject
			{
				["name"] = alias == null ? n.Name : Dimension.AliasValue(alias, n),
				["principal"] = n.Name,
				["type"] = n.Type,
				["depth"] = n.Level
			})));
		}

		static JArray IdsAndNames(JToken array) =>
			new JArray(((array as JArray) ?? new JArray()).Select(o => new JObject { ["id"] = o["id"], ["name"] = o["name"] }));
	}
}
