/*
 * Party selection state: entering it activates the party manager's object and sets the deck-select
 * title, and leaving it deactivates that object.
 */
using UnityEngine;

namespace Tallafen.Quest
{
    public class EventState_Party : State<EventListView>
    {
        public override void OnEnter()
        {
            Owner.GetPartyController().gameObject.SetActive(true);
            Owner.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_DECK_SELECT"));
        }

        public override void OnExit()
        {
            Owner.GetPartyController().gameObject.SetActive(false);
        }
    }
}
