/*
 * Runs the unit tutorial as a state machine over three tutorial states: party setup, level-up and
 * combining. Start takes the tutorial id from the tutorial manager, or keeps the serialized
 * m_TutorialId when that id is 0 or less. It then registers one state class per tutorial and
 * enters that state. ChangeToLevelUpTutorial and ChangeToCompoTutorial store the next id in the
 * tutorial manager before switching, so the manager and the state machine agree. GetEpisodes
 * fetches episodes one at a time into a cache shared by all three lists, then loads their asset
 * bundles before handing the cache to the caller. The tap and hold effects are created from
 * prefabs on first use, moved under whatever target they mark, and destroyed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Tallafen.Common;
using Tallafen.Episode;

namespace Tallafen.Units
{
	/// <summary>
	/// ユニットのチュートリアルコントローラ（パーティ編成 → 強化 → 合成）
	/// </summary>
	public class UnitTutorialController : MonoBehaviour
	{
		#region variables
		//  Tapエフェクト.
		[SerializeField] private GameObject m_TapEffectMarkPrefab;       // 指マーク付きタップエフェクト
		[SerializeField] private GameObject m_TapEffectNoMarkPrefab;     // 指マーク無しタップエフェクト
		[SerializeField] private GameObject m_HoldingEffectNoMarkPrefab; // 長押しエフェクト
		/// <summary>
		/// Each instance is null until the first Show call for its kind, which creates it from the
		/// matching prefab; later Show calls reuse and reparent the same object.
		/// </summary>
		private GameObject m_TapEffectMark;
		private GameObject m_TapEffectNoMark;
		private GameObject m_HoldingEffectNoMark;

		//  エピソードコントローラ.
		[SerializeField]
		private GameObject m_EpisodeControllerPrefab;
		/// <summary>
		/// Set only by CreateEpisodeController; every call to it instantiates a new prefab copy and
		/// overwrites this reference.
		/// </summary>
		private EpisodeController m_EpisodeController;

		//  進行中のチュートリアルの種類.
		[SerializeField]
		public State m_TutorialId = State.UnitTutorial1;

		/// <summary>
		/// May be assigned through the property before Start runs; otherwise Start searches the
		/// scene for one.
		/// </summary>
		private UnitController m_UnitController;

		// 取得済みのエピソード（エピソード番号 → 情報）
		private Dictionary<int, EpisodeInfo> m_EpisodeInfos = new Dictionary<int, EpisodeInfo>();

		//  ステートマネージャ.
		protected StateManager<State, UnitTutorialController> m_stateManager = new StateManager<State, UnitTutorialController>();
		#endregion

		//  状態. 値はチュートリアルID
		public enum State
		{
			/// <summary>
			/// Loading has the value 0, and Start registers no state for it; a stored id of 0 never
			/// selects it, because Start casts only ids above 0.
			/// </summary>
			Loading,
			UnitTutorial1 = 501,	// パーティ編成
			UnitTutorial2 = 502,	// 強化
			UnitTutorial3 = 503,	// 合成
		};

		private static readonly int SECTION_ID = 99997;

		public UnitController UnitController
		{
			get { return m_UnitController; }
			set { m_UnitController = value; }
		}

		public EpisodeController EpisodeController
		{
			get { return m_EpisodeController; }
		}

		public void ChangeState(State state)
		{
			m_stateManager.Change(state);
		}

		public State GetCurrentStateNo()
		{
			return m_stateManager.CurrentStateNo;
		}

		public void Start()
		{
			if (m_UnitController == null)
			{
				// FindObjectOfType gives the first active UnitController in the scene, or null
				// when there is none.
				m_UnitController = FindObjectOfType<UnitController>();
			}

			int tutorialId = UiController.GetInstance().NativeSceneManager.TutorialManager.CurrentTutorialId;
			// For example, a stored id of 502 becomes State.UnitTutorial2, so the tutorial starts
			// at the level-up step; an id of 0 or less keeps the serialized value.
			if (tutorialId > 0)
			{
				m_TutorialId = (State)tutorialId;
			}

			// All states are registered before the ChangeState call below, which needs the state
			// already added.
			m_stateManager.AddState(State.UnitTutorial1, typeof(State_Tutorial_Party), this);
			m_stateManager.AddState(State.UnitTutorial2, typeof(State_Tutorial_LevelUp), this);
			m_stateManager.AddState(State.UnitTutorial3, typeof(State_Tutorial_Compo), this);
			ChangeState(m_TutorialId);
		}

		private void OnDestroy()
		{
			Destroy(m_TapEffectMark);
			Destroy(m_TapEffectNoMark);
			Destroy(m_HoldingEffectNoMark);
		}

		#region public functions
		/// <summary>
		/// パーティ編成の次は強化のチュートリアル
		/// </summary>
		public void ChangeToLevelUpTutorial()
		{
			// The id is written before the state changes, so a later Start that reads
			// CurrentTutorialId resumes at this tutorial.
			UiController.GetInstance().NativeSceneManager.TutorialManager.CurrentTutorialId = (int)State.UnitTutorial2;
			ChangeState(State.UnitTutorial2);
		}

		/// <summary>
		/// 強化の次は合成のチュートリアル
		/// </summary>
		public void ChangeToCompoTutorial()
		{
			UiController.GetInstance().NativeSceneManager.TutorialManager.CurrentTutorialId = (int)State.UnitTutorial3;
			ChangeState(State.UnitTutorial3);
		}

		/// <summary>
		/// EpisodeControllerのインスタンスを作る
		/// </summary>
		public EpisodeController CreateEpisodeController()
		{
			// If the prefab has no EpisodeController component, GetComponent returns null and that
			// null is stored and returned.
			GameObject go = (GameObject)Instantiate(m_EpisodeControllerPrefab);
			m_EpisodeController = go.GetComponent<EpisodeController>();
			return m_EpisodeController;
		}

		public void GetTutorialPartyEpisodes(Action<Dictionary<int, EpisodeInfo>> callback)
		{
			GetEpisodes(State_Tutorial_Party.GetTutorialEpisodeNos(), callback);
		}

		public void GetTutorialLevelUpEpisodes(Action<Dictionary<int, EpisodeInfo>> callback)
		{
			GetEpisodes(State_Tutorial_LevelUp.GetTutorialEpisodeNos(), callback);
		}

		public void GetTutorialCompoEpisodes(Action<Dictionary<int, EpisodeInfo>> callback)
		{
			GetEpisodes(State_Tutorial_Compo.GetTutorialEpisodeNos(), callback);
		}

		public void ShowTapEffectMark(Transform tran, float x, float y)
		{
			ShowEffect(ref m_TapEffectMark, m_TapEffectMarkPrefab, tran, x, y);
		}

		public void HideTapEffectMark()
		{
			HideEffect(m_TapEffectMark);
		}

		public void ShowTapEffectNoMark(Transform tran, float x, float y)
		{
			ShowEffect(ref m_TapEffectNoMark, m_TapEffectNoMarkPrefab, tran, x, y);
		}

		public void HideTapEffectNoMark()
		{
			HideEffect(m_TapEffectNoMark);
		}

		public void ShowHoldingEffectNoMark(Transform tran, float x, float y)
		{
			ShowEffect(ref m_HoldingEffectNoMark, m_HoldingEffectNoMarkPrefab, tran, x, y);
		}

		public void HideHoldingEffectNoMark()
		{
			HideEffect(m_HoldingEffectNoMark);
		}
		#endregion

		/// <summary>
		/// エピソードを順に取得し（取得済みは再利用）、使うアセットバンドルを読み込んでから返す
		/// </summary>
		private void GetEpisodes(List<int> episodeNos, Action<Dictionary<int, EpisodeInfo>> callback)
		{
			// Each pass requests only the first uncached number and returns; the request's
			// callback then re-enters with the same list. For [1, 2] with nothing cached: pass 1
			// requests 1, pass 2 requests 2, pass 3 finds both cached and goes on to the bundles.
			// The requests are therefore sequential.
			foreach (int no in episodeNos)
			{
				if (!m_EpisodeInfos.ContainsKey(no))
				{
					EpisodePlayer.GetEpisode(SECTION_ID, no, (EpisodeInfo info) => {
						// The result must be cached before re-entering; otherwise the next pass
						// would request the same number again.
						m_EpisodeInfos[no] = info;
						GetEpisodes(episodeNos, callback);
					});
					return;
				}
			}

			// Bundle keys are collected for every number in the list, whether it was just fetched
			// or already cached.
			List<AstKv> astKvs = new List<AstKv>();
			foreach (int no in episodeNos)
			{
				astKvs.AddRange(EpisodePlayer.CreateEpisodeBundleInfo(m_EpisodeInfos[no].episode).toAstKvs());
			}
			// The chain runs bundle info, then download, then the loading screen's completion. The
			// caller receives m_EpisodeInfos itself, which is the whole shared cache and can
			// include episodes fetched for the other tutorials.
			BundleInfoUtil.CreateBundleInfos(astKvs, (List<BundleInfo> bundleInfos) => {
				EpisodePlayer.DownloadBundles(bundleInfos, (bool result, string error) => {
					AssetBundleLoadingScreen.GetInstance().OnComplete(result, error, () => {
						callback(m_EpisodeInfos);
					});
				});
			});
		}

		private void ShowEffect(ref GameObject effect, GameObject prefab, Transform tran, float x, float y)
		{
			if (effect == null)
			{
				// The object is created at the origin. Its parent, layer and position are set
				// below on every call.
				effect = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
			}
			effect.transform.parent = tran;
			// Only the root object gets the target's layer, so it is drawn by the cameras that
			// draw the target; the prefab's children keep their own layers.
			effect.layer = tran.gameObject.layer;
			// 対象の手前に出す
			effect.transform.localPosition = new Vector3(x, y, tran.localPosition.z - 1.0f);
			effect.SetActive(true);
		}

		private void HideEffect(GameObject effect)
		{
			// Hiding before the first Show does nothing, because the field is still null.
			if (effect != null)
			{
				effect.SetActive(false);
			}
		}
	}
}
