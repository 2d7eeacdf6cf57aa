/*
 * Stage-list state: entry does nothing because ChangeStateToStageList activates the manager once
 * the data has loaded; exit deactivates it and destroys its quest list.
 */
using UnityEngine;

namespace Tallafen.Quest {
	public class QuestState_StageList : State<QuestListView>{

		public QuestState_StageList()
		{

		}

		public override void OnEnter()
		{
		}

		public override void OnExit()
		{
			Owner.GetStageListController().gameObject.SetActive( false );
			Owner.GetStageListController().DestroyQuestList();
		}
	}
}
