/*
 * Fills one user card with name, level, appeal text, leader thumbnail, icons and an elapsed-time
 * line, from a server JSON record (Init with JSON), a room user (Show with host flag) or the
 * stored info (Show, ShowMessage). All paths write into the shared m_userInfo and then render it,
 * with CommonShow as the shared renderer for the two Show methods. ActiveWaiting switches the card
 * between a waiting placeholder and the normal layout and must run before a room user is drawn.
 * Touches are passed on through a single stored callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Tallafen.Status {
    public class UserStatusBox : MonoBehaviour {
        [Serializable]
        public class UserInfo {
            public int userId;
            public string name;
            public int level;
            public string appeal;
            public JSONObject userChara;
            public int leaderCharaImageId;
            public int followStatus;
            public bool newFlg;
            public int messageCount;
            public DateTime updatedAt = new DateTime(0);
            public DateTime createdAt = new DateTime(0);
            public DateTime messageUpdatedAt = new DateTime(0);
        }

        [SerializeField] private Common.AutoResizeTextMesh m_name;
        [SerializeField] private TextMesh m_lv;
        [SerializeField] private TextMesh m_apl;
        [SerializeField] private SpriteRenderer m_thumb;
        [SerializeField] private GameObject m_mutualIcon;
        [SerializeField] private exSpriteBorder m_bg;
        [SerializeField] private GameObject m_newIcon;
        [SerializeField] private Common.NotificationIcon m_notificationIcon;
        [SerializeField] private Common.CharaThumbCommon m_charaThumbPrefab;
        /// <summary>
        /// Created lazily under m_thumb by either Init overload, and reused after that.
        /// </summary>
        private Common.CharaThumbCommon m_charaThumb;

        [SerializeField] private Quest.Coop.CoopCharaReadyView_PartnerDeck_None m_Waiting;
        [SerializeField] private SpriteRenderer m_Frame;
        [SerializeField] private Sprite m_CharaBlankSprite;
        [SerializeField] private Sprite m_FrameCharaSprite;
        [SerializeField] private SpriteRenderer m_HostIcon;

        [SerializeField] private TextMesh m_elapsedTime;
        private UserInfo m_userInfo = new UserInfo();
        private Action<UserStatusBox> m_callback;

        public UserInfo userInfo {
            get {
                return m_userInfo;
            }
            set {
                m_userInfo = value;
            }
        }

        public bool IsEmpty {
            get {
                // A card counts as empty when it has no info or a userId of 0, which
                // ActiveWaiting(true) produces by resetting m_userInfo.
                return (m_userInfo == null || m_userInfo.userId == 0);
            }
        }

        /// <summary>
        /// Creates the thumbnail once and hides the elapsed-time line and waiting placeholder; no
        /// data is drawn here.
        /// </summary>
        public void Init() {
            if(m_charaThumb == null) {
                m_charaThumb = Instantiate(m_charaThumbPrefab) as Common.CharaThumbCommon;
                m_charaThumb.transform.parent = m_thumb.gameObject.transform;
                m_charaThumb.transform.localPosition = Vector3.zero;
            }
            m_elapsedTime.gameObject.SetActive(false);
            if(m_Waiting != null) {
                m_Waiting.Hide();
            }
        }

        /// <summary>
        /// Stores the JSON first, then makes sure the thumbnail exists, because Show needs both.
        /// </summary>
        public void Init(JSONObject user) {
            SetData(user);
            if(m_charaThumb == null) {
                m_charaThumb = Instantiate(m_charaThumbPrefab) as Common.CharaThumbCommon;
                m_charaThumb.transform.parent = m_thumb.gameObject.transform;
                m_charaThumb.transform.localPosition = Vector3.zero;
            }
            m_elapsedTime.gameObject.SetActive(false);            
            if(m_Waiting != null) {
                m_Waiting.Hide();
            }

            this.Show();
        }

        /// <summary>
        /// Turns every direct child off when isActive is true and on when false, then switches the
        /// frame sprite and placeholder to match.
        /// </summary>
        public void ActiveWaiting(bool isActive, string text = "参加受付中") {
            m_Waiting.Init(text);

            Transform parentTransform = this.transform;
            for(int i = 0, size = parentTransform.childCount; i < size; i++) {
                parentTransform.GetChild(i).gameObject.SetActive(!isActive);
            }
            // Init hides m_Waiting, so the placeholder is shown only after this call, further
            // down.
            this.Init();
            m_charaThumb.gameObject.SetActive(!isActive);

            // The frame is turned back on after the child loop, since it stays visible in both
            // modes.
            m_Frame.gameObject.SetActive(true);
            if(isActive) {
                m_Waiting.Show();
                // Clearing the info makes IsEmpty true for a waiting card.
                m_userInfo = new UserInfo();
                m_Frame.sprite = this.m_CharaBlankSprite;
            }else {
                m_Waiting.Hide();
                m_Frame.sprite = this.m_FrameCharaSprite;
            }
        }

        /// <summary>
        /// Restores the normal layout and then copies the room user's fields; follow status, new
        /// flag, message count and timestamps keep their defaults, so no mutual, new or
        /// elapsed-time display appears.
        /// </summary>
        public void Show(Common.RoomModel.UserInfo userInfo, bool isHost) {
            ActiveWaiting(false, "参加受付中");

            UserInfo tmp = new UserInfo();
            tmp.appeal = userInfo.apl;
            tmp.leaderCharaImageId = userInfo.lCI;
            tmp.level = userInfo.lv;
            tmp.name = userInfo.nm;
            // The room's typed character record is turned into a JSON string and parsed back so
            // the thumbnail receives the same JSONObject type as the other paths.
            var charaJson = JSONSerializer.Serialize<Common.RoomModel.UserChara>(userInfo.userChara);
            tmp.userChara = new JSONObject(charaJson);
            tmp.userId = userInfo.id;
            this.m_userInfo = tmp;

            CommonShow(isHost);
        }

        /// <summary>
        /// Writes into the existing m_userInfo, so optional fields missing from this record keep
        /// their earlier values.
        /// </summary>
        private void SetData(JSONObject user) {
            m_userInfo.userId = user.GetField("id").i;
            m_userInfo.name = user.GetField("nm").str;
            m_userInfo.level = user.GetField("lv").i;
            m_userInfo.appeal = user.GetField("apl").str;
            // lC takes precedence when both character keys are present.
            if(user.HasField("lC")) {			// フレンドリストの情報から
				m_userInfo.userChara = user.GetField("lC");
			}else if(user.HasField("userChara")) {			// ルームステータスの情報から
                m_userInfo.userChara = user.GetField("userChara");				
            }
            if(user.HasField("followStatus")) {
                m_userInfo.followStatus = user.GetField("followStatus").i;
            }
            if(user.HasField("isNew")) {
                m_userInfo.newFlg = user.GetField("isNew").b;
            }
            if(user.HasField("mcount")) {
                m_userInfo.messageCount = user.GetField("mcount").i;
            }
            if(user.HasField("upTs")) {
                // Timestamps are seconds since the Unix epoch in UTC, converted to local time; a
                // value of 3600 gives one hour past the epoch before conversion.
                m_userInfo.updatedAt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((long)user.GetField("upTs").n).ToLocalTime();
            }
            if(user.HasField("createTs")) {
                m_userInfo.createdAt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((long)user.GetField("createTs").n).ToLocalTime();
            }
            if(user.HasField("messUpTs")) {
                m_userInfo.messageUpdatedAt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((long)user.GetField("messUpTs").n).ToLocalTime();
            }
        }
        
        public void Show() {
            CommonShow();
        }
        /// <summary>
        /// Renders m_userInfo; the elapsed-time line is turned on only when updatedAt was set, and
        /// otherwise stays as Init left it.
        /// </summary>
        private void CommonShow(bool isHost = false) {
            m_name.SetText(m_userInfo.name);
            m_lv.text = m_userInfo.level.ToString();
            if(m_userInfo.appeal != null) {
                // Appeal text is broken into lines of at most 14 characters.
                m_apl.text = WordWrap(m_userInfo.appeal, 14);
            }
            m_charaThumb.Init(m_userInfo.userChara, true);
            // Only followStatus 2 shows the mutual icon.
            m_mutualIcon.SetActive((m_userInfo.followStatus == 2) ? true : false);
            m_HostIcon.gameObject.SetActive(isHost);
            m_newIcon.SetActive(m_userInfo.newFlg);
            if(m_userInfo.messageCount > 0) {
                m_notificationIcon.SetCount(m_userInfo.messageCount);
            }else {
                m_notificationIcon.Hide();
            }
            if(m_userInfo.updatedAt != new DateTime(0)) {
                m_elapsedTime.gameObject.SetActive(true);
                m_elapsedTime.text = ConvertElapsedTimeFormat(m_userInfo.updatedAt, "最終ログイン ");
            }
        }

        /// <summary>
        /// Renders like CommonShow but leaves the host icon alone, and bases the elapsed-time line
        /// on messageUpdatedAt, hiding it when that field equals the fixed time compared here.
        /// </summary>
        public void ShowMessage() {
            m_name.SetText(m_userInfo.name);
            m_lv.text = m_userInfo.level.ToString();
            if(m_userInfo.appeal != null) {
                m_apl.text = WordWrap(m_userInfo.appeal, 14);
            }
            m_charaThumb.Init(m_userInfo.userChara, true);
            m_mutualIcon.SetActive((m_userInfo.followStatus == 2) ? true : false);
            m_newIcon.SetActive(m_userInfo.newFlg);
            if(m_userInfo.messageCount > 0) {
                m_notificationIcon.SetCount(m_userInfo.messageCount);
            }else {
                m_notificationIcon.Hide();
            }
            if(m_userInfo.messageUpdatedAt != new DateTime(1970, 1, 1, 9, 0, 0)) {
                m_elapsedTime.gameObject.SetActive(true);
                m_elapsedTime.text = ConvertElapsedTimeFormat(m_userInfo.messageUpdatedAt, "最新メッセージ ");
            } else {
                m_elapsedTime.gameObject.SetActive(false);                
            }
        }

        public void setOnTouchCallback(Action<UserStatusBox> callback) {
			m_callback = callback;
		}
        /// <summary>
        /// Passes this card to the stored callback; with no callback set the touch does nothing.
        /// </summary>
        public void OnTouchObject() {
            if(m_callback != null) {
                m_callback(this);
			}
        }

        /// <summary>
        /// Splits text into chunks of wantedLength characters joined by newlines; text shorter than
        /// that is returned unchanged, and a 30-character text with length 14 gives three lines of
        /// 14, 14 and 2.
        /// </summary>
        private string WordWrap(string text, int wantedLength) {
			var lines = new List<string>();
			if(text.Length < wantedLength) {
				return text;
			}
			for(int pointer = 0, count = (int)Mathf.Ceil((float)text.Length / wantedLength); pointer < count; pointer++) {
				var index = wantedLength * pointer;
				if(index >= text.Length) {
					break;
				}
				if(index + wantedLength > text.Length) {
					lines.Add(text.Substring(index));
				} else {
					lines.Add(text.Substring(index, wantedLength));
				}
			}
			return string.Join("\n", lines.ToArray());
		}

        /// <summary>
        /// date を　元に　〇日前とかの表示に変更する
        /// </summary>
        private string ConvertElapsedTimeFormat(DateTime date, string text) {
            string result = text;

            var nowDateTime = DateTime.Now;
            var toTime = (int)(nowDateTime - date).TotalSeconds;
			if(toTime > (60 * 60 * 24 * 256)) {
                result += date.ToString("yyyy-MM-dd HH:mm:ss");
			}else if(toTime > (60 * 60 * 24)) {
                // toTime is an int, so the division already truncates before FloorToInt.
                result += Mathf.FloorToInt(toTime / (60 * 60 * 24)) + "日前";
            }else if(toTime > (60 * 60)) {
                result += Mathf.FloorToInt(toTime / (60 * 60)) + "時間前";
            }else if(toTime > 60) {
                result += Mathf.FloorToInt(toTime / 60) + "分前";
            }else if(toTime > 0) {
                result += toTime + "秒前";
            }else {
                result += "1秒前";
            }
            return result;
        }
    }
}
