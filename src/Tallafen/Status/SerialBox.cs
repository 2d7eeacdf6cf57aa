/*
 * Shows one serial-code campaign, with its title and an expiry line built from endAt through a
 * translation key, and opens the serial input popup when selected. Init fills SerialInfo from
 * JSON, and DateTime(0) stands for "no date" whenever startAt or endAt is JSON null.
 */
using System;
using UnityEngine;
using Tallafen.Common;
using Tallafen.Status;

namespace Tallafen.Status
{
	public class SerialBox : MonoBehaviour 
	{	
		
		[SerializeField]
		private TextMesh m_title;
		[SerializeField]
		private TextMesh m_detail;
		[SerializeField]
		private SerialInputPopup m_SerialInputPopupPrefab;

		private SerialInfo m_serialInfo = new SerialInfo();
		public SerialInfo serialInfo
		{
			get {
				return m_serialInfo;
			}
		}
		public class SerialInfo 
		{
			public int id;
			public string title;
			public string detail;
			/// <summary>
			/// DateTime(0) is the "no date" marker that Init compares against.
			/// </summary>
			public System.DateTime startAt = new System.DateTime(0);
			public System.DateTime endAt = new System.DateTime(0);
		}

		public void Init(JSONObject json)
		{
			m_serialInfo.id = json.GetField ("id").i;
			m_serialInfo.title = json.GetField ("title").str;
			m_serialInfo.detail = json.GetField ("detail").str;

			// A JSON null leaves the DateTime(0) marker in place.
			if (json.GetField("startAt").type != JSONObject.Type.NULL) {
				m_serialInfo.startAt = DateTime.Parse (json.GetField ("startAt").str);
			}
			if (json.GetField("endAt").type != JSONObject.Type.NULL) {
				m_serialInfo.endAt = DateTime.Parse (json.GetField ("endAt").str);
			}

			m_title.text = m_serialInfo.title;
			
			// Year, month, day, hour and minute are passed as separate zero-padded strings to the
			// SERIAL_LIMIT text, and an unset end date shows SERIAL_NO_LIMIT instead.
			if (m_serialInfo.endAt != new DateTime(0)) {
				string year = m_serialInfo.endAt.ToString ("yyyy");
				string month = m_serialInfo.endAt.ToString ("MM");
				string day = m_serialInfo.endAt.ToString ("dd");
				string hour = m_serialInfo.endAt.ToString ("HH");
				string minute = m_serialInfo.endAt.ToString ("mm");
				m_detail.text = Util.Translate ("SERIAL_LIMIT", year, month, day, hour, minute);
			} else {
				m_detail.text = Util.Translate ("SERIAL_NO_LIMIT");
			}
		}

		public void Show()
		{
			gameObject.SetActive (true);
		}
		
		public void OnTouchSelectButton()
		{
			SerialInputPopup popup = Instantiate(m_SerialInputPopupPrefab) as SerialInputPopup;
			popup.name = "SerialInputPopup";
			// The popup receives this box's own SerialInfo object.
			popup.Init (m_serialInfo);
		}
	}
}
