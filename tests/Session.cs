// The game as the README starts it: the game's server stand-in on a port of this machine, and the
// player's scene in this process with a device folder of its own, driven by the player's typed commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using UnityEngine;
using UnityPlayer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public sealed class Server : IDisposable
{
	public readonly GameServer server = new GameServer();
	public readonly string dataPath = Temp("server");
	public readonly int port;

	static readonly JsonSerializerSettings raw = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

	public Server()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		server.Start(port, dataPath);
	}

	public static string Temp(string what)
	{
		string path = Path.Combine(Path.GetTempPath(), "pw-" + what + "-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(path);
		return path;
	}

	/// <summary>The server's stored data, as it wrote it after its last change.</summary>
	public GameServer.Db Stored()
	{
		return JsonConvert.DeserializeObject<GameServer.Db>(File.ReadAllText(Path.Combine(dataPath, "db.json")), raw);
	}

	/// <summary>The stored level of that id.</summary>
	public GameServer.Level Stored(string id)
	{
		return Stored().levels.First(l => l._id == id);
	}

	/// <summary>A level of the owner's on the server, published from another of their devices, or filed by the
	/// server's keeper in the campaign at the stage given.</summary>
	public void AddLevel(string id, string owner, string name, string stage = "")
	{
		string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
		GameServer.Level level = new GameServer.Level { _id = id, owner = owner, name = name, status = stage == "" ? "PUBLISHED" : "CAMPAIGN", campaign = stage, difficulty = "EASY", createdAt = now, updatedAt = now };
		level.pages.Add(new GameServer.Page { x = 104, y = 78 });
		Restart(db => db.levels.Add(level));
	}

	/// <summary>Changes what the server has stored (its settings, a user's role, its levels) and starts it again.</summary>
	public void Restart(Action<GameServer.Db> change)
	{
		server.Stop();
		GameServer.Db db = Stored();
		change(db);
		File.WriteAllText(Path.Combine(dataPath, "db.json"), JsonConvert.SerializeObject(db));
		server.Start(port, dataPath);
	}

	public void Dispose()
	{
		server.Stop();
		Directory.Delete(dataPath, true);
	}
}

public sealed class Session : IDisposable
{
	public readonly Server server;
	readonly bool ownServer;
	public readonly string dataPath;
	public readonly Player player = new Player();
	public readonly List<string> log = new List<string>();

	/// <summary>A new device (its own data folder and android id) against a server of its own, or the
	/// one given; the game launched with the link given, if any.</summary>
	public Session(Server shared = null, string androidId = null, string link = null)
	{
		ownServer = shared == null;
		server = shared ?? new Server();
		dataPath = Server.Temp("device");
		string local = "http://127.0.0.1:" + server.port;
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", dataPath);
		Environment.SetEnvironmentVariable("UNITY_ANDROID_ID", androidId ?? Guid.NewGuid().ToString("N").Substring(0, 16));
		Environment.SetEnvironmentVariable("UNITY_HOSTS", "game-backend.example=" + local + ",www.upload-host.example=" + local + ",www.google-analytics.com=" + local);
		EngineLoop.logSink = line => { lock (log) log.Add(line); };
		AndroidDevice.calls.Clear();
		player.LoadScene();
		if (link != null)
			Do("link " + link);
	}

	/// <summary>Runs typed commands as a person would type them; returns what they printed.</summary>
	public string Do(params string[] commands)
	{
		return string.Concat(commands.Select(c => player.Command(c)));
	}

	/// <summary>Runs frames until the condition holds (at most the game time given).</summary>
	public bool Until(Func<bool> condition, float seconds = 60)
	{
		for (float t = 0; t < seconds; t += EngineLoop.FixedStep)
		{
			if (condition())
				return true;
			player.Frame();
		}
		return condition();
	}

	public bool OnScreen<T>(float seconds = 60) where T : StateProcess
	{
		return Until(() => Process.stateProcess is T, seconds);
	}

	/// <summary>Runs frames until the sign-in is done and the main menu shows.</summary>
	public bool SignedIn()
	{
		return Until(() => AuthenticateInterface.status == AuthenticateInterface.STATUS.AUTHENTICATED) && OnScreen<StateMainMenu>();
	}

	/// <summary>Runs one of GoogleCloudInterface's calls (a coroutine, on Game) to its end.</summary>
	public bool Run(IEnumerator routine)
	{
		bool done = false;
		Game.instance.StartCoroutine(Then(routine, () => done = true));
		return Until(() => done);
	}

	static IEnumerator Then(IEnumerator routine, Action done)
	{
		yield return routine;
		done();
	}

	/// <summary>The game started again on this device, its data kept; launched with the link given, if any.</summary>
	public void Restart(string link = null)
	{
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", dataPath);
		player.LoadScene();
		if (link != null)
			Do("link " + link);
	}

	/// <summary>In the cropper, the handles on the frame's top left and bottom right corners dragged a
	/// little inwards (again: a little further), then OK.</summary>
	public void Crop()
	{
		Do("touch 28 1344", "touch 48 1314", "release", "touch 1052 576", "touch 1032 606", "release", "click OnClickCrop");
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		EngineLoop.logSink = Console.WriteLine;
		if (ownServer)
			server.Dispose();
		Directory.Delete(dataPath, true);
	}
}

/// <summary>Test pictures as the camera or the gallery gives them: white paper drawn on, made here.</summary>
public static class Pictures
{
	public static readonly Color32 White = new Color32(255, 255, 255, 255), Black = new Color32(0, 0, 0, 255), Blue = new Color32(0, 0, 255, 255), Red = new Color32(255, 0, 0, 255);

	/// <summary>A square picture, size pixels a side, each pixel in the colour ink gives it (x, y = 0 the bottom row).</summary>
	public static Texture2D Picture(int size, Func<int, int, Color32> ink)
	{
		Color32[] pixels = new Color32[size * size];
		for (int x = 0; x < size; x++)
			for (int y = 0; y < size; y++)
				pixels[x + y * size] = ink(x, y);
		Texture2D picture = new Texture2D(size, size);
		picture.SetPixels32(pixels);
		picture.Apply();
		return picture;
	}

	/// <summary>Rectangles (picture pixels, y = 0 the bottom row) on white paper, a later one over an earlier.</summary>
	public static Texture2D Picture(int size, params (Color32 color, int x, int y, int w, int h)[] rects)
	{
		return Picture(size, (x, y) =>
		{
			Color32 ink = White;
			foreach (var r in rects)
				if (x >= r.x && x < r.x + r.w && y >= r.y && y < r.y + r.h)
					ink = r.color;
			return ink;
		});
	}

	/// <summary>The picture as a PNG file in the folder; gives the file's path.</summary>
	public static string Save(Texture2D picture, string folder, string name)
	{
		string file = Path.Combine(folder, name);
		File.WriteAllBytes(file, picture.EncodeToPNG());
		return file;
	}
}
