using Xunit;
using static Game.Tests.HostRun;

namespace Game.Tests
{
	// The footer's screens, opened from the farm of the stored account, each run a fresh host process.
	public class ScreenTests
	{
		private static string Open(string button)
		{
			return Run(LogInToFarm.Concat(new[] { "tap " + button, "wait 6", "screen" }).ToArray());
		}

		private static string[] Lines(string output, string from)
		{
			string[] lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
			return lines.Skip(Array.IndexOf(lines, from)).ToArray();
		}

		[Fact]
		public void GachaShowsTheServersLotteryList()
		{
			string output = Open("GachaButton");
			string[] after = Lines(output, "> tap GachaButton");

			Assert.Contains("POST /ajax/gacha/list 200", output);
			// one banner per cookie lottery of the list, the first marked new
			Assert.Contains("GET /img/gacha/banner/cookie/1.png 200", output);
			Assert.Contains("GET /img/gacha/banner/cookie/2.png 200", output);
			Assert.Equal(2, after.Count(l => l.EndsWith("/m_ListPage/m_ListItemPrefab(Clone)")));
			Assert.Single(after, l => l.EndsWith("/m_ListPage/m_ListItemPrefab(Clone)/New"));
			// (exception traces go to standard error, printed after the run: none passes through the gacha's code)
			Assert.DoesNotContain("at Tallafen.Gacha.", output);
			Assert.Equal("TallafenGacha", SceneAtEnd(output));
		}

		[Fact]
		public void UnitOpensTheTopViewWithTheDeckSlots()
		{
			string output = Open("UnitButton");
			string[] after = Lines(output, "> tap UnitButton");

			// seven thumbs for the deck's seven slots on the party button
			Assert.Equal(7, after.Count(l => System.Text.RegularExpressions.Regex.IsMatch(l, "^UnitController/m_TopView/m_PartyButton/CharaList/Chara[1-7]$")));
			Assert.DoesNotContain("Exception:", output);
			Assert.Equal("TallafenUnit", SceneAtEnd(output));
		}
	}
}
