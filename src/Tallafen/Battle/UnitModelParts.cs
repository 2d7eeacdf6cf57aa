namespace Tallafen.Battle
{
	/// <summary>
	/// ゴーレムのパーツ.
	/// </summary>
	public enum UnitModelParts
	{
		Head,
		Body,
		RightArm,
		LeftArm,
		Foot,
	}
}
