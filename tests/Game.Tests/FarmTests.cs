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
		public void TappingARipeGolemHarvestsItsMana()
		{
			string output = Run(LogInToFarm.Append("tap FarmController/m_FarmView/m_GolemController/GolemPos1/m_GolemPrefab(Clone)")
				.Append("wait 3").Append("screen").ToArray());

			// The harvest goes out after its queueing time, and the header's count-up shows the golem's yield.
			Assert.Contains("POST /ajax/home/harvest 200", output);
			Assert.Contains("UiHeader/m_ManaCountUpEffect/m_Count  \"+10\"", output);
			Assert.DoesNotContain("Exception:", output);
		}
	}
}
