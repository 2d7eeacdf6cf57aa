using Xunit;
using static Game.Tests.HostRun;

namespace Game.Tests
{
	// Episodes, web pages, invites and the debug simulator, through the game's own classes as the host joins them.
	public class EpisodeTests
	{
		private const string ChapterZero = "View/questListViewPrefab(Clone)/m_ChapterListManager(Clone)/m_ButtonFeild/m_ChapterZeroButton(Clone)/Child0";
		private const string Story = "EpisodeController(Clone)/StoryView/EpisodeSceneStoryPlayer";

		[Fact]
		public void ChapterZeroPlaysItsEpisodesPageByPageOnTapsThenTheEndingTrailerAndStoryGachaPromoAndReturns()
		{
			string output = Run(LogInToFarm.Concat(new[] {
				"tap QuestButton", "wait 5", "tap View/topViewPrefab(Clone)/m_BtnField/m_ModeButton(Clone)", "wait 3",
				"tap " + ChapterZero, "wait 1", "tap ButtonYes", "wait 18", "tap " + Story, "wait 6", "screen",
				"tap " + Story, "wait 1", "screen",
				"tap " + Story, "wait 6", "tap " + Story, "wait 3", "screen",
				"tap SkipButton(Clone)", "wait 4", "screen", "tap BackButton", "wait 4", "screen" }).ToArray());

			string[] screens = output.Split("> screen");
			// Past episode 3's pages, episode 4 waits on its first page, with the speaker's name and the player's name in the text.
			Assert.Contains(Story + "/m_nameText  \"ニーナ\"", screens[1]);
			Assert.Contains("【ひきつぎ】</color>、ここがあなたの畑です。", screens[1]);
			// A tap turns the page.
			Assert.Contains("ゴーレムは畑で育ちます。", screens[2]);
			Assert.DoesNotContain("ここがあなたの畑です。", screens[2]);
			// Episodes 2 to 7 of section 99997, one after another; after the last, its ending (skipped by a tap),
			// the trailer, and the story-gacha promo, left by its back button.
			Assert.Equal(6, output.Split("POST /ajax/episode/show 200").Length - 1);
			Assert.Contains("EndingMovie(Clone)/SkipButton(Clone)", screens[3]);
			Assert.Contains("Handheld.PlayFullScreenMovie", output);
			Assert.Contains("StoryGachaMovie(Clone)/BackButton", screens[4]);
			// Back on the chapter list, with header and footer.
			Assert.Contains("UiHeader/Background/Title  \"章選択\"", screens[5]);
			Assert.Contains("UiFooter/QuestButton", screens[5]);
			Assert.DoesNotContain("EpisodeController(Clone)", screens[5]);
			Assert.DoesNotContain("StoryGachaMovie(Clone)", screens[5]);
			Assert.DoesNotContain("Tallafen.Episode", output);
		}

		[Fact]
		public void TheLoginBonusTheStatusNewsAndHelpAndTheStageBannerOpenTheirPagesInTheWebView()
		{
			const string WebView = "UiController/PopupView/m_WebViewManagerPrefab(Clone)/";
			const string List = "View/questListViewPrefab(Clone)/";
			string output = Run(LogInToFarm.Select(c => c.Replace("player@game.example", "returning@game.example")).Concat(new[] {
				"tap UiController/PopupView/ReceiveFriendHelpIncentivePopup(Clone)/Frame/OkButton", "wait 2",
				"tap UiController/PopupView/LoginBonusPopup(Clone)", "wait 1", "tap " + WebView + "webViewCloseBtnBase", "wait 1",
				"tap StatusButton", "wait 4", "tap StatusController/m_TopView/m_news", "wait 1", "screen",
				"tap " + WebView + "webViewCloseBtnBase", "wait 1", "screen",
				"tap StatusController/m_TopView/m_help", "wait 1", "screen", "tap " + WebView + "webViewCloseBtnBase", "wait 1",
				"tap QuestButton", "wait 5", "tap View/topViewPrefab(Clone)/m_BtnField/m_ModeButton(Clone)/Child0", "wait 3",
				"tap " + List + "m_ChapterListManager(Clone)/m_ButtonFeild/m_ChapterSelectButton(Clone)/Child0", "wait 2",
				"tap " + List + "m_StoryListManager(Clone)/m_ButtonFeild/m_StorySelectButton(Clone)/Child0", "wait 3",
				"tap " + List + "m_StageListManager(Clone)/m_BannerField/stageBanner(Clone)", "wait 1" }).ToArray());

			string[] screens = output.Split("> screen");
			// The login bonus's page (the url of loginbonus/check-image), then the status top's news and help.
			Assert.Contains("WebView LoadURL http://www.game.example/news-unity/show/id/2?t=", output);
			Assert.Contains("WebView LoadURL http://www.game.example/news-unity/list?t=", screens[0]);
			Assert.Contains(WebView + "m_title  \"お知らせ\"", screens[1]);
			// The close button puts the web view away.
			Assert.DoesNotContain(WebView, screens[2]);
			Assert.Contains("WebView LoadURL http://www.game.example/help?t=", screens[2]);
			Assert.Contains(WebView + "m_title  \"ヘルプ\"", screens[3]);
			// The stage list's banner (info/list's stageBannerImage) opens its notice.
			Assert.Contains("WebView LoadURL http://www.game.example/news-unity/show/id/3?t=", screens[3]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void ThePvPRoomsRecruitmentDialogHandsItsCodeToTheDeviceForTwitterMailAndLine()
		{
			const string Room = "View/multiPlayViewPrefab(Clone)/PvPMatchingRoom(Clone)/m_OfferButton";
			const string Dialog = "UiController/PopupView/PopupDialog(Clone)/m_popup/RecruitmentDialog/";
			string output = Run(LogInToFarm.Concat(new[] {
				"tap QuestButton", "wait 5", "tap View/topViewPrefab(Clone)/m_BtnField/m_ModeMultiButton(Clone)/Child0", "wait 3",
				"tap View/multiPlayViewPrefab(Clone)/PvPTopView(Clone)/PvPHelpButton", "wait 1",
				"tap UiController/PopupView/m_WebViewManagerPrefab(Clone)/webViewCloseBtnBase", "wait 1",
				"tap View/multiPlayViewPrefab(Clone)/PvPTopView(Clone)/FreeBoshuButton", "wait 4",
				"tap " + Room, "wait 0.5", "screen", "tap " + Dialog + "TwitterButton", "wait 0.5",
				"tap " + Room, "wait 0.5", "tap " + Dialog + "MailButton", "wait 0.5",
				"tap " + Room, "wait 0.5", "tap " + Dialog + "LineButton", "wait 0.5", "screen" }).ToArray());

			string[] screens = output.Split("> screen");
			// The PvP top's help page (a web page, job 2), closed before the room is made.
			Assert.Contains("WebView LoadURL http://www.game.example/pvp/help?t=", screens[0]);
			Assert.Contains(Dialog + "m_CodeText  \"10001\"", screens[1]);
			// The message with the room's code and the store address, to the device's bridge.
			Assert.Contains("Native.OpenURL https://twitter.com/intent/tweet?text=%e3%81%84%e3%81%a3%e3%81%97%e3%82%87%e3%81%ab%e5%af%be%e6%88%a6%e3%81%97%e3%82%88%e3%81%86%ef%bc%81%0a%e7%95%aa%e5%8f%b7%ef%bc%9a10001%0ahttp%3a%2f%2fpublisher.example%2fgame%2f", output);
			Assert.Contains("Native.LaunchMailerInvitation to= subject= body=いっしょに対戦しよう！\n番号：10001\nhttp://publisher.example/game/", output.Replace("\r", ""));
			// LINE, installed on this device: the same message to the device's LINE post, and the dialog closes.
			Assert.Contains("Native.PostLine いっしょに対戦しよう！\n番号：10001\nhttp://publisher.example/game/", output.Replace("\r", ""));
			Assert.DoesNotContain(Dialog, screens[2]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void TheDebugSimulatorTakesTypedFieldsAndFetchesTheStageAndCharaParameters()
		{
			string output = Run("scene SimuController", "wait 0.5", "type 31013", "tap 31012", "type 110002", "tap 110001",
				"type 5", "tap 10", "tap update stage data", "wait 1", "tap update member status", "wait 1", "screen");

			Assert.Contains("POST /ajax/debug/stageparam 200", output);
			Assert.Contains("POST /ajax/debug/charaparam 200", output);
			string[] fields = output.Split("> screen")[1].Split('\n').Select(l => l.TrimEnd('\r'))
				.Where(l => l.StartsWith("GUI field")).Select(l => l.Substring("GUI field  ".Length).Trim('"')).ToArray();
			// stage id and level, then the first member: chara id, level, unit type, max hp, hp, attack (level 5: 80 + 4 × 8, 30 + 4 × 3)
			Assert.Equal(new[] { "31013", "1", "110002", "5", "魔導士", "112", "112", "42" }, fields.Take(8));
			// the second member, still 110001 at level 10
			Assert.Equal(new[] { "110001", "10", "剣士", "190", "190", "38" }, fields.Skip(8).Take(6));
			// the stage's one enemy fills the first enemy slot: unit type, max hp, hp, attack
			Assert.Equal(new[] { "ドラゴン", "800", "800", "60" }, fields.Skip(8 + 6 * 4).Take(4));
			Assert.Equal("SimuController", SceneAtEnd(output));
			Assert.DoesNotContain("Exception:", output);
		}
	}
}
