namespace Tallafen.Common
{
	/// <summary>
	/// Mana meter of the header: the same meter and max popup as the EXP one, for mana.
	/// </summary>
	public class UiHeaderMana : UiHeaderExp
	{
		public void ShowPopMaxMana()
		{
			ShowPopMaxEXP();
		}

		public void HidePopMaxMana()
		{
			HidePopMaxEXP();
		}
	}
}
