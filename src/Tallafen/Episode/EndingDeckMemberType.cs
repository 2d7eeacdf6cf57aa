namespace Tallafen.Episode
{
	/// <summary>
	/// エンディングで表示するデッキメンバーの前半・後半
	/// </summary>
	public enum EndingDeckMemberType
	{
		FornMember,
		BackMember,
	}
}
