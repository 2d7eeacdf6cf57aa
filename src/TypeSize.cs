/// <summary>
/// Battle size of a unit type (Const.BattleTypeSize): attack range, body height and radius.
/// </summary>
public class TypeSize
{
	public float range;
	public float height;
	public float radius;
}
