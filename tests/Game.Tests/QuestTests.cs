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
			string output = Run(LogInToFarm.Append("tap QuestButton").Append("wait 5").ToArray());

			Assert.Equal("TallafenQuest", SceneAtEnd(output));
			Assert.DoesNotContain("QuestController.Init()", output);
			// QuestListView asks for the chapters and stories, QuestController for the quest's music.
			Assert.Contains("POST /ajax/quest/chapter-story-list 200", output);
			Assert.Contains("POST /ajax/quest/get-quest-bgm 200", output);
			Assert.DoesNotContain("no endpoint: quest/", output);
		}
	}
}
