/*
 * Event top state: entering it activates the event top manager's object and sets the event title,
 * and leaving it deactivates that object.
 */
using UnityEngine;

namespace Tallafen.Quest
{
    public class EventState_Top : State<EventListView>
    {
        public override void OnEnter()
        {
            Owner.GetEventController().gameObject.SetActive(true);
            Owner.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_EVENT"));
        }

        public override void OnExit()
        {
            Owner.GetEventController().gameObject.SetActive(false);
        }
    }
}
