/*
 * Holds the state of one speech balloon: its frame object, the TextMesh that shows the text, the
 * start and rendering indices into the text, a display speed, two description strings and the text
 * objects created for it. Apart from the field defaults there is no logic here, and callers read
 * and write every value through the properties.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Tallafen.Episode
{
	public class EpisodeSceneStoryBalloon
	{
		private GameObject						m_frame;						// 吹き出し画像
		[SerializeField] private TextMesh			m_text;							// テキスト表示テキスト用スプライト
		private int								m_startIndex;					// 文字配列の現在のインデックス
		private int								m_currentIndex;					// 文字配列の現在のレンダリングインデックス
		private float							m_speakButtonX;
		/// <summary>
		/// Defaults to 0.1f; this class sets no unit for the value.
		/// </summary>
		[SerializeField] private float			m_speed				= 0.1f;		// テキスト表示スピード
		private string							m_lastDesc			= string.Empty;
		private string							m_fixedDesc			= string.Empty;
		/// <summary>
		/// Starts as an empty list rather than null, although the setter can replace it with any
		/// list, including null.
		/// </summary>
		private List<GameObject>				m_talkTexts			= new List<GameObject>();

		public GameObject frame{ get{ return m_frame; } set{ m_frame = value; } }
		public TextMesh text{ get{ return m_text; } set{ m_text = value; } }
		public float speed{ get{ return m_speed; } set{ m_speed = value; } }
		public float speakButtonX{ get{ return m_speakButtonX; } set{ m_speakButtonX = value; } }
		public int startIndex{ get{ return m_startIndex; } set{ m_startIndex = value; } }
		public int currentIndex{ get{ return m_currentIndex; } set{ m_currentIndex = value; } }
		public string lastDesc{ get{ return m_lastDesc; } set{ m_lastDesc = value; } }
		public string fixedDesc{ get{ return m_fixedDesc; } set{ m_fixedDesc = value; } }
		public List<GameObject> talkTexts{ get{ return m_talkTexts; } set{ m_talkTexts = value; } }
	}
}
