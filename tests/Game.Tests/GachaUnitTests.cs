using Xunit;
using static Game.Tests.HostRun;

namespace Game.Tests
{
	// Gacha and the unit screens, from the farm of the stored account (50 cookies), each run a fresh host process.
	public class GachaUnitTests
	{
		private static string Gacha(params string[] commands)
		{
			return Run(LogInToFarm.Concat(new[] { "tap GachaButton", "wait 5" }).Concat(commands).Concat(new[] { "screen" }).ToArray());
		}

		private static string After(string output, string command)
		{
			return output.Substring(output.LastIndexOf("> " + command));
		}

		[Fact]
		public void SingleDrawSpendsCookiesAndShowsTheDrawnUnit()
		{
			string output = Gacha("tap m_ListItemPrefab(Clone)", "wait 2", "tap m_SingleGachaButton", "wait 1", "screen",
				"tap ButtonYes", "wait 2");

			// the first lottery's content: its banners under its own id
			Assert.Contains("GET /img/gacha/banner/cookie/1/11.png", output);
			// the lottery's cost against the cookies held, then the draw
			Assert.Contains("Desc  \"クッキーを消費して1人召喚しますか？\"", output);
			Assert.Contains("Items  \"5 / 50\"", output);
			Assert.Contains("POST /ajax/gacha/draw-cookie 200", output);
			// the reveal plays to its end by itself (its Animator's LastRoom), then the result screen: one of the
			// lottery's charas, as the server drew it
			string screen = After(output, "screen");
			Assert.Matches("Background/Title  \"(リリアナ|セレス|ミント|ロゼ|ポポ|ネネ)\"", screen);
			Assert.Contains("m_ResultCharaPrefab(Clone)/m_LevelValue  \"1/<color=#fe8422>30</color>\"", screen);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void PackDrawShowsElevenUnits()
		{
			string output = Gacha("tap m_ListItemPrefab(Clone)", "wait 2", "tap m_PackGachaButton", "wait 1", "screen",
				"tap ButtonYes", "wait 2", "tap m_SkipButton", "wait 2");

			Assert.Contains("Desc  \"クッキーを消費して11人召喚しますか？\"", output);
			Assert.Contains("Items  \"50 / 50\"", output);
			Assert.Contains("POST /ajax/gacha/draw-cookie-pack 200", output);
			string screen = After(output, "screen");
			Assert.Contains("Background/Title  \"以下のキャラをゲットしました\"", screen);
			Assert.Equal(11, screen.Split('\n').Count(l => l.TrimEnd('\r').EndsWith("/m_ResultCharaList/m_RareCharaPrefab(Clone)")));
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void StoryGachaShowsItsBannersAndRefusesADrawItCannotAfford()
		{
			string output = Gacha("tap m_ScenarioGachaTab", "wait 2", "tap m_SingleGachaLoadButton", "wait 1");

			// the single-draw button as the image the server lists ("buttonStory"), the lottery's banners
			Assert.Contains("GET /img/gacha/button/story-single.png 200", output);
			Assert.Contains("GET /img/gacha/banner/story/3/1.png 200", output);
			Assert.Contains("GET /img/gacha/banner/story/3/chapter.png 200", output);
			// 60 cookies asked, 50 held: the game's own message, and no draw
			string screen = After(output, "screen");
			Assert.Contains("Background/Title  \"ストーリーキャラ召喚\"", screen);
			Assert.Contains("m_popup/Desc  \"クッキーが足りません。", screen);
			Assert.Contains("Button2/Text  \"移動する\"", screen);
			Assert.DoesNotContain("/ajax/gacha/draw", output);
		}

		[Fact]
		public void SeeMoreOpensAndClosesTheLotterysCharaList()
		{
			const string View = "GachaController/TopView(Clone)/m_SlideFrame/SlideOrigin/View(Clone)/";
			string output = Gacha("tap m_ListItemPrefab(Clone)", "wait 2", "tap " + View + "m_OpenMoreButton", "wait 1", "screen",
				"tap " + View + "m_CloseMoreButton", "wait 1");

			// open: the close button and the further charas in place of the open button; closed again: the open button
			string[] opened = Lines(output.Substring(0, output.LastIndexOf("> tap " + View + "m_CloseMoreButton")), "screen");
			string[] closed = Lines(output, "screen");
			Assert.Contains(View + "m_CloseMoreButton", opened);
			Assert.Contains(View + "m_MoreNormalChara", opened);
			Assert.DoesNotContain(View + "m_OpenMoreButton", opened);
			Assert.Contains(View + "m_OpenMoreButton", closed);
			Assert.DoesNotContain(View + "m_CloseMoreButton", closed);
			Assert.DoesNotContain("Exception:", output);
		}

		private static string[] Lines(string output, string command)
		{
			return After(output, command).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
		}

		[Fact]
		public void HeaderShowsTheServersCookiesAfterADraw()
		{
			string output = Gacha("tap m_ListItemPrefab(Clone)", "wait 2", "tap m_SingleGachaButton", "wait 1", "tap ButtonYes", "wait 3",
				"tap BackButton", "wait 3", "tap FarmButton", "wait 12");

			// 50 held, 5 spent: the farm reads the player's models again
			Assert.Contains("POST /ajax/gacha/draw-cookie 200", output);
			Assert.Contains("UiHeader/m_Cookie/m_Count  \"45\"", After(output, "screen"));
			Assert.DoesNotContain("Exception:", output);
		}

		private static string Unit(params string[] commands)
		{
			return Run(LogInToFarm.Concat(new[] { "tap UnitButton", "wait 5" }).Concat(commands).ToArray());
		}

		[Fact]
		public void DeckTakesAUnitAndANameThatComeBackOnTheNextVisit()
		{
			string output = Unit("tap m_PartyButton", "wait 2", "screen", "tap Body2", "wait 2", "tap th001", "wait 2", "screen",
				"tap m_DecideButton", "wait 2", "type ミントの班", "tap UnitController/m_PartyView/m_infoC/m_partyName", "wait 2",
				"tap ButtonOk", "wait 1", "tap BackButton", "wait 2", "tap FarmButton", "wait 8", "tap UnitButton", "wait 5", "screen");

			// slot 1's status: クレア's hp 120 and atk 40 with her golem's 10% added
			Assert.Contains("m_charaStatusManager/m_hpText  \"132\"", output);
			Assert.Contains("m_charaStatusManager/m_atkText  \"44\"", output);
			// the empty slot 2 lists the box; the unit chosen is shown, then put in
			Assert.Contains("UnitController/m_DetailView/m_Name  \"ミント\"", output);
			Assert.Contains("POST /ajax/deck/edit-unit 200", output);
			Assert.Contains("POST /ajax/deck/editdeckname 200", output);
			// the next visit: the deck's new name and its second slot filled
			string screen = After(output, "screen");
			Assert.Contains("UnitController/m_TopView/m_partyName  \"ミントの班\"", screen);
			Assert.Contains("UnitController/m_TopView/m_PartyButton/CharaList/Chara2/m_unitIcon", screen);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void FilledSlotTakesAnotherUnitFromTheListAndKeepsItOnTheNextVisit()
		{
			// slot 1 (クレア): her detail's decide opens the list to change her; she is faded there, ロゼ goes in
			string output = Unit("tap m_PartyButton", "wait 2", "tap Body1", "wait 2", "tap m_DecideButton", "wait 2", "tap th000", "wait 1",
				"screen", "tap ButtonOk", "wait 1", "tap th003", "wait 2", "tap m_DecideButton", "wait 2", "tap BackButton", "wait 2",
				"tap FarmButton", "wait 8", "tap UnitButton", "wait 5", "tap m_PartyButton", "wait 2", "tap Body1", "wait 2", "screen");
			string[] screens = output.Split("> screen");

			Assert.Contains("m_popup/Desc  \"選択中のキャラです。\"", screens[1]);
			Assert.Contains("POST /ajax/deck/edit-unit 200", screens[1]);
			// the next visit: slot 1's detail shows ロゼ
			Assert.Contains("UnitController/m_DetailView/m_Name  \"ロゼ\"", screens[2]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void DeckSwipeAndMainDeckButtonMakeTheSecondDeckTheOneTheQuestOpensOn()
		{
			const string List = "tap View/questListViewPrefab(Clone)/";
			const string Flick = "drag UnitController/m_PartyView/m_infoC/m_deck/Chara4 UnitController/m_PartyView/m_infoC/m_deck/Chara4";
			string output = Unit("tap m_PartyButton", "wait 2", Flick, "wait 1", Flick, "wait 1", Flick, "wait 1", Flick, "wait 1",
				"tap MainDeckButton", "wait 2", "screen", "tap ButtonOk", "wait 2",
				"tap QuestButton", "wait 4", "tap View/topViewPrefab(Clone)/m_BtnField/m_ModeButton(Clone)/Child0", "wait 2",
				List + "m_ChapterListManager(Clone)/m_ButtonFeild/m_ChapterSelectButton(Clone)/Child0", "wait 2",
				List + "m_StoryListManager(Clone)/m_ButtonFeild/m_StorySelectButton(Clone)/Child0", "wait 3",
				List + "m_StageListManager(Clone)/m_PointField/Point101", "wait 3",
				List + "m_StageListManager(Clone)/helpUserListPopup(Clone)/m_HelpUserWrap/helpUserSelectButton(Clone)", "wait 2",
				List + "m_PartyManager(Clone)/m_SortieButton", "wait 6", "screen");
			string[] screens = output.Split("> screen");

			// a short fast flick to the right goes back a deck: four bring deck 2 (1, 5, 4, 3, 2) to the middle, its button makes it the main deck
			Assert.Contains("UnitController/m_PartyView/m_infoC/m_partyName  \"デッキ2\"", screens[1]);
			Assert.Contains("POST /ajax/deck/change-deck 200", screens[0]);
			Assert.Contains("m_popup/Desc  \"メインパーティを変更しました。\"", screens[1]);
			// the quest's party opens on it: the battle with deck 2's ロゼ
			Assert.Contains("BattleController/View3D/Unit:1-0:ロゼ", screens[2]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void UnitListShowsAtkThenHpByItsOrderButtonAndFiltersByTypeAndRarity()
		{
			const string Sort = "tap UnitController/m_ListView/m_SortFilter/", Th = "UnitController/m_ListView/m_SlideFramePrefab(Clone)/SlideOrigin/th00";
			string output = Unit("tap m_ExpChangeButton", "wait 2", Sort + "m_sortBox/ButtonSort", "wait 1", "screen",
				Sort + "m_sortBox/ButtonSort", "wait 1", "screen", Sort + "m_unitTypeBox/ButtonWhereUnitType", "wait 1",
				Sort + "m_rarityBox/ButtonWhereRarity", "wait 1", Sort + "m_rarityBox/ButtonWhereRarity", "wait 1", "screen");
			string[] screens = output.Split("> screen");

			// ordered by ATK, then by HP: each unit shows that value
			Assert.Contains(Th + "3/m_atk/Value  \"50\"", screens[1]);
			Assert.Contains(Th + "0/m_atk/Value  \"40\"", screens[1]);
			Assert.DoesNotContain(Th + "0/m_level", screens[1]);
			Assert.Contains(Th + "3/m_hp/Value  \"150\"", screens[2]);
			Assert.DoesNotContain(Th + "0/m_atk", screens[2]);
			// 戦士 and ★★ (rarity 20): ロゼ alone
			Assert.Equal(1, screens[3].Split('\n').Count(l => l.TrimEnd('\r').StartsWith(Th) && l.TrimEnd('\r').Length == Th.Length + 1));
			Assert.Contains(Th + "3/m_hp/Value", screens[3]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void BoxExtensionShowsItsCostAndGrowsTheBox()
		{
			string output = Unit("tap m_CharaCountButton", "wait 1", "screen", "tap SubmitButton", "wait 2", "screen",
				"tap ButtonOk", "wait 1", "tap FarmButton", "wait 8", "tap UnitButton", "wait 5", "screen");

			Assert.Contains("UnitController/m_TopView/m_cookieCost  \"5\"", output);
			Assert.Contains("UnitController/m_TopView/m_addCharaCount  \"55\"", output);
			Assert.Contains("POST /ajax/chara/add-max-user-chara-count 200", output);
			Assert.Contains("Desc  \"キャラ所持数の上限を増やしました。\"", output);
			Assert.Contains("UnitController/m_TopView/m_maxCharaCount  \"55\"", After(output, "screen"));
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void ComposeTakesAMaterialAndShowsTheNewLevel()
		{
			// base ミント (Lv 3, 20 exp), material ポポ (Lv 1, same skill): 100 exp, one level up
			string output = Unit("tap m_CompoButton", "wait 2", "tap th001", "wait 2", "tap m_AddMaterial", "wait 2",
				"tap th002", "wait 2", "screen", "tap m_CompoStartButton", "wait 2", "screen", "tap m_CompoResultLevelPopup/OkButton", "wait 2", "screen");
			string[] screens = output.Split("> screen");

			Assert.Contains("UnitController/m_EnhancementView/m_MaterialName  \"ポポ\"", screens[1]);
			Assert.Contains("POST /ajax/chara/compo 200", screens[1]);
			Assert.Contains("m_CompoResultLevelPopup/m_BeforeLv  \"3\"", screens[2]);
			Assert.Contains("m_CompoResultLevelPopup/m_AfterLvUp  \"4\"", screens[2]);
			// the same skill (こもれびの矢) rose a level: its result follows the level's
			Assert.Contains("m_CompoResultSkillPopup/m_SkillName  \"こもれびの矢\"", screens[3]);
			Assert.Contains("m_CompoResultSkillPopup/m_BeforeSkillLv  \"Lv.1\"", screens[3]);
			Assert.Contains("m_CompoResultSkillPopup/m_AfterSkillLvUp  \"Lv.2\"", screens[3]);
			Assert.DoesNotContain("m_CompoResultLevelPopup/m_AfterLvUp", screens[3]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void CollectionTurnsToItsSecondPageOpensAnOwnedUnitThereAndFiltersByTypeAndRarity()
		{
			// combiner@ owns クレア (1), チェイン (230004) and ミント (310002) of the catalog's 28
			const string C = "UnitController/m_CorrectionListView/";
			string output = Run(LogInToFarm.Select(c => c.Replace("player@", "combiner@")).Concat(new[] { "tap UnitButton", "wait 5",
				"tap m_CollectionButton", "wait 3", "screen", "tap " + C + "NextPageButton", "wait 1", "screen",
				"tap " + C + "m_ThumbRoot/m_ThumbnailPrefab(Clone)[2]", "wait 2", "screen", "tap BackButton", "wait 2",
				"tap " + C + "m_SortFilter/m_unitTypeBox/ButtonWhereUnitType", "wait 1", "tap " + C + "m_SortFilter/m_rarityBox/ButtonWhereRarity", "wait 1",
				"screen" }).ToArray());
			string[] screens = output.Split("> screen");
			Func<int, string, int> count = (n, end) => screens[n].Split('\n').Count(l => l.TrimEnd('\r').EndsWith(C + "m_ThumbRoot/m_ThumbnailPrefab(Clone)" + end));

			Assert.Contains("POST /ajax/chara/collection 200", output);
			Assert.Contains(C + "m_PageText  \"1/2\"", screens[1]);
			Assert.Equal(25, count(1, ""));
			Assert.Equal(1, count(1, "/m_unitIcon"));
			Assert.Contains(C + "m_PageText  \"2/2\"", screens[2]);
			Assert.Equal(3, count(2, ""));
			// page 2's last, the owned ミント: her detail
			Assert.Contains("UiHeader/Background/Title  \"ミント\"", screens[3]);
			Assert.Contains("UnitController/m_CorrectionDetailView/m_description  \"森に住む弓使い。\"", screens[3]);
			// 戦士 and ★ (rarity 10): one chara, one page
			Assert.Contains(C + "m_PageText  \"1/1\"", screens[4]);
			Assert.Equal(1, count(4, ""));
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void LevelUpPoursStoredExpIntoTheBaseWhileHeldAndAFilledSlotShowsItsUnit()
		{
			string output = Unit("tap m_LevelUpButton", "wait 2", "tap th001", "wait 2", "screen",
				"hold UnitController/m_EnhancementView/m_ExpInjectButton 2.5", "wait 2", "screen", "tap m_LevelupResultPopup/OkButton", "wait 1",
				"hold UnitController/m_EnhancementView/m_ExpInjectButton 5", "wait 2", "screen", "tap m_LevelupResultPopup/OkButton", "wait 1",
				"tap BackButton", "wait 1", "tap BackButton", "wait 2", "tap m_PartyButton", "wait 2", "tap Body1", "wait 2", "screen");
			string[] screens = output.Split("> screen");

			// base ミント (Lv 3, 20 of 100 exp): 80 to the next level, by the server's exp map; 300 chara exp stored
			Assert.Contains("POST /ajax/chara/get-chara-exp-map 200", output);
			Assert.Contains("UnitController/m_EnhancementView/m_CharaName  \"ミント\"", screens[1]);
			Assert.Contains("UnitController/m_EnhancementView/m_CharaLevel  \"3\"", screens[1]);
			Assert.Contains("UnitController/m_EnhancementView/m_NextExp  \"80\"", screens[1]);
			Assert.Contains("UnitController/m_EnhancementView/m_MyCharaExp  \"300\"", screens[1]);
			// the held button pours exp in: Lv 4, kept to the 40 % mark, sent and read back with the stored exp left (300 - 120)
			Assert.Contains("POST /ajax/chara/inject 200", output);
			Assert.Contains("UnitController/m_EnhancementView/m_CharaLevel  \"4\"", screens[2]);
			Assert.Contains("UnitController/m_EnhancementView/m_NextExp  \"60\"", screens[2]);
			Assert.Contains("UnitController/m_EnhancementView/m_MyCharaExp  \"180\"", screens[2]);
			Assert.Contains("m_LevelupResultPopup/m_AfterLv  \"4\"", screens[2]);
			// a second pour in the same visit pours only the 180 left: Lv 6 at 20 exp, none stored, as the server holds
			Assert.DoesNotContain("経験値が足りません", output);
			Assert.Contains("UnitController/m_EnhancementView/m_CharaLevel  \"6\"", screens[3]);
			Assert.Contains("UnitController/m_EnhancementView/m_NextExp  \"80\"", screens[3]);
			Assert.Contains("UnitController/m_EnhancementView/m_MyCharaExp  \"0\"", screens[3]);
			Assert.Contains("m_ExpInjectButton/m_charaExp  \"0\"", screens[3]);
			Assert.Contains("m_LevelupResultPopup/m_AfterLv  \"6\"", screens[3]);
			Assert.DoesNotContain("m_LevelupResultPopup/m_AfterLv", screens[4]);
			// the party's filled slot 1: its unit's detail
			Assert.Contains("UnitController/m_DetailView/m_Name  \"クレア\"", screens[4]);
			Assert.Contains("UnitController/m_DetailView/m_Level  \"1\"", screens[4]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void GachaTutorialDrawsItsUnitThenCompletesAndOpensTheQuest()
		{
			const string Episode = "TutorialGachaController/m_EpisodeControllerPrefab(Clone)/StoryView/EpisodeSceneStoryPlayer";
			string output = Run(LogInToFarm.Take(LogInToFarm.Length - 1).Select(c => c.Replace("player@game.example", "drawer@game.example")).Concat(new[] {
				"wait 6", "screen", "tap TutorialGachaController/ResultView/BottomOrigin/OkButton", "wait 3", "tap " + Episode, "wait 6",
				"tap SkipButton(Clone)", "wait 4", "tap BackButton", "wait 6" }).ToArray());

			// tutorial 301's scene: its free draw, the unit drawn on the result screen
			Assert.Contains("POST /ajax/tutorial/gacha 200", output);
			string result = output.Substring(output.IndexOf("> screen"));
			Assert.Contains("UiHeader/Background/Title  \"リリアナ\"", result);
			Assert.Contains("TutorialGachaController/ResultView/TopOrigin/m_ResultCharaPrefab(Clone)/m_LevelValue  \"1/<color=#fe8422>30</color>\"", result);
			// OK: the closing episode, its ending and promo, then the tutorial's end and the quest
			Assert.Contains("POST /ajax/tutorial/complete 200", output);
			Assert.Equal("TallafenQuest", SceneAtEnd(output));
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void UnitTutorialsPutAUnitInTheDeckThenLevelUpAndComposeInTurn()
		{
			const string Page = "tap m_EpisodeControllerPrefab(Clone)/SimpleView/EpisodeSceneSimplePlayer";
			string[] logIn = LogInToFarm.Select(c => c.Replace("player@game.example", "trainee@game.example")).ToArray();
			string output = Run(logIn.Concat(new[] {
				// 501: the party, its "+" slot, the chara met in the gacha, decide
				"tap UnitButton", "wait 6", Page, "wait 1", "tap m_PartyButton", "wait 3", Page, "wait 1", Page, "wait 2",
				"tap Body2", "wait 3", "tap th001", "wait 3", "tap m_DecideButton", "wait 3", Page, "wait 1", Page, "wait 2", "screen",
				// 502: level-up, its base; with too little chara exp the guided injection is skipped
				"tap BackButton", "wait 1", "tap TutorialConfirmDialog/TutorialOkButton", "wait 3", Page, "wait 1", Page, "wait 2",
				"tap m_LevelUpButton", "wait 3", Page, "wait 1", Page, "wait 2", "tap th002", "wait 3", Page, "wait 1", Page, "wait 1", Page, "wait 3", "screen",
				// 503: compose, its base, "+", the second chara as the material, start, the result
				"tap BackButton", "wait 1", "tap BackButton", "wait 1", "tap TutorialConfirmDialog/TutorialOkButton", "wait 3", Page, "wait 1", Page, "wait 2",
				"tap m_CompoButton", "wait 3", Page, "wait 1", Page, "wait 2", "tap th001", "wait 3", Page, "wait 1", Page, "wait 2",
				"tap m_AddMaterial", "wait 3", Page, "wait 1", Page, "wait 1", Page, "wait 2", "tap th003", "wait 3", Page, "wait 1", Page, "wait 2",
				"tap m_CompoStartButton", "wait 3", "screen", "tap m_CompoResultLevelPopup/OkButton", "wait 2", "tap m_CompoResultSkillPopup/OkButton", "wait 2",
				Page, "wait 1", Page, "wait 1", Page, "wait 1", Page, "wait 1", Page, "wait 3", "screen" }).ToArray());
			string[] screens = output.Split("> screen");

			Assert.Contains("POST /ajax/deck/edit-unit 200", screens[0]);
			Assert.Contains("m_popup/TutorialConfirmDialog/m_Desc  \"「レベルアップ」のチュートリアルを始めますか？\"", screens[1]);
			Assert.Contains("POST /ajax/chara/get-chara-exp-map 200", screens[1]);
			Assert.Contains("m_popup/TutorialConfirmDialog/m_Desc  \"「合成」のチュートリアルを始めますか？\"", screens[2]);
			Assert.Contains("POST /ajax/chara/compo 200", screens[2]);
			Assert.Contains("m_CompoResultLevelPopup/m_AfterLvUp  \"2\"", screens[3]);
			// each tutorial reported done (501, 502, 503), and the unit screen's top at the end
			Assert.Equal(3, output.Split("POST /ajax/tutorial/complete 200").Length - 1);
			Assert.Contains("UiHeader/Background/Title  \"パーティ\"", screens[4]);
			Assert.DoesNotContain("m_EpisodeControllerPrefab(Clone)/SimpleView/EpisodeSceneSimplePlayer/m_messageText", screens[4]);
			Assert.DoesNotContain("Exception:", output);
		}
	}
}
