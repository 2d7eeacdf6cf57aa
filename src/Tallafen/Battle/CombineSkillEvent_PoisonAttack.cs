/*
 * Poisons targets as a chance-based hit effect. OnEnter reads the chance, damage, duration and
 * interval from parameters 0 to 3 and loads a hit effect object. CheckDamage decides for each
 * target whether to poison. DoDamage hands a bad-status request to the battle controller and plays
 * the effect, and OnExit destroys the loaded effect.
 */
using UnityEngine;
using System;

namespace Tallafen.Battle
{
	/// <summary>
	/// Combine skill event_ poison attack.
	/// クリスタルスペック未参照
	/// </summary>
	public class CombineSkillEvent_PoisonAttack : CombineSkillEvent
	{
		UnitStatus.Item m_statusItem;
		float m_damage;						//최대 체력의 %
		float m_duration;
		float m_interval;
		GameObject m_hitEffect;

		public override void OnEnter()
		{
			m_Param = m_TargetUnit.combineSkillData.CombineNumParamaters[0].GetValue(m_TargetUnit.combineUnitNum);		//확률
			m_damage = m_TargetUnit.combineSkillData.CombineNumParamaters[1].GetValue(m_TargetUnit.combineUnitNum);		//최대체력의 %
			m_duration = m_TargetUnit.combineSkillData.CombineNumParamaters[2].GetValue(m_TargetUnit.combineUnitNum);	//지속시간
			m_interval = m_TargetUnit.combineSkillData.CombineNumParamaters[3].GetValue(m_TargetUnit.combineUnitNum);	//간격

			int id = m_TargetUnit.combineSkillData.CombineSkillId;
			CombineSkill.CombineSkillType type = m_TargetUnit.combineSkillData.CombineSkillType;
			// The item records m_damage as a Poison DOWN status and is sent with each bad-status
			// request in DoDamage.
			m_statusItem = new UnitStatus.Item(UnitStatus.ActionType.COMBINE_SKILL, UnitStatus.StatusType.Poison, UnitStatus.EffectType.DOWN, m_damage, id, type, CombineSkill.EffectType.NONE);

			// 데미지 이팩트
			// 「Effect/SpecialEffect/miwaku_fx」
			Util.GetResourceGameObject(ref m_hitEffect, "Effect/SpecialEffect/miwaku_fx", true);
			if (m_hitEffect != null)
			{
				m_hitEffect.SetActive(false);
			}
		}

		// 현재 독상태가 아닌경우에 행하기 위해서 override
		public override bool CheckDamage(Unit target)
		{
			// 현재 표적의 대상이 독상태인 경우
			if (target.ContainsStatus(UnitStatus.StatusType.Poison))
			{
				return false;
			}

			// 확률
			int helpers = UnityEngine.Random.Range(0, 10000);
			if (Mathf.FloorToInt(m_Param * 10000f) <= helpers)
			{
				return false;
			}

			return true;
		}

		public override void DoDamage(Unit target)
		{
			// 배드 스테이터스에 넘기는 간격
			int period = Mathf.FloorToInt(m_interval / 0.2f);

			if (period <= 0f)
			{
				period = 1;
			}

			UnitStatus.BadStatusParam param = new UnitStatus.BadStatusParam();
			param.type = UnitStatus.BadStatusType.Poison;
			param.value = m_damage;
			param.attackUnit = m_TargetUnit;
			param.targetUnit = target;
			param.duration = m_duration;
			param.callPeriod = period;
			param.item = m_statusItem;

			// 상태 이상 개시
			BattleController bc = Singleton<BattleController>.I;
			bc.StartBadStatus(param);

			// 이펙트 재생
			PlayHitEffect(target);
		}

		public override void OnExit()
		{
			Util.DestroyResourceGameObject(m_hitEffect);
		}

		public void PlayHitEffect(Unit target)
		{
			if (m_hitEffect == null)
			{
				return;
			}

			// Playing particles are stopped and cleared before Play, so a reused effect restarts
			// from the beginning on each new hit.
			m_hitEffect.SetActive(true);
			// 위치는 대상의 effect 위치를 사용
			m_hitEffect.transform.localPosition = target.effect.position;
			// 스케일은 attackEffect가 아닌 대상의 effect 에서 사용
			m_hitEffect.transform.localScale = target.effect.localScale;


			ParticleSystem[] particles = m_hitEffect.transform.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem particle in particles)
			{
				if (particle.isPlaying)
				{
					particle.Stop();
					particle.Clear();
				}
			}

			foreach (ParticleSystem particle in particles)
			{
				particle.Play();
			}
		}
	}
}
