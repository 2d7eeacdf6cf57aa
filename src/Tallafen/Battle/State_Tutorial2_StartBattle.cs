/*
 * Starts the opening effect toward InBattle on entry, then polls each Update until the controller
 * reaches InBattle and moves to the Battle state.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// チュートリアル2 戦闘開始. 開始演出を流し, 戦闘が始まったら Battle へ進む.
	/// </summary>
	public class State_Tutorial2_StartBattle : State<Tutorial2>
	{
		public override void OnEnter()
		{
			Owner.BattleController.StartEffect(BattleController.State.InBattle);
		}

		public void Update()
		{
			if (Owner.BattleController.state == BattleController.State.InBattle)
			{
				Owner.ChangeState(Tutorial2.TutorialState.Battle);
			}
		}
	}
}
