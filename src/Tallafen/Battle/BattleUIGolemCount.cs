/*
 * Tracks the player's golem stock during battle: the number held, the maximum and how many have
 * been spent, shown as a number and a meter bar. Spending and refunds move units between the held
 * and used counts, and write the used total into the own side's battle stats.
 * DescCountAnimByUnitAppear spends five golems one at a time on a coroutine, flies a sprite toward
 * the given position for each, and then calls the completion callback.
 */
namespace Tallafen.Battle
{
	using UnityEngine;
	using Tallafen.Common;
	using System.Collections;
	using System.Collections.Generic;
	
	public class BattleUIGolemCount : BattleUI
	{
		private int m_golemCount; // 現在の保持数
		private int m_golemMaxCount; // 最大数
		private int m_useGolemCount; // 使った数

		[SerializeField]
		private exSpriteFont m_golemCountFont;
		[SerializeField]
		private GameObject m_ApGolemEffect;
		[SerializeField]
		private List<SpriteRenderer> m_ApGolems;
		[SerializeField]
		private exSpriteBorder m_Meter;
		
		/// <summary>
		/// Meter width at full stock.
		/// </summary>
		readonly float METER_MAX_VALUE = 130f;

		/// <summary>
		/// Landing offsets for the five spent golems: four corners at ±10 plus the centre, so they
		/// spread around the target.
		/// </summary>
		private List<Vector3> m_ApGolemCompletionPos = new List<Vector3>()
		{
			new Vector3(10f,10f,0f),
			new Vector3(10f,-10f,0f),
			new Vector3(-10f,10f,0f),
			new Vector3(-10f,-10f,0f),
			Vector3.zero
		};

		public int golemCount
		{
			get { return m_golemCount; }
		}

		public int golemMaxCount
		{
			get { return m_golemMaxCount; }
		}

		public int useGolemCount
		{
			get { return m_useGolemCount; }
		}
		
		/// <summary>
		/// 初期化.
		/// 所持数・最大値
		/// </summary>
		public void Init(int golemCount, int golemMax)
		{
			// Sets the held and maximum counts but leaves the used count as it was; all flying
			// sprites start hidden.
			m_golemCount = golemCount;
			m_golemMaxCount = golemMax;
			m_golemCountFont.text = System.Convert.ToString(golemCount);
			_SetGolemMeter(golemCount);

			m_ApGolemEffect.SetActive(false);
			foreach (var ap in m_ApGolems)
				ap.gameObject.SetActive(false);
		}
		
		public void SetGolemCount(int value)
		{
			// Zero or negative values are ignored and leave the previous count. The used count and
			// stats are not touched.
			if(value <= 0) return;
				
			m_golemCount = value;
			m_golemCountFont.text = System.Convert.ToString(m_golemCount);
			_SetGolemMeter(m_golemCount);
		}
		
		public void AddGolemCount(int value)
		{
			if (value <= 0) return;

			// A refund lowers the used count by the same amount: used 5 plus a refund of 2 leaves
			// used at 3, and 3 is written to the stats.
			m_golemCount += value;
			m_useGolemCount -= value;
			m_golemCountFont.text = System.Convert.ToString(m_golemCount);
			_SetGolemMeter(m_golemCount);

			var stats = battleController.battleStats.GetBattleSideStats(battleController.battleData.ownSide);
			stats.golemCount = m_useGolemCount;
		}

		public void DescGolemCount(int value)
		{
			if (value <= 0) return;

			m_golemCount -= value;
			m_useGolemCount += value;
			m_golemCountFont.text = System.Convert.ToString(m_golemCount);
			_SetGolemMeter(m_golemCount);

			var stats = battleController.battleStats.GetBattleSideStats(battleController.battleData.ownSide);
			stats.golemCount = m_useGolemCount;
		}

		/// <summary>
		/// ゴーレム消費演出
		/// </summary>
		public void DescCountAnimByUnitAppear(Vector3 pos, System.Action onstart, System.Action oncomplete)
		{
			// Always spends 5 at 0.08 s steps, so m_ApGolems must hold at least five sprites to
			// match the five offsets.
			StartCoroutine(CountDown(5, 0.08f, pos, onstart, oncomplete));
		}

		private IEnumerator CountDown(int value, float interval, Vector3 pos, System.Action onstart, System.Action oncomplete)
		{
			m_ApGolemEffect.SetActive(true);

			if (onstart != null)
				onstart();

			for (var i = 0; i < value; i++)
			{
				yield return new WaitForSeconds(interval);

				// 減らすアニメーション
				m_golemCount--;
				// Each step moves one golem from held to used, but stats receive the used total
				// only once, after the loop.
				m_useGolemCount++;
				m_golemCountFont.text = System.Convert.ToString(m_golemCount);
				_SetGolemMeter(m_golemCount);

				// 対象箇所からゴーレムが出現するアニメーション
				MoveGolem(m_ApGolems[i], pos + m_ApGolemCompletionPos[i]);
			}

			var stats = battleController.battleStats.GetBattleSideStats(battleController.battleData.ownSide);
			stats.golemCount = m_useGolemCount;

			m_ApGolemEffect.SetActive(false);
			
			if (oncomplete != null)
				oncomplete();
		}
		
		/// <summary>
		/// Over 0.5 s the sprite moves linearly toward the target while fading and shrinking to
		/// nothing, with Z forced to -60. At the halfway point it is midway, at alpha 0.5 and half
		/// scale. On completion it is hidden and its position and scale are restored so it can be
		/// reused.
		/// </summary>
		private void MoveGolem(SpriteRenderer golemSprite, Vector3 targetPos)
		{
			golemSprite.gameObject.SetActive(true);

			Vector3 startScale = golemSprite.transform.localScale;
			Vector3 startPos = golemSprite.transform.position;
			Vector3 diff = targetPos - startPos;

			iTween.ValueTo(golemSprite.gameObject, iTween.Hash(
				"from", 0f, "to", 1f, "time", 0.5f, "easetype", iTween.EaseType.linear,
				"onstart", (System.Action)(() => { }),
				"onupdate", (System.Action<float>)((float val) =>
				{
					golemSprite.transform.position = startPos + (diff * val);
					golemSprite.transform.SetPositionZ(-60);
					golemSprite.color = new Color(1f, 1f, 1f, 1f - val);
					golemSprite.transform.localScale = startScale * (1f - val);
				}),
				"oncomplete", (System.Action)(() =>
				{
					golemSprite.gameObject.SetActive(false);
					golemSprite.transform.position = startPos;
					golemSprite.transform.localScale = startScale;
				})
			));
		}
		
		private void _SetGolemMeter(int golemCount)
		{
			// Width is proportional to held over max and is not clamped: 3 of 10 gives 39, and 12
			// of 10 gives 156.
			m_Meter.width = (float)golemCount / (float)m_golemMaxCount * METER_MAX_VALUE;
		}
	}
}
