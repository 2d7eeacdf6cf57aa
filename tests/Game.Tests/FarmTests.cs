using Xunit;
using static Game.Tests.HostRun;

namespace Game.Tests
{
	// The farm (home screen), reached by the device-change login of the stored account.
	public class FarmTests
	{
		[Fact]
		public void HomeScreenShowsThePlayersItemsAndTheShopCatalog()
		{
			string output = Run(LogInToFarm.Append("screen").ToArray());

			Assert.Contains("POST /ajax/home/home-status 200", output);
			// Every part of the farm's start reported in (the lab's stick models among them), so it left its
			// loading state and went on to the friend-help and login-bonus checks.
			Assert.Contains("POST /ajax/friendhelpincentive/receive 200", output);
			Assert.Contains("POST /ajax/loginbonus/check-image 200", output);
			Assert.DoesNotContain("Exception:", output);
			// The items in use, from the player's home, on the farm's balloons and the shop's main boards.
			Assert.Contains("m_FarmView/m_Soil/BalloonOrigin/Balloon/Title  \"ふつうの土\"", output);
			Assert.Contains("ShopMainView/m_SlideFramePrefab(Clone)/SlideOrigin/WATER/WoodBoard/ItemName  \"ふつうの水\"", output);
			// Items not owned yet (data/farm.json) in the shop's lists, by type and id, and the pest-control items.
			Assert.Contains("SelectItemView/m_SlideFramePrefab(Clone)/SlideOrigin/SOIL/SOIL_2/ItemBoard/ItemName  \"ふかふかの土\"", output);
			Assert.Contains("SelectItemView/m_SlideFramePrefab(Clone)/SlideOrigin/FERTILIZER/FERTILIZER_12/ItemBoard/ItemName  \"とくせい肥料\"", output);
			Assert.Contains("SelectMoleItemView/m_SlideFramePrefab(Clone)/SlideOrigin/MOLE_WEAPON_1/ItemBoard/ItemName  \"かざぐるま\"", output);
			Assert.Equal("TallafenFarm", SceneAtEnd(output));
		}

		[Fact]
		public void TappingRipeGolemsHarvestsTheirManaIntoTheHeader()
		{
			const string Golems = "FarmController/m_FarmView/m_GolemController/GolemPos";
			string output = Run(LogInToFarm.Concat(new[] {
				"tap " + Golems + "1/m_GolemPrefab(Clone)", "tap " + Golems + "2/m_GolemPrefab(Clone)", "wait 3", "screen",
				"tap QuestButton", "wait 4", "tap FarmButton", "wait 8", "screen" }).ToArray());

			// The harvest goes out after its queueing time, with the count-up of both golems' yields (10 + 20); the
			// header shows the mana the server now holds (800 + 30) once the player is read again.
			Assert.Contains("POST /ajax/home/harvest 200", output);
			Assert.Contains("UiHeader/m_ManaCountUpEffect/m_Count  \"+30\"", output);
			Assert.Contains("UiHeader/m_Mana/m_Count  \"830\"", output);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void AMoleOnAGolemIsKnockedDownByThreeTapsAndHarvested()
		{
			const string Mole = "tap FarmController/m_FarmView/m_GolemController/GolemPos4/m_GolemPrefab(Clone)";
			string output = Run(LogInToFarm.Select(c => c.Replace("player@game.example", "gardener@game.example")).Concat(new[] {
				Mole, "wait 0.5", Mole, "wait 0.5", Mole, "wait 3" }).ToArray());

			// Each tap hits the mole (its attack animation back to idle), the third knocks it down and it is harvested; the
			// farm's footer-chara check asks the tapped golem for a FooterChara and gets none.
			Assert.Contains("POST /ajax/home/harvest 200", output);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void TappingAFooterCharaShowsItsNameAndGreetingInTheBalloon()
		{
			string output = Run(LogInToFarm.Concat(new[] {
				"tap FarmController/m_FarmView/m_CharaController/FooterCharaPos1/m_FooterCharaPrefab(Clone)", "wait 2", "screen" }).ToArray());

			// The main deck's first chara: its large image's appear animation (OnAppear) fills and shows the balloon.
			Assert.Contains("m_CharaController/CharaBalloon/CharaName  \"クレア\"", output);
			Assert.Contains("m_CharaController/CharaBalloon/Greets  \"よろしくね！\"", output);
			Assert.DoesNotContain("Exception:", output);
		}

		private const string Shop = "FarmController/m_ShopView/ShopController/";
		private const string Popup = "UiController/PopupView/PopupDialog(Clone)/m_popup/";
		private static readonly string[] ToShop = { "tap FarmController/m_FarmView/m_Arugira", "wait 1" };

		[Fact]
		public void TheShopSellsAnItemRefreshesTheOneInUseAndChangesTheFarmsSoil()
		{
			string output = Run(LogInToFarm.Concat(ToShop).Concat(new[] {
				"tap " + Shop + "ShopMainView/m_SlideFramePrefab(Clone)/SlideOrigin/SOIL/RefreshButton", "wait 1",
				"tap " + Popup + "ButtonYes", "wait 1",
				"tap " + Shop + "ShopMainView/m_SlideFramePrefab(Clone)/SlideOrigin/SOIL/WoodBoard", "wait 1",
				"tap " + Shop + "SelectItemView/m_SlideFramePrefab(Clone)/SlideOrigin/SOIL/SOIL_2/ItemBoard", "wait 1",
				"tap " + Shop + "ChangeItemView/ItemInfo/BuyFrame/BuyButton", "wait 1",
				"tap " + Popup + "ButtonYes", "wait 1", "screen", "tap " + Popup + "ButtonYes", "wait 2", "screen" }).ToArray());

			// The worn soil is refreshed, then the soft soil bought: the game offers to put it in use, its button now "change".
			Assert.Contains("POST /ajax/home/cure-home-item 200", output);
			Assert.Contains("POST /ajax/home/purchase-home-item 200", output);
			Assert.Contains(Popup + "Desc  \"このアイテムに変更しますか？\"", output);
			Assert.Contains(Shop + "ChangeItemView/ItemInfo/BuyFrame/BuyButton/Label  \"変更\"", output);
			// Put in use, the farm's soil takes its name through its change animation, whose effect then goes.
			Assert.Contains("POST /ajax/home/set-home-item 200", output);
			Assert.Contains("m_FarmView/m_Soil/BalloonOrigin/Balloon/Title  \"ふかふかの土\"", output);
			Assert.DoesNotContain("m_Soil/m_ChangeEffectPrefab1(Clone)", output);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void AnItemThePlayerCannotAffordShowsTheGamesMessageAndIsNotBought()
		{
			string output = Run(LogInToFarm.Concat(ToShop).Concat(new[] {
				"tap " + Shop + "ShopMainView/m_SlideFramePrefab(Clone)/SlideOrigin/SOIL/WoodBoard", "wait 1",
				"tap " + Shop + "SelectItemView/m_SlideFramePrefab(Clone)/SlideOrigin/SOIL/SOIL_3/ItemBoard", "wait 1",
				"tap " + Shop + "ChangeItemView/ItemInfo/BuyFrame/BuyButton", "wait 1", "screen" }).ToArray());

			Assert.Contains(Popup + "Desc  \"マナが足りません。\"", output);
			Assert.DoesNotContain("purchase-home-item", output);
		}
			[Fact]
		public void TheShopSellsAMoleWeaponForCookies()
		{
			string output = Run(LogInToFarm.Concat(ToShop).Concat(new[] {
				"tap " + Shop + "ShopMainView/m_SlideFramePrefab(Clone)/SlideOrigin/MOLE_WEAPON/WoodBoard", "wait 1",
				"tap " + Shop + "SelectMoleItemView/m_SlideFramePrefab(Clone)/SlideOrigin/MOLE_WEAPON_2/ItemBoard", "wait 1",
				"tap " + Shop + "ChangeMoleItemView/ItemInfo/BuyFrame/BuyButton", "wait 1",
				"tap " + Popup + "ButtonYes", "wait 1", "screen" }).ToArray());

			Assert.Contains("POST /ajax/home/set-mole-item 200", output);
			Assert.Contains(Popup + "Desc  \"モグラ撃退アイテムを購入しました。\"", output);
			// The main board shows the weapon in use and its remaining time.
			Assert.Contains(Shop + "ShopMainView/m_SlideFramePrefab(Clone)/SlideOrigin/MOLE_WEAPON/WoodBoard/Title  \"おおきなかざぐるま\"", output);
			Assert.DoesNotContain("Exception:", output);
		}
			[Fact]
		public void TheLabUpgradesAGolemForItsCosts()
		{
			const string Lab = "FarmController/LabView/";
			const string Stick = "UiController/PopupView/m_StickUpradeResultPopupPrefab(Clone)/";
			string output = Run(LogInToFarm.Concat(new[] {
				"tap FarmController/m_FarmView/m_WitchHouse", "wait 2",
				"tap " + Lab + "SelectUnitView/m_SlideFramePrefab(Clone)/SlideOrigin/Fencer", "wait 1",
				"tap " + Lab + "UpgradeUnitView/GolemInfo/UpgradeFrame/UpgradeButton", "wait 1", "screen",
				"tap " + Popup + "ButtonYes", "wait 1", "screen",
				"wait 2", "tap m_GolemUpradeResultPopupPrefab(Clone)/Frame/LevelUpResultOkButton", "wait 1", "tap BackButton", "wait 1",
				"tap " + Lab + "SelectUnitView/m_SlideFramePrefab(Clone)/SlideOrigin/Stick", "wait 1",
				"tap " + Lab + "UpgradeUnitView/GolemInfo/UpgradeFrame/UpgradeButton", "wait 1", "tap " + Popup + "ButtonYes", "wait 3", "screen",
				"tap " + Stick + "Frame/LevelUpResultOkButton", "wait 1", "screen", "tap BackButton", "wait 1", "screen" }).ToArray());
			string[] screens = output.Split("> screen");

			// The confirmation names the golem and its costs (mana and strength golems), then the upgrade is sent
			// and its effect raises the level shown.
			Assert.Contains(Popup + "Desc  \"剣士を強化しますか？\"", output);
			Assert.Contains(Popup + "Items  \"Money 100\nStrengthGolemFencer 1\"", output);
			Assert.Contains("POST /ajax/unit/upgrade-unit 200", output);
			Assert.Contains(Lab + "UpgradeUnitView/GolemInfo/InfoFrame/Title/Level  \"2\"", output);
			// The stick too: its own result popup, level, HP, attack and recovery before and after; its OK closes
			// it and the lab goes back to its boards.
			foreach (string text in new[] { "m_BeforeLv  \"1\"", "m_AfterLv  \"2\"", "m_BeforeHp  \"10\"", "m_AfterHp  \"12\"",
				"m_BeforeAtk  \"10\"", "m_AfterAtk  \"12\"", "m_BeforeRec  \"10\"", "m_AfterRec  \"12\"" })
				Assert.Contains(Stick + text, screens[3]);
			Assert.DoesNotContain(Stick, screens[4]);
			Assert.Contains(Lab + "SelectUnitView\n", screens[5]);
			Assert.DoesNotContain("Exception:", output);
		}
			[Fact]
		public void TheStorageGrowsEveryGolemForCookiesAndOpensTheGallery()
		{
			const string Storage = "FarmController/m_StorageView/SlideFrame/SlideOrigin/";
			string output = Run(LogInToFarm.Concat(new[] {
				"tap FarmController/m_FarmView/m_GolemController/GolemPos1/m_GolemPrefab(Clone)", "wait 3",
				"tap FarmController/m_FarmView/m_GolemStorage", "wait 1", "tap " + Storage + "ItemGrow", "wait 1", "screen",
				"tap " + Popup + "ButtonYes", "wait 2",
				"tap FarmController/m_FarmView/m_GolemStorage", "wait 1", "tap " + Storage + "ItemGallery", "wait 1", "screen" }).ToArray());

			// With the harvested golem growing again, the fast harvest offers itself for its price in cookies (of the 50 held).
			Assert.Contains(Popup + "Desc  \"クッキーを消費してゴーレムをすぐに育てますか？\"", output);
			Assert.Contains(Popup + "Items  \"10 / 50\"", output);
			Assert.Contains("POST /ajax/home/fast-harvest-item 200", output);
			// The gallery lists the golems seen.
			Assert.Contains("FarmController/m_GalleryView/ListView/SlideFrame/SlideOrigin/1/Tag/Name  \"ノーマルゴーレム\"", output);
			Assert.DoesNotContain("Exception:", output);
		}
			[Fact]
		public void TheArugiraChallengeListsProgressAndGivesAnAchievementsReward()
		{
			const string Items = Shop + "ArugiraChallengeView/m_SlideFramePrefab(Clone)/SlideOrigin/ArugiraChallengeItem(Clone)";
			string output = Run(LogInToFarm.Concat(ToShop).Concat(new[] {
				"tap " + Shop + "ShopMainView/ArugiraChallenge", "wait 1.5", "screen",
				"tap " + Items, "wait 1", "tap " + Popup + "AchievementDialog/ReceiveButton", "wait 1", "screen" }).ToArray());

			// Each challenge with its progress; the first one achieved, its reward received.
			Assert.Contains(Items + "/Title  \"ゴーレムを10体収穫しよう\"", output);
			Assert.Contains(Items + "/Meter/Meter/Text  \"12/50\"", output);
			Assert.Contains("POST /ajax/achievement/get-incentive 200", output);
			Assert.Contains(Popup + "Desc  \"報酬を獲得しました！\"", output);
			Assert.Contains(Popup + "Items  \"Experience 50\nGold 5\"", output);
			Assert.DoesNotContain("Exception:", output);
		}
			[Fact]
		public void TheFriendHelpIncentiveTheLoginBonusAndTheBannerShowAsTheServerReportsThem()
		{
			string[] logIn = LogInToFarm.Select(c => c.Replace("player@game.example", "returning@game.example")).ToArray();
			string output = Run(logIn.Concat(new[] {
				"screen", "tap UiController/PopupView/ReceiveFriendHelpIncentivePopup(Clone)/Frame/OkButton", "wait 2", "screen",
				"tap UiController/PopupView/LoginBonusPopup(Clone)", "wait 1",
				"tap FarmController/m_FarmView/m_FarmBanner/m_Banner", "wait 1" }).ToArray());

			// The help friends gave while away, then (once that popup is closed) the day's login bonus image.
			Assert.Contains("UiController/PopupView/ReceiveFriendHelpIncentivePopup(Clone)/m_helpUserCount  \"3\"", output);
			Assert.Contains("UiController/PopupView/ReceiveFriendHelpIncentivePopup(Clone)/m_helpReceiveCharaExp  \"120\"", output);
			Assert.Contains("POST /ajax/loginbonus/check-image 200", output);
			Assert.Contains("GET /img/loginbonus/day1.png 200", output);
			Assert.Contains("\nUiController/PopupView/LoginBonusPopup(Clone)\n", output.Replace("\r", ""));
			// The news banner of info/list hangs on the farm; a tap opens its notice.
			Assert.Contains("GET /img/news/show/1/banner.png 200", output);
			Assert.Contains("WebView LoadURL http://www.game.example/news-unity/show/id/1", output);
			Assert.DoesNotContain("Exception:", output);
		}
			[Fact]
		public void TheFarmTutorialGuidesTheHarvestAndThePurchaseAndIsRecordedComplete()
		{
			const string Golems = "FarmController/m_FarmView/m_GolemController/GolemPos";
			const string Message = "FarmController/TutorialController(Clone)/m_EpisodeControllerPrefab(Clone)/SimpleView/EpisodeSceneSimplePlayer/m_messageText";
			var commands = LogInToFarm.Select(c => c.Replace("player@game.example", "newcomer@game.example")).ToList();
			commands.AddRange(new[] { "wait 2", "screen", "tap " + Golems + "19/m_GolemPrefab(Clone)", "wait 4", "screen" });
			foreach (int pos in new[] { 16, 17, 18, 19, 20, 21, 22, 23 }) commands.AddRange(new[] { "tap " + Golems + pos + "/m_GolemPrefab(Clone)", "wait 0.3" });
			commands.AddRange(new[] {
				"wait 4", "screen", "tap FarmController/m_FarmView/m_Arugira", "wait 2",
				"tap " + Shop + "ShopMainView/m_SlideFramePrefab(Clone)/SlideOrigin/SOIL/WoodBoard", "wait 1",
				"tap " + Shop + "SelectItemView/m_SlideFramePrefab(Clone)/SlideOrigin/SOIL/SOIL_1002/ItemBoard", "wait 1",
				"tap " + Shop + "ChangeItemView/ItemInfo/BuyFrame/BuyButton", "wait 4",
				"tap FarmController/PreventionCollider", "wait 2", "screen",
				"tap UiController/UiMainView/BottomOrigin/UiFooter/GachaButton", "wait 3" });
			string output = Run(commands.ToArray());

			// Each step's guide: a ripe golem to tap, the rest to swipe, the shop to buy soil in, then the gacha button.
			Assert.Contains(Message + "  \"<color=#ffffffff>実ったゴーレムをタップして収穫しましょう。</color>\"", output);
			Assert.Contains(Message + "  \"<color=#ffffffff>指でなぞって、まとめて収穫しましょう。</color>\"", output);
			Assert.Contains(Message + "  \"<color=#ffffffff>アルギラのお店で、畑の道具を買いましょう。</color>\"", output);
			Assert.Contains("POST /ajax/home/set-home-item 200", output);
			Assert.Contains("UiController/UiMainView/BottomOrigin/UiFooter/GachaButton/m_TapEffectPrefab(Clone)", output);
			// The server records 201 complete, and the gacha's tutorial opens.
			Assert.Contains("POST /ajax/tutorial/complete 200", output);
			Assert.Equal("TutorialTallafenGacha", SceneAtEnd(output));
			// The tutorial leaves the untapped golems ripening a day later: the notification counts that day.
			int seconds = int.Parse(System.Text.RegularExpressions.Regex.Match(output, @"MakeLocalNotification #10001 in (\d+)s").Groups[1].Value);
			Assert.True(seconds > 23 * 60 * 60, seconds + " s");
		}
		[Fact]
		public void AfterBothTutorialBattlesANewPlayerIsGuidedOnTheFarm()
		{
			const string Episode = "m_EpisodeControllerPrefab(Clone)/SimpleView/EpisodeSceneSimplePlayer";
			const string Story = "m_EpisodeControllerPrefab(Clone)/StoryView/EpisodeSceneStoryPlayer";
			const string Unit = "BattleController/View3D/Unit:";
			string output = Run("tap StartButton", "wait 2", "type Mika", "tap NameInputButton", "wait 0.5", "tap RegisterButton", "wait 14",
				"drag " + Unit + "1-0:クレア " + Unit + "2-3:スライム", "wait 30", "screen", "wait 3", "screen", "tap " + Story, "wait 2", "screen", "tap " + Story, "wait 6",
				"drag " + Unit + "1-0:クレア " + Unit + "2-3:スライム", "wait 0.5", "drag " + Unit + "1-1:ミル " + Unit + "2-4:ウィスプ", "wait 0.5",
				"drag " + Unit + "1-2:ロゼ " + Unit + "2-5:スライム", "wait 14", "tap " + Story, "wait 1", "tap " + Story, "wait 1", "tap " + Story, "wait 6", "screen");

			// 101's win episode holds its scene 7 (the defeated golem's return) until a tap, then goes on to its last page.
			string[] screens = output.Split("> screen");
			const string Returns = Story + "/m_messageText  \"<color=#ffffffff>倒されたゴーレムは、しばらくするとまた出撃できます。</color>\"";
			Assert.Contains(Returns, screens[1]);
			Assert.Contains(Returns, screens[2]);
			Assert.Contains(Story + "/m_messageText  \"<color=#ffffffff>さあ、次はもっと多くのゴーレムを動かしましょう。</color>\"", screens[3]);
			// The opening, 101 and 102 are recorded; the episode after 102 ends in the farm, at tutorial 201's first guide.
			Assert.Equal(3, output.Split("POST /ajax/tutorial/complete 200").Length - 1);
			Assert.Contains("POST /ajax/home/home-status 200", output);
			Assert.Contains("FarmController/TutorialController(Clone)/" + Episode + "/m_messageText  \"<color=#ffffffff>実ったゴーレムをタップして収穫しましょう。</color>\"", output);
			Assert.Equal("TallafenFarm", SceneAtEnd(output));
			Assert.DoesNotContain("Exception:", output);
		}
			[Fact]
		public void TheArugiraChallengeTutorialGuidesToAnAchievementsRewardAndIsRecordedComplete()
		{
			const string Message = "FarmController/TutorialController(Clone)/m_EpisodeControllerPrefab(Clone)/SimpleView/EpisodeSceneSimplePlayer/m_messageText";
			string output = Run(LogInToFarm.Select(c => c.Replace("player@game.example", "achiever@game.example")).Concat(new[] {
				"wait 2", "screen", "tap " + Popup + "TutorialConfirmDialog/TutorialOkButton", "wait 2", "screen",
				"tap FarmController/m_FarmView/m_Arugira", "wait 2", "tap " + Shop + "ShopMainView/ArugiraChallenge", "wait 1.5",
				"tap " + Shop + "ArugiraChallengeView/m_SlideFramePrefab(Clone)/SlideOrigin/ArugiraChallengeItem(Clone)", "wait 1",
				"tap " + Popup + "AchievementDialog/ReceiveButton", "wait 1.5", "tap " + Popup + "ButtonOk", "wait 3.5", "screen",
				"tap " + Popup + "ButtonOk", "wait 2", "screen" }).ToArray());
			string[] screens = output.Split("> screen");

			// Offered on the farm (an achieved reward not received yet), the tutorial guides from Arugira to the reward;
			// the reward raises the player's level, and once its rank-up reward is closed, 202 is recorded complete.
			Assert.Contains(Popup + "TutorialConfirmDialog/m_Desc  \"「アルギラチャレンジ」のチュートリアルを始めますか？\"", screens[1]);
			Assert.Contains(Message + "  \"<color=#ffffffff>アルギラをタップして、お店に入りましょう。</color>\"", screens[2]);
			Assert.Contains("POST /ajax/achievement/get-incentive 200", output);
			Assert.Contains(Popup + "Desc  \"ランクアップ報酬を獲得しました！\"", screens[3]);
			Assert.Contains(Message + "  \"<color=#ffffffff>チャレンジを達成して、報酬をもらいましょう。</color>\"", screens[3]);
			Assert.Contains("POST /ajax/tutorial/complete 200", screens[3]);
			Assert.DoesNotContain("TutorialController(Clone)", screens[4]);
			Assert.DoesNotContain("Exception:", output);
		}
			[Fact]
		public void TheGolemUpgradeTutorialGuidesThroughTheLabAndIsRecordedComplete()
		{
			const string Message = "FarmController/TutorialController(Clone)/m_EpisodeControllerPrefab(Clone)/SimpleView/EpisodeSceneSimplePlayer/m_messageText";
			const string Lab = "FarmController/LabView/";
			string output = Run(LogInToFarm.Select(c => c.Replace("player@game.example", "upgrader@game.example")).Concat(new[] {
				"wait 2", "tap " + Popup + "TutorialConfirmDialog/TutorialOkButton", "wait 2", "screen",
				"tap FarmController/m_FarmView/m_WitchHouse", "wait 2", "screen",
				"tap " + Lab + "SelectUnitView/m_SlideFramePrefab(Clone)/SlideOrigin/Fencer", "wait 1", "screen",
				"tap " + Lab + "UpgradeUnitView/GolemInfo/UpgradeFrame/UpgradeButton", "wait 3", "screen" }).ToArray());
			string[] screens = output.Split("> screen");

			// Offered on the farm (strength golems in hand, the fencer at level 1): the witch's house, the fencer, then
			// its upgrade with no confirmation; the fencer's level is raised and 203 is recorded complete.
			Assert.Contains(Message + "  \"<color=#ffffffff>魔女の家をタップして、ラボに入りましょう。</color>\"", screens[1]);
			Assert.Contains(Message + "  \"<color=#ffffffff>剣士のゴーレムをタップしましょう。</color>\"", screens[2]);
			Assert.Contains(Message + "  \"<color=#ffffffff>強化ボタンをタップして、ゴーレムを強化しましょう。</color>\"", screens[3]);
			Assert.Contains("POST /ajax/unit/upgrade-unit 200", screens[3]);
			Assert.Contains("POST /ajax/tutorial/complete 200", screens[3]);
			Assert.Contains(Lab + "UpgradeUnitView/GolemInfo/InfoFrame/Title/Level  \"2\"", screens[4]);
			Assert.DoesNotContain("TutorialController(Clone)", screens[4]);
			Assert.DoesNotContain("Exception:", output);
		}
	}
}
