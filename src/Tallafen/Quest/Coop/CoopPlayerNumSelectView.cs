/*
 * Screen for choosing the player count. It shows the selected coop stage on a button and writes
 * TWO or THREE into the quest context's PlayerNum. It then switches to COOP_PARTNER, where
 * CoopPartnerSelectView reads that value for its room search; back returns to the stage list.
 */
using Tallafen.Coop;
using UnityEngine;
//対戦または協力をする際のプレイヤー人数選択画面

namespace Tallafen.Quest.Coop
{
    public class CoopPlayerNumSelectView : MultiPlayViewBase
    {
        [SerializeField]
        private CoopStageListView_SelectButton m_StageButton;
        
        protected override void OnInit()
        {
            // The stage button is initialised once here, before OnShow fills it with the stage.
            m_StageButton.Init();
            this.gameObject.SetActive(false);
        }

        protected override void OnShow()
        {
            m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_MULTIPLAY_PARTNER_SELECT"));
            var questContext = QuestManager.I.GetContext();
            m_StageButton.Show(questContext.CoopStage);
            this.gameObject.SetActive(true);
        }


        protected override void OnHide()
        {
            this.gameObject.SetActive(false);
        }

        public override void OnTouchBackButton()
        {
            m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_STAGE_LIST);
        }
        /// <summary>
        /// 2人
        /// </summary>
        private void OnTouch_Player2()
        {
            var questContext = QuestManager.I.GetContext();
            // CoopPartnerSelectView casts this value to int when it searches for rooms.
            questContext.PlayerNum = CoopPlayerNum.TWO;
            m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_PARTNER);
        }
        /// <summary>
        /// 3人
        /// </summary>
        private void OnTouch_Player3()
        {
            var questContext = QuestManager.I.GetContext();
            questContext.PlayerNum = CoopPlayerNum.THREE;
            m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.COOP_PARTNER);
        }
    }
}
