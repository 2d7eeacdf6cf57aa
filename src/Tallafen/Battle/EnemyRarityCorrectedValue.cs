/*
 * Pairs a unit rarity with its float correction value for enemy parameters.
 */
namespace Tallafen.Battle
{
	/// <summary>
	/// レア度ごとの敵パラメータ補正値.
	/// </summary>
	[System.Serializable]
	public class EnemyRarityCorrectedValue
	{
		public UnitRarity m_rarity;
		public float m_correctedValue;
	}
}
