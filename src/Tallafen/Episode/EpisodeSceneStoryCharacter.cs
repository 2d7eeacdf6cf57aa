/*
 * Describes one character's entry in a story step: its place, character id, name, image and face
 * type, effects on appearance, while present and on exit (each with a time), and whether it speaks
 * and is reversed. The static fields list the allowed ids: character and face ids are strings, and
 * the rest are ints. Unset fields keep their defaults, so a new instance has a null charaId and
 * faceTypeId rather than the "0" CONTINUE strings.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Tallafen.Episode
{
	public class EpisodeSceneStoryCharacter
	{
		public static int IMAGE_TYPE_CONTINUE;
		public static int IMAGE_TYPE_NORMAL = 1;
		/// <summary>
		/// Face ids are strings, so CONTINUE is the text "0" rather than the int 0. A null
		/// faceTypeId equals neither "0" nor FACE_TYPE_DEFAULT.
		/// </summary>
		public static string FACE_TYPE_CONTINUE = "0";
		public static string FACE_TYPE_DEFAULT = "normal01";

		public static int CHARA_APPEARANCE_EFFECT_NONE;
		public static int CHARA_APPEARANCE_EFFECT_FADEIN = 1;
		public static int CHARA_APPEARANCE_EFFECT_SLIDEIN_LEFT = 2;
		public static int CHARA_APPEARANCE_EFFECT_SLIDEIN_RIGHT = 3;
		public static int CHARA_APPEARANCE_EFFECT_SLIDEIN_TOP = 4;
		public static int CHARA_APPEARANCE_EFFECT_SLIDEIN_BOTTOM = 5;

		public static int CHARA_EFFECT_NONE;
		public static int CHARA_EFFECT_ZOOM = 1;
		public static int CHARA_EFFECT_SHAKE = 2;
		/// <summary>
		/// Left and right variants are separate ids with no fixed spacing: EXCLAMATION_LEFT is 3
		/// but EXCLAMATION_RIGHT is 16. No arithmetic turns one side's id into the other's.
		/// </summary>
		public static int CHARA_EFFECT_EXCLAMATION_LEFT = 3;
		public static int CHARA_EFFECT_QUESTION_LEFT = 4;
		public static int CHARA_EFFECT_KIRA = 5;
		public static int CHARA_EFFECT_HEART_MEN_RIGHT = 6;
		public static int CHARA_EFFECT_HEART_MEN_LEFT = 7;
		public static int CHARA_EFFECT_HEART_WOMEN_RIGHT = 8;
		public static int CHARA_EFFECT_HEART_WOMEN_LEFT = 9;
		public static int CHARA_EFFECT_SWEAT_RIGHT = 10;
		public static int CHARA_EFFECT_SWEAT_LEFT = 11;
		public static int CHARA_EFFECT_SURPRISE_RIGHT = 12;
		public static int CHARA_EFFECT_SURPRISE_LEFT = 13;
		public static int CHARA_EFFECT_SHOCK = 14;
		public static int CHARA_EFFECT_QUESTION_RIGHT = 15;
		public static int CHARA_EFFECT_EXCLAMATION_RIGHT = 16;

		public static int CHARA_EXIT_EFFECT_NONE;
		public static int CHARA_EXIT_EFFECT_FADEOUT = 1;
		public static int CHARA_EXIT_EFFECT_SLIDEOUT_LEFT = 2;
		public static int CHARA_EXIT_EFFECT_SLIDEOUT_RIGHT = 3;
		public static int CHARA_EXIT_EFFECT_SLIDEOUT_TOP = 4;
		public static int CHARA_EXIT_EFFECT_SLIDEOUT_BOTTOM = 5;

		/// <summary>
		/// Character ids use string markers, with "-1" for none and "0" for continue. Under string
		/// equality a value such as "00" matches neither.
		/// </summary>
		public static string CHARA_ID_NONE = "-1";
		public static string CHARA_ID_CONTINUE = "0";

		/// <summary>
		/// Place is a plain int, with no range check in this class.
		/// </summary>
		protected int								m_placeId;
		protected string							m_charaId;
		protected string							m_name;
		protected int								m_imageTypeId;
		protected string							m_faceTypeId;
		protected int								m_appearanceEffectId;
		protected int								m_appearanceEffectTime;
		protected int								m_effectId;
		protected int								m_effectTime;
		protected int								m_exitEffectId;
		protected int								m_exitEffectTime;
		/// <summary>
		/// Both flags default to false on a new instance.
		/// </summary>
		protected bool								m_speak;
		protected bool								m_reverse;

		public int placeId{ get{ return m_placeId; } set{ m_placeId = value; } }
		public string charaId{ get{ return m_charaId; } set{ m_charaId = value; } }
		public string name{ get{ return m_name; } set{ m_name = value; } }
		public int imageTypeId{ get{ return m_imageTypeId; } set{ m_imageTypeId = value; } }
		public string faceTypeId{ get{ return m_faceTypeId; } set{ m_faceTypeId = value; } }
		public int appearanceEffectId{ get{ return m_appearanceEffectId; } set{ m_appearanceEffectId = value; } }
		public int appearanceEffectTime{ get{ return m_appearanceEffectTime; } set{ m_appearanceEffectTime = value; } }
		public int effectId{ get{ return m_effectId; } set{ m_effectId = value; } }
		public int effectTime{ get{ return m_effectTime; } set{ m_effectTime = value; } }
		public bool speak{ get{ return m_speak; } set{ m_speak = value; } }
		public bool reverse{ get{ return m_reverse; } set{ m_reverse = value; } }
		public int exitEffectId{ get{ return m_exitEffectId; } set{ m_exitEffectId = value; } }
		public int exitEffectTime{ get{ return m_exitEffectTime; } set{ m_exitEffectTime = value; } }
    }
}
