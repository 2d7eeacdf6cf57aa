/*
 * Each test runs the game's start in a fresh host process through HostRun.Run and then checks the
 * text that run returns. A run is given steps such as tapping an object by name, waiting, typing
 * text and dumping the screen. The checks look in that text for server request lines of method,
 * path and status, for object paths and dialog text from a screen dump, and for the scene reached,
 * as read by SceneAtEnd.
 */
using Xunit;
using static Game.Tests.HostRun;

namespace Game.Tests
{
	// The start, through the game's own classes as the host joins them, each run a fresh host process.
	public class StartTests
	{
		/// <summary>
		/// The steps both device-change tests share, up to entering the mail address; each test
		/// appends its own password and what follows.
		/// </summary>
		private static readonly string[] s_DeviceChange =
		{
			"tap DeviceChangeButton", "wait 1", "tap GameAccountButton", "wait 1",
			"type player@game.example", "tap MailAddressButton", "wait 0.5",
		};

		[Fact]
		public void StartReachesTheTitle()
		{
			string output = Run("screen");

			Assert.Contains("POST /ajax/compatible-app-version/check 200", output);
			Assert.Contains("OpeningController/m_titleView/StartButton", output);
			Assert.Equal("TallafenOpening", SceneAtEnd(output));
		}

		[Fact]
		public void RegistrationCreatesThePlayerAndReachesTheFirstTutorial()
		{
			// The long last wait leaves time for the registration, first episode and tutorial
			// requests checked below.
			string output = Run("tap StartButton", "wait 2", "type Mika", "tap NameInputButton", "wait 0.5",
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
			// The auth request itself succeeds with 200; the refusal shows only in the dialog text
			// of the screen dump, and ButtonOk then closes that dialog.
			string output = Run(s_DeviceChange.Concat(new[] { "type wrong", "tap PasswordButton", "wait 0.5",
				"tap LoginButton", "wait 2", "screen", "tap ButtonOk", "wait 2" }).ToArray());

			Assert.Contains("POST /ajax/advanced/auth-game 200", output);
			Assert.Contains("Desc  \"メールアドレスまたはパスワードが正しくありません。\"", output);
			// Checked by path alone, so any register or myext request, whatever its status, fails
			// the test.
			Assert.DoesNotContain("/ajax/user/register", output);
			Assert.DoesNotContain("/ajax/user/myext", output);
			Assert.Equal("TallafenOpening", SceneAtEnd(output));
		}

		[Fact]
		public void DeviceChangeLoginReachesTheFarm()
		{
			// With the right password and the dialog closed, the final wait must cover the home
			// status request and the load of the farm scene.
			string output = Run(s_DeviceChange.Concat(new[] { "type tallafen", "tap PasswordButton", "wait 0.5",
				"tap LoginButton", "wait 2", "screen", "tap ButtonOk", "wait 12" }).ToArray());

			Assert.Contains("Desc  \"ログインが完了しました\"", output);
			Assert.Contains("POST /ajax/home/home-status 200", output);
			Assert.Equal("TallafenFarm", SceneAtEnd(output));
		}
	}
}
