/*
 * Draws the item slot on the party screen and opens the item picker when tapped. Init resets the
 * slot to its empty look and hides the button until Show is called. UpdateImage redraws it from
 * the selected item id in the current quest context. OnSelect only plays the press animation, and
 * CallBackAnimation opens the party pop-up on the view that matches the battle type.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest
{
    public class ItemShowButton : QuestObjectBase, IQuestButton
    {
        [SerializeField]
        private SpriteRenderer m_Image;

        [SerializeField]
        private SpriteRenderer m_Icon;

        [SerializeField]
        private SpriteRenderer m_Plus;

        [SerializeField]
        private Sprite m_ImageNone;

        [SerializeField]
        private Sprite m_ImageSelected;

        public void Init(ViewBase<QuestController> view)
        {
            base.Init(view);

            m_Image.sprite = m_ImageNone;
            m_Plus.gameObject.SetActive(true);
            m_Icon.sprite = null;

            // The button starts hidden even though the base Init has run; it stays untappable
            // until Show is called.
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        protected override void OnSelect()
        {
            if (!animation.IsPlaying(ButtonAnimationName.Default.ToString()))
            {
                App.PlaySound("SELECT");
                animation.Play(ButtonAnimationName.Default.ToString());
            }
        }

        public void UpdateImage()
        {
            var questContext = QuestManager.I.GetContextByType();
            // An id of 0 means no item: the empty board with the plus sign and no icon, the same
            // look Init sets. Any other id swaps to the selected board and loads that item's icon.
            if (questContext.SelectedItemId == 0)
            {
                m_Image.sprite = m_ImageNone;
                m_Plus.gameObject.SetActive(true);
                m_Icon.sprite = null;
            }
            else
            {
                m_Image.sprite = m_ImageSelected;
                m_Plus.gameObject.SetActive(false);
                m_Icon.sprite = ItemImageUtil.I.GetSprite(questContext.SelectedItemId);
            }
        }

        public void CallBackAnimation()
        {
            var questContext = QuestManager.I.GetContextByType();

            // Cooperation, PvP and unknown battle types open nothing, so tapping the slot there
            // only plays the animation.
            switch (questContext.SelectedBattleType)
            {
                case BattleType.SINGLE:
                    if (dex.Controller.CurrentState() != QuestController.State.GUERRILLA_LIST)
                    {
                        ((QuestListView)dex).GetPartyController().ShowPopup();
                    }
                    else
                    {
                        ((GuerrillaListView)dex).GetPartyController().ShowPopup();
                    }
                    break;

                case BattleType.EVENT:
                    ((EventListView)dex).GetPartyController().ShowPopup();
                    break;

                case BattleType.COOPERATION:
                    break;

                case BattleType.PVP:
                    break;
                
                default:
                    break;
            }
        }
    }
}
