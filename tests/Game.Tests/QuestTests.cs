using Xunit;
using static Game.Tests.HostRun;

namespace Game.Tests
{
	// The quest screen, through the game's own classes as the host joins them.
	public class QuestTests
	{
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
			// The top screen's mode banners: single play and multi-play (PvP is open, with the server's banner; no event or guerrilla).
			Assert.Equal(1, output.Split('\n').Count(l => l.TrimEnd('\r') == "View/topViewPrefab(Clone)/m_BtnField/m_ModeButton(Clone)"));
			Assert.Equal(1, output.Split('\n').Count(l => l.TrimEnd('\r') == "View/topViewPrefab(Clone)/m_BtnField/m_ModeMultiButton(Clone)"));
			Assert.DoesNotContain("Exception:", output);
		}
	}
}
