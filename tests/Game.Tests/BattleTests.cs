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
			Assert.Contains("BattleController/m_view3D/Crystal1\n", output.Replace("\r", ""));
			Assert.Contains("BattleController/m_view3D/Crystal2\n", output.Replace("\r", ""));
			Assert.Contains("BattleController/m_view3D/Unit:1-0:クレア\n", output.Replace("\r", ""));
			Assert.Contains("BattleController/m_view3D/Unit:1-2:ロゼ\n", output.Replace("\r", ""));
			Assert.Contains("TutorialController/m_Tutorial1", output);
			// Past its start effects, the battle is on: its clock counts down from 300 seconds.
			Assert.Matches("m_TimeBox/m_TimeText_Second  \"2[0-9][0-9]\"", output);
			Assert.DoesNotContain("Exception:", output);
		}
	}
}
