/*
 * Holds the data for one story step of an episode scene: background colour and effect, a sound
 * effect, the characters on stage, the message with its wait, speed and clearing effect, a voice,
 * two timed effects, start and end effects, a balloon type and a skip flag. The class has no logic
 * of its own: each public property reads and writes its protected field directly. The static int
 * fields name the id values for each group, and every group has an entry equal to 0, the value an
 * unset int field starts with.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Tallafen.Episode
{
	public class EpisodeSceneStory : EpisodeSceneBody
	{		
		/// <summary>
		/// No initializer, so CONTINUE is 0 while NONE is -1. A story whose bgEffectId was never
		/// set therefore reads as CONTINUE, not NONE.
		/// </summary>
		public static int BG_EFFECT_ID_CONTINUE;
		public static int BG_EFFECT_ID_NONE		= -1;
		public static int BG_EFFECT_ID_FOG		= 1;

		/// <summary>
		/// WAIT_TYPE_NONE has no initializer and is 0, the value a new instance's m_waitTypeId
		/// starts with.
		/// </summary>
		public static int WAIT_TYPE_CLEAR	= 1;
		public static int WAIT_TYPE_NOCLEAR	= 2;
		public static int WAIT_TYPE_NONE;

		public static int CLEAR_MESSAGE_EFFECT_NONE;
		public static int CLEAR_MESSAGE_EFFECT_NORMAL			= 1;
		public static int CLEAR_MESSAGE_EFFECT_FADEOUT			= 2;
		public static int CLEAR_MESSAGE_EFFECT_SLIDEOUT_LEFT	= 3;
		public static int CLEAR_MESSAGE_EFFECT_SLIDEOUT_RIGHT	= 4;

		public static int START_EFFECT_NONE;
		public static int START_EFFECT_WHITEIN		= 1;
		public static int START_EFFECT_BLACKIN		= 2;
		public static int START_EFFECT_SLIDEIN		= 3;
		public static int START_EFFECT_SPEED_CROSS	= 4;
		
		public static int EFFECT_NONE;
		public static int EFFECT_SHAKE		= 1;
		public static int EFFECT_FLASH		= 2;
		public static int EFFECT_SYUUCHUUSEN= 3;
		public static int EFFECT_FLASH2		= 4;
		
		public static int END_EFFECT_NONE;
		public static int END_EFFECT_WHITEOUT		= 1;
		public static int END_EFFECT_BLACKOUT		= 2;
		public static int END_EFFECT_SLIDEOUT		= 3;
		public static int END_EFFECT_SPEED_CROSS	= 4;
		
		/// <summary>
		/// These ids are static fields, not const, so they cannot be used as switch case labels.
		/// Compare against them with == instead.
		/// </summary>
		public static int FUKIDASHI_TYPE_ID_CONTINUE;
		public static int FUKIDASHI_TYPE_ID_NORMAL		= 1;
		public static int FUKIDASHI_TYPE_ID_GIZA		= 2;
		public static int FUKIDASHI_TYPE_ID_MOKU		= 3;
		public static int FUKIDASHI_TYPE_ID_END			= 4;
		
		/// <summary>
		/// These hold the same values as EpisodeSceneStoryCharacter.IMAGE_TYPE_* (0 and 1), though
		/// no field of this class stores an image type.
		/// </summary>
		public static int IMAGE_TYPE_ID_CONTINUE;
		public static int IMAGE_TYPE_ID_NORMAL			= 1;

		protected int							m_templateId;
		protected string						m_bgColorId;
		protected int							m_bgEffectId;
		protected string						m_seId;
		/// <summary>
		/// Volumes are kept as strings, with no parsing or range check in this class.
		/// </summary>
		protected string						m_seVolume;
		/// <summary>
		/// Null until assigned, because the constructor does not create a list. Callers must check
		/// or assign it before iterating.
		/// </summary>
		protected List<EpisodeSceneStoryCharacter>	m_characters;
		protected string						m_message;
		protected int							m_waitTypeId;
		/// <summary>
		/// Two independent effect slots, each an id paired with its own time. This class fixes no
		/// unit for the time values.
		/// </summary>
		protected int							m_effectId1;
		protected int							m_effectTime1;
		protected int							m_effectId2;
		protected int							m_effectTime2;
		protected int							m_startEffectId;
		protected int							m_startEffectTime;
		protected int							m_endEffectId;
		protected int							m_endEffectTime;
		protected int							m_clearMessageEffectId;
		protected int							m_clearMessageEffectTime;
		protected string						m_voiceId;
		protected string						m_voiceVolume;
		protected bool							m_canSkip;
		protected int							m_messageSpeed;
		protected int							m_fukidashiTypeId;

		/// <summary>
		/// Leaves every field at its default: ints are 0, strings and the character list are null,
		/// and canSkip is false.
		/// </summary>
		public EpisodeSceneStory ()
		{
		}

		public int templateId{ get{ return m_templateId; } set{ m_templateId = value; } }
		public string bgColorId{ get{ return m_bgColorId; } set{ m_bgColorId = value; } }
		public int bgEffectId{ get{ return m_bgEffectId; } set{ m_bgEffectId = value; } }
		public string seId{ get{ return m_seId; } set{ m_seId = value; } }
		public string seVolume{ get{ return m_seVolume; } set{ m_seVolume = value; } }
		/// <summary>
		/// Gets and sets the list object itself, so changes made through the getter alter this
		/// story's character list.
		/// </summary>
		public List<EpisodeSceneStoryCharacter> characters{ get{ return m_characters; } set{ m_characters = value; } }
		public string message{ get{ return m_message; } set{ m_message = value; } }
		public int waitTypeId{ get{ return m_waitTypeId; } set{ m_waitTypeId = value; } }
		public int clearMessageEffectId{ get{ return m_clearMessageEffectId; } set{ m_clearMessageEffectId = value; } }
		public int clearMessageEffectTime{ get{ return m_clearMessageEffectTime; } set{ m_clearMessageEffectTime = value; } }
		public string voiceId{ get{ return m_voiceId; } set{ m_voiceId = value; } }
		public string voiceVolume{ get{ return m_voiceVolume; } set{ m_voiceVolume = value; } }
		public int messageSpeed{ get{ return m_messageSpeed; } set{ m_messageSpeed = value; } }
		public int effectId1{ get{ return m_effectId1; } set{ m_effectId1 = value; } }
		public int effectTime1{ get{ return m_effectTime1; } set{ m_effectTime1 = value; } }
		public int effectId2{ get{ return m_effectId2; } set{ m_effectId2 = value; } }
		public int effectTime2{ get{ return m_effectTime2; } set{ m_effectTime2 = value; } }
		public int startEffectId{ get{ return m_startEffectId; } set{ m_startEffectId = value; } }
		public int startEffectTime{ get{ return m_startEffectTime; } set{ m_startEffectTime = value; } }
		public int endEffectId{ get{ return m_endEffectId; } set{ m_endEffectId = value; } }
		public int endEffectTime{ get{ return m_endEffectTime; } set{ m_endEffectTime = value; } }
		public int fukidashiTypeId{ get{ return m_fukidashiTypeId; } set{ m_fukidashiTypeId = value; } }
		public bool canSkip{ get{ return m_canSkip; } set{ m_canSkip = value; } }
    }
}
