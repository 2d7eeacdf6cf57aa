namespace Tallafen.Battle
{
	/// <summary>
	/// IProduct を作るパラメータ.
	/// </summary>
	public interface IParamater
	{
	}
}
