using System.Diagnostics;
using Xunit;
using static Game.Tests.HostRun;

namespace Game.Tests
{
	// Co-op/PvP: two players are two host processes against one server stand-in started here.
	// Two hosts meet in real time: they run alone, after the other classes, so that no other host slows one of them.
	[Collection("Two hosts")]
	public class CoopTests : IDisposable
	{
		private readonly GameServer.Server m_Server = new GameServer.Server();
		private readonly List<string> m_ServerLog = new List<string>();

		// The rival account of data/accounts.json, as LogInToFarm logs in the stored one.
		private static readonly string[] RivalLogInToFarm = LogInToFarm.Select(c => c == "type player@game.example" ? "type rival@game.example" : c).ToArray();

		private static readonly string[] ToPvPTop = { "tap QuestButton", "wait 5", "tap View/topViewPrefab(Clone)/m_BtnField/m_ModeMultiButton(Clone)/Child0", "wait 3" };

		private const string View = "View/multiPlayViewPrefab(Clone)/";

		// The PvP ready screen's start (PvPUiReady's m_BattleStartButton), before its 30-second countdown ends.
		private const string ReadyStart = "tap BattleController/m_view2D/PvPUIReady(Clone)/m_BattleStartButton";
		// Until the ready screen shows: it follows the other player's join and the battle's load, which a busy machine slows.
		private const string ReadyShown = "waitfor BattleController/m_view2D/PvPUIReady(Clone)/m_BattleStartButton 30";
		// Until the PvP result shows, after the waits that the battle's clock needs.
		private const string ResultShown = "waitfor BattleController/m_view2D/UIResultPvp(Clone)/ResultDetailButton 30";

		public CoopTests()
		{
			m_Server.Log = line => { lock (m_ServerLog) m_ServerLog.Add(line); };
			m_Server.Start();
		}

		public void Dispose()
		{
			m_Server.Dispose();
		}

		// The number pad of the join screen: each digit, then OK.
		private static IEnumerable<string> EnterCode(string code)
		{
			foreach (char digit in code)
			{
				yield return "tap " + View + "PvPInputNumberView(Clone)/Key" + digit;
				yield return "wait 0.4";
			}
			yield return "tap " + View + "PvPInputNumberView(Clone)/m_OkButton";
		}

		// Runs one host per command list at the same time, all against this test's server.
		private string[] RunHosts(params IEnumerable<string>[] players)
		{
			var runs = players.Select(commands => Task.Run(() => Start(commands.Prepend("wait 3").Append("quit"), m_Server.BaseUrl))).ToArray();
			return runs.Select(r => r.Result).ToArray();
		}

		private string ServerLog()
		{
			lock (m_ServerLog) return string.Join("\n", m_ServerLog);
		}

		// The leader makes a room (code 10001, the first of this server) and the rival joins by that code.
		private static readonly string[] MakeRoom = { "tap " + View + "PvPTopView(Clone)/FreeBoshuButton", "wait 10", "screen" };
		private static readonly string[] JoinRoom = new[] { "wait 3", "tap " + View + "PvPTopView(Clone)/FreeSankaButton", "wait 1" }
			.Concat(EnterCode("10001")).Concat(new[] { "wait 3", "screen" }).ToArray();

		[Fact]
		public void TwoPlayersMeetInARoomByItsCodeAndPlayItsBattle()
		{
			string next = "tap " + View + "PvPPartySelectView(Clone)/m_PrepareButton";
			string[] outputs = RunHosts(
				LogInToFarm.Concat(ToPvPTop).Concat(MakeRoom).Concat(new[] { "tap " + View + "PvPMatchingRoom(Clone)/m_OkButton", "wait 1", next, "wait 10", ReadyShown, "scene" }),
				RivalLogInToFarm.Concat(ToPvPTop).Concat(JoinRoom).Concat(new[] { "wait 2", next, "wait 10", ReadyShown, "scene" }));
			string log = ServerLog();

			// Both sockets meet on the relay in room 10001.
			Assert.Contains("POST /ajax/pvp/create 200", log);
			Assert.Contains("POST /ajax/pvp/apply 200", log);
			Assert.Equal(2, log.Split('\n').Count(l => l.StartsWith("relay: 10001:") && l.EndsWith(" joined")));
			foreach (string output in outputs)
			{
				// Both see the room's code and both players (the leader through the rival's ROOM_JOIN packet).
				Assert.Contains(View + "PvPMatchingRoom(Clone)/m_CodeText  \"10001\"", output);
				Assert.Contains(View + "PvPMatchingRoom(Clone)/m_PlayersGrid/Player_1/m_name  \"ひきつぎ\"", output);
				Assert.Contains(View + "PvPMatchingRoom(Clone)/m_PlayersGrid/Player_2/m_name  \"ライバル\"", output);
				Assert.Equal("TallafenBattle", SceneAtEnd(output));
			}
			// The leader's OK takes both to the deck select (START_STAGE_SELECT); the host prepares the battle, the guest starts it,
			// once each (each packet's ACK reaches its sender, so none is sent again).
			Assert.Equal(1, log.Split('\n').Count(l => l == "POST /ajax/pvp/prepare 200"));
			Assert.Equal(1, log.Split('\n').Count(l => l == "POST /ajax/pvp/start 200"));
		}

		[Fact]
		public void WhenTheLeaderDropsTheOtherIsTold()
		{
			string[] outputs = RunHosts(
				LogInToFarm.Concat(ToPvPTop).Concat(MakeRoom),
				RivalLogInToFarm.Concat(ToPvPTop).Concat(JoinRoom).Concat(new[] { "wait 8", "screen" }));

			// The leader's host ends: the relay sends its DISCONNECT, and the rival gets the game's message.
			Assert.Contains(View + "PvPMatchingRoom(Clone)/m_PlayersGrid/Player_1/m_name  \"ひきつぎ\"", outputs[1]);
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"ホストの通信が切断されました。", outputs[1]);
			Assert.All(outputs, output => Assert.DoesNotContain("Exception:", output));
		}

		[Fact]
		public void ARandomMatchTakesBothPlayersIntoThePvPBattle()
		{
			string[] goBattle = { "tap " + View + "PvPTopView(Clone)/GoBattleButton", "wait 1", "tap " + View + "PvPPartySelectView(Clone)/m_PrepareButton" };
			string[] outputs = RunHosts(
				LogInToFarm.Concat(ToPvPTop).Concat(goBattle).Concat(new[] { "wait 12", ReadyShown, "scene" }),
				RivalLogInToFarm.Concat(ToPvPTop).Concat(new[] { "wait 3" }).Concat(goBattle).Concat(new[] { "wait 10", ReadyShown, "scene" }));
			string log = ServerLog();

			// The first player makes the random lobby, the second is seated in it; both meet on the relay.
			Assert.Equal(2, log.Split('\n').Count(l => l == "POST /ajax/pvp/search-or-create 200"));
			Assert.Equal(2, log.Split('\n').Count(l => l.StartsWith("relay: 10001:") && l.EndsWith(" joined")));
			// The host prepares the battle when the guest's deck arrives (ROOM_JOIN), the guest starts it on MOVE_PREPARE_BATTLE.
			Assert.Contains("POST /ajax/pvp/prepare 200", log);
			Assert.Contains("POST /ajax/pvp/start 200", log);
			Assert.All(outputs, output => Assert.Equal("TallafenBattle", SceneAtEnd(output)));
		}

		[Fact]
		public void AWrongRoomCodeShowsTheMessageAndJoinsNothing()
		{
			string output = RunHosts(LogInToFarm.Concat(ToPvPTop).Concat(new[] { "tap " + View + "PvPTopView(Clone)/FreeSankaButton", "wait 1" })
				.Concat(EnterCode("99999")).Concat(new[] { "wait 2", "screen" }))[0];

			Assert.Contains("POST /ajax/pvp/apply 200", ServerLog());
			Assert.DoesNotContain("relay:", ServerLog());
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"その番号の部屋はありません。\"", output);
			Assert.DoesNotContain(View + "PvPMatchingRoom(Clone)/m_CodeText", output);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void ThePvPBattleRunsOnBothToTheResultScreen()
		{
			const string Unit = "BattleController/View3D/Unit:";
			string[] goBattle = { "tap " + View + "PvPTopView(Clone)/GoBattleButton", "wait 1", "tap " + View + "PvPPartySelectView(Clone)/m_PrepareButton" };
			string[] outputs = RunHosts(
				LogInToFarm.Concat(ToPvPTop).Concat(goBattle).Concat(new[] { ReadyShown, ReadyStart, "wait 10", "tap " + Unit + "1-0:クレア", "wait 0.5",
					"tap BattleController/m_view2D/UI(Clone)/m_SkillButton", "wait 0.5", "tap BattleController/m_uiConfirmSkill/Window/SkillWindow/SkillList0/BtnOk", "wait 1",
					"drag " + Unit + "1-1:ミル BattleController/View3D/Crystal2", "wait 0.5", "screen", "wait 30", ResultShown, "screen",
					"tap BattleController/m_view2D/UIResultPvp(Clone)/ResultDetailButton", "wait 1" }),
				RivalLogInToFarm.Concat(ToPvPTop).Concat(new[] { "wait 3" }).Concat(goBattle).Concat(new[] { ReadyShown, ReadyStart, "wait 42", ResultShown, "screen" }));
			string log = ServerLog();

			// Both start from the ready screen (pvp/use-golem, then the sortie); the 30 s clock runs out with one crystal each:
			// a draw, judged by the host and handed to the guest (BATTLE_INFO_SYNC); both send their result and show the PvP
			// result, their own record and the opponent's. (Had the countdown started it, the battle would not end in these waits.)
			Assert.Equal(2, log.Split('\n').Count(l => l == "POST /ajax/pvp/use-golem 200"));
			Assert.Equal(2, log.Split('\n').Count(l => l == "POST /ajax/pvp/finish 200"));
			// The result's detail button opens its page in the web view with the result's etcExpFlg.
			Assert.Contains("WebView LoadURL http://www.game.example/pvp/result-detail?detail=0&", outputs[0]);
			string result = "BattleController/m_view2D/UIResultPvp(Clone)/";
			Assert.Contains(result + "OwnStatus.m_name  \"ひきつぎ\"", outputs[0]);
			Assert.Contains(result + "m_name  \"ライバル\"", outputs[0]);
			Assert.Contains(result + "OwnStatus.m_name  \"ライバル\"", outputs[1]);
			Assert.Contains(result + "m_name  \"ひきつぎ\"", outputs[1]);
			Assert.All(outputs, output => Assert.Contains(result + "OwnStatus.m_battleNum  \"1\"", output));
			// Mid-battle the leader's unit uses its skill; a drag after it still directs a unit.
			Assert.Contains("BattleController/View3D/Unit:1-1:ミル/Line/Tip/BattleTarget\n", outputs[0].Replace("\r", "").Split("> screen\n")[1]);
			Assert.All(outputs, output => Assert.DoesNotContain("Exception:", output));
		}

		[Fact]
		public void WhenTheHostDropsInThePvPBattleTheGuestIsToldAndPlaysOnToItsResult()
		{
			string[] goBattle = { "tap " + View + "PvPTopView(Clone)/GoBattleButton", "wait 1", "tap " + View + "PvPPartySelectView(Clone)/m_PrepareButton" };
			string[] outputs = RunHosts(
				LogInToFarm.Concat(ToPvPTop).Concat(goBattle).Concat(new[] { ReadyShown, ReadyStart, "wait 10" }),
				RivalLogInToFarm.Concat(ToPvPTop).Concat(new[] { "wait 3" }).Concat(goBattle)
					.Concat(new[] { ReadyShown, ReadyStart, "wait 12", "waitfor UiController/PopupView/PopupDialog(Clone)/m_popup/ButtonOk 20", "screen",
						"tap UiController/PopupView/PopupDialog(Clone)/m_popup/ButtonOk", "wait 34", ResultShown, "screen" }));
			string[] screens = outputs[1].Replace("\r", "").Split("> screen\n");

			// The host's socket closes mid-battle: the relay's DISCONNECT pauses the guest's battle with the game's message;
			// on OK the enemy side goes to the AI and the guest plays on to its own time-up judge and the PvP result.
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"ホストの通信が切断されました。", screens[1]);
			Assert.Contains("BattleController/m_view2D/UIResultPvp(Clone)/OwnStatus.m_name  \"ライバル\"", screens[2]);
			Assert.Equal(1, ServerLog().Split('\n').Count(l => l == "POST /ajax/pvp/finish 200"));
			Assert.DoesNotContain("Exception:", outputs[1]);
		}
	}
}

namespace Game.Tests
{
	[CollectionDefinition("Two hosts", DisableParallelization = true)]
	public class TwoHosts
	{
	}
}
