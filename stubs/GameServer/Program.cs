// Stands in for the game's server: `dotnet run --project stubs/GameServer -- --port 5080 --data DIR`
// serves on 127.0.0.1:PORT until stopped (Ctrl+C or a signal).
using System;
using System.Threading;

public static class Program
{
	public static void Main(string[] args)
	{
		int port = 5080;
		string dataDir = "GameServerData";
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--port")
				port = int.Parse(args[++i]);
			else if (args[i] == "--data")
				dataDir = args[++i];
		}

		GameServer server = new GameServer();
		server.Start(port, dataDir);
		Console.WriteLine("Game server on http://127.0.0.1:" + port + "/, data in " + dataDir);

		ManualResetEvent stop = new ManualResetEvent(false);
		Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
		stop.WaitOne();
		server.Stop();
	}
}
