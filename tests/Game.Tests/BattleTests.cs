using Tallafen.Battle;
using UnityEngine;
using Xunit;
using static Game.Tests.HostRun;

namespace Game.Tests
{
	// The battle, through the game's own classes as the host joins them, each run a fresh host process.
	public class BattleTests
	{
		[Fact]
		public void FirstTutorialLoadsItsBattleAndSetsItUp()
		{
			string output = Run("tap StartButton", "wait 2", "type Mika", "tap NameInputButton", "wait 0.5",
				"tap RegisterButton", "wait 20", "screen");

			// TutorialController asks for the battle, adds the field's position data, loads the bundles
			// and opens the battle scene on top of the tutorial's.
			Assert.Contains("POST /ajax/tutorial/battle 200", output);
			Assert.Contains("GET /bundle/BattleFieldPosData/fp0000000001 200", output);
			Assert.Contains("GET /bundle/BattleLightmap/f0000000001_lightmap 200", output);
			Assert.Equal("TallafenBattle", SceneAtEnd(output));
			// BattleController read the reply: the crystals and the player's units of data/battle_tutorial.json.
			Assert.Contains("BattleController/View3D/Crystal1\n", output.Replace("\r", ""));
			Assert.Contains("BattleController/View3D/Crystal2\n", output.Replace("\r", ""));
			Assert.Contains("BattleController/View3D/Unit:1-0:クレア\n", output.Replace("\r", ""));
			Assert.Contains("BattleController/View3D/Unit:1-2:ロゼ\n", output.Replace("\r", ""));
			Assert.Contains("TutorialController/m_Tutorial1", output);
			// Past its start effects, the battle is on: its clock counts down from 300 seconds.
			Assert.Matches("m_TimeBox/m_TimeText_Second  \"2[0-9][0-9]\"", output);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void FirstTutorialIsWonAfterItsGuidedDragAndGoesOnToTheNext()
		{
			const string episode = "m_EpisodeControllerPrefab(Clone)/StoryView/EpisodeSceneStoryPlayer";
			string output = Run("tap StartButton", "wait 2", "type Mika", "tap NameInputButton", "wait 0.5",
				"tap RegisterButton", "wait 14", "screen",
				"drag BattleController/View3D/Unit:1-0:クレア BattleController/View3D/Unit:2-3:スライム", "wait 1", "screen",
				"wait 30", "tap " + episode, "wait 2", "tap " + episode, "wait 6", "screen");
			string[] screens = output.Replace("\r", "").Split("> screen\n");

			// The guided step shows the move example until the player drags a unit to an enemy.
			Assert.Contains("TutorialController/m_Tutorial1/m_MoveExampleEffect\n", screens[1]);
			Assert.DoesNotContain("m_MoveExampleEffect", screens[2]);
			// The golems fight to the win: the server records tutorial 101, the episode after it
			// plays, and the next tutorial's battle (102, with its ウィスプ) opens.
			Assert.Contains("POST /ajax/tutorial/complete 200\n[http] POST /ajax/episode/show 200", screens[2]);
			Assert.Equal(2, output.Split("POST /ajax/tutorial/battle 200").Length - 1);
			Assert.Contains("BattleController/View3D/Unit:2-4:ウィスプ\n", screens[3]);
			Assert.DoesNotContain("m_LoadingScreen/LoadingText", screens[3]);
			Assert.Equal("TallafenBattle", SceneAtEnd(output));
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void StoryBattlePassesItsReadyScreenAndTheDeckTakesTheFieldToBeDirected()
		{
			const string UI = "BattleController/m_view2D/UI(Clone)/", Thumb = UI + "m_uiCharaThumbList/m_ShutsugekiWaku/m_prefabCharaThumb(Clone)";
			string output = Run(ToSortie("player").Concat(new[] {
				"wait 8", "screen",
				"drag BattleController/View3D/Unit:1-0:クレア BattleController/View3D/Unit:2-3:ウィスプ", "wait 0.5", "screen",
				"drag " + Thumb + "[1] BattleController/View3D/Crystal2", "wait 0.5", "screen", "tap " + Thumb + "[1]",
				"tap " + UI + "m_MiniMap", "drag " + UI + "m_MiniMap " + UI + "m_MiniMap", "wait 0.5", "tap " + UI + "m_SkillButton", "wait 0.5", "screen" }).ToArray());
			string[] screens = output.Replace("\r", "").Split("> screen\n");

			// The ready screen lists the deck and the stage's condition, its boss clip sorties, and the
			// 180-second clock runs with the deck's golems in the sortie frame; dragged to an enemy, a golem targets it.
			Assert.Contains("UIReady(Clone)/m_MyReadyList/1/クレア/m_readyCharaStatus/m_HpValue  \"120\"", screens[1]);
			Assert.Contains("UIReady(Clone)/m_WinText  \"敵をすべて倒せ！\"", screens[1]);
			Assert.Matches("m_TimeText_Second  \"1[0-7][0-9]\"", screens[1]);
			Assert.Contains("m_uiCharaThumbList/m_ShutsugekiWaku/m_prefabCharaThumb(Clone)\n", screens[1]);
			Assert.DoesNotContain("m_LoadingScreen/LoadingText", screens[1]);
			Assert.DoesNotContain("Unit:1-0:クレア/Line/Tip/BattleTarget", screens[1]);
			Assert.Contains("BattleController/View3D/Unit:1-0:クレア/Line/Tip/BattleTarget\n", screens[2]);
			// A drag from a golem's thumbnail directs it, a tap on one selects it (the skill button opens its skill);
			// the minimap's tap and drag move the camera and, unlike a tap on the field, keep the selection.
			Assert.DoesNotContain("Unit:1-1:ミル/Line/Tip/BattleTarget", screens[2]);
			Assert.Contains("BattleController/View3D/Unit:1-1:ミル/Line/Tip/BattleTarget\n", screens[3]);
			Assert.Contains("m_uiConfirmSkill/Window/SkillWindow/SkillList0/UnitName  \"ミル\"", screens[4]);
			Assert.DoesNotContain("Exception:", output);
		}

		// The rules the battle rests on, in this process against the game's own classes.
		[Fact]
		public void SweepIsWonWithNoEnemyLeftAndLostWithNoOwnUnitLeft()
		{
			Engine.Reset();
			try
			{
				var battle = new GameObject("BattleController").AddComponent<BattleController>();
				var own = new GameObject("Own").AddComponent<Unit>();
				var enemy = new GameObject("Enemy").AddComponent<Unit>();
				own.side = (int)BattleSide.Own;
				enemy.side = (int)BattleSide.Enemy;
				own.inField = enemy.inField = true;
				battle.units.Add(own);
				battle.units.Add(enemy);
				var judge = new GameObject("Judge").AddComponent<JudgeActionSweep>();

				Assert.Equal(JudgeResult.None, judge.Execute());
				enemy.inField = false;
				Assert.Equal(JudgeResult.Win, judge.Execute());
				enemy.inField = true;
				own.inField = false;
				Assert.Equal(JudgeResult.Lose, judge.Execute());
			}
			finally
			{
				Engine.Reset();
			}
		}

		[Fact]
		public void DamageIsTheAttackTimesTheTypeTablesRate()
		{
			Engine.Reset();
			try
			{
				new GameObject("UnitTypeHelper").AddComponent<UnitTypeHelper>();
				var fencer = new GameObject("Fencer").AddComponent<Unit>();
				var magician = new GameObject("Magician").AddComponent<Unit>();
				fencer.m_type = Unit.Type.Fencer;
				magician.m_type = Unit.Type.Magician;
				fencer.baseAttack = new XorInt(1000);
				magician.baseAttack = new XorInt(1000);

				// TypeParamList: a fencer against a magician rates 10, the magician back 2.5 (base 5).
				Assert.Equal(1000 / 100f * 10 / 5, magician.CalcDamage(fencer), 3);
				Assert.Equal(1000 / 100f * 2.5f / 5, fencer.CalcDamage(magician), 3);
			}
			finally
			{
				Engine.Reset();
			}
		}

		[Fact]
		public void StoryBattleIsWonByTakingTheEnemyCrystalAndShowsTheServersResult()
		{
			const string Result = "BattleController/m_view2D/UIResultStory(Clone)/";
			string output = Run(ToSortie("player").Concat(new[] {
				"wait 8",
				"drag BattleController/View3D/Unit:1-0:クレア BattleController/View3D/Unit:2-3:ウィスプ", "wait 8",
				"drag BattleController/View3D/Unit:1-0:クレア BattleController/View3D/Crystal2", "wait 30", "screen",
				"tap " + Result + "m_resultOkButton", "wait 8", "screen" }).ToArray());
			string[] screens = output.Replace("\r", "").Split("> screen\n");

			// Attacks land on golems and crystals; with the enemies down and their crystal taken the battle is won,
			// the result is posted and the result screen counts up what the server gave: experience per enemy and
			// for the clear time, the mana bonus and the first-clear bonus.
			Assert.Contains("POST /ajax/story/finish 200", screens[0]);
			Assert.Contains(Result + "m_destroyedDetail  \"3体　×10pt\"", screens[1]);
			Assert.Contains(Result + "m_sumExp  \"50\"", screens[1]);
			Assert.Contains("ClearIncentiveBox/m_clearIncentivePrefab(Clone)/m_itemNumText  \"100\"", screens[1]);
			Assert.Contains(Result + "m_firstClear/m_firstClearBonusPrefab(Clone)/m_num  \"1\"", screens[1]);
			// OK goes back to the story's stage list, the mana given counted in the header.
			Assert.Equal("TallafenQuest", SceneAtEnd(output));
			Assert.Contains("UiHeader/m_Mana/m_Count  \"900\"", screens[2]);
			Assert.Contains("UiHeader/Background/Title  \"森の入口\"", screens[2]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void TheEnemyCrystalTakenWithEnemiesLeftPlaysTheBattlesEpisodeAndTheBattleGoesOnToItsEnd()
		{
			const string Episode = "tap EpisodeController(Clone)/StoryView/EpisodeSceneStoryPlayer", Unit = "BattleController/View3D/Unit:";
			string output = Run(ToSortie("player").Concat(new[] { "wait 8",
				"drag " + Unit + "1-0:クレア BattleController/View3D/Crystal2", "wait 65", "screen", Episode, "wait 1", Episode, "wait 3",
				"drag " + Unit + "1-1:ミル " + Unit + "2-3:ウィスプ", "wait 0.5", "drag " + Unit + "1-0:クレア " + Unit + "2-3:ウィスプ", "wait 0.5", "screen",
				"wait 40", "screen" }).ToArray());
			string[] screens = output.Replace("\r", "").Split("> screen\n");

			// With two crystals held and ウィスプ still on the field, the battle's episode (section 1, episode 1001) plays;
			// past it the battle is handed back: the clock runs and the golems sent to ウィスプ down it, to the win and its result.
			Assert.Contains("POST /ajax/episode/show 200", screens[0]);
			Assert.Contains("StoryView/EpisodeSceneStoryPlayer/m_messageText  \"<color=#ffffffff>敵の水晶を奪いました！</color>\"", screens[1]);
			Assert.Contains("m_TimeBox/m_TimeText_Second", screens[2]);
			Assert.DoesNotContain("EpisodeController(Clone)", screens[2]);
			Assert.Contains("POST /ajax/story/finish 200", screens[2]);
			Assert.Contains("BattleController/m_view2D/UIResultStory(Clone)/m_sumExp  \"50\"", screens[3]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void TheSecondStagesEpisodeShowsTheEnemyCrystalAndTheMenuListsTheDecksCombineSkills()
		{
			const string Episode = "tap EpisodeController(Clone)/StoryView/EpisodeSceneStoryPlayer", Menu = "UiController/PopupView/UIMenu(Clone)/";
			const string Rose = "BattleController/View3D/Unit:1-0:ロゼ";
			// player@'s second deck (ロゼ) and the helper ミル, to stage 10102
			string[] sortie = ToSortie("player").Select(c => c.Replace("Point101", "Point101[1]")).ToArray();
			string output = Run(sortie.Take(sortie.Length - 1).Concat(new[] {
				"tap View/questListViewPrefab(Clone)/m_PartyManager(Clone)/m_Party/m_RightArrow", "wait 1", sortie.Last(), "wait 8", "screen",
				Episode, "wait 1", Episode, "wait 2", "screen", "tap BattleController/m_view2D/UI(Clone)/m_PauseButton", "wait 0.5",
				"tap " + Menu + "m_CombineSkills1", "wait 0.5", "screen", "tap " + Menu + "m_CombineSkillPopup/CloseButton", "wait 0.5", "screen",
				"tap " + Menu + "MenuBackButton", "wait 1", "drag " + Rose + " BattleController/View3D/Unit:2-3:ウィスプ", "wait 0.5", "tap " + Rose, "wait 0.5",
				"tap BattleController/m_view2D/UI(Clone)/m_SkillButton", "wait 0.5", "tap BattleController/m_uiConfirmSkill/Window/SkillWindow/SkillList0/BtnOk", "wait 1", "screen" }).ToArray());
			string[] screens = output.Replace("\r", "").Split("> screen\n");

			// At its start the stage's episode points out the enemy crystal and holds the clock; past it the clock runs.
			Assert.Contains("StoryView/EpisodeSceneStoryPlayer/m_messageText  \"<color=#ffffffff>あれが敵の水晶です。</color>\"", screens[1]);
			Assert.Contains("m_TimeText_Second  \"180\"", screens[1]);
			Assert.Matches("m_TimeText_Second  \"17[0-9]\"", screens[2]);
			// The menu lists the combine skills of the deck's units, one row each (ロゼ's and the helper's); a tap on a
			// row shows its skill, the popup's close button closes it.
			Assert.Contains(Menu + "m_CombineSkills1\n", screens[3]);
			Assert.DoesNotContain(Menu + "m_CombineSkills2", screens[3]);
			Assert.Contains(Menu + "m_CombineSkillPopup/m_CombineSkillDesc  \"合体したゴーレムの足が速くなる。\"", screens[3]);
			Assert.Contains(Menu + "m_CombineSkills0\n", screens[4]);
			Assert.DoesNotContain("m_CombineSkillPopup", screens[4]);
			// ロゼ (with a chara's voice) takes her target and her skill is confirmed.
			Assert.DoesNotContain("m_uiConfirmSkill", screens[5]);
			Assert.DoesNotContain("Exception:", output);
		}

		// The story battle's sortie for an account whose battles have a 12-second clock, to its loss and the continue popup.
		private static string[] ToContinuePopup(string account)
		{
			return ToSortie(account).Concat(new[] { "wait 21", "tap UiController/PopupView/UIContinue(Clone)/ContinueButton", "wait 1", "screen" }).ToArray();
		}

		internal static string[] ToSortie(string account)
		{
			const string List = "View/questListViewPrefab(Clone)/";
			return LogInToFarm.Select(c => c.Replace("player@", account + "@")).Concat(new[] {
				"tap QuestButton", "wait 4", "tap View/topViewPrefab(Clone)/m_BtnField/m_ModeButton(Clone)/Child0", "wait 2",
				"tap " + List + "m_ChapterListManager(Clone)/m_ButtonFeild/m_ChapterSelectButton(Clone)/Child0", "wait 2",
				"tap " + List + "m_StoryListManager(Clone)/m_ButtonFeild/m_StorySelectButton(Clone)/Child0", "wait 3",
				"tap " + List + "m_StageListManager(Clone)/m_PointField/Point101", "wait 3",
				"tap " + List + "m_StageListManager(Clone)/helpUserListPopup(Clone)/m_HelpUserWrap/helpUserSelectButton(Clone)", "wait 2",
				"tap " + List + "m_PartyManager(Clone)/m_SortieButton" }).ToArray();
		}

		[Fact]
		public void AfterALossByTimeContinueCostsCookiesAndTheBattleGoesOn()
		{
			string output = Run(ToContinuePopup("loser").Concat(new[] {
				"tap UiController/PopupView/PopupDialog(Clone)/m_popup/ButtonYes", "wait 3", "screen",
				"tap BattleController/View3D/Unit:1-0:クレア", "wait 0.5", "tap BattleController/m_view2D/UI(Clone)/m_CombineButton", "wait 1", "screen" }).ToArray());
			string[] screens = output.Replace("\r", "").Split("> screen\n");

			// Time is up with enemies left: the loss is reported and the continue popup asks for 5 of the 50 cookies;
			// confirmed, story/continue takes them and the battle goes on with its clock.
			Assert.Contains("POST /ajax/story/failed 200", screens[0]);
			Assert.Contains("UiController/PopupView/UIContinue(Clone)/m_BattleTipsText", screens[1]);
			Assert.Contains("PopupDialog(Clone)/m_popup/Items  \"5 / 50\"", screens[1]);
			Assert.Contains("POST /ajax/story/continue 200", screens[1]);
			Assert.DoesNotContain("UIContinue(Clone)", screens[2]);
			Assert.Contains("m_TimeBox/m_TimeText_Second", screens[2]);
			// The continue fills the combine gauge: its five points light and the combine is offered.
			Assert.Contains("m_BattleUICombineGauge/Frame/Points/Point5\n", screens[2]);
			Assert.Contains("BattleController/m_view2D/UICombinePopup(Clone)\n", screens[3]);
			Assert.Equal("TallafenBattle", SceneAtEnd(output));
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void ContinueIsRefusedWithoutCookiesAndRetireGoesBackToTheQuest()
		{
			const string P = "UiController/PopupView/";
			string output = Run(ToContinuePopup("broke").Concat(new[] {
				"tap " + P + "PopupDialog(Clone)/m_popup/ButtonYes", "wait 2", "screen",
				"tap " + P + "PopupDialog(Clone)/m_popup/Button1", "wait 1", "tap " + P + "UIContinue(Clone)/RetireButton", "wait 1",
				"tap " + P + "UIContinue(Clone)/HintOkButton", "wait 6" }).ToArray());
			string[] screens = output.Replace("\r", "").Split("> screen\n");

			// With no cookies the server refuses the continue and the game offers its shop; declined, the player
			// retires: the battle's result is posted and the quest's stage list opens again.
			Assert.Contains("PopupDialog(Clone)/m_popup/Items  \"5 / 0\"", screens[1]);
			Assert.Contains("POST /ajax/story/continue 200", screens[1]);
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"クッキーが足りません。\nショップへ移動しますか？\"", screens[2]);
			Assert.Contains("POST /ajax/story/result 200", screens[2]);
			Assert.Contains("POST /ajax/story/finish 200", screens[2]);
			Assert.Equal("TallafenQuest", SceneAtEnd(output));
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void TheMenuGoesBackToTheBattleOrGivesItUp()
		{
			const string Pause = "tap BattleController/m_view2D/UI(Clone)/m_PauseButton", Menu = "UiController/PopupView/UIMenu(Clone)/";
			string output = Run(ToSortie("player").Concat(new[] { "wait 8", Pause, "wait 0.5", "tap " + Menu + "MenuHelpButton", "wait 1", "screen",
				"tap UiController/PopupView/m_WebViewManagerPrefab(Clone)/webViewCloseBtnBase", "wait 0.5",
				"tap " + Menu + "MenuBackButton", "wait 0.5", "screen", Pause, "wait 0.5", "tap " + Menu + "MenuGiveupButton", "wait 6" }).ToArray());
			string[] screens = output.Replace("\r", "").Split("> screen\n");

			// The menu opens over the battle, its help the game's help page; back closes it and the battle goes on;
			// give up ends the battle as a retire: its result is posted and the quest's stage list opens again.
			Assert.Contains(Menu + "MenuGiveupButton", screens[1]);
			Assert.Contains("WebView LoadURL http://www.game.example/help?t=", screens[0]);
			Assert.Contains("UiController/PopupView/m_WebViewManagerPrefab(Clone)/webViewCloseBtnBase", screens[1]);
			string back = screens[2].Split("> tap")[0];
			Assert.DoesNotContain("UIMenu(Clone)", back);
			Assert.Contains("m_TimeBox/m_TimeText_Second", back);
			Assert.Contains("POST /ajax/story/finish 200", screens[2]);
			Assert.Equal("TallafenQuest", SceneAtEnd(output));
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void ASkillChosenAndConfirmedStrikesTheEnemies()
		{
			const string Confirm = "BattleController/m_uiConfirmSkill/Window/SkillWindow/SkillList0/";
			const string Cancel = "BattleController/m_uiConfirmSkill/Window/SkillWindow/BtnCancel";
			string output = Run(ToSortie("player").Concat(new[] { "wait 8",
				"drag BattleController/View3D/Unit:1-0:クレア BattleController/View3D/Crystal2", "wait 1", "tap BattleController/View3D/Unit:1-0:クレア", "wait 0.5",
				"tap BattleController/m_view2D/UI(Clone)/m_SkillButton", "wait 0.5", "screen", "tap " + Cancel, "wait 1", "screen",
				"tap BattleController/View3D/Unit:1-0:クレア", "wait 0.5", "tap BattleController/m_view2D/UI(Clone)/m_SkillButton", "wait 0.5",
				"tap " + Confirm + "BtnOk", "wait 1", "screen",
				"drag BattleController/View3D/Unit:1-1:ミル BattleController/View3D/Crystal2", "wait 0.5", "screen", "wait 30" }).ToArray());
			string[] screens = output.Replace("\r", "").Split("> screen\n");

			// The chosen unit's skill button opens the confirm window with its skill (from quest/start-battle's "sk");
			// its cancel closes the window and the unit keeps its skill; confirmed the second time, the skill (damage
			// 60 to every enemy) downs both slimes on the field and its icon goes off.
			Assert.Contains(Confirm + "UnitName  \"クレア\"", screens[1]);
			Assert.Contains(Confirm + "SkillDescWaku/SkillDesc1  \"敵全体に中ダメージ\"", screens[1]);
			Assert.Contains("m_MiniMap/MiniMapCharaThumb(Clone)_ウィスプ", screens[1]);
			Assert.DoesNotContain("\nBattleController/m_uiConfirmSkill/", screens[2]);
			Assert.DoesNotContain("m_skillIconOff", screens[2]);
			Assert.DoesNotContain("m_uiConfirmSkill", screens[3]);
			Assert.DoesNotContain("MiniMapCharaThumb(Clone)_ウィスプ", screens[3]);
			Assert.DoesNotContain("MiniMapCharaThumb(Clone)_スライム", screens[3]);
			Assert.Contains("m_prefabCharaThumb(Clone)/m_skillIconOff", screens[3]);
			Assert.DoesNotContain("Unit:1-1:ミル/Line/Tip/BattleTarget", screens[3]);
			// The skill's effect ends and hands the battle back: a drag directs a unit again, the clock runs on, the golem
			// sent to the enemy crystal takes it and the battle is won.
			Assert.Contains("BattleController/View3D/Unit:1-1:ミル/Line/Tip/BattleTarget\n", screens[4]);
			Assert.Contains("POST /ajax/story/finish 200", screens[4]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void CrystalsStrikeTheOtherSideAndHealTheirOwnOnTheirIntervalsAndTheStickItemStrengthensTheStrikes()
		{
			const string Party = "View/questListViewPrefab(Clone)/m_PartyManager(Clone)/";
			string[] sortie = ToSortie("player");
			string output = Run(sortie.Take(sortie.Length - 1).Concat(new[] {
				"tap " + Party + "m_ItemShowButton", "wait 2", "tap " + Party + "itemListPopup(Clone)/m_ItemWrap/itemSelectButton(Clone)[3]", "wait 2",
				sortie.Last(), "wait 8",
				"drag BattleController/View3D/Unit:1-0:クレア BattleController/View3D/Crystal2", "wait 8",
				"drag BattleController/View3D/Unit:1-0:クレア BattleController/View3D/Crystal1", "wait 8" }).ToArray());
			string back = output.Split("View3D/Crystal1")[1];

			// In the enemy crystal's atkRange the golem is struck on the crystal's interval (Unit.CalcDamage of its atk);
			// back at its own crystal, wounded, it is healed by r on that crystal's interval.
			Assert.Contains("Crystal2 attack Unit:1-0:クレア hp", output.Split("View3D/Crystal1")[0]);
			var healed = System.Text.RegularExpressions.Regex.Matches(back, @"Crystal1 recovery Unit:1-0:クレア hp (\d+)");
			Assert.True(healed.Count >= 2);
			Assert.True(int.Parse(healed[1].Groups[1].Value) > int.Parse(healed[0].Groups[1].Value));
			// With the stick attack item (スティックアップ, value 1) the own crystal's strikes on the enemies that come to it
			// are doubled: 2 HP a strike where its atk alone takes 1.
			Assert.Matches(@"Crystal1 attack Unit:2-3:ウィスプ hp 48\n(.*\n)*?Crystal1 attack Unit:2-3:ウィスプ hp 46\n", output.Replace("\r", ""));
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void AUnitsStatsCarryTheSideTypeHpAndAttackItWasMadeWith()
		{
			Engine.Reset();
			try
			{
				new GameObject("UnitTypeHelper").AddComponent<UnitTypeHelper>();
				var battle = new GameObject("BattleController").AddComponent<BattleController>();
				var unit = battle.CreateUnit(new UnitFolder { side = (int)BattleSide.Enemy, type = Unit.Type.Magician, hp = new XorInt(150), attack = new XorInt(250) });

				// story/finish posts these stats (BattleStats.Out).
				var stats = battle.battleStats.GetUnitStats(unit.id).Out();
				Assert.Equal((int)BattleSide.Enemy, (int)stats.GetField("side").n);
				Assert.Equal((int)Unit.Type.Magician, (int)stats.GetField("type").n);
				Assert.Equal(150, (int)stats.GetField("maxHp").n);
				Assert.Equal(250, (int)stats.GetField("atk").n);
			}
			finally
			{
				Engine.Reset();
			}
		}
	}
}
