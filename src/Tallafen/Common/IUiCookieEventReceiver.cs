namespace Tallafen.Common
{
	/// <summary>
	/// Told by UiController when the cookie shop opens and closes.
	/// </summary>
	public interface IUiCookieEventReceiver
	{
		void OnOpen();
		void OnClose();
	}
}
