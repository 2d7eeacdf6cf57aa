/*
 * Collects a fixed-length room code one key at a time and asks CoopManager to join the PvP room
 * with it. The length of m_Code always equals the number of enabled sprite-font slots, so the code
 * length also serves as the index of the next slot to fill or clear. The OK button is enabled only
 * when the code is full. OnOk starts the join. Success moves the view to the matching room, a
 * refused join clears the input, and a connection error leaves PvP altogether.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Quest.Coop
{
    /// <summary>
    /// PvPの招待コード入力画面
    /// </summary>
    public class PvPInputNumberView : MultiPlayViewBase
    {
        //	コード入力欄
        [SerializeField] Transform m_InputField;

        //	ok ボタン
        [SerializeField] GeneralButton m_OkButton;

        //	描画用キャッシュ
        exSpriteFont[] m_CachedInputCodes;

        //	入力コード上限値
        int m_MaxLength = 5;

        //	入力コード
        string m_Code = string.Empty;

        protected override void OnInit()
        {
            // Slots are taken in hierarchy order, so the child order under m_InputField decides
            // which slot shows which digit.
            m_CachedInputCodes = m_InputField.GetComponentsInChildren<exSpriteFont>();
            gameObject.SetActive(false);
        }

        protected override void OnShow()
        {
            m_View.Controller.UiController.SetHeaderVisible(true);
            m_View.Controller.UiController.SetFooterVisible(false);
            m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_MULTIPLAY_INPUT_NUMBER"));
            // The code is reset on every show, so a partly typed code from an earlier visit is
            // never kept.
            m_Code = string.Empty;

            foreach (var txtNumber in m_CachedInputCodes)
            {
                txtNumber.text = string.Empty;
                txtNumber.enabled = false;
            }
            gameObject.SetActive(true);
            // Runs after the reset, so OK starts disabled.
            ButtonEnable();
        }

        protected override void OnHide() { gameObject.SetActive(false); }

        public override void OnTouchBackButton()
        {
            var view = m_View as MultiPlayView;
            view.ChangeState(MultiPlayView.State.PvP_TOP);
        }

        private void AddCode(string strNumber)
        {
            // Input past the limit is ignored. AddCode relies on m_CachedInputCodes having at
            // least m_MaxLength entries, because the slot index can reach m_MaxLength - 1.
            if (m_Code.Length < m_MaxLength)
            {
                int charCount = m_Code.Length;
                m_Code += strNumber;
                // The slot index is the length before appending. With m_Code "12", the next key
                // goes into slot 2 and the code becomes "123".
                var txtNumber = m_CachedInputCodes[charCount];
                txtNumber.text = strNumber;
                txtNumber.enabled = true;
                ButtonEnable();
            }
        }

        private void DeleteCode()
        {
            // Deleting on an empty code does nothing.
            if (0 < m_Code.Length)
            {
                // The last character and its slot share one index. With "123", index 2 is removed
                // and slot 2 is cleared, leaving "12".
                int charCount = m_Code.Length - 1;
                m_Code = m_Code.Remove(charCount);
                var txtNumber = m_CachedInputCodes[charCount];
                txtNumber.text = string.Empty;
                txtNumber.enabled = false;
                ButtonEnable();
            }
        }

        private void ButtonEnable()
        {
            // With m_MaxLength 5, "1234" keeps OK disabled and "12345" enables it.
            m_OkButton.SetEnable((m_Code.Length == m_MaxLength) ? true : false);
        }

        /// <summary>
        /// キー入力
        /// </summary>
        /// <param name="handler">the key's EventHandler, which sends itself; its param is the key</param>
        void OnTouch_Key(EventHandler handler)
        {
            string param = handler.param;
            // A key whose param is null or empty acts as the delete key. Any other param is
            // appended as typed.
            if (!string.IsNullOrEmpty(param))
                AddCode(param);
            else
                DeleteCode();
        }

        void OnOk()
        {
            var mgr = Tallafen.Coop.CoopManager.I;
            mgr.JoinPvPRoom(m_Code,
            (joinResult) =>
            {
                // The scene is set and room packets are registered before the view change, so the
                // matching room receives packets as soon as it shows.
                if (joinResult) // 入室成功
                {
                    mgr.SetCoopScene(Tallafen.Coop.CoopManager.COOP_SCENE.ROOM);
                    mgr.RegisterRoomPacketRecieveAction();
                    m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.PvP_MATCHING_ROOM);
                }
                else
                {
                    // On a refused join, every slot is cleared and OK is disabled again, so the
                    // player must retype the whole code.
                    m_Code = string.Empty;
                    foreach (var txtNumber in m_CachedInputCodes)
                    {
                        txtNumber.text = string.Empty;
                        txtNumber.enabled = false;
                    }
                    ButtonEnable();
                }
            },
            (type) =>
            {
                // The second callback handles a connection error. It closes the coop connection
                // and returns to the quest top, passing the error type along.
                Tallafen.Coop.CoopManager.I.Close();
                m_View.Controller.ClosePvPAndGotoQuestTop(type);
            });
        }
    }
}
