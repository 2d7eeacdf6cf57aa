/*
 * Drives a tutorial battle from server data to scene load. Start hides the header and footer,
 * takes the tutorial id from the tutorial manager when it is positive, and posts it to
 * tutorial/battle. The response is stored as UserBattleCurrent and parsed to list every asset
 * bundle the units and map need. Once the bundles load, the battle scene is loaded additively the
 * first time and the current level is reloaded after that. StartTutorialBattle starts the matching
 * tutorial, and EndTutorialBattle reports completion before moving that tutorial to Win.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tallafen.Common;
using Tallafen.Episode;

/// <summary>
/// チュートリアル専用のバトルコントローラー
/// </summary>
namespace Tallafen.Battle
{
	public class TutorialController : MonoBehaviour {
		public enum State
		{
			Loading = 0,
			Tutorial1 = 101,
			/// <summary>
			/// Takes the next value, 102, so a tutorial id of 102 casts to this member.
			/// </summary>
			Tutorial2,
		}

		[SerializeField]
		public State m_State;

		/// <summary>
		/// Tutorial1 is the default when the tutorial manager supplies no positive id.
		/// </summary>
		[SerializeField]
		public State m_TutorialId = State.Tutorial1;
		[SerializeField]
		public Tutorial1 m_Tutorial1;
		[SerializeField]
		public Tutorial2 m_Tutorial2;

		[SerializeField]
		private GameObject m_EpisodeControllerPrefab = null;
		private EpisodeController m_EpisodeController = null;
		private UiController m_UiController = null;
		private BattleController m_BattleController = null;

		private GameObject m_InProgressTutorial = null;

		private bool m_IsLoadedBattleScene = false;


		// チュートリアル中に効果音を鳴らすかどうかのフラグです
		private bool m_TutorialCry = false;	

		public EpisodeController EpisodeController
		{
			get{ return m_EpisodeController; }
		}

		public BattleController BattleController
		{
			get{ return m_BattleController; }
		}
		public void setTutorialCry(bool tutorialCry)
		{
			m_TutorialCry = tutorialCry;
		}
		public bool getTutorialCry()
		{
			return m_TutorialCry;
		}

		void Awake()
		{

		}

		public void Start()
		{

			m_UiController = UiController.GetInstance();

			// ヘッダーとフッター非表示
			m_UiController.SetHeaderVisible(false);
			m_UiController.SetFooterVisible(false);

			int fTutorialId = m_UiController.NativeSceneManager.TutorialManager.CurrentTutorialId;
			if( fTutorialId > 0 )
			{
				// The cast accepts any positive int. A value with no matching member, such as 103,
				// matches no case in StartTutorialBattle, so no tutorial is initialized.
				m_TutorialId = (State)fTutorialId;
			}

			LoadTutorialBattle();
		}

		void Update()
		{

		}


		public void StartTutorialBattle()
		{
			m_BattleController = Singleton<BattleController>.I;

			var cameraMain = Singleton<BattleCameraMain>.I;
			// Default camera data is saved before the tutorial's Init, which enters StartBattle
			// immediately.
			cameraMain.SaveDefaultCameraData();

			switch(m_TutorialId)
			{
			case State.Tutorial1://フィールドの説明
				m_Tutorial1.Init(this);
				break;
			case State.Tutorial2://複数選択の説明
				m_Tutorial2.Init(this);
				break;
			}
		}

		//チュートリアルバトル完了
		public void EndTutorialBattle()
		{
			// The Win state is entered only inside the completion callback. If the callback never
			// runs, the tutorial stays in its current state.
			UiController.GetInstance().NativeSceneManager.TutorialManager.SendTutorialComplete( (int)m_TutorialId, () => {
				switch (m_TutorialId)
				{
				case State.Tutorial1:
					m_Tutorial1.ChangeState(Tutorial1.TutorialState.Win);
					break;
				case State.Tutorial2:
					m_Tutorial2.ChangeState(Tutorial2.TutorialState.Win);
					break;
				}
			});

		}


		public EpisodeController CreateEpisodeController()
		{
			// Every call instantiates a new controller from the prefab and overwrites the stored
			// reference, so the EpisodeController property returns the latest one.
			GameObject go = Instantiate(m_EpisodeControllerPrefab) as GameObject;
			m_EpisodeController = go.GetComponent<EpisodeController>();
			return m_EpisodeController;
		}

		private void LoadTutorialBattle()
		{
			var request = new Hashtable();
			request.Add("id", (int)m_TutorialId);

			HTTP.AjaxRequest(
				"tutorial/battle",
				request,
				(WWW www, byte[] bytes) => {
					string jsonString = System.Text.Encoding.UTF8.GetString(bytes);
					// The fixed JSON is both stored in battle data and passed on to build the
					// bundle list.
					BundleInfoUtil.AddFieldData(jsonString, (fixedJsonString) => {
						m_UiController.NativeSceneManager.GameData.BattleData.AddField("UserBattleCurrent", fixedJsonString);
						PrepareAssetBundle(fixedJsonString);
					});
				}
			);

		}

		private void PrepareAssetBundle(string jsonString)
		{
			AstBundles.Get(NativeSceneManager.Scene.TallafenBattle, (List<AstKv> astKeyList) => {
				JSONInStream jsonIn = new JSONInStream(jsonString);

				// Both the unit list and the BattleData built below read from inside the
				// userBattleCurrent object.
				jsonIn.Start("userBattleCurrent");

				// キャラチップ
				astKeyList.Add(AstHelper.Create(Ast.CharaThumbs, 1));

				// For each unit, the chara id is looked up in master data and bundles named from
				// its Ai, ArtId and BodyBundleName are added. A weapon effect bundle is added only
				// when a weapon bundle name is also present.
				jsonIn.List("units", (int jsonIndex, JSONInStream jsonInner) => {
					int ft_chara_id = int.Parse(jsonInner["ft_chara_id"]);
					PlayerCharaMasterData chara = GameController.GetInstance().PlayerCharaMasterDataManager.GetPlayerCharaMasterData(ft_chara_id);

					astKeyList.Add(AstHelper.Create(Ast.Character, chara.Ai));
					astKeyList.Add(AstHelper.CreateFromStr(Ast.Character, chara.Ai + "_lotus"));
					astKeyList.Add(AstHelper.CreateFromStr(Ast.Character, chara.Ai + "_" + chara.ArtId + "_eyet"));
					astKeyList.Add(AstHelper.CreateFromStr(Ast.CharaBody, chara.BodyBundleName));
					astKeyList.Add(AstHelper.CreateFromStr(Ast.CharaBodyMaterial, chara.BodyBundleName));

					string weaponBundleName = chara.WeaponBundleName;

					if(!string.IsNullOrEmpty(weaponBundleName))
					{
						astKeyList.Add(AstHelper.CreateFromStr(Ast.Weapon, weaponBundleName));

						string weaponBundleNameEffect = chara.WeaponEffectBundleName;

						if(!string.IsNullOrEmpty(weaponBundleNameEffect))
						{
							astKeyList.Add(AstHelper.CreateFromStr(Ast.WeaponEffect, weaponBundleNameEffect));
						}
					}
				});

				astKeyList.Add(AstHelper.CreateFromStr(Ast.GolemModel, "All"));
				astKeyList.Add(AstHelper.CreateFromStr(Ast.GolemModel, "Parts/Devil/DevilSkeleton"));
				astKeyList.Add(AstHelper.CreateFromStr(Ast.GolemModel, "Parts/Dragon/DragonSkeleton"));
				astKeyList.Add(AstHelper.CreateFromStr(Ast.GolemModel, "Parts/Human/HumanSkeleton"));

				// マップ
				BattleData battleData = new BattleData();
				// mmId from the parsed battle data selects both the field bundle and its lightmap
				// bundle.
				battleData.SetJsonData(jsonIn);
				astKeyList.Add(AstHelper.Create(Ast.BattleField, battleData.mmId));
				astKeyList.Add(AstHelper.Create(Ast.BattleLightmap, battleData.mmId));

				AssetBundleLoadingScreen.Acquire();

				// アセットバンドルの情報を作る
				var bundleInfoList = new List<BundleInfo>();
				BundleInfoUtil.CreateBundleInfos(astKeyList, (List<BundleInfo> bundlesInfos) => {
					bundleInfoList = bundlesInfos;

					// The screen is shown only when some bundle has to come over WWW; both paths
					// end in OnComplete.
					if(AssetBundleLoader.I.NeedLoadingFromWWW(bundleInfoList))
					{
						AssetBundleLoadingScreen.GetInstance().ShowByBundleInfos(bundleInfoList, OnComplete);
					}
					else
					{
						AssetBundleLoadingScreen.GetInstance().NotShowByBundleInfos(bundleInfoList, OnComplete);
					}
				});
			});
		}

		/// <summary>
		/// ローディング完了時に呼ばれる.
		/// </summary>
		private void OnComplete(bool result, string error)
		{
			AssetBundleLoadingScreen.GetInstance().OnComplete(result, error, () => {
				m_UiController.NativeSceneManager.OnCompleteLoadScene();

				// バトル画面のロード.
				if(m_IsLoadedBattleScene)
				{
					// Once the battle scene has been added, later completions reload the whole
					// current level instead of adding it again.
					Application.LoadLevel(Application.loadedLevel);
				}
				else
				{
					// The flag is set before the additive load, so the next completion takes the
					// reload path.
					m_IsLoadedBattleScene = true;

					Application.LoadLevelAdditive("TallafenBattle");
				}
			});
		}
	}
}
