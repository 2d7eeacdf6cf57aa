using System.Diagnostics;
using Xunit;

namespace Game.Tests
{
	// The start, through the game's own classes as the host joins them. Each run is a fresh host process
	// (a fresh device, game and server stand-in), driven by the host's own commands.
	public class StartTests
	{
		private static string RunHost(params string[] commands)
		{
			string file = Path.GetTempFileName();
			File.WriteAllLines(file, commands.Prepend("wait 3").Append("scene").Append("quit"));
			var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" \"" + file + "\"")
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using Process host = Process.Start(start);
			Task<string> errors = host.StandardError.ReadToEndAsync();
			string output = host.StandardOutput.ReadToEnd();
			host.WaitForExit();
			File.Delete(file);
			return output + errors.Result;
		}

		// The scene the last `scene` command printed.
		private static string SceneAtEnd(string output)
		{
			string[] lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
			return lines[Array.LastIndexOf(lines, "> scene") + 1];
		}

		private static readonly string[] s_DeviceChange =
		{
			"tap DeviceChangeButton", "wait 1", "tap GameAccountButton", "wait 1",
			"type player@game.example", "tap MailAddressButton", "wait 0.5",
		};

		[Fact]
		public void StartReachesTheTitle()
		{
			string output = RunHost("screen");

			Assert.Contains("POST /ajax/compatible-app-version/check 200", output);
			Assert.Contains("OpeningController/m_titleView/StartButton", output);
			Assert.Equal("TallafenOpening", SceneAtEnd(output));
		}

		[Fact]
		public void RegistrationCreatesThePlayerAndReachesTheFirstTutorial()
		{
			string output = RunHost("tap StartButton", "wait 2", "type Mika", "tap NameInputButton", "wait 0.5",
				"tap RegisterButton", "wait 12");

			Assert.Contains("POST /ajax/user/register 200", output);
			Assert.Contains("POST /ajax/episode/show 200", output);
			Assert.Contains("POST /ajax/tutorial/complete 200", output);
			// The first tutorial's scene asks for its battle, then loads the battle scene on top of itself.
			Assert.Contains("POST /ajax/tutorial/battle", output);
			Assert.Contains(SceneAtEnd(output), new[] { "TutorialTallafenBattle", "TallafenBattle" });
		}

		[Fact]
		public void WrongPasswordShowsTheErrorAndRegistersNothing()
		{
			string output = RunHost(s_DeviceChange.Concat(new[] { "type wrong", "tap PasswordButton", "wait 0.5",
				"tap LoginButton", "wait 2", "screen", "tap ButtonOk", "wait 2" }).ToArray());

			Assert.Contains("POST /ajax/advanced/auth-game 200", output);
			Assert.Contains("Desc  \"メールアドレスまたはパスワードが正しくありません。\"", output);
			Assert.DoesNotContain("/ajax/user/register", output);
			Assert.DoesNotContain("/ajax/user/myext", output);
			Assert.Equal("TallafenOpening", SceneAtEnd(output));
		}

		[Fact]
		public void DeviceChangeLoginReachesTheFarm()
		{
			string output = RunHost(s_DeviceChange.Concat(new[] { "type tallafen", "tap PasswordButton", "wait 0.5",
				"tap LoginButton", "wait 2", "screen", "tap ButtonOk", "wait 12" }).ToArray());

			Assert.Contains("Desc  \"ログインが完了しました\"", output);
			Assert.Contains("POST /ajax/home/home-status 200", output);
			Assert.Equal("TallafenFarm", SceneAtEnd(output));
		}
	}
}
