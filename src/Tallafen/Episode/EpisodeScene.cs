/*
 * Holds one scene's ids, order number, display name, type code and body data as plain mutable
 * properties with no checks. The scene reaches its EpisodeSceneBody only through bodyObject, which
 * nothing here sets, so it stays null until a caller assigns it.
 */
using UnityEngine;

namespace Tallafen.Episode
{
	public class EpisodeScene
	{
		private		int                   m_id;
		private		int                   m_sectionId;
		private		int                   m_episodeNo;
		private		int                   m_number;
		private		int                   m_typeId;
		private		string                m_name;
		private		EpisodeSceneBody      m_bodyObject;

		/// <summary>
		/// Scene type codes 1 to 3, but typeId is a plain int that is never checked against them
		/// here. These are static fields, not const, so they cannot be used as switch case labels.
		/// </summary>
		public static int SCENE_TYPE_TITLE = 1;
		public static int SCENE_TYPE_STORY = 2;
		public static int SCENE_TYPE_SIMPLE = 3;

		public int id
		//----------------------------------------------------
		{
			get{return m_id;}
			set{m_id = value;}
		}
		public int sectionId
		//----------------------------------------------------
		{
			get{return m_sectionId;}
			set{m_sectionId = value;}
		}
		public int episodeNo
		//----------------------------------------------------
		{
			get{return m_episodeNo;}
			set{m_episodeNo = value;}
		}
		public int number
		//----------------------------------------------------
		{
			get{return m_number;}
			set{m_number = value;}
		}
		public string name
		//----------------------------------------------------
		{
			get{return m_name;}
			set{m_name = value;}
		}
        public int typeId
		//----------------------------------------------------
		{
			get{return m_typeId;}
			set{m_typeId = value;}
		}

		/// <summary>
		/// Stores a reference to the body instance rather than a copy, so changes made through it
		/// are seen by every holder of that instance.
		/// </summary>
		public EpisodeSceneBody bodyObject
		//----------------------------------------------------
		{
			get{return m_bodyObject;}
			set{m_bodyObject = value;}
		}
	}
}
