/*
 * Parent panel for the sound sliders. Show resumes BGM and parses the integer volumes bgm, se and
 * voice into settingStatus. Inside the same callback, once the values are in place, it passes its
 * camera and touch callbacks to every SettingSoundItem and shows each one. Each item reads its
 * starting position from settingStatus. Hide pauses BGM, clears the items' references and hides
 * them.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Common
{
	public class SettingSound : MonoBehaviour
	{
		[SerializeField]List<SettingSoundItem> m_SettingSoundItems;
		public Camera CurrentCamera;
		
		public System.Action OnTouchStartCallback;
		public System.Action OnTouchMoveCallback;
		public System.Action OnTouchEndCallback;
		
		/// <summary>
		/// Keys are matched against each item's soundId, so an item whose id is not one of these
		/// three starts at full volume.
		/// </summary>
		Dictionary<string, int> m_settingStatus = new Dictionary<string, int> ();
		public Dictionary<string, int> settingStatus {
			get{return m_settingStatus;}
			set{m_settingStatus = value;}
		}

		public void Show ()
		{
			App.ResumeBgm();
			UserSettingModelManager.I.GetModel (
				settingJson => {
					m_settingStatus["bgm"] = int.Parse( settingJson.GetField ("bgm").str );
					m_settingStatus["se"] = int.Parse ( settingJson.GetField ("se").str );
					m_settingStatus["voice"] = int.Parse( settingJson.GetField ("voice").str );

					m_SettingSoundItems.ForEach(obj => {
						obj.CurrentCamera = this.CurrentCamera;
						obj.OnTouchStartCallback = this.OnTouchStartCallback;
						obj.OnTouchMoveCallback = this.OnTouchMoveCallback;
						obj.OnTouchEndCallback = this.OnTouchEndCallback;
						obj.Show(this);
					});
				}
			);
		}
		
		public void Hide()
		{
			App.PauseBgm();
			m_SettingSoundItems.ForEach(obj => {
				obj.CurrentCamera = null;
				obj.OnTouchStartCallback = null;
				obj.OnTouchMoveCallback = null;
				obj.OnTouchEndCallback = null;
				obj.Hide();
			});
		}
	}
}
