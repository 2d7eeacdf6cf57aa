namespace Tallafen.Quest
{
	/// <summary>
	/// Receives the header's clear-time button from NativeSceneManager.
	/// </summary>
	public interface IClearTimeEventReceiver
	{
		void OnTouchClearTimePopupButton();
	}
}
