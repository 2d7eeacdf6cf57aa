using Xunit;
using static Game.Tests.HostRun;

namespace Game.Tests
{
	// The quest screen, through the game's own classes as the host joins them.
	public class QuestTests
	{
		const string SinglePlay = "tap View/topViewPrefab(Clone)/m_BtnField/m_ModeButton(Clone)/Child0";
		const string List = "View/questListViewPrefab(Clone)/";
		const string Back = "tap UiController/UiMainView/TopOrigin/UiHeader/BackButton";
		const string Title = "UiController/UiMainView/TopOrigin/UiHeader/Background/Title  ";

		// From the farm: single play, the first chapter, its first story, its first stage (the helper list).
		static readonly string[] ToHelpers =
		{
			"tap QuestButton", "wait 4", SinglePlay, "wait 2",
			"tap " + List + "m_ChapterListManager(Clone)/m_ButtonFeild/m_ChapterSelectButton(Clone)/Child0", "wait 2",
			"tap " + List + "m_StoryListManager(Clone)/m_ButtonFeild/m_StorySelectButton(Clone)/Child0", "wait 3",
			"tap " + List + "m_StageListManager(Clone)/m_PointField/Point101", "wait 3",
		};

		// ... and the first helper (ルカ): the party.
		static readonly string[] ToParty = ToHelpers.Concat(new[] {
			"tap " + List + "m_StageListManager(Clone)/helpUserListPopup(Clone)/m_HelpUserWrap/helpUserSelectButton(Clone)", "wait 2" }).ToArray();

		[Fact]
		public void QuestButtonOpensTheQuestScreenWithItsChapterList()
		{
			string output = Run(LogInToFarm.Append("tap QuestButton").Append("wait 5").Append("screen").ToArray());

			Assert.Equal("TallafenQuest", SceneAtEnd(output));
			Assert.DoesNotContain("QuestController.Init()", output);
			// QuestListView asks for the chapters and stories, QuestController for the quest's music.
			Assert.Contains("POST /ajax/quest/chapter-story-list 200", output);
			Assert.Contains("POST /ajax/quest/get-quest-bgm 200", output);
			Assert.DoesNotContain("no endpoint: quest/", output);
			// The top screen's mode banners: single play, and multi-play, the event and the guerrilla with the server's banners.
			Assert.Equal(1, output.Split('\n').Count(l => l.TrimEnd('\r') == "View/topViewPrefab(Clone)/m_BtnField/m_ModeButton(Clone)"));
			Assert.Equal(1, output.Split('\n').Count(l => l.TrimEnd('\r') == "View/topViewPrefab(Clone)/m_BtnField/m_ModeMultiButton(Clone)"));
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void SinglePlayGoesFromTheChapterListToTheBattleWithTheChosenStageDeckAndHelper()
		{
			string output = Run(LogInToFarm.Concat(ToHelpers).Append("screen").Concat(ToParty.Skip(ToHelpers.Length)).Append("screen")
				.Append("tap " + List + "m_PartyManager(Clone)/m_Party/m_RightArrow").Append("wait 1")
				.Append("tap " + List + "m_PartyManager(Clone)/m_SortieButton").Append("wait 6").Append("screen").ToArray());
			string beforeBattle = output.Substring(0, output.IndexOf("POST /ajax/quest/start-battle"));

			// the stage list from quest/stage-list, the helpers from the server, then the party with the helper chosen
			Assert.Contains("POST /ajax/quest/stage-list 200", beforeBattle);
			Assert.Contains(List + "m_StageListManager(Clone)/m_PointField/Point101/m_StageNumber  \"1-2\"", beforeBattle);
			Assert.Contains("helpUserSelectButton(Clone)/m_CharaName  \"ソラ\"", beforeBattle);
			Assert.Contains(Title + "\"パーティ選択\"", beforeBattle);
			Assert.Contains(List + "m_PartyManager(Clone)/m_HelpUser/m_PlayerName  \"ルカ\"", beforeBattle);
			Assert.DoesNotContain("Exception:", beforeBattle);
			// the battle of that stage, with the second deck's ロゼ and the helper's ミル as own units
			Assert.Equal("TallafenBattle", SceneAtEnd(output));
			Assert.Contains("GET /bundle/BattleLightmap/f0000000001_lightmap 200", output);
			Assert.Contains("BattleController/View3D/Unit:1-0:ロゼ\n", output.Replace("\r", ""));
			Assert.Contains("BattleController/View3D/Unit:1-1:ミル\n", output.Replace("\r", ""));
		}

		[Fact]
		public void TheOpenEventListsItsStageAndStartsItsBattleAndTheGuerrillaBannerAppears()
		{
			const string Event = "View/eventListViewPrefab(Clone)/";
			string output = Run(LogInToFarm.Concat(new[] {
				"tap QuestButton", "wait 4", "screen",
				"tap View/topViewPrefab(Clone)/m_BtnField/m_ModeEventButton(Clone)/Child0", "wait 3", "screen",
				"tap " + Event + "m_EventTopManager(Clone)/m_EventReadyButton", "wait 3",
				"tap " + Event + "m_EventTopManager(Clone)/helpUserListPopup(Clone)/m_HelpUserWrap/helpUserSelectButton(Clone)", "wait 2", "screen",
				"tap " + Event + "m_PartyManager(Clone)/m_SortieButton", "wait 6", "screen" }).ToArray());
			string beforeBattle = output.Substring(0, output.IndexOf("POST /ajax/quest/start-battle"));

			// info/list reports the event and the guerrilla open: their banners join single play and multi-play
			Assert.Contains("View/topViewPrefab(Clone)/m_BtnField/m_ModeEventButton(Clone)/Child0/Term  \"12/31 23:59まで\"", beforeBattle);
			Assert.Contains("View/topViewPrefab(Clone)/m_BtnField/m_ModeGuerrillaButton(Clone)/Child0", beforeBattle);
			// the event top from event/top, its stage's helpers, the party
			Assert.Contains("POST /ajax/event/top 200", beforeBattle);
			Assert.Contains(Event + "m_EventTopManager(Clone)/m_EventDescription  \"森にあらわれたキングスライムをたおそう", beforeBattle);
			Assert.Contains("POST /ajax/quest/stage-helpuser-list 200", beforeBattle);
			Assert.Contains(Title + "\"パーティ選択\"", beforeBattle);
			Assert.DoesNotContain("Exception:", beforeBattle);
			// the event stage's battle with the first deck's クレア and the helper's ミル
			Assert.Equal("TallafenBattle", SceneAtEnd(output));
			Assert.Contains("BattleController/View3D/Unit:1-0:クレア\n", output.Replace("\r", ""));
			Assert.Contains("BattleController/View3D/Unit:1-1:ミル\n", output.Replace("\r", ""));
		}

		[Fact]
		public void TheStagesClearTimesShowAndAnItemChosenOnThePartyScreenGoesIntoTheBattleStart()
		{
			const string Party = List + "m_PartyManager(Clone)/";
			string output = Run(LogInToFarm.Concat(ToParty).Concat(new[] {
				"tap UiController/UiMainView/TopOrigin/UiHeader/m_ClearTimeButton", "wait 2",
				"tap " + Party + "m_ItemShowButton", "wait 2", "screen",
				"tap " + Party + "itemListPopup(Clone)/m_ItemWrap/itemSelectButton(Clone)", "wait 2", "screen",
				"tap " + Party + "m_SortieButton", "wait 6" }).ToArray());
			string[] screens = output.Split("> screen");

			// the stage's clear-time records from quest/clear-time
			Assert.Contains("POST /ajax/quest/clear-time 200", screens[0]);
			Assert.Contains("UiController/PopupView/clearTimePopup(Clone)/m_NationalBestRecord  \"42.5秒\"", screens[1]);
			Assert.Contains("UiController/PopupView/clearTimePopup(Clone)/m_NationalAverageRecord  \"95.2秒\"", screens[1]);
			// the item list from the player's items; the first chosen, the list closes and the party shows it (no "+")
			Assert.Contains(Party + "itemListPopup(Clone)/m_ItemWrap/itemSelectButton(Clone)/m_ItemName  \"HPアップ\"", screens[1]);
			Assert.Contains(Party + "itemListPopup(Clone)/m_ItemWrap/itemSelectButton(Clone)/m_ItemNum  \"3\"", screens[1]);
			Assert.Contains(Party + "m_ItemShowButton/m_Plus\n", screens[1].Replace("\r", ""));
			Assert.DoesNotContain(Party + "itemListPopup(Clone)", screens[2]);
			Assert.DoesNotContain(Party + "m_ItemShowButton/m_Plus\n", screens[2].Replace("\r", ""));
			Assert.DoesNotContain("Exception:", screens[2].Substring(0, screens[2].IndexOf("start-battle")));
			Assert.Equal("TallafenBattle", SceneAtEnd(output));
		}

		[Fact]
		public void ThePlayerAtTheQuestTutorialIsGuidedFromTheTopScreenToTheStory()
		{
			string[] login = LogInToFarm.Select(c => c.Replace("player@game.example", "newbie@game.example")).ToArray();
			string output = Run(login.Append("screen").Concat(ToHelpers.Skip(2).Take(6).SelectMany(c => c.StartsWith("wait") ? new[] { c, "screen" } : new[] { c })).ToArray());
			string[] screens = output.Split("> screen");

			// tutorial 401 comes next: the login opens the quest with its tutorial controller, whose tap mark leads the way
			Assert.Equal("TallafenQuest", SceneAtEnd(output));
			Assert.Contains("View/topViewPrefab(Clone)/m_BtnField/m_ModeButton(Clone)/Child0/m_CurrentTapEffect", screens[1]);
			Assert.Contains(List + "m_ChapterListManager(Clone)/m_ButtonFeild/m_ChapterSelectButton(Clone)/Child0/m_CurrentTapEffect", screens[2]);
			Assert.Contains(List + "m_StoryListManager(Clone)/m_ButtonFeild/m_StorySelectButton(Clone)/Child0/m_CurrentTapEffect", screens[3]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void TheBackButtonReturnsThroughEachLevelToTheTopScreen()
		{
			string output = Run(LogInToFarm.Concat(ToParty)
				.Concat(Enumerable.Repeat(new[] { Back, "wait 2", "screen" }, 5).SelectMany(c => c)).ToArray());

			string[] titles = output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(Title)).ToArray();
			Assert.Equal(new[] { "助っ人選択", "森の入口", "はじまりの森", "章選択", "クエスト" }.Select(t => Title + "\"" + t + "\""), titles);
			Assert.Equal("TallafenQuest", SceneAtEnd(output));
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void AStageWithoutEnoughManaShowsTheServersMessageAndStartsNoBattle()
		{
			string[] login = LogInToFarm.Select(c => c.Replace("player@game.example", "tired@game.example")).ToArray();
			string output = Run(login.Concat(ToParty).Append("tap " + List + "m_PartyManager(Clone)/m_SortieButton").Append("wait 2").Append("screen").ToArray());

			Assert.Contains("POST /ajax/quest/start-battle 200", output);
			Assert.Contains("UiController/PopupView/PopupDialog(Clone)/m_popup/Desc  \"マナが足りません。\"", output);
			Assert.DoesNotContain("BattleController", output);
			Assert.Equal("TallafenQuest", SceneAtEnd(output));
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void TheGuerrillaListsItsLevelsFromTheServerAndStartsItsBattle()
		{
			const string Guerrilla = "View/guerrillaListViewPrefab(Clone)/";
			string output = Run(LogInToFarm.Concat(new[] {
				"tap QuestButton", "wait 4", "tap View/topViewPrefab(Clone)/m_BtnField/m_ModeGuerrillaButton(Clone)/Child0", "wait 3", "screen",
				"tap " + Guerrilla + "m_GuerrillaListManager(Clone)/m_ButtonFeild/m_GuerrillaSelectButton(Clone)/Child0", "wait 2", "screen",
				"tap " + Guerrilla + "m_LevelListManager(Clone)/m_ButtonFeild/m_LevelSelectButton(Clone)/ButtonInner", "wait 3",
				"tap " + Guerrilla + "m_LevelListManager(Clone)/helpUserListPopup(Clone)/m_HelpUserWrap/helpUserSelectButton(Clone)", "wait 2", "screen",
				"tap " + Guerrilla + "m_PartyManager(Clone)/m_SortieButton", "wait 6", "screen" }).ToArray());
			string[] screens = output.Split("> screen");

			// guerrilla/guerrillas-list's guerrilla as a button with its time left, then its two levels, the helpers and the party
			Assert.Contains("POST /ajax/guerrilla/guerrillas-list 200", screens[0]);
			Assert.Contains(Guerrilla + "m_GuerrillaListManager(Clone)/m_ButtonFeild/m_GuerrillaSelectButton(Clone)/Child0/m_Title  \"ゴールドラッシュ\"", screens[1]);
			Assert.Contains(Guerrilla + "m_GuerrillaListManager(Clone)/m_ButtonFeild/m_GuerrillaSelectButton(Clone)/Child0/m_text  \"残り 2日\"", screens[1]);
			Assert.Equal(2, screens[2].Split('\n').Count(l => l.TrimEnd('\r') == Guerrilla + "m_LevelListManager(Clone)/m_ButtonFeild/m_LevelSelectButton(Clone)/ButtonInner"));
			Assert.Contains("POST /ajax/quest/stage-helpuser-list 200", screens[2]);
			Assert.Contains(Title + "\"パーティ選択\"", screens[3]);
			Assert.DoesNotContain("Exception:", output);
			// the guerrilla stage's battle with the first deck's クレア and the helper's ミル
			Assert.Contains("POST /ajax/quest/start-battle 200", screens[3]);
			Assert.Equal("TallafenBattle", SceneAtEnd(output));
			Assert.Contains("BattleController/View3D/Unit:1-1:ミル\n", output.Replace("\r", ""));
		}

		[Fact]
		public void TheGuerrillasSecondLevelStartsItsOwnStage()
		{
			const string Guerrilla = "View/guerrillaListViewPrefab(Clone)/";
			string output = Run(LogInToFarm.Concat(new[] {
				"tap QuestButton", "wait 4", "tap View/topViewPrefab(Clone)/m_BtnField/m_ModeGuerrillaButton(Clone)/Child0", "wait 3",
				"tap " + Guerrilla + "m_GuerrillaListManager(Clone)/m_ButtonFeild/m_GuerrillaSelectButton(Clone)/Child0", "wait 2",
				"tap " + Guerrilla + "m_LevelListManager(Clone)/m_ButtonFeild/m_LevelSelectButton(Clone)/ButtonInner[1]", "wait 3",
				"tap " + Guerrilla + "m_LevelListManager(Clone)/helpUserListPopup(Clone)/m_HelpUserWrap/helpUserSelectButton(Clone)", "wait 2",
				"tap " + Guerrilla + "m_PartyManager(Clone)/m_SortieButton", "wait 8", "screen" }).ToArray());

			// the client sends level 1 for every guerrilla level: 中級 is its own stage, whose battle has the shorter clock (120 s, not 180)
			Assert.Contains("POST /ajax/quest/start-battle 200", output);
			Assert.Equal("TallafenBattle", SceneAtEnd(output));
			Assert.Contains("m_TimeBox/m_TimeText_Second  \"11", output);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void AStorysLastStageWonPlaysTheNextEpisodeThenTheStoryClearWindowBackToTheStories()
		{
			const string Window = "QuestController/storyClearAnimationPrefab(Clone)/StoryClearWindow/";
			string output = Run(LogInToFarm.Concat(new[] {
				"tap QuestButton", "wait 4", SinglePlay, "wait 2",
				"tap " + List + "m_ChapterListManager(Clone)/m_ButtonFeild/m_ChapterSelectButton(Clone)/Child0", "wait 2",
				"tap " + List + "m_StoryListManager(Clone)/m_ButtonFeild/m_StorySelectButton(Clone)/Child0[1]", "wait 3",
				"tap " + List + "m_StageListManager(Clone)/m_PointField/Point102", "wait 3",
				"tap " + List + "m_StageListManager(Clone)/helpUserListPopup(Clone)/m_HelpUserWrap/helpUserSelectButton(Clone)", "wait 2",
				"tap " + List + "m_PartyManager(Clone)/m_SortieButton", "wait 8",
				"drag BattleController/View3D/Unit:1-0:クレア BattleController/View3D/Unit:2-3:ウィスプ", "wait 8",
				"drag BattleController/View3D/Unit:1-0:クレア BattleController/View3D/Crystal2", "wait 30",
				"tap BattleController/m_view2D/UIResultStory(Clone)/m_resultOkButton", "wait 3", "screen", "wait 5", "screen",
				"tap storyClearAnimationPrefab(Clone)/StoryClearWindow", "wait 3", "screen" }).ToArray());
			string[] screens = output.Split("> screen");

			// story/finish names the next episode (nextAutoPlay); back in the quest, story/play-episode gives it and the story's clear
			Assert.Contains("POST /ajax/story/finish 200", screens[0]);
			Assert.Contains("POST /ajax/story/play-episode 200", screens[0]);
			Assert.Contains("EpisodeController(Clone)/TitleView/EpisodeSceneTitlePlayer/m_titleText  \"小道の先\"", screens[1]);
			// after it, the story's stage list with the story-clear window, whose tap returns to the chapter's stories
			Assert.Contains(Window + "Texts/ChapterStory  \"第1章 第2話 クリア\"", screens[2]);
			Assert.Contains(Window + "Cookie/num  \"×5\"", screens[2]);
			Assert.DoesNotContain("StoryClearWindow", screens[3]);
			Assert.Contains(Title + "\"はじまりの森\"", screens[3]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void ACharmChosenOnThePartyScreenIsWornIntoTheBattleStart()
		{
			const string Charm = "View/charmViewPrefab(Clone)/m_CharmList/m_SlideOrigin/m_CharmSelectPrefab(Clone)/";
			const string Circle = List + "m_PartyManager(Clone)/m_CharmShowButton/";
			string output = Run(LogInToFarm.Concat(ToParty).Concat(new[] {
				"tap " + List + "m_PartyManager(Clone)/m_CharmShowButton", "wait 2", "tap m_CharmSelectPrefab(Clone)", "wait 1", "screen",
				"tap UiController/PopupView/PopupDialog(Clone)/m_popup/ButtonYes", "wait 2", "screen", Back, "wait 2", "screen",
				"tap " + List + "m_PartyManager(Clone)/m_SortieButton", "wait 6" }).ToArray());
			string[] screens = output.Split("> screen");

			// info/list opens charms: the party's charm button lists charm/get-charm-list's charms, the first asks for its cookies
			Assert.Contains("POST /ajax/charm/get-charm-list 200", screens[0]);
			Assert.Contains(Charm + "m_CharmName  \"経験値のお札\"", screens[1]);
			Assert.Contains(Charm + "m_CharmName  \"マナのお札\"", screens[1]);
			Assert.Contains("UiController/PopupView/PopupDialog(Clone)/m_popup/Desc  \"経験値のお札を使いますか？\"", screens[1]);
			Assert.Contains("UiController/PopupView/PopupDialog(Clone)/m_popup/Items  \"5 / 50\"", screens[1]);
			Assert.Contains(Circle + "m_NonActiveCircle", screens[1]);
			// charm/use-charm: the charm worn, its time counting down; back on the party its circle is lit
			Assert.Contains("POST /ajax/charm/use-charm 200", screens[1]);
			Assert.Contains(Charm + "m_Time  \"59:5", screens[2]);
			Assert.Contains(Circle + "m_ActiveCircle", screens[3]);
			Assert.DoesNotContain(Circle + "m_NonActiveCircle", screens[3]);
			Assert.Contains(Title + "\"パーティ選択\"", screens[3]);
			Assert.DoesNotContain("Exception:", output);
			Assert.Contains("POST /ajax/quest/start-battle 200", screens[3]);
			Assert.Equal("TallafenBattle", SceneAtEnd(output));
		}

		[Fact]
		public void TheQuestTutorialGuidesPastItsStageStepToTheSortieAndTheServerRecordsIt()
		{
			// one server stand-in for two runs: the tutorial, then the same account's next login
			using var server = new GameServer.Server();
			var log = new List<string>();
			server.Log = line => { lock (log) log.Add(line); };
			server.Start();
			string[] login = LogInToFarm.Select(c => c.Replace("player@game.example", "newbie@game.example")).Prepend("wait 3").ToArray();
			string output = Start(login.Concat(ToParty.Skip(2)).Append("screen")
				.Append("tap " + List + "m_PartyManager(Clone)/m_SortieButton").Append("wait 6").Append("scene").Append("quit"), server.BaseUrl);
			string next = Start(login.Append("scene").Append("quit"), server.BaseUrl);
			string[] screens = output.Split("> screen");

			// past the stage step (its two stages found) the guide's last mark is on the party's sortie button
			Assert.Contains(List + "m_PartyManager(Clone)/m_SortieButton/m_CurrentTapEffect", screens[1]);
			Assert.DoesNotContain("Exception:", output);
			// the sortie starts the tutorial's battle; 401 is recorded: the next login goes to the farm, not the quest's tutorial
			lock (log) Assert.Contains("POST /ajax/quest/start-battle 200", log);
			Assert.Equal("TallafenBattle", SceneAtEnd(output));
			Assert.Equal("TallafenFarm", SceneAtEnd(next));
		}
	}
}
