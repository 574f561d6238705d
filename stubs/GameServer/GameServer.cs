// Stands in for the game's server (the host GoogleCloudInterface names) and for the two other hosts
// the game calls: the analytics hits (/collect) and UploadFile's photo upload (/upload/upload.php).
// ASP.NET Core (Kestrel) on 127.0.0.1, without log output; paths match with doubled slashes made one.
// It keeps users, wallets, levels, likes and votes in DIR/db.json (read at start, written on each
// change) and uploaded files under DIR/files/, served at PublicUrl + "/files/...": the game's
// UNITY_HOSTS setting maps that host to this server.
// Votes: each user's last vote counts; a level takes the value with the most votes (a tie goes to
// the value voted last). REJECTED sets the status REJECTED and the reason given with it becomes the
// description (what the author's list shows). Published levels are PUBLISHED and UNTESTED until then.
// Campaign levels are the stored levels whose status is CAMPAIGN (with their stage in campaign).
// New accounts are USER_FREE with an empty wallet; the role the game sends back is not taken.
// In a test: new GameServer().Start(port, dataDir) ... Stop().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class GameServer
{
	public const string PublicUrl = "https://game-backend.example";
	const string DateFormat = "yyyy-MM-ddTHH:mm:ss";
	static readonly string[] Votes = { "EASY", "NORMAL", "HARD", "REJECTED" };
	static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

	public class User
	{
		public string username, password, token, tokenExpires, device, platform, createdAt;
		public string fullname = "", email = "", country = "", role = "USER_FREE", wallet = "";
		public int year;
		public List<string> favorites = new List<string>();
	}

	public class Page
	{
		public float x, y;
		public int block;
		public string backscreenType = "NONE", backscreenColor = "#FFFFFF";
		public string dataUrl = "", backgroundUrl = "", backscreenUrl = "";
	}

	public class Vote
	{
		public string vote, reason;
		public long order;
	}

	public class Level
	{
		public string _id, owner, name = "", description = "", status = "PUBLISHED", difficulty = "UNTESTED";
		public string mode = "ESCAPE", color = "#000000", campaign = "", createdAt, updatedAt, thumb_url = "";
		public int runs, version;
		public float bestScore, zoom = 1, startX, startY;
		public List<Page> pages = new List<Page>();
		public Dictionary<string, Vote> votes = new Dictionary<string, Vote>();
	}

	public class Settings
	{
		public string minVersionAndroid = "0", globalMessage = "";
		public int videoDelay = 300, skipVideoCost = 5, cacheLifetime = 5;
	}

	public class Db
	{
		public Dictionary<string, User> users = new Dictionary<string, User>();
		public List<Level> levels = new List<Level>();
		public Settings settings = new Settings();
		public long voteCount;
	}

	// No console lifetime: Ctrl+C and signals stay with the program (or the test) that started the server.
	class Lifetime : IHostLifetime
	{
		public Task WaitForStartAsync(CancellationToken token) { return Task.CompletedTask; }
		public Task StopAsync(CancellationToken token) { return Task.CompletedTask; }
	}

	string dataDir;
	string filesDir;
	Db db;
	WebApplication app;
	readonly object dbLock = new object();
	readonly Random random = new Random();
	/// <summary>The analytics hits received (their query strings), in order; lock it to read.</summary>
	public readonly List<string> hits = new List<string>();

	public void Start(int port, string dataDir)
	{
		this.dataDir = Path.GetFullPath(dataDir);
		filesDir = Path.Combine(this.dataDir, "files");
		Directory.CreateDirectory(filesDir);
		string dbPath = Path.Combine(this.dataDir, "db.json");
		db = File.Exists(dbPath) ? JsonConvert.DeserializeObject<Db>(File.ReadAllText(dbPath), jsonSettings) : new Db();
		Save();

		WebApplicationBuilder builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
		builder.Services.AddSingleton<IHostLifetime, Lifetime>();
		builder.WebHost.UseKestrelCore().ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
		app = builder.Build();
		app.Run(Serve);
		app.StartAsync().Wait();
	}

	/// <summary>Stops taking connections and waits for the requests under way, so that the data folder is left whole.</summary>
	public void Stop()
	{
		app.StopAsync().Wait();
		app.DisposeAsync().AsTask().Wait();
	}

	void Save()
	{
		string dbPath = Path.Combine(dataDir, "db.json");
		File.WriteAllText(dbPath + ".tmp", JsonConvert.SerializeObject(db, Formatting.Indented));
		File.Move(dbPath + ".tmp", dbPath, true);
	}

	// ---------------------------------------------------------------- HTTP

	async Task Serve(HttpContext context)
	{
		// The body is read before the lock: the form (Request.Form then holds it) or the JSON.
		JObject body = new JObject();
		if (context.Request.HasFormContentType)
			await context.Request.ReadFormAsync();
		else
			body = ParseJson(await new StreamReader(context.Request.Body).ReadToEndAsync());
		IResult reply;
		lock (dbLock)
			reply = Handle(context.Request, body);
		await reply.ExecuteAsync(context);
	}

	static IResult Json(object value, int code = 200)
	{
		return Results.Content(JsonConvert.SerializeObject(value), "application/json", null, code);
	}

	static IResult Error(int code, string errorCode)
	{
		return Json(new JObject { ["error_code"] = errorCode }, code);
	}

	static JObject ParseJson(string text)
	{
		return string.IsNullOrWhiteSpace(text) ? new JObject() : JsonConvert.DeserializeObject<JObject>(text, jsonSettings);
	}

	// ---------------------------------------------------------------- routes

	IResult Handle(HttpRequest request, JObject body)
	{
		string path = Regex.Replace(request.Path.Value, "/+", "/");
		string route = path.TrimEnd('/') + "/";

		if (path == "/collect" || path.EndsWith("/collect"))
		{
			lock (hits)
				hits.Add(request.QueryString.Value.TrimStart('?'));
			return Results.Text("");
		}
		if (path == "/upload/upload.php")
			return UploadPhoto(request.Form);
		if (path.StartsWith("/files/"))
			return ServeFile(path.Substring("/files/".Length));
		if (route == "/oauth/token/")
			return Login(body);
		if (route == "/rest/users/")
			return CreateUser(body);
		// The campaign is the same for everyone: the game may ask for it before it has signed in.
		if (route == "/rest/campaigns/")
			return LevelList(db.levels.Where(l => l.status == "CAMPAIGN").OrderBy(l => l.campaign, StringComparer.Ordinal));

		User user = Authenticated(request);
		if (user == null)
			return Error(400, "TOKEN_EXPIRED");

		if (route == "/rest/settings/")
			return Json(db.settings);
		if (route == "/rest/favorites/")
			return LevelList(db.levels.Where(l => user.favorites.Contains(l._id)));
		if (route == "/rest/levels/filters/")
			return Filter(body);
		if (route == "/rest/levels/" && request.Method == "GET")
			return LevelList(db.levels.Where(l => l.owner == user.username));
		if (route == "/rest/levels/")
			return Publish(user, request.Form);
		if (route.StartsWith("/rest/levels/random/"))
			return RandomLevel(route.Substring("/rest/levels/random/".Length).TrimEnd('/'));
		if (route == "/rest/account/")
			return SaveAccount(user, body);
		if (route == "/rest/wallet/")
		{
			user.wallet = (string)body["wallet"] ?? "";
			Save();
			return Json(UserJson(user));
		}

		Match action = Regex.Match(route, "^/rest/levels/(unpublish|runs|likes|votes)/([^/]+)/$");
		if (action.Success)
		{
			Level level = db.levels.FirstOrDefault(l => l._id == action.Groups[2].Value);
			if (level == null)
				return Error(404, "NOT_FOUND");
			switch (action.Groups[1].Value)
			{
				case "unpublish":
					if (level.owner != user.username)
						return Error(403, "NOT_AUTHENTICATED");
					level.status = "DELETED";
					break;
				case "runs":
					level.runs++;
					break;
				case "likes":
					user.favorites.Remove(level._id);
					if ((bool?)body["isLiked"] == true)
						user.favorites.Add(level._id);
					break;
				case "votes":
					string vote = (string)body["vote"];
					if (!Votes.Contains(vote) || (level.status != "PUBLISHED" && level.status != "REJECTED"))
						return Error(409, "BAD_PARAMETER");
					level.votes[user.username] = new Vote { vote = vote, reason = (string)body["reason"], order = ++db.voteCount };
					CountVotes(level);
					break;
			}
			Save();
			return Json(LevelJson(level));
		}

		return Error(404, "NOT_FOUND");
	}

	User Authenticated(HttpRequest request)
	{
		string authorization = request.Headers.Authorization;
		if (authorization == null || !authorization.StartsWith("Bearer "))
			return null;
		string token = authorization.Substring("Bearer ".Length).Trim();
		return db.users.Values.FirstOrDefault(u => token.Length > 0 && u.token == token
			&& DateTime.ParseExact(u.tokenExpires, DateFormat, CultureInfo.InvariantCulture) > DateTime.Now);
	}

	// ---------------------------------------------------------------- users

	IResult Login(JObject body)
	{
		User user;
		if (!db.users.TryGetValue((string)body["username"] ?? "", out user))
			return Error(404, "NOT_FOUND");
		if (user.password != (string)body["password"])
			return Error(200, "WRONG_CREDENTIALS");

		user.token = Guid.NewGuid().ToString("N");
		user.tokenExpires = DateTime.Now.AddDays(30).ToString(DateFormat, CultureInfo.InvariantCulture);
		Save();
		return Json(new JObject
		{
			["token"] = new JObject
			{
				["accessToken"] = user.token,
				["expires"] = user.tokenExpires,
				["user"] = UserJson(user)
			},
			["settings"] = JObject.FromObject(db.settings)
		});
	}

	IResult CreateUser(JObject body)
	{
		string username = (string)body["username"];
		string password = (string)body["password"];
		if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
			return Json(new JObject { ["error"] = "username and password are required" }, 409);
		if (db.users.ContainsKey(username))
			return Json(new JObject { ["error"] = "duplicate key: " + username }, 409);

		User user = new User
		{
			username = username,
			password = password,
			device = (string)body["device"],
			platform = (string)body["platform"],
			createdAt = Now()
		};
		db.users[username] = user;
		Save();
		return Json(UserJson(user));
	}

	IResult SaveAccount(User user, JObject body)
	{
		// The role is the server's to give: what the game sends back of it is not taken.
		user.fullname = (string)body["fullname"] ?? user.fullname;
		user.email = (string)body["email"] ?? user.email;
		user.country = (string)body["country"] ?? user.country;
		user.year = (int?)body["year"] ?? user.year;
		user.wallet = (string)body["wallet"] ?? user.wallet;
		Save();
		return Json(UserJson(user));
	}

	static JObject UserJson(User user)
	{
		return new JObject
		{
			["fullname"] = user.fullname,
			["email"] = user.email,
			["country"] = user.country,
			["year"] = user.year,
			["role"] = user.role,
			["wallet"] = user.wallet,
			["favorites"] = new JArray(user.favorites)
		};
	}

	// ---------------------------------------------------------------- levels

	JObject LevelJson(Level level)
	{
		User owner;
		db.users.TryGetValue(level.owner ?? "", out owner);
		JObject json = JObject.FromObject(level);
		json.Remove("owner");
		json.Remove("votes");
		json["author"] = new JObject
		{
			["name"] = owner?.fullname ?? "",
			["ID"] = level.owner ?? "",
			["country"] = owner?.country ?? "",
			["year"] = owner?.year ?? 0
		};
		json["likes"] = db.users.Values.Count(u => u.favorites.Contains(level._id));
		return json;
	}

	IResult LevelList(IEnumerable<Level> levels)
	{
		return Json(new JObject { ["levels"] = new JArray(levels.Select(LevelJson)) });
	}

	// {"page":1,"size":18,"filters":{"status":"PUBLISHED","createdAt":{"$lte":"..."}},"sort":{"createdAt":-1}}
	// A string filter matches equal values, except name: any name that contains it (any case).
	IResult Filter(JObject param)
	{
		IEnumerable<JObject> levels = db.levels.Select(LevelJson).ToList();
		foreach (JProperty filter in (param["filters"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
		{
			string field = filter.Name;
			if (filter.Value is JObject operators)
			{
				foreach (JProperty op in operators.Properties())
					levels = levels.Where(l => Matches(Compare(l[field], op.Value), op.Name)).ToList();
			}
			else if (field == "name")
			{
				string text = (string)filter.Value ?? "";
				levels = levels.Where(l => ((string)l["name"] ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
			}
			else
			{
				levels = levels.Where(l => Compare(l[field], filter.Value) == 0).ToList();
			}
		}

		JProperty sort = (param["sort"] as JObject)?.Properties().FirstOrDefault();
		if (sort != null)
		{
			IComparer<JToken> comparer = Comparer<JToken>.Create(Compare);
			levels = (int)sort.Value < 0 ? levels.OrderByDescending(l => l[sort.Name], comparer) : levels.OrderBy(l => l[sort.Name], comparer);
		}

		int size = (int?)param["size"] ?? 100;
		int page = Math.Max(1, (int?)param["page"] ?? 1);
		return Json(new JObject { ["levels"] = new JArray(levels.Skip((page - 1) * size).Take(size)) });
	}

	// The game sends $lte and $gte.
	static bool Matches(int comparison, string op)
	{
		return op == "$lte" ? comparison <= 0 : comparison >= 0;
	}

	// Numbers as numbers, dates ("s" format) as dates, anything else as text.
	static int Compare(JToken a, JToken b)
	{
		string textA = a == null ? "" : a.ToString();
		string textB = b == null ? "" : b.ToString();
		double numberA, numberB;
		DateTime dateA, dateB;
		if (a != null && b != null && (a.Type == JTokenType.Integer || a.Type == JTokenType.Float)
			&& double.TryParse(textA, NumberStyles.Float, CultureInfo.InvariantCulture, out numberA)
			&& double.TryParse(textB, NumberStyles.Float, CultureInfo.InvariantCulture, out numberB))
			return numberA.CompareTo(numberB);
		if (DateTime.TryParseExact(textA, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateA)
			&& DateTime.TryParseExact(textB, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateB))
			return dateA.CompareTo(dateB);
		return string.CompareOrdinal(textA, textB);
	}

	IResult RandomLevel(string difficulty)
	{
		List<Level> levels = db.levels.Where(l => l.status == "PUBLISHED" && l.difficulty == difficulty).ToList();
		if (levels.Count == 0)
			return Error(404, "NOT_FOUND");
		return Json(LevelJson(levels[random.Next(levels.Count)]));
	}

	// The form field "level" is the level's JSON (JSON_Level); files: thumbnail, data_N,
	// background_N, backscreen_N. A level id the user already published is updated; an id that is
	// free is kept; an id of someone else's level gets a new one.
	IResult Publish(User user, IFormCollection form)
	{
		if (!form.ContainsKey("level"))
			return Error(409, "BAD_PARAMETER");
		JObject sent = ParseJson(form["level"]);

		string id = (string)sent["_id"];
		Level level = db.levels.FirstOrDefault(l => l._id == id);
		if (level != null && level.owner != user.username)
			level = null;
		if (level == null)
		{
			if (string.IsNullOrEmpty(id) || db.levels.Any(l => l._id == id))
				id = Guid.NewGuid().ToString("N").Substring(0, 24);
			level = new Level { _id = id, owner = user.username, createdAt = Now() };
			db.levels.Add(level);
		}

		level.name = (string)sent["name"] ?? "";
		level.description = (string)sent["description"] ?? "";
		level.mode = (string)sent["mode"] ?? "ESCAPE";
		level.color = (string)sent["color"] ?? "#000000";
		level.zoom = (float?)sent["zoom"] ?? 1;
		level.startX = (float?)sent["startX"] ?? 0;
		level.startY = (float?)sent["startY"] ?? 0;
		level.status = "PUBLISHED";
		level.difficulty = "UNTESTED";
		level.votes.Clear();
		level.version++;
		level.updatedAt = Now();

		JArray sentPages = sent["pages"] as JArray ?? new JArray();
		List<Page> pages = new List<Page>();
		for (int i = 0; i < sentPages.Count; i++)
		{
			Page page = i < level.pages.Count ? level.pages[i] : new Page();
			page.x = (float?)sentPages[i]["x"] ?? 0;
			page.y = (float?)sentPages[i]["y"] ?? 0;
			page.block = (int?)sentPages[i]["block"] ?? 0;
			page.backscreenType = (string)sentPages[i]["backscreenType"] ?? "NONE";
			page.backscreenColor = (string)sentPages[i]["backscreenColor"] ?? "#FFFFFF";
			page.dataUrl = StoreFile(form, "data_" + i, level._id, i + ".dat") ?? page.dataUrl;
			page.backgroundUrl = StoreFile(form, "background_" + i, level._id, i + ".png") ?? page.backgroundUrl;
			page.backscreenUrl = StoreFile(form, "backscreen_" + i, level._id, i + "bs.png") ?? page.backscreenUrl;
			pages.Add(page);
		}
		level.pages = pages;
		level.thumb_url = StoreFile(form, "thumbnail", level._id, "thumb.png") ?? level.thumb_url;

		Save();
		return Json(LevelJson(level));
	}

	string StoreFile(IFormCollection form, string field, string folder, string name)
	{
		IFormFile file = form.Files[field];
		if (file == null || file.Length == 0)
			return null;
		Directory.CreateDirectory(Path.Combine(filesDir, folder));
		using (FileStream stream = File.Create(Path.Combine(filesDir, folder, name)))
			file.CopyTo(stream);
		return PublicUrl + "/files/" + folder + "/" + name;
	}

	void CountVotes(Level level)
	{
		var winner = level.votes.Values.GroupBy(v => v.vote)
			.OrderByDescending(g => g.Count()).ThenByDescending(g => g.Max(v => v.order)).First();
		level.difficulty = winner.Key;
		level.status = winner.Key == "REJECTED" ? "REJECTED" : "PUBLISHED";
		if (winner.Key == "REJECTED")
		{
			Vote reasoned = winner.Where(v => !string.IsNullOrEmpty(v.reason)).OrderBy(v => v.order).LastOrDefault();
			if (reasoned != null)
				level.description = reasoned.reason;
		}
	}

	// ---------------------------------------------------------------- files

	IResult UploadPhoto(IFormCollection form)
	{
		IFormFile file = form.Files["theFile"];
		if (file == null)
			return Results.Text("no file", statusCode: 409);
		Directory.CreateDirectory(Path.Combine(filesDir, "uploads"));
		using (FileStream stream = File.Create(Path.Combine(filesDir, "uploads", Path.GetFileName(file.FileName))))
			file.CopyTo(stream);
		return Results.Text("OK");
	}

	IResult ServeFile(string relative)
	{
		string path = Path.Combine(filesDir, relative);
		if (!File.Exists(path))
			return Error(404, "NOT_FOUND");
		return Results.File(path, path.EndsWith(".png") ? "image/png" : "application/octet-stream");
	}

	static string Now()
	{
		return DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
	}
}
