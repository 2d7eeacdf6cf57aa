using UnityEngine;
using Tallafen.Common;

namespace Tallafen
{
	/// <summary>
	/// Start of the Entrance scene: creates the objects that live through every scene (the asset
	/// bundle loading screen with its loader, UiController and with it NativeSceneManager), then
	/// opens the opening scene.
	/// </summary>
	public class Entrance : MonoBehaviour
	{
		private void Start()
		{
			AssetBundleLoadingScreen.Acquire();
			UiController uiController = UiController.GetInstance();
			uiController.NativeSceneManager.OpenScene( NativeSceneManager.Scene.TallafenOpening.ToString() );
		}
	}
}
