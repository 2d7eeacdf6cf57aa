using System.Linq;
using Xunit;
using static Game.Tests.HostRun;

namespace Game.Tests
{
	// Combining golems in the story battle, from the host: the combine gauge item chosen on the party screen, the
	// combine button, the popup's choice and the combine's own steps.
	public class BattleCombineTests
	{
		const string Popup = "BattleController/m_view2D/UICombinePopup(Clone)/";

		// combiner@'s sortie (four golems and a helper) with its combine gauge item, to the battle's clock.
		private static string[] WithTheGaugeItem()
		{
			const string Party = "View/questListViewPrefab(Clone)/m_PartyManager(Clone)/";
			string[] sortie = BattleTests.ToSortie("combiner");
			return sortie.Take(sortie.Length - 1).Concat(new[] {
				"tap " + Party + "m_ItemShowButton", "wait 2", "tap " + Party + "itemListPopup(Clone)/m_ItemWrap/itemSelectButton(Clone)[5]", "wait 2",
				sortie.Last(), "wait 8" }).ToArray();
		}

		[Fact]
		public void AnItemChosenBeforeTheBattleFillsTheGaugeAndTwoGolemsCombine()
		{
			string output = Run(WithTheGaugeItem().Concat(new[] { "screen", "tap BattleController/m_view2D/UI(Clone)/m_CombineButton", "wait 1",
				"tap " + Popup + "m_CharaPoints0/m_CharaImage", "wait 0.3", "tap " + Popup + "m_CharaPoints1/m_CharaImage", "wait 0.3", "screen",
				"tap " + Popup + "m_Button", "wait 8", "screen" }).ToArray());
			string[] screens = output.Replace("\r", "").Split("> screen\n");

			// The combine gauge item (4 steps) lights the gauge from the battle's start; the combine button opens
			// the popup with the own golems, and the first chosen gives the combined golem its skill.
			Assert.Contains("m_BattleUICombineGauge/Frame/Points/Point5\n", screens[1]);
			Assert.Contains(Popup + "m_CombineSkillDetailDesc  \"合体したゴーレムの攻撃力が上がる。\"", screens[2]);
			// Combined after the cut-in: the base golem leaves the field for the combined one, the material stays,
			// the gauge pays the two steps and the battle goes on.
			Assert.Contains("BattleController/View3D/Unit:1-100000:クレア\n", screens[3]);
			Assert.DoesNotContain("BattleController/View3D/Unit:1-0:クレア\n", screens[3]);
			Assert.Contains("BattleController/View3D/Unit:1-1:チェイン\n", screens[3]);
			Assert.DoesNotContain("Frame/Points/Point4", screens[3]);
			Assert.DoesNotContain("UICombinePopup(Clone)", screens[3]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void FiveGolemsCombineThroughTheirOwnSteps()
		{
			// チェイン (the second) first: the combined golem is hers, with her combine skill
			string[] choose = new[] { 1, 0, 2, 3, 4 }.SelectMany(i => new[] { "tap " + Popup + "m_CharaPoints" + i + "/m_CharaImage", "wait 0.3" }).ToArray();
			string output = Run(WithTheGaugeItem().Append("tap BattleController/m_view2D/UI(Clone)/m_CombineButton").Append("wait 1").Concat(choose)
				.Concat(new[] { "tap " + Popup + "m_Button", "wait 1.5", "screen", "wait 6", "screen" }).ToArray());
			string[] screens = output.Replace("\r", "").Split("> screen\n");

			// All five chosen (the full gauge): the five-golem combine's start, cut-in and combine lead to the
			// combined golem's status card, then the combined golem takes the field and the gauge is spent.
			Assert.Contains("CombineEffectField/FiveCombineShowStatus(Clone)\n", screens[1]);
			Assert.Contains("BattleController/View3D/Unit:1-100001:チェイン\n", screens[2]);
			Assert.DoesNotContain("BattleController/View3D/Unit:1-1:チェイン\n", screens[2]);
			Assert.DoesNotContain("Frame/Points/Point2", screens[2]);
			Assert.DoesNotContain("FiveCombineShowStatus(Clone)\n", screens[2]);
			Assert.DoesNotContain("Exception:", output);
		}
	}
}
