using System.Collections.Generic;

/// <summary>
/// 駒の陣営. 単独の陣営はビット, 味方側/敵側はその和.
/// </summary>
[System.Flags]
public enum BattleSide
{
	Neutral            = 0,
	Own                = 1 << 0,
	Enemy              = 1 << 1,
	Partner            = 1 << 2,
	Opponent           = 1 << 3,
	Own_And_Partner    = Own | Partner,
	Enemy_And_Opponent = Enemy | Opponent,
	Others             = 1 << 4,
}

public static partial class BattleSideHelper
{
	/// <summary>
	/// own が other の陣営を1つでも含むか. Neutral は何も含まず, 何にも含まれない.
	/// </summary>
	public static bool Contains(this BattleSide own, BattleSide other)
	{
		return (own & other) != 0;
	}

	/// <summary>
	/// 駒の side (int) が other の陣営を1つでも含むか.
	/// </summary>
	public static bool Contains(int own, BattleSide other)
	{
		return ((BattleSide)own).Contains(other);
	}
}
