/*
 * Skill effect set up as Combine group skill 16; both values are assigned before base.Init runs.
 * ShowDamage cycles through m_Damages and plays the next one at the hit point. Its "BOOM!" child
 * is shown on 20 of the 100 values Random.Range(0, 100) can return, and hidden otherwise.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Battle{
	public class AttackEffect_S2016 : AttackEffectSkillBase<AttackTrigger>, IAttackEffect  {
		private const int AttackNum = 2;
		
		public override void Init(IUnit u)
		{
			m_group = BattleSkill.Group.Combine;
			m_skillId = 16;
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
