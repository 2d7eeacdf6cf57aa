/*
 * Plain character master record holding an ID, image IDs and asset bundle names that default to
 * empty strings.
 */
namespace Tallafen.Battle
{
	/// <summary>
	/// キャラクターのマスターデータ. 戦闘に必要なアセットバンドルの名前を持つ.
	/// </summary>
	public class PlayerCharaMasterData
	{
		public int Id;
		/// <summary>キャラクター画像のID.</summary>
		public int Ai;
		public int ArtId;
		public string BodyBundleName = string.Empty;
		public string WeaponBundleName = string.Empty;
		public string WeaponEffectBundleName = string.Empty;
	}
}
