namespace Tallafen.Battle
{
	/// <summary>
	/// 出現する敵の種類 (JSON の値). 1から5は Unit.Type と同じ並び.
	/// </summary>
	public enum AppearType
	{
		None = 0,
		Fencer = 1,
		Magician = 2,
		Angel = 3,
		Devil = 4,
		Dragon = 5,
		Zako = 6,
		Boss = 7,
	}
}
