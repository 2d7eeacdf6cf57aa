/*
 * A quest button that, when tapped while its default animation is not already playing, restarts
 * that animation, plays the select sound and calls OnRanking on the event top manager; Init must
 * run first so that manager is set.
 */
using UnityEngine;

namespace Tallafen.Quest
{
    public class EventRankingButton : QuestObjectBase, IQuestButton
    {
        private EventTopManager m_EventTop;

        public void Init(ViewBase<QuestController> view, EventTopManager eventTop)
        {
            Init(view);
            m_EventTop = eventTop;
            var r = GetComponent<SpriteRenderer>();
        }

        protected override void OnSelect()
        {
            if (!(animation.IsPlaying(ButtonAnimationName.Default.ToString())))
            {
                animation.Stop();

                App.PlaySound("SELECT", 1, false);

                animation.Play(ButtonAnimationName.Default.ToString());

                m_EventTop.OnRanking();
            }
        }

        public void CallBackAnimation()
        {
        }
    }
}
