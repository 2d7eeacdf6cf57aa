/*
 * Skill effect set up as Combine group skill 18, with both values assigned before base.Init runs.
 * ShowDamage plays the next damage effect in rotation at the hit point. Its "BOOM!" child is shown
 * when the random 0–99 roll is below 20 (a one-in-five chance) and hidden otherwise.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Battle{
	public class AttackEffect_S2018 : AttackEffectSkillBase<AttackTrigger>, IAttackEffect  {
		private const int AttackNum = 2;
		
		public override void Init(IUnit u)
		{
			m_group = BattleSkill.Group.Combine;
			m_skillId = 18;
			base.Init(u);
		}

		protected override void ShowDamage(Vector3 targetPos)
		{
			var damageIndex = m_CurrentDamageIndex;
			m_CurrentDamage = m_Damages[damageIndex];
			m_CurrentDamageIndex++;
			if(GetDamageNum() <= m_CurrentDamageIndex){
				m_CurrentDamageIndex = 0;
			}
			m_CurrentDamage.transform.position = targetPos;
			m_CurrentDamage.Play();
			
			var ratio = UnityEngine.Random.Range(0, 100);
			m_CurrentDamage.transform.FindChild("BOOM!").gameObject.SetActive(ratio < 20);
		}

		protected override int GetAttackNum ()
		{
			return AttackNum;
		}
	}
}
