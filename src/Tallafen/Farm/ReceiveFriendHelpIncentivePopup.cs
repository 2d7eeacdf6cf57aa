/*
 * Popup that reports the result of friends' HELP. Init reparents it under the UiController's popup
 * transform and fills the user count and experience from JSON. It shows the max-experience marker
 * only when "isMaxExp" is 1, sets up the fade and slide items with the popup camera, and leaves
 * the object inactive. Show must follow Init because it uses both items. Hide, which the OK button
 * calls, plays a sound and slides the frame out. After the slide-out it runs the callback and
 * destroys the GameObject, so each instance serves one display.
 */
using System;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
	/// <summary>
	/// HELP指令受取りポップアップ
	/// </summary>
	public class ReceiveFriendHelpIncentivePopup : MonoBehaviour
	{
        [SerializeField]
        private TextMesh m_helpUserCount; //受取人数
        [SerializeField]
        private TextMesh m_helpReceiveCharaExp; //受取経験値
        [SerializeField]
        private GameObject m_MaxExpText; //経験値MAX表記

        private Action m_CallBack; //受け取ったときのコールバック
        private SlideListItemBaseNonCollider m_FadeItem;
        private SlideListItemBaseNonCollider m_SlideItem;
        
        /// <summary>
        /// HELP指令受取りポップアップの初期化
        /// </summary>
        /// <param name="receiveFriendHelpIncentive">表示データ</param>
        public void Init(JSONObject receiveFriendHelpIncentive, Action callback)
        {
            UiController controller = UiController.GetInstance();
            Transform popupTransform = controller.PopupViewTrans;

            m_CallBack = callback;

            // After reparenting, the local position is reset so the popup sits at the popup
            // parent's origin.
            this.gameObject.transform.parent = popupTransform;
            this.gameObject.transform.localPosition = Vector3.zero;

            // HELP指令獲得経験値状態
            m_helpUserCount.text = receiveFriendHelpIncentive.GetField("helpUserCount").i.ToString();
            m_helpReceiveCharaExp.text = receiveFriendHelpIncentive.GetField("helpReceiveCharaExp").i.ToString();

            //経験値MaxのときMaxExpを表示
            int isMaxExp = 0;
            if (receiveFriendHelpIncentive.HasField("isMaxExp"))
            {
                // The integer is turned into text and parsed back. isMaxExp stays 0 when the field
                // is absent, and only exactly 1 shows the marker.
                Int32.TryParse(receiveFriendHelpIncentive.GetField("isMaxExp").i.ToString(), out isMaxExp);
            }
            m_MaxExpText.SetActive(isMaxExp == 1 ? true : false);

            // The camera is found by child name under the popup transform and given to both slide
            // items.
            Camera popupCamera = popupTransform.FindChild("PopupCamera").GetComponent<Camera>();
            // The object is active only while the items are set up and is deactivated again at the
            // end, so Init leaves the popup hidden.
            this.gameObject.SetActive(true);

            // 黒いフレーム画像
            m_FadeItem = transform.FindChild("Fade").GetComponent<SlideListItemBaseNonCollider>();
            // Unity's bool check skips setup when the component is absent or destroyed. The fade
            // item gets the frame's current alpha as one argument; the slide item gets 1.
            if (m_FadeItem)
            {
                exSpriteBorder frame = m_FadeItem.GetComponent<exSpriteBorder>();
                if (frame)
                {
                    var color = frame.color;
                    m_FadeItem.Init(null, m_FadeItem.transform.localPosition, 1, false, false, color.a, popupCamera);
                }
            }
            m_SlideItem = this.gameObject.transform.FindChild("Frame").GetComponent<SlideListItemBaseNonCollider>();
            if (m_SlideItem)
            {
                m_SlideItem.Init(null, m_SlideItem.transform.localPosition, 1, false, true, 1, popupCamera);
            }
            // ゲームオブジェクトを非表示
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// HELP指令受取りポップアップを表示
        /// </summary>
        public void Show()
        {
            this.gameObject.SetActive(true);

            m_FadeItem.Show(true);
            m_SlideItem.Show(true);
        }

        /// <summary>
        /// HELP指令受取りポップアップを閉じる
        /// </summary>
        public void Hide()
        {
            App.PlaySound("OK", 1, false);

            m_FadeItem.Show(true);
            // The callback runs only after the slide-out finishes and before Destroy, so it can
            // still reach this object.
            m_SlideItem.Hide(true, () =>
            {
                if (m_CallBack != null)
                {
                    m_CallBack();
                }
                Destroy(gameObject);
            });
        }
        
        public void OnTouchOkButton()
        {
            Hide();
        }
	}
}
