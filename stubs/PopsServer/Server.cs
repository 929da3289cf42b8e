// Stand-in for the game's server (accounts, sessions, inventory, offers, news feed, telemetry): loopback only, state in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace PopsServer
{
	public class Server : IDisposable
	{
		const string Salt = "YOUR_PASSWORD_SALT"; // the game's salt, as in src/Pops.cs
		const string OffersPath = "/bertil/offers/alloallo_stage";
		const string FeedPath = "/head/feeds/alloallo/feed.json";
		const string Failure = "{\"result\":\"Failure\"}";
		const string Success = "{\"result\":\"Success\"}";

		class Account
		{
			public string password, userid;
			public List<string> products = new List<string>();
		}

		class Session
		{
			public Account account;
			public string token, timestamp;
		}

		readonly object gate = new object();
		readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
		int nextUserId = 1000;
		readonly string staticFolder;
		HttpListener listener;
		Thread loop;

		public string BaseUrl { get; private set; }

		Server(string staticFolder)
		{
			this.staticFolder = staticFolder;
		}

		public static Server Start(string staticFolder = null)
		{
			Server server = new Server(staticFolder);
			for (int attempt = 0; ; attempt++)
			{
				// HttpListener cannot bind port 0: let the system pick a free port, then take it.
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				HttpListener http = new HttpListener();
				http.Prefixes.Add("http://127.0.0.1:" + port + "/");
				try
				{
					http.Start();
				}
				catch (HttpListenerException)
				{
					http.Close();
					if (attempt >= 20) throw;
					continue;
				}
				server.listener = http;
				server.BaseUrl = "http://127.0.0.1:" + port;
				break;
			}
			server.loop = new Thread(server.Run) { IsBackground = true, Name = "PopsServer" };
			server.loop.Start();
			return server;
		}

		public void AddProduct(string email, string sku)
		{
			lock (gate)
			{
				Account account;
				if (!accounts.TryGetValue(email, out account))
					throw new ArgumentException("No account for " + email);
				account.products.Add(sku);
			}
		}

		public void Dispose()
		{
			HttpListener http = listener;
			listener = null;
			if (http == null) return;
			try { http.Close(); } catch (ObjectDisposedException) { }
			loop.Join(2000);
		}

		void Run()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					HttpListener http = listener;
					if (http == null) return;
					context = http.GetContext();
				}
				catch (Exception)
				{
					return; // listener closed
				}
				int status = 200;
				string reply;
				try
				{
					string body;
					using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
						body = reader.ReadToEnd();
					lock (gate)
						reply = Handle(context.Request.HttpMethod, context.Request.Url.AbsolutePath,
							context.Request.Headers["Authorization"], body, ref status);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("PopsServer: " + e.Message);
					reply = Failure;
				}
				try
				{
					byte[] bytes = Encoding.UTF8.GetBytes(reply);
					context.Response.StatusCode = status;
					context.Response.ContentType = "application/json";
					context.Response.ContentLength64 = bytes.Length;
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				}
				catch (Exception)
				{
					// client went away
				}
			}
		}

		string Handle(string method, string path, string auth, string body, ref int status)
		{
			switch (method + " " + path)
			{
				case "POST /accounts/": return Register(body);
				case "PUT /accounts/sessions/alloallo": return Login(auth);
				case "GET /accounts/auth":
				{
					Session session = FindSession(auth);
					return session == null ? Failure : new JsonObject { ["session"] = SessionJson(session) }.ToJsonString();
				}
				case "GET /inventory":
				case "GET /inventory/products": return Inventory(auth);
				case "GET " + OffersPath:
				case "GET " + FeedPath:
				{
					string text = ReadStatic(path);
					if (text == null) status = 404;
					return text ?? Failure;
				}
				case "POST /bertil/gratis": return OrderGratis(body);
				case "POST /v2/alloallo": return Telemetry(body);
				case "POST /accounts/password-reset":
				{
					string email = Str(Parse(body)?["email"]);
					if (email == null || !accounts.ContainsKey(email)) return Failure;
					Console.WriteLine("password reset mail would go to " + email);
					return Success;
				}
			}
			status = 404;
			return Failure;
		}

		string Register(string body)
		{
			JsonNode form = Parse(body);
			string email = Str(form?["email"]), password = Str(form?["password"]);
			if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password) || accounts.ContainsKey(email))
				return Failure;
			if (++nextUserId == 1234) nextUserId++; // 1234 is the game's "no user" id
			Account account = new Account { password = password, userid = nextUserId.ToString() };
			accounts[email] = account;
			return new JsonObject { ["result"] = "Success", ["userid"] = account.userid }.ToJsonString();
		}

		string Login(string auth)
		{
			// The hawk text is built by string concatenation in the client, so read it by pattern.
			Match m = Regex.Match(auth ?? "", "\"email\"\\s*:\\s*\"(.*)\"\\s*,\\s*\"sha256\\(password\\+salt\\)\"\\s*:\\s*\"([0-9a-fA-F]*)\"");
			Account account;
			if (!m.Success || !accounts.TryGetValue(m.Groups[1].Value, out account)
				|| Sha256Hex(account.password + Salt) != m.Groups[2].Value.ToLowerInvariant())
				return Failure;
			Session session = new Session
			{
				account = account,
				token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
				timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()
			};
			sessions[session.token] = session;
			return new JsonObject { ["session"] = SessionJson(session) }.ToJsonString();
		}

		string Inventory(string auth)
		{
			Session session = FindSession(auth);
			if (session == null) return Failure;
			JsonArray products = new JsonArray();
			if (session.account.products.Count > 0)
			{
				JsonArray paradox = new JsonArray();
				foreach (string sku in session.account.products)
					paradox.Add(new JsonObject { ["sku"] = sku, ["product_id"] = sku });
				products.Add(new JsonObject { ["paradox"] = paradox });
			}
			return new JsonObject { ["products"] = products }.ToJsonString();
		}

		string OrderGratis(string body)
		{
			JsonNode order = Parse(body);
			string userid = Str(order?["userid"]);
			int offer;
			string offers = ReadStatic(OffersPath);
			if (offers == null || string.IsNullOrEmpty(userid) || !int.TryParse(Str(order["offer"]), out offer))
				return Failure;
			// Lenient: any "id" number in the offers file counts as an offer id (PopsOffer reads "id").
			bool known = Regex.Matches(offers, "\"id\"\\s*:\\s*\"?(\\d+)").Cast<Match>().Any(x => x.Groups[1].Value == offer.ToString());
			return known ? Success : Failure;
		}

		string Telemetry(string body)
		{
			JsonArray data = Parse(body)?["data"] as JsonArray;
			if (data == null) return Failure;
			foreach (JsonNode e in data)
			{
				StringBuilder line = new StringBuilder("telemetry: " + Str(e?["event"]));
				if (e?["key_values"] is JsonArray values)
					foreach (JsonNode kv in values)
						if (kv is JsonObject pairs)
							foreach (KeyValuePair<string, JsonNode> pair in pairs)
								line.Append(' ').Append(pair.Key).Append('=').Append(Str(pair.Value));
				Console.WriteLine(line);
			}
			return Success;
		}

		Session FindSession(string auth)
		{
			Match m = Regex.Match(auth ?? "", "\"token\"\\s*:\\s*\"([^\"]*)\"");
			Session session;
			return m.Success && sessions.TryGetValue(m.Groups[1].Value, out session) ? session : null;
		}

		static JsonObject SessionJson(Session session)
		{
			return new JsonObject { ["userid"] = session.account.userid, ["token"] = session.token, ["timestamp"] = session.timestamp };
		}

		string ReadStatic(string path)
		{
			if (string.IsNullOrEmpty(staticFolder)) return null;
			string file = Path.Combine(staticFolder, path.TrimStart('/'));
			return File.Exists(file) ? File.ReadAllText(file) : null;
		}

		static JsonNode Parse(string text)
		{
			try { return JsonNode.Parse(text); }
			catch (Exception) { return null; }
		}

		// A value as plain text: strings unquoted, anything else as JSON.
		static string Str(JsonNode node)
		{
			if (node == null) return null;
			if (node is JsonValue v && v.TryGetValue(out string s)) return s;
			return node.ToJsonString();
		}

		static string Sha256Hex(string value)
		{
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
		}
	}
}
