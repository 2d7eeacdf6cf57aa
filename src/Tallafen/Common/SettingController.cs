/*
 * Shows three on/off settings loaded from the user setting model and flips each one on request,
 * posting the new value to "usersetting/replace" and refreshing its label when the request's
 * callback runs. Init must run first, because the toggle handlers read dictionary entries that
 * only Init's callback creates. A toggle pressed before that callback has run throws
 * KeyNotFoundException.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Tallafen.Common
{
	public class SettingController : MonoBehaviour
	{
		[SerializeField]TextMesh m_bgmStatusText;
		[SerializeField]TextMesh m_seStatusText;
		[SerializeField]TextMesh m_stopperStatusText;
		string m_bgmStatus;
		string m_seStatus;
		string m_stopperStatus;
		/// <summary>
		/// Holds the raw strings from the setting JSON under the keys "bgm", "sound" and "stopper".
		/// Each toggle handler reads and writes one of these keys.
		/// </summary>
		Dictionary<string, string> m_settingStatus = new Dictionary<string, string> ();

		public void Init ()
		{
			// 基本設定
			UserSettingModelManager.I.GetModel (
				settingJson => {
					m_settingStatus["bgm"] = settingJson.GetField ("bgm").str;
					m_settingStatus["sound"] = settingJson.GetField ("sound").str;
					m_settingStatus["stopper"] = settingJson.GetField ("stopper").str;

					m_bgmStatusText.text = m_settingStatus["bgm"];
					m_seStatusText.text = m_settingStatus["sound"];
					m_stopperStatusText.text = m_settingStatus["stopper"];
				}
			);
		}

		// Use this for initialization
		void Start ()
		{
		}

		// Update is called once per frame
		void Update ()
		{
		
		}

		void Show ()
		{
		}

		public void OnTouchCloseButton ()
		{
			GameObject.Destroy (this.gameObject);
		}

		public void OnChangeBgm ()
		{
			Hashtable fields = new Hashtable ();
			// ステータス更新
			if (m_settingStatus["bgm"] == "on") {
				m_settingStatus["bgm"] = "off";
			} else {
				m_settingStatus["bgm"] = "on";
			}


			// The dictionary already holds the flipped value before the request goes out. The
			// label shows that value only once the callback runs.
			fields.Add ("bgm", m_settingStatus["bgm"]);
			HTTP.AjaxRequest (
					"usersetting/replace",
					fields,
					(data) => {
						m_bgmStatusText.text = m_settingStatus["bgm"];
					}
			);
		}

		public void OnChangeSe ()
		{
			Hashtable fields = new Hashtable ();
			// ステータス更新
			if (m_settingStatus["sound"] == "on") {
				m_settingStatus["sound"] = "off";
			} else {
				m_settingStatus["sound"] = "on";
			}

			fields.Add ("sound", m_settingStatus["sound"]);
			HTTP.AjaxRequest (
					"usersetting/replace",
					fields,
					(data) => {
						m_seStatusText.text = m_settingStatus["sound"];
					}
			);
		}

		public void OnChangeStopper ()
		{
			Hashtable fields = new Hashtable ();
			// ステータス更新
			if (m_settingStatus["stopper"] == "on") {
				m_settingStatus["stopper"] = "off";
			} else {
				m_settingStatus["stopper"] = "on";
			}

			fields.Add ("stopper", m_settingStatus["stopper"]);
			HTTP.AjaxRequest (
					"usersetting/replace",
					fields,
					(data) => {
						m_stopperStatusText.text = m_settingStatus["stopper"];
					}
			);
		}
	}
}
