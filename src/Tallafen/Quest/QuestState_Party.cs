/*
 * Party state of QuestListView: entry activates the party manager's object and sets the
 * deck-select header title, and exit deactivates it. Init and Show are done by ChangeStateToParty.
 */
using UnityEngine;

namespace Tallafen.Quest {
	public class QuestState_Party : State<QuestListView>{

		public QuestState_Party()
		{

		}

		public override void OnEnter()
		{
			Owner.GetPartyController().gameObject.SetActive(true);

			// ヘッダとフッター表示
			
			Owner.Controller.UiController.SetTitle(Util.Translate( "QUEST_HEADER_DECK_SELECT" ));
		
		}
		public override void OnExit()
		{
			Owner.GetPartyController().gameObject.SetActive( false );
		}

		
	}
}
