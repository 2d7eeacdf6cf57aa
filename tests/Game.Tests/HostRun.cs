using System.Diagnostics;

namespace Game.Tests
{
	// Runs the host as its own process (a fresh device, game and game-server stand-in) with the given
	// commands, after `wait 3` and before `scene`, and gives back all it printed.
	public static class HostRun
	{
		public static string Run(params string[] commands)
		{
			return Start(commands.Prepend("wait 3").Append("scene").Append("quit"), null);
		}

		// Runs the host with these command lines against the given server stand-in (GAME_SERVER), or with its
		// own where server is null (a GAME_SERVER set in this process is another test's).
		public static string Start(IEnumerable<string> lines, string server)
		{
			string file = Path.GetTempFileName();
			File.WriteAllLines(file, lines);
			var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" \"" + file + "\"")
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			if (server == null) start.Environment.Remove("GAME_SERVER");
			else start.Environment["GAME_SERVER"] = server;
			using Process host = Process.Start(start);
			Task<string> errors = host.StandardError.ReadToEndAsync();
			string output = host.StandardOutput.ReadToEnd();
			host.WaitForExit();
			File.Delete(file);
			return output + errors.Result;
		}

		// The scene that the last `scene` command printed.
		public static string SceneAtEnd(string output)
		{
			string[] lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
			return lines[Array.LastIndexOf(lines, "> scene") + 1];
		}

		// From the title through the device-change login of the stored account, to the farm.
		public static readonly string[] LogInToFarm =
		{
			"tap DeviceChangeButton", "wait 1", "tap GameAccountButton", "wait 1",
			"type player@game.example", "tap MailAddressButton", "wait 0.5",
			"type tallafen", "tap PasswordButton", "wait 0.5", "tap LoginButton", "wait 2", "tap ButtonOk", "wait 12",
		};
	}
}
