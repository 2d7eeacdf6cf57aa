namespace Tallafen.Battle
{
	public partial class UnitModelPartsInfo
	{
		/// <summary>
		/// パーツのアセット名 (パーツのバンドルの中の名前). Head, Body, RightArm, LeftArm, Foot.
		/// </summary>
		public string GetPartsName()
		{
			return parts.ToString();
		}
	}
}
