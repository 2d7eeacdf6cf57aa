/*
 * One pooled row in the partner list. Show stores the lobby and activates the row, and Hide only
 * deactivates it, so the lobby is kept until the next Show. Selecting the row writes that lobby to
 * the quest context's CurrentLobby and switches to the COOP_PARTY state.
 */
using Tallafen.Common;
using Tallafen.Coop;
using UnityEngine;

namespace Tallafen.Quest
{
    public class CoopPartnerSelectView_SelectButton : QuestObjectBase
    {
        [SerializeField]
        private CharaThumbCommon m_CharaThumbPrefab;

        private CharaThumbCommon m_CharaThumb;

        [SerializeField]
        private Transform m_CharaField;

        [SerializeField]
        private AutoResizeTextMesh m_CharaName;

        [SerializeField]
        private TextMesh m_Lv;

        [SerializeField]
        private TextMesh m_Hp;

        [SerializeField]
        private TextMesh m_Atk;

        [SerializeField]
        private TextMesh m_Skill;

        [SerializeField]
        private GameObject m_followIcon;

        [SerializeField]
        private GameObject m_mutualIcon;

        /// <summary>
        /// Lobby from the latest Show; OnSelect reads it.
        /// </summary>
        RoomModel.UserLobby m_Lobby;

        public void Show(RoomModel.UserLobby lobby)
        {
            m_Lobby = lobby;
            var follow = m_Lobby.hostUserId;

            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        protected override void OnSelect()
        { 
            App.PlaySound("SELECT", 1, false);
            var questContext = QuestManager.I.GetContext();
            // CurrentLobby is set before the state change, so it is in place when COOP_PARTY is
            // entered.
            questContext.CurrentLobby = m_Lobby;
            (dex as MultiPlayView).ChangeState(MultiPlayView.State.COOP_PARTY);
        }
    }

}
