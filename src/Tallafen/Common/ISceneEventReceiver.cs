namespace Tallafen.Common
{
	/// <summary>
	/// The scene controller that NativeSceneManager forwards scene events to.
	/// </summary>
	public interface ISceneEventReceiver
	{
		void OnReceiveData(JSONObject data);
		void OnRestartScene();
		void OnLeaveScene();
		void OnTouchBackButton();
		/// <summary>Returns true when the scene handled the key, so the app does not quit.</summary>
		bool OnTouchAndroidBackKey();
		void OnTouchMenu(UiController.MenuType type);
	}
}
