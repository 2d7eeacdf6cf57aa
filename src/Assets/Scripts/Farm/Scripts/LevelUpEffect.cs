/*
 * Handles the level-up effect's steps: it plays the upgrade sounds, tells the LabView found at a
 * fixed scene path that the upgrade is complete, and destroys its own object at the end.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	public class LevelUpEffect : MonoBehaviour
	{
		public void OnStartLevelUpEvent()
		{
			App.PlaySound("FARM_GOLEM_UPGRADE_1");
		}

		public void OnLevelUpEvent()
		{
			Util.SetTimeout(() => {
				App.PlaySound("FARM_GOLEM_UPGRADE_2");
			}, 0.4f);

			var view = GameObject.Find("FarmController/LabView").GetComponent<LabView>();
			view.OnCompleteUpgrade();
		}

		public void OnCompleteAnim()
		{
			Destroy(gameObject);
		}
	}
}
