namespace Tallafen.Gacha.Data
{
	/// <summary>
	/// ガチャの種類（Gacha.Type の値）
	/// </summary>
	public enum GachaType
	{
		COOKIE = 1,
		SCENARIO = 2,
	}
}
