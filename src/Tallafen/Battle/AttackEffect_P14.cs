/*
 * Plays one on-the-spot hit effect and applies damage to the unit's target, preferring
 * targetObject and falling back to the first battle target. Attack dispatches on the runtime type
 * to the Unit or BattleCrystal overload, and any other target type gets no effect and no damage.
 * Both overloads reuse m_Damages[0], placed at the target, 0.4 down in local Y and turned like the
 * attacker's model.
 */
using UnityEngine;
using System.Linq;
using Tallafen.Common;

namespace Tallafen.Battle{
	public class AttackEffect_P14 : AttackEffectBase<AttackTrigger>, IAttackEffect  {
		public override void Attack(int type){
			var targetUnit = CurrentUnit.targetObject;
			if(targetUnit != null){
				if(targetUnit is Unit){
					Damage ((Unit)targetUnit);
				} else if(targetUnit is BattleCrystal){
					Damage ((BattleCrystal)targetUnit);
				}
				return ;
			}
			
			var targets = CurrentUnit.currentBattleTargets;
			if(targets.Count() > 0){
				targetUnit = targets.First();
				if(targetUnit is Unit){
					Damage ((Unit)targetUnit);
				} else if(targetUnit is BattleCrystal){
					Damage ((BattleCrystal)targetUnit);
				}
				return;
			}
		}

		public void Damage(BattleCrystal targetCrystal){
			m_Damages[0].transform.position = targetCrystal.transform.position;
			m_Damages[0].transform.SetLocalPositionY(-0.4f);
			m_Damages[0].transform.localRotation = CurrentUnit.model.localRotation;
			m_Damages[0].gameObject.SetActive(false);
			m_Damages[0].gameObject.SetActive(true);
			m_Damages[0].Play();

			CurrentUnit.HitDamage(targetCrystal);
		}


		public void Damage(Unit targetUnit){
			// A guarded hit resets the damage and returns before any effect is shown or HitDamage
			// runs.
			if (targetUnit.GuardDamage()) {
				CurrentUnit.ResetDamage (targetUnit);
				return;
			}
			
			// The type matchup is evaluated before HitDamage. A Win result then also plays every
			// particle system under daiDamage and the weakDamage effect.
			var isWin = Unit.TypeMatch.Win == Singleton<UnitTypeHelper>.I.Compare(CurrentUnit, targetUnit);
			
			m_Damages[0].transform.position = targetUnit.transform.position;
			m_Damages[0].transform.SetLocalPositionY(-0.4f);
			m_Damages[0].transform.localRotation = CurrentUnit.model.localRotation;
			// As on the crystal path, the burst object is deactivated then reactivated before Play.
			m_Damages[0].gameObject.SetActive(false);
			m_Damages[0].gameObject.SetActive(true);
			
			m_Damages[0].Play();
			CurrentUnit.HitDamage(targetUnit);
			
			if(isWin){
				targetUnit.daiDamage.GetComponentsInChildren<ParticleSystem>().ToList().ForEach(ps => {ps.Play();});
				targetUnit.weakDamage.Play();
			}
		}
	}
}
