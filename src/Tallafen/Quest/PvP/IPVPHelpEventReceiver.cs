namespace Tallafen.Quest.PvP
{
	/// <summary>
	/// Receives the header's PVP help button from NativeSceneManager.
	/// </summary>
	public interface IPVPHelpEventReceiver
	{
		void OnTouchPVPHelpButton();
	}
}
