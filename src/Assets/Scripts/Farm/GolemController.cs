/*
 * Places one crop golem under each anchor transform and spreads the anchors by screen aspect. It
 * applies server golem data to the golems and schedules a local notification for the latest time a
 * golem becomes harvestable. Harvests are collected into a batch and sent to the farm controller
 * once no new harvest arrives for QUEUING_SEC, or at once through ForceSendHarvest. Newly obtained
 * golems are revealed one at a time through a queue. Init must run first, because nearly every
 * other method uses m_FarmView or m_CropGolemList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Farm
{
	public class GolemController : MonoBehaviour {
		/// <summary>
		/// These two aspect values bound the horizontal slot correction computed in Init.
		/// </summary>
		private const float ASPECT_IPAD = 0.75f;
		private const float ASPECT_IPHONE5 = 0.5625f;
		
		private FarmView m_FarmView;
		
		[SerializeField]
		private Transform[] m_GolemTransList;
	
		[SerializeField]
		private GameObject m_GolemPrefab;
		
		private CropGolem[] m_CropGolemList;
		
		[SerializeField]
		private GameObject m_NewGolemGetEffectPrefab;
		
		private Common.CountUpEffect m_ManaCountUpEffect;
		
		/// <summary>
		/// Golems harvested since the last send; being a set, a golem harvested twice in one batch
		/// is sent once.
		/// </summary>
		private HashSet<CropGolem> m_HarvestedTable = new HashSet<CropGolem>();
		
		/// <summary>
		/// Time of the latest harvest in the pending batch; equal to DEFAULT_TIME (the DateTime
		/// zero value) when no batch is pending.
		/// </summary>
		private DateTime m_LastHarvestedAt = new DateTime();
		public readonly DateTime DEFAULT_TIME = new DateTime();
		private readonly double QUEUING_SEC = 2.0;

		/// <summary>
		/// Ids the server reported as new and not yet revealed; NORMAL_GOLEM_ID is never added.
		/// </summary>
		private HashSet<int> m_NewGolemIdTable = new HashSet<int>();
		private readonly String[] NEW_GOLEM_VOICE_LIST = new String[] {"HarvestNewGolem1", "HarvestNewGolem2"};
		private readonly int NORMAL_GOLEM_ID = 1;
		
		/// <summary>
		/// Reveal queue: element 0 is the reveal now playing, the rest wait for it to close.
		/// </summary>
		private List<int> m_NewGolemGetEffectList = new List<int>();
		
		private bool m_IsNeedHideAnim;
		
		/// <summary>
		/// Slot accepted by the farm controller as the strength golem; -1 means every slot may be
		/// harvested.
		/// </summary>
		private int m_StrengthGolemPos = -1;
		private bool m_IsNeedCheckStrengthGolem;
		
		public FarmView FarmView {
			get {
				return m_FarmView;
			}
		}
		
		/// <summary>
		/// Example: with m_StrengthGolemPos 3, EnableHarvest(3) is true and EnableHarvest(2) is
		/// false.
		/// </summary>
		public bool EnableHarvest(int pos) {
			if (m_StrengthGolemPos == -1) {return true;}
			if (m_StrengthGolemPos == pos) {return true;}
			return false;
		}
		
		public void SetCheckStrengthGolem(bool isNeedCheck) {
			m_IsNeedCheckStrengthGolem = isNeedCheck;
		}
		
		/// <summary>
		/// Only the first slot the farm controller accepts is stored, and acceptance turns checking
		/// off so later calls return early.
		/// </summary>
		public void NotifyHarvestableStrengthGolem(int pos) {
			if (!m_IsNeedCheckStrengthGolem) {return;}
			if (m_FarmView.FarmController.NotifyHarvestableStrengthGolem(pos)) {
				m_IsNeedCheckStrengthGolem = false;
				m_StrengthGolemPos = pos;
			}
		}
		
		public void Init(FarmView farmView) {
			m_FarmView = farmView;
			
			m_ManaCountUpEffect = m_FarmView.FarmController.UiController.UiHeader.ManaCountUpEffect;
			
			float aspect = m_FarmView.Camera.aspect;
			
			// Example: aspect 0.6 gives 2.13 * 0.6 - 0.2 = 1.078; the formula gives about 1.0 and
			// 1.4 at the two bounds, so the clamps join it smoothly.
			float aspectRatioCorrectionRatio = 1.0f;
			if (aspect < ASPECT_IPHONE5) {
				aspectRatioCorrectionRatio = 1.0f;
			} else if (aspect > ASPECT_IPAD) {
				aspectRatioCorrectionRatio = 1.4f;
			} else {
				aspectRatioCorrectionRatio = 2.13f * aspect - 0.2f;
			}
			
			
			m_CropGolemList = new CropGolem[m_GolemTransList.Length];
			for (var i = 0; i < m_CropGolemList.Length; i++) {
				// Only x is scaled, and before Instantiate, so the golem spawns at the corrected
				// world position.
				m_GolemTransList[i].localPosition = new Vector3(
					m_GolemTransList[i].localPosition.x * aspectRatioCorrectionRatio,
					m_GolemTransList[i].localPosition.y,
					m_GolemTransList[i].localPosition.z
				);
				GameObject golem = Instantiate(m_GolemPrefab, m_GolemTransList[i].position, m_GolemTransList[i].rotation) as GameObject;
				golem.transform.parent = m_GolemTransList[i];
				m_CropGolemList[i] = golem.GetComponent<CropGolem>();
				m_CropGolemList[i].Init(this);
			}
			
			m_IsNeedHideAnim = false;
		}
		
		/// <summary>
		/// pos is 1-based.
		/// </summary>
		public Vector3 GolemPos(int pos) {
			return m_CropGolemList[pos-1].CenterPos();
		}
		
		public void UpdateGolemData(JSONObject golemData, bool withGrowEffect = false) {
			if (golemData.HasField("newGolemIds")) {
				JSONObject newGolemIds = golemData.GetField("newGolemIds");
				foreach(var newGolemId in newGolemIds.list) {
					if (newGolemId.type == JSONObject.Type.NULL) {continue;}
					int id = (int)newGolemId.n;
					if (id == NORMAL_GOLEM_ID) {continue;}
					m_NewGolemIdTable.Add(id);
				}
			}
			
			if (golemData.HasField("userGolemCurrents")) {
				JSONObject golemList = golemData.GetField("userGolemCurrents");
				foreach(var golem in golemList.list) {
					if (golem.type == JSONObject.Type.NULL) {continue;}
					// The "pos" field is 1-based, so pos 1 updates m_CropGolemList[0].
					m_CropGolemList[(int)golem.GetField("pos").n - 1].SetData(golem, withGrowEffect);
				}
			}
				
			if (m_FarmView.FarmController.UiController.IsFarmNotice())
			{
				// The result is never earlier than server now, so when every golem is already
				// harvestable diffSec below is 0.
				DateTime lastDateTime = LastHarvestableDateTime();
				
				if (!m_FarmView.FarmController.UiController.IsFarmNightNotice() && lastDateTime.Hour < 7) {
					//7時前の通知は7時に変更する
					lastDateTime = new DateTime(
						lastDateTime.Year,
						lastDateTime.Month,
						lastDateTime.Day,
						7,
						0,
						0
					);
				}
				
				DateTime now = m_FarmView.FarmController.UiController.ServerNow;
				
				TimeSpan diff = lastDateTime.Subtract(now);
				int diffSec = (int)diff.TotalSeconds;
				
				// Nothing is scheduled when the target time is not in the future.
				if (diffSec <= 0) {return;}
				
				//ローカル通知
				Native.MakeLocalNotification(
					FarmController.LOCAL_NOTIFICATION_ID,
					diffSec,
					Util.Translate("FARM_LOCAL_NOTIFICATION_SUBJECT"),
					Util.Translate("FARM_LOCAL_NOTIFICATION_MESSAGE"),
					"http://game.example/farm"
				);
			}
		}
		
		/// <summary>
		/// Returns the latest HarvestableTime among all golems, or server now if none is later.
		/// </summary>
		public DateTime LastHarvestableDateTime() {
			DateTime lastTime = m_FarmView.FarmController.UiController.ServerNow;
			for (var i = 0; i < m_CropGolemList.Length; i++) {
				if (lastTime < m_CropGolemList[i].HarvestableTime) {
					lastTime = m_CropGolemList[i].HarvestableTime;
				}
			}
			return lastTime;
		}
		
		/// <summary>
		/// A harvest with mana shows the counter only while no batch is pending. Every harvest
		/// joins the batch and restarts the QUEUING_SEC wait, even one with zero mana.
		/// </summary>
		public void OnHarvest(CropGolem golem) {
			if (golem.ManaCount() != 0) {
				if (m_LastHarvestedAt.CompareTo(DEFAULT_TIME) == 0) {
					m_ManaCountUpEffect.Show();
					m_IsNeedHideAnim = true;
				}
				m_ManaCountUpEffect.AddCount(golem.ManaCount());
			}
			m_HarvestedTable.Add(golem);
			m_LastHarvestedAt = m_FarmView.FarmController.UiController.ServerNow;
		}

		/// <summary>
		/// The id is removed even outside the FARM state, so each new golem is offered for a reveal
		/// at most once.
		/// </summary>
		public void CheckNewGolem(int golemId) {
			if (m_NewGolemIdTable.Contains(golemId)) {
				m_NewGolemIdTable.Remove(golemId);
				if (m_FarmView.FarmController.GetCurrentStateNo() == FarmController.FarmState.FARM) {
					//メインのときのみ表示する
					m_NewGolemGetEffectList.Add(golemId);
					// Count 1 means the queue was empty; otherwise OnCompleteNewGolemGet starts
					// this reveal once the current one closes.
					if (m_NewGolemGetEffectList.Count == 1) {
						//effectが流れていない
						StartNewGolemEffect();
					}
				}
			}
		}
		
		/// <summary>
		/// Called by NewGolemGet when its close animation ends; removes the finished id and starts
		/// the next reveal.
		/// </summary>
		public void OnCompleteNewGolemGet(int id) {
			m_NewGolemGetEffectList.Remove(id);
			StartNewGolemEffect();
		}
		
		void StartNewGolemEffect() {
			// When the queue empties, the witch house is unlocked and the strength-golem
			// restriction is lifted.
			if (m_NewGolemGetEffectList.Count == 0) {
		        m_FarmView.WitchHouse.DoUnlock();
				m_StrengthGolemPos = -1;
				return;
			}
			GameObject effect = Instantiate(m_NewGolemGetEffectPrefab) as GameObject;
			effect.transform.parent = this.transform;
			// A local z of -500 places the reveal in front of the farm.
			effect.transform.localPosition = new Vector3(0.0f, 0.0f, -500);
			NewGolemGet newGolemGet = effect.GetComponent<NewGolemGet>();
			
			// Finds the user golem entry whose id matches the head of the queue.
			JSONObject golemArr = Common.ModelManager<Common.UserGolemModelManager, Common.UserGolemModel>.I.Json;
			foreach(var golem in golemArr.list) {
				int golemId = (int)golem.GetField("id").n;
				if (golemId == m_NewGolemGetEffectList[0]) {
					newGolemGet.Init(this, golemId, golem);
					break;
				}
			}
			newGolemGet.StartAnim();
			// The int overload of Random.Range excludes the maximum, so index 0 or 1 is picked.
			App.PlayVoice(NEW_GOLEM_VOICE_LIST[UnityEngine.Random.Range(0, NEW_GOLEM_VOICE_LIST.Length)], 1.0f, false);
		}
		
		public bool IsHarvesting() {
			if (m_HarvestedTable.Count > 0) {return true;}
			return false;
		}
		
		
		/// <summary>
		/// Example: harvests at 10.0 s and 11.5 s are sent on the first frame after 13.5 s.
		/// </summary>
		void Update() {
			if (m_LastHarvestedAt.CompareTo(DEFAULT_TIME) == 0) {return;}
			
			DateTime now = m_FarmView.FarmController.UiController.ServerNow;
			TimeSpan diff = now - m_LastHarvestedAt;
			
			if (QUEUING_SEC < diff.TotalSeconds) {
				SendHarvest();
			}
		}
		
		/// <summary>
		/// Every golem is force-harvested, then the new data is applied 3 seconds later.
		/// </summary>
		public void ChangeSoil(JSONObject data) {
			for (var i = 0; i < m_CropGolemList.Length; i++) {
				m_CropGolemList[i].ForceHarvest();
			}
			Util.SetTimeout(()=>{UpdateGolemData(data, false);}, 3.0f);
		}
		
		/// <summary>
		/// Sends the pending batch without waiting; does nothing if none is pending.
		/// </summary>
		public void ForceSendHarvest() {
			if (m_LastHarvestedAt.CompareTo(DEFAULT_TIME) == 0) {return;}
			SendHarvest();
		}
		
		void SendHarvest() {
			m_FarmView.FarmController.SendHarvestedGolem(m_HarvestedTable);
			m_HarvestedTable.Clear();
			// Resetting to the sentinel stops Update from sending and lets the next harvest show
			// the counter again.
			m_LastHarvestedAt = DEFAULT_TIME;
			m_ManaCountUpEffect.Hide(m_IsNeedHideAnim);
			m_IsNeedHideAnim = false;
		}
		
		/// <summary>
		/// The counter belongs to the shared UI header, so it is hidden without animation when this
		/// object goes away.
		/// </summary>
		void OnDestroy() {
			if (m_ManaCountUpEffect != null) {
				m_ManaCountUpEffect.Hide(false);
			}
		}
		
		/// <summary>
		/// Also true when there are no golems.
		/// </summary>
		public bool IsHarvestableAllGolem() {
			foreach (var crop in m_CropGolemList) {
				if (!crop.IsHarvestable) {return false;}
			}
			return true;
		}
    }
}
