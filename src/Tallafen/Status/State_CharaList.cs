/*
 * Status state whose enter and exit hooks do nothing.
 */
using UnityEngine;

namespace Tallafen.Status
{
	public class State_CharaList : State<StatusController>
	{
		public override void OnEnter()
		{
		}
		
		public override void OnExit()
		{
		}
	}
}
