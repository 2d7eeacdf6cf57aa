/*
 * Offers the "no item" choice in the item picker: OnSelect starts the press animation, and
 * CallBackAnimation clears the selected item in the current quest context and closes the party
 * pop-up of the view that owns the picker.
 */
using UnityEngine;

namespace Tallafen.Quest
{
    public class ItemSelectNoneButton : QuestObjectBase, IQuestButton
    {
        protected override void OnSelect()
        {
            if (!animation.IsPlaying(ButtonAnimationName.Default.ToString()))
            {
                App.PlaySound("SELECT");
                animation.Play(ButtonAnimationName.Default.ToString());
            }
        }

        public void CallBackAnimation()
        {
            // アイテムを使用しない状態にする
            var questContext = QuestManager.I.GetContextByType();
            // Both ids go to 0, the value ItemShowButton.UpdateImage treats as no item selected.
            questContext.SelectedUserItemId = 0;
            questContext.SelectedItemId = 0;

            switch (questContext.SelectedBattleType)
            {
                case BattleType.SINGLE:
                    // Unlike ItemSelectButton, this picks the guerrilla view by the controller's
                    // state being GUERRILLA_LIST.
                    if (dex.Controller.CurrentState() != QuestController.State.GUERRILLA_LIST)
                    {
                        ((QuestListView)dex).GetPartyController().ClosePopup();
                    }
                    else
                    {
                        ((GuerrillaListView)dex).GetPartyController().ClosePopup();
                    }
                    break;

                case BattleType.EVENT:
                    ((EventListView)dex).GetPartyController().ClosePopup();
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
