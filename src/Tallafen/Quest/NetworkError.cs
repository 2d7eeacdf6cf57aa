namespace Tallafen.Quest
{
	/// <summary>
	/// 通信結果: what a request reports to its caller; Common.Error carries it as its code.
	/// </summary>
	public enum NetworkError
	{
		None = 0,
		UnknownError,
	}
}
