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
		public void ChapterZeroPlaysItsEpisodesPageByPageOnTapsThenTheTrailerAndReturnsToTheChapterList()
		{
			string output = Run(LogInToFarm.Concat(new[] {
				"tap QuestButton", "wait 5", "tap View/topViewPrefab(Clone)/m_BtnField/m_ModeButton(Clone)", "wait 3",
				"tap " + ChapterZero, "wait 1", "tap ButtonYes", "wait 8", "screen",
				"tap " + Story, "wait 1", "screen",
				"tap " + Story, "wait 6", "tap " + Story, "wait 5", "screen" }).ToArray());

			string[] screens = output.Split("> screen");
			// Episode 3 waits on its first page, with the speaker's name and the player's name in the text.
			Assert.Contains(Story + "/m_nameText  \"ニーナ\"", screens[1]);
			Assert.Contains("【ひきつぎ】</color>、ここがあなたの畑です。", screens[1]);
			// A tap turns the page.
			Assert.Contains("ゴーレムは畑で育ちます。", screens[2]);
			Assert.DoesNotContain("ここがあなたの畑です。", screens[2]);
			// Episodes 2 to 7 of section 99997, one after another, then chapter 0's trailer.
			Assert.Equal(6, output.Split("POST /ajax/episode/show 200").Length - 1);
			Assert.Contains("Handheld.PlayFullScreenMovie", output);
			// Back on the chapter list, with header and footer.
			Assert.Contains("UiHeader/Background/Title  \"章選択\"", screens[3]);
			Assert.Contains("UiFooter/QuestButton", screens[3]);
			Assert.DoesNotContain("EpisodeController(Clone)", screens[3]);
			Assert.DoesNotContain("Tallafen.Episode", output);
		}
	}
}
