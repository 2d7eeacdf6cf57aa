using UnityEngine;

namespace Tallafen.Common
{
	public partial class UiController
	{
		/// <summary>
		/// Values stored in PrevBattleType by the quest mode buttons.
		/// </summary>
		public enum BattleType
		{
			SINGLE = 0,
			COOPERATION = 2,
			EVENT = 3,
		}

		/// <summary>
		/// Starts the app over from the Entrance scene: the objects that live through every scene
		/// are destroyed, so Entrance builds them again.
		/// </summary>
		public void ResetApp()
		{
			AssetBundleLoader.StopBackgroundDownload();
			Destroy(m_NativeSceneManager.gameObject);
			Destroy(gameObject);
			Application.LoadLevel(NativeSceneManager.Scene.Entrance.ToString());
		}
	}
}
