namespace Tallafen.Farm
{
	/// <summary>
	/// Receives the header's challenge button and the Google Play unlock result from
	/// NativeSceneManager.
	/// </summary>
	public interface IArugiraChallengeEventReceiver
	{
		void OnTouchChangeButton();
		void OnCompleteGooglePlayUnlock(string key);
	}
}
