/*
 * Fills one message row with sender name, time, optional thumbnail and body text wrapped at 380,
 * then sizes the speech bubble and stores the row height for the caller's layout.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Status
{
    public class MessageRow : MonoBehaviour
    {
        public float height{ get; private set; }
        private readonly float LINE_HEIGHT = 26f;
        [SerializeField] private exSpriteBorder m_fukidashi;
        [SerializeField] private SpriteRenderer m_thumb;
        [SerializeField] private TextMesh m_fromUserName;
        [SerializeField] private AutoNewLineTextMesh m_body;
        [SerializeField] private TextMesh m_time;

        public void Init(MessageView.MessageInfo messageInfo)
        {
            this.m_fromUserName.text = messageInfo.fromUserName;

            this.m_body.Init (380f);
            this.m_body.SetText (messageInfo.body);
            this.m_time.text = messageInfo.time;

            // The thumbnail sprite is replaced only when fromUserLCI is positive; otherwise the
            // prefab's sprite stays.
            if (messageInfo.fromUserLCI > 0){
                this.m_thumb.sprite = CharaManager.I.GetCharaThumbSprite (messageInfo.fromUserLCI);
            }

            float bodyHeight = this.m_body.Height();
            // The bubble is the body height plus 85, but never under 120: a 26-high body gives
            // max(111, 120) = 120, and the row height is 146.
            m_fukidashi.height = Mathf.Max(bodyHeight + 85f, 120f);

            this.height = 120f + bodyHeight;
        }
    }
}
