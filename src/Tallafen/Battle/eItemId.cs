/*
 * Integer item ID constants grouped under one static class.
 */
namespace Tallafen.Battle
{
	/// <summary>
	/// 名前の長さで表示位置を変えるアイテムのID.
	/// </summary>
	public static class eItemId
	{
		public const int KESSYOU_UP_1     = 1;
		public const int KESSYOU_UP_2     = 2;
		public const int KESSYOU_GROWTH_2 = 4;
	}
}
