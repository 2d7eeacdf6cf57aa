/// <summary>
/// Battle size of a combined character (Const.BattleCharaSize, by the number of units combined).
/// </summary>
public class CharaSize
{
	public float scale;
	public float followScale;
	public float height;
}
