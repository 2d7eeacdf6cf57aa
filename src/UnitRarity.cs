/// <summary>
/// Rarity counts in tens: one star per 10.
/// </summary>
public enum UnitRarity
{
	N = 10,
	NP = 20,
	R = 30,
	S = 40,
	STAR_5 = 50,
}
