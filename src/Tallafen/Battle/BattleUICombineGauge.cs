/*
 * Runs a battle party gauge from 1 up to 5, lighting one point sprite per whole level and sizing a
 * bar sprite by the fractional part. Additions are queued by AddGaugeQueue and drained one at a
 * time from Update through AddGauge, which animates with iTween and sets isPause while running;
 * its completion callback pulls the next queued value. An addition that crosses a whole level is
 * split into a tween up to that level plus a recursive call for the remainder. m_gaugeFinal tracks
 * the end value including queued additions, so SkipAnimation can jump straight there. Each method
 * that changes the gauge also writes it to the own side's battle stats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ex2D;
namespace Tallafen.Battle
{
	public class BattleUICombineGauge : BattleUI
	{
		//最大5
		public float m_gauge = 0;

		/// <summary>
		/// Value the gauge ends at once the running tween and all queued additions finish, capped
		/// at 5.
		/// </summary>
		public float m_gaugeFinal = 0;

		//ゲージが満たされる際のWidth
		private float m_CombineGaugeCurrentWidth;

		[UnityEngine.SerializeField]
		private exSpriteBorder m_Value;

		//five points
		[UnityEngine.SerializeField]
		private List<SpriteRenderer> m_Points;

		/// <summary>
		/// Full bar width, read from m_Value in Init; the drawn width is this times (1 − fraction).
		/// </summary>
		private float m_CombineGaugeWidth;

		//各水晶によって加算されるゲージ量(1個目、2個目、。。。)
		private float m_CurrentGaugeInc;

		//パーティゲージ最大加算する際の速度
		public float GaugeRate = 1;

		public System.Action<int> OnUpGauge;

		public System.Action<int> OnDownGauge;

		[SerializeField]
		private Transform m_GaugeEffect;

		/// <summary>
		/// Pending additions, drained front to back by ExecuteAddGauge and summed into m_gaugeFinal
		/// whenever AddGauge starts or adjusts a tween.
		/// </summary>
		private Queue<float> m_AddGaugeQueue = new Queue<float>();

		/// <summary>
		/// Last amount given to DecrementGauge; a running AddGauge tween subtracts it from its
		/// start when it sees the gauge fall below where it last set it.
		/// </summary>
		private float m_DecrementValue;

		/// <summary>
		/// True while an AddGauge tween runs; it blocks UpGauge and queue draining, and makes
		/// AddGaugeQueue raise m_gaugeFinal at once.
		/// </summary>
		private bool isPause = false;

		/// <summary>
		/// 0〜５
		/// </summary>
		public float Gauge
		{
			get
			{
				return m_gauge;
			}
			// Keeps the own side's battle stats in step but redraws neither the bar nor the
			// points.
			set
			{
				m_gauge = value;
				var value2 = battleController.battleStats.GetBattleSideStats(battleController.battleData.ownSide);
				value2.combineGauge = m_gauge;
			}
		}

		public float GaugeFinal
		{
			get
			{
				return m_gaugeFinal;
			}
		}

		public Transform GaugeEffect
		{
			get
			{
				return m_GaugeEffect;
			}
		}

		/// <summary>
		/// Must run first, since m_CombineGaugeWidth is read from the sprite here; the gauge starts
		/// at 1 with every point hidden.
		/// </summary>
		public void Init()
		{
			m_CombineGaugeWidth = m_Value.width;
			m_gauge = 1;
			int level = Mathf.FloorToInt(m_gauge);
			float fraction = m_gauge - (float)level;
			m_CombineGaugeCurrentWidth = fraction * m_CombineGaugeWidth;
			UpdateCombineGaugeValueHeight();
			m_Points.ForEach(delegate(SpriteRenderer obj)
			{
				obj.gameObject.SetActive(false);
			});
			m_GaugeEffect.gameObject.SetActive(false);
		}

		public void AddGaugeQueue(float value)
		{
			m_AddGaugeQueue.Enqueue(value);
			// When idle, m_gaugeFinal is left alone; AddGauge folds the queued values in when the
			// next tween starts.
			if (isPause)
			{
				m_gaugeFinal = Mathf.Min(m_gaugeFinal + value, 5f);
			}
		}

		/// <summary>
		/// Gauge増加関数
		/// </summary>
		/// <param name='value'>
		/// Value.
		/// </param>
		/// <param name='callback'>
		/// 完成報告
		/// </param>
		public void AddGauge(float value, System.Action callback)
		{
			// At 5 the callback is not called and isPause stays false, so Update dequeues the next
			// value on the following frame.
			if (m_gauge >= 5)
			{
				return;
			}

			isPause = true;

			float addValue = value;
			float beforeGauge = m_gauge;
			int beforeGaugeInt = Mathf.FloorToInt(beforeGauge);
			float afterGauge = m_gauge + value;
			int afterGaugeInt = Mathf.FloorToInt(afterGauge);
			var stats = battleController.battleStats.GetBattleSideStats(battleController.battleData.ownSide);
			stats.combineGauge = afterGauge;
			m_gaugeFinal = afterGauge;

			//hot fix for crystal effect at the final occasion after every crystal removed
			if (m_AddGaugeQueue.Count > 0)
			{
				foreach (var v in m_AddGaugeQueue)
				{
					m_gaugeFinal += v;
				}
			}

			if (m_gaugeFinal >= 5f)
			{
				m_gaugeFinal = 5;
			}
			
			float lastVal = 0f;
			// The tween stops at the next whole level if the addition crosses one, e.g. from 1.7
			// adding 0.6 tweens 0.3 to reach 2.0; otherwise it covers the whole value.
			iTween.ValueTo (gameObject, iTween.Hash ("from", 0f, "to", (beforeGaugeInt != afterGaugeInt) ? (beforeGaugeInt + 1 - beforeGauge) : value, "time", 0.5f, "easetype", iTween.EaseType.linear, "onstart", new System.Action(delegate {
			}), "onupdate", new System.Action<float>(delegate(float val) {
				// The gauge being below the last value set here means DecrementGauge ran
				// mid-tween, so the start and target shift down by that decrement.
				if (m_gauge < beforeGauge + lastVal) {
					beforeGauge -= m_DecrementValue;
					beforeGaugeInt = Mathf.FloorToInt(beforeGauge);
					afterGauge = beforeGauge + addValue;
					afterGaugeInt = Mathf.FloorToInt(afterGauge);
					stats.combineGauge = afterGauge;
					m_gaugeFinal = afterGauge;
					
					//hot fix for crystal effect at the final occasion after every crystal removed
					if(m_AddGaugeQueue.Count > 0){
						foreach(var v in m_AddGaugeQueue){
							m_gaugeFinal += v;
						}
					}
					
					if(m_gaugeFinal >= 5f){
						m_gaugeFinal = 5;
					}
				}

				m_gauge = beforeGauge + val;
				lastVal = val;
				int level = Mathf.FloorToInt(m_gauge);
				float fraction = m_gauge - (float)level;
				// The bar narrows as the fraction grows, e.g. gauge 2.25 gives 75% of full width.
				m_Value.width = m_CombineGaugeWidth * (1f - fraction);
			}), "oncomplete", new System.Action(delegate {
				isPause = false;
				// On a level crossing, the new level's point lights and the remainder recurses
				// with the same callback, e.g. 2.3 − 2 = 0.3 in the example above.
				if (beforeGaugeInt != afterGaugeInt){
					int gaugeLevel = Mathf.FloorToInt(m_gauge);
					m_Points[gaugeLevel - 1].gameObject.SetActive(true);
					if (OnUpGauge != null) {
						if(gaugeLevel != 5){
							App.PlaySound("BATTLE_COMBINE_GAUGE_UP", 1f, false);
						}
						else{
							App.PlaySound("BATTLE_COMBINE_GAUGE_UP_MAX", 1f, false);
						}
						OnUpGauge(gaugeLevel);
					}
					AddGauge(afterGauge - (float)gaugeLevel, callback);
				} else if (callback != null) {
					callback();
				}
			})));
		}

		public void GaugeMaxWithoutAnim ()
		{
			Gauge = 5;
			m_gaugeFinal = 5;
			//ゲージの色を付ける（灰色から黄色へ変更）
			var points = transform.FindChild ("Frame/Points").gameObject;
			foreach(Transform item in points.transform)
				item.gameObject.SetActive (true);
			m_Value.width = 0;
		}

		public void DecrementGauge(float value)
		{
			// The gauge floors at 1, and each point at or above the new level is hidden.
			m_DecrementValue = value;
			m_gauge -= value;
			if(m_gauge < 1f){
				m_gauge = 1f;
			}
			var stats = battleController.battleStats.GetBattleSideStats(battleController.battleData.ownSide);
			stats.combineGauge = m_gauge;
			m_gaugeFinal = m_gauge;
			int level = Mathf.FloorToInt(m_gauge);
			for (int i = 0; i < m_Points.Count(); i++)
			{
				m_Points[i].gameObject.SetActive(i < level);
			}
			if (OnDownGauge != null)
			{
				OnDownGauge(level);
			}
		}

		/// <summary>
		/// ゲージ増加関数
		/// </summary>
		public void UpGauge()
		{
			if (isPause) {
				return;
			}
			int level = Mathf.FloorToInt(m_gauge);
			if (level >= 5) {
				return;
			}
			
			// The increment is looked up in the speed map by the count of crystals whose side
			// includes Own_And_Partner.
			var valueRowCrystals = battleController.crystals.Where(c => c.battleSide.Contains (BattleSide.Own_And_Partner));
			m_CurrentGaugeInc = 0 * GaugeRate * Const.BattleCombineSpeedMap[valueRowCrystals.Count()];
			m_gauge += (float)m_CurrentGaugeInc;
			var stats = battleController.battleStats.GetBattleSideStats (battleController.battleData.ownSide);
			stats.combineGauge = m_gauge;
			m_gaugeFinal = m_gauge;
			int gaugeLevel = Mathf.FloorToInt(m_gauge);
			if(level != gaugeLevel){
				m_Points[gaugeLevel - 1].gameObject.SetActive(true);

				if (OnUpGauge != null) {
					App.PlaySound("BATTLE_COMBINE_GAUGE_UP", 1f, false);
					OnUpGauge(gaugeLevel);
				}
			}
			
			// Only m_CombineGaugeCurrentWidth changes here; m_Value.width is left as it was.
			float fraction = (float)(m_gauge - gaugeLevel);
			m_CombineGaugeCurrentWidth = fraction * m_CombineGaugeWidth;
		}

		public void UpdateCombineGaugeValueHeight()
		{
		}

		void Update(){
			ExecuteAddGauge ();
		}

		private void ExecuteAddGauge(){
			if (m_AddGaugeQueue.Count == 0 || isPause) {
				return;
			}
			// The callback re-enters to start the next queued value as soon as this one finishes,
			// without waiting a frame.
			AddGauge (m_AddGaugeQueue.Dequeue (), () => {
				ExecuteAddGauge ();
			});
		}

		public void SetGaugeUIWithoutAnim(float gauge){
			Gauge = gauge;
			int level = Mathf.FloorToInt(m_gauge);
			for(int i = 0;i < m_Points.Count();i++){
				bool active = i < level ? true : false;
				m_Points[i].gameObject.SetActive(active);
			}
			// Uses the same width formula as the tween, so a jump matches where the animation
			// would end.
			m_Value.width = m_CombineGaugeWidth * (1f - (m_gauge - level));
		}
		
		/// <summary>
		/// Stops the tween, drops the queue and jumps to m_gaugeFinal, which already counts the
		/// queued values; sound and OnUpGauge fire even when no level was gained.
		/// </summary>
		public void SkipAnimation(){
			if (isPause) {
				iTween.Stop(gameObject);
				isPause = false;
			}
			m_AddGaugeQueue.Clear ();
			SetGaugeUIWithoutAnim (m_gaugeFinal);
			if (OnUpGauge != null) {
				App.PlaySound(m_gaugeFinal != 5f ? "BATTLE_COMBINE_GAUGE_UP" : "BATTLE_COMBINE_GAUGE_UP_MAX", 1f, false);
				OnUpGauge(Mathf.FloorToInt(m_gaugeFinal));
			}
		}
	}
}
