/*
 * Fires one of two alternating projectile attacks from the unit's mouth. Attack rotates an index
 * over m_Attacks (0, 1, 0, ...) and advances it even when no target exists. It then aims at
 * targetObject, or else at the first battle target, and starts the chosen attack with a start
 * point and an aim point.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Battle{
	public class AttackEffect_P13 : AttackEffectBase<AttackTrigger>, IAttackEffect  {
		private const int AttackNum = 2;
		public override void Attack(int type){
			var attackIndex = m_CurrentAtkIndex;
			var atk = m_Attacks[attackIndex];
			m_CurrentAtkIndex++;
			if(GetAttackNum() <= m_CurrentAtkIndex){
				m_CurrentAtkIndex = 0;
			}

			var targetUnit = CurrentUnit.targetObject;
			if(targetUnit != null){
				var currentPos = transform.FindChild("Root/Spine/Head/Neck/Face/Mouth");
				Vector2 targetDif = targetUnit.pos - CurrentUnit.GetPos();
				Vector2 norm = targetDif.normalized;
				// The aim point is 0.5 past the target along the attacker-to-target line. For
				// example, attacker (0,0) and target (3,4) give (3.3,4.4), which is sent as world
				// (3.3, 0.7, 4.4) with the 2D y used as z.
				Vector2 targetPos = targetUnit.pos + norm * 0.5f;
				atk.id = targetUnit.id;
				atk.OnStart(new System.Collections.Generic.Dictionary<string, object>(){
						{"currentPos",currentPos.position},
						{"targetPos",new Vector3(targetPos.x,0.7f,targetPos.y)},
				});
				return ;
			}
			
			var targets = CurrentUnit.currentBattleTargets;
			// This is the fallback when no explicit target is set; with an empty list, no attack
			// starts.
			if(targets.Count() > 0){
				targetUnit = targets.First();
				var currentPos = transform.FindChild("Root/Spine/Head/Neck/Face/Mouth");
				Vector2 targetDif = targetUnit.pos - CurrentUnit.GetPos();
				Vector2 norm = targetDif.normalized;
				Vector2 targetPos = targetUnit.pos + norm * 0.5f;
				atk.id = targetUnit.id;
				atk.OnStart(new System.Collections.Generic.Dictionary<string, object>(){
						{"currentPos",currentPos.position},
						{"targetPos",new Vector3(targetPos.x,0.7f,targetPos.y)},
				});

			}
		}

		protected override int GetAttackNum ()
		{
			return AttackNum;
		}
	}
}
