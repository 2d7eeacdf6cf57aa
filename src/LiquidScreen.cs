using UnityEngine;

/// <summary>
/// リキッドスクリーン. 画面の単位長(unit)を決める FlexibleScreen そのもの.
/// </summary>
public class LiquidScreen : FlexibleScreen
{
}
