/*
 * Holds a scene body's episode and scene ids, a body type code, and its music, background and
 * volume settings as mutable properties. The music, background and volume values are strings, so
 * they are matched against the sentinel strings below by content, and each stays null until
 * assigned.
 */
using UnityEngine;

namespace Tallafen.Episode
{
	public class EpisodeSceneBody
	{
		protected		int				m_episodeId;
		protected		int				m_episodeSceneId;
		protected		int				m_bodyType;
		protected		string			m_bgmId;
		protected		string			m_bgId;
		/// <summary>
		/// Kept as a string, so callers must parse it before use.
		/// </summary>
		protected		string			m_bgmVolume;

		/// <summary>
		/// Ids use "0" for the continue sentinel, but volume uses "-1" for continue, so the same
		/// string means different things depending on the field.
		/// </summary>
		public static string BGM_ID_CONTINUE = "0";
		public static string BGM_ID_NONE = "-1";
		public static string BG_ID_CONTINUE = "0";
		public static string BG_ID_NONE = "-1";
		public static string VOLUME_CONTINUE = "-1";
		public static string VOLUME_DEFAULT = "1";

		public int episodeId
		//----------------------------------------------------
		{
			get{return m_episodeId;}
			set{m_episodeId = value;}
		}
		public int episodeSceneId
		//----------------------------------------------------
		{
			get{return m_episodeSceneId;}
			set{m_episodeSceneId = value;}
		}
		public int bodyType
		//----------------------------------------------------
		{
			get{return m_bodyType;}
			set{m_bodyType = value;}
		}
		public string bgmId
		//----------------------------------------------------
		{
			get{return m_bgmId;}
			set{m_bgmId = value;}
		}
		public string bgId
		//----------------------------------------------------
		{
			get{return m_bgId;}
			set{m_bgId = value;}
		}
		public string bgmVolume
		//----------------------------------------------------
		{
			get{return m_bgmVolume;}
			set{m_bgmVolume = value;}
		}
	}
}
