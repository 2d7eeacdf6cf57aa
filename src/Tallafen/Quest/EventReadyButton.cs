/*
 * A stage button on the event screen that records its stage in the event context and calls Show
 * for that stage on the event top manager. Init must supply the stage info and a view that is an
 * EventListView, because OnSelect casts the view to that type.
 */
using UnityEngine;

namespace Tallafen.Quest
{
    public class EventReadyButton : QuestObjectBase, IQuestButton
    {
        [SerializeField] public QuestController.StageInfo m_StageInfo;

        private SpriteRenderer m_SpriteRenderer;
        private ViewBase<QuestController> m_View;

        public void Init(QuestController.StageInfo stageInfo, ViewBase<QuestController> view)
        {
            m_StageInfo = stageInfo;
            Init(view);
            var r = GetComponent<SpriteRenderer>();

            m_View = view;
        }

        protected override void OnSelect()
        {
            // When the character limit is reached, the popup is shown and no stage is selected;
            // otherwise the tap is ignored while the default animation is still playing.
            if (m_View.Controller.UiController.NativeSceneManager.IsMaxChara())
            {
                m_View.Controller.UiController.NativeSceneManager.MaxCharaPopUp();
            }else if (!(animation.IsPlaying(ButtonAnimationName.Default.ToString())))
            {
                animation.Stop();

                App.PlaySound("SELECT", 1, false);

                animation.Play(ButtonAnimationName.Default.ToString());

                var qc = QuestManager.I.GetEventContext();
                // Both the quest manager and the event context are marked as an EVENT battle, and
                // the context also receives this stage id.
                QuestManager.I.SetCurrentBattyeType(BattleType.EVENT);
                qc.SelectedStageId = m_StageInfo.stageId;
                qc.SelectedBattleType = BattleType.EVENT;

                ((EventListView) m_View).GetEventController().Show(m_StageInfo);
            }
        }

        public void CallBackAnimation()
        {
            var qc = QuestManager.I.GetEventContext();
            qc.SelectedStageId = m_StageInfo.stageId;
        }
    }
}
