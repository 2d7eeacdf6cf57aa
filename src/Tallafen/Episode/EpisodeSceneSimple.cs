/*
 * Holds the data for one conversation scene as plain get/set properties over protected fields:
 * message text, text speed and message type, voice id and volume, and the character's id, face,
 * image type, side, mirroring and position. Static ints name the side, place and message-type
 * values, including the continue markers.
 */
using UnityEngine;

namespace Tallafen.Episode
{
    /// <summary>
    /// 会話本体を格納するクラス
    /// </summary>
    [System.Serializable]
    public class EpisodeSceneSimple : EpisodeSceneBody
    {
        public static int CHARA_SIDE_RIGHT = 1;
        public static int CHARA_SIDE_LEFT = 2;
        /// <summary>
        /// -1 marks "keep the earlier place", kept apart from PLACE_DEFAULT of 100, so 0 is
        /// neither.
        /// </summary>
        public static int PLACE_CONTINUE = -1;
        public static int PLACE_DEFAULT = 100;
        /// <summary>
        /// Without an initializer this is 0, the same value a fresh int field holds, so an unset
        /// charaSideId matches it while this field keeps its value.
        /// </summary>
        public static int CHARA_SIDE_CONTINUE;
        public static int MESSAGE_TYPE_TALK = 1;
        public static int MESSAGE_TYPE_TITLE = 2;
        /// <summary>
        /// Also 0, so an unset messageTypeId equals MESSAGE_TYPE_CONTINUE rather than TALK or
        /// TITLE.
        /// </summary>
        public static int MESSAGE_TYPE_CONTINUE;

        protected string m_message;
        /// <summary>メッセージテキスト</summary>
        public string message
        {
            get { return m_message; }
            set { m_message = value; }
        }

        /// <summary>ボイスファイルID名</summary>
        protected string m_voiceId;
        public string voiceId
        {
            get { return m_voiceId; }
            set { m_voiceId = value; }
        }

        /// <summary>テキストスピード</summary>
        protected int m_messageSpeed;
        public int messageSpeed
        {
            get { return m_messageSpeed; }
            set { m_messageSpeed = value; }
        }

        /// <summary>ボイスボリューム</summary>
        protected string m_voiceVolume;
        /// <summary>
        /// Kept as a string, like the volumes GetSceneVolumeProperty reads by name and parses with
        /// the invariant culture.
        /// </summary>
        public string voiceVolume
        {
            get { return m_voiceVolume; } set { m_voiceVolume = value; }
        }

        /// <summary>キャラクターID</summary>
        protected string m_charaId;
        public string charaId
        {
            get { return m_charaId; }
            set { m_charaId = value; }
        }

        protected string m_charaFaceTypeId;
        public string charaFaceTypeId
        {
            get { return m_charaFaceTypeId; }
            set { m_charaFaceTypeId = value; }
        }

        /// <summary>キャラ左右判定</summary>
        protected int m_charaSideId;
        /// <summary>
        /// Compare with CHARA_SIDE_RIGHT (1), CHARA_SIDE_LEFT (2) or CHARA_SIDE_CONTINUE.
        /// </summary>
        public int charaSideId
        {
            get { return m_charaSideId; }
            set { m_charaSideId = value; }
        }

        /// <summary>キャラ左右反転</summary>
        protected bool m_reverse;
        public bool reverse
        {
            get { return m_reverse; }
            set { m_reverse = value; }
        }

        /// <summary>キャラ表示位置</summary>
        protected int m_place;
        /// <summary>
        /// Compare with PLACE_CONTINUE (-1) and PLACE_DEFAULT (100).
        /// </summary>
        public int place
        {
            get { return m_place; }
            set { m_place = value; }
        }

        protected int m_charaImageTypeId;
        public int charaImageTypeId
        {
            get { return m_charaImageTypeId; }
            set { m_charaImageTypeId = value; }
        }
        protected int m_messageTypeId;
        /// <summary>
        /// Compare with MESSAGE_TYPE_TALK (1), MESSAGE_TYPE_TITLE (2) or MESSAGE_TYPE_CONTINUE.
        /// </summary>
        public int messageTypeId
        {
            get { return m_messageTypeId; }
            set { m_messageTypeId = value; }
        }
    }

}
