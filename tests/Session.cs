// The game as the README starts it: the game's server stand-in on a port of this machine, and the
// player's scene in this process with a device folder of its own, driven by the player's typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityPlayer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public sealed class Server : IDisposable
{
	public readonly GameServer server = new GameServer();
	public readonly string dataPath = Temp("server");
	public readonly int port;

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

	/// <summary>A new device (its own data folder and android id) against a server of its own, or the one given.</summary>
	public Session(Server shared = null, string androidId = null)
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

	public void Dispose()
	{
		EngineLoop.Reset();
		EngineLoop.logSink = Console.WriteLine;
		if (ownServer)
			server.Dispose();
		Directory.Delete(dataPath, true);
	}
}
