/*
 * Starts the battle-start camera move on OnStart and stops it on OnEnd, without the base
 * activation or hiding.
 */
using UnityEngine;

namespace Tallafen.Battle
{
public class WholeEffectCameraObject : WholeEffectObject
{
	#region MonoBehaviour

	#endregion

	#region Method

	public override void OnInit()
	{
	}

	public override void OnStart()
	{
		Singleton<BattleController>.I.BattleStartCameraMove();
	}

	public override void OnEnd()
	{
		Singleton<BattleController>.I.BattleStartCameraStop();
	}

	#endregion
}

}
