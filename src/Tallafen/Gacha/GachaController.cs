/*
 * Drives the gacha scene. On Start it registers five states, enters TOP and requests the gacha
 * list; the response fills TopData, the button image paths and the first top view. Views are
 * created lazily from prefabs and placed side by side under this object. A draw looks up its cost
 * in TopData, checks gold, asks for confirmation, then sends a request whose result is kept in
 * DrawSingleData or DrawPackData before ChangeState fades to SINGLE or PACK. While a draw is
 * pending, the gacha buttons and header colliders are off and m_LockLoading blocks further
 * requests.
 */
using UnityEngine;
using System;
using System.Collections;
using Tallafen.Common;
using Tallafen.Gacha.Data;

namespace Tallafen.Gacha
{
	public class GachaController : Singleton<GachaController>, ISceneEventReceiver
	{
		//NewUiController
		private UiController m_UiController;

		[SerializeField]
		private Fade m_Fade;
		/// <summary>
		/// Being static, these keep their values across scene loads. InitializeLoad reads them once
		/// for the first top view and then resets them.
		/// </summary>
		public static int m_InitialScenarioId = 0;
		public static GachaType m_InitialType = GachaType.COOKIE;
		/// <summary>
		/// These are the keys registered with m_StateManager in Start. The fade rules in
		/// ChangeState depend on which one is current.
		/// </summary>
		public enum GachaState
		{
			TOP = 0,
			SINGLE,
			PACK,
			RESULT,
			RESULT_PACK
		}

		//State
		protected StateManager<GachaState, GachaController> m_StateManager = new StateManager<GachaState, GachaController>();
		private GachaViewAbstract m_CurrentView;

		//各ビューのプレハブ
		[SerializeField]
		private GameObject m_TopViewPrefab;
		private GachaTopView m_TopView;
		[SerializeField]
		private GameObject m_SingleViewPrefab;
		private GachaSingleView m_SingleView;
		[SerializeField]
		private GameObject m_PackViewPrefab;
		private GachaPackView m_PackView;
		[SerializeField]
		private GameObject m_ResultViewPrefab;
		private GachaResultView m_ResultView;
		[SerializeField]
		private GameObject m_ResultPackViewPrefab;
		private GachaResultPackView m_ResultPackView;

		//PackOpenの設定データ
		private bool m_IsOpenPack = false;

		//ボタンパス
		private string m_CookieButtonPath = string.Empty;
		private string m_StoryButtonPath = string.Empty;
		private string m_CookiePackButtonPath = string.Empty;
		private string m_StoryPackButtonPath = string.Empty;
		private string m_MoreButtonPath = string.Empty;
		private string m_MorePackButtonPath = string.Empty;

		private TopData m_TopData;
		private DrawSingleData m_DrawSingleData;
		private DrawPackData m_DrawPackData;

		/// <summary>
		/// Increased by 1000 for each created view, so every view gets its own horizontal slot.
		/// </summary>
		private float m_ViewPositionX = 0f;
		/// <summary>
		/// Start sets this to 1, and each SetTopViewUI call raises it by one. Its value picks how
		/// much of the header and footer SetTopViewUI resets.
		/// </summary>
		private int m_TopLoadCount = 0;
		/// <summary>
		/// True while a draw request is in flight. Both draw actions return at once while it is
		/// set.
		/// </summary>
		private bool m_LockLoading = false;
		/// <summary>
		/// Holds the Abc from the latest response. It is sent as "abc" with the next draw and
		/// emptied as soon as it is sent.
		/// </summary>
		private string m_Abc = string.Empty;

		#region プロパティ群


		//NewUiController
		public UiController UiController { get { return m_UiController; } }

		public GachaViewAbstract CurrentView
		{
			get{ return m_CurrentView; }
			set{ m_CurrentView = value; }
		}

		/// <summary>
		/// The view is created on first access through InstantiateView, and later reads return the
		/// same instance. The other view properties follow the same pattern.
		/// </summary>
		public GachaTopView TopView
		{
			get{
				if(m_TopView == null){
					m_TopView = InstantiateView<GachaTopView>(m_TopViewPrefab);
				}
				return m_TopView;
			}
		}

		public GachaSingleView SingleView
		{
			get{
				if(m_SingleView == null){
					m_SingleView = InstantiateView<GachaSingleView>(m_SingleViewPrefab);
				}
				return m_SingleView;
			}
		}

		public GachaPackView PackView
		{
			get{
				if(m_PackView == null){
					m_PackView = InstantiateView<GachaPackView>(m_PackViewPrefab);
				}
				return m_PackView;
			}
		}

		public GachaResultView ResultView
		{
			get{
				if(m_ResultView == null){
					m_ResultView = InstantiateView<GachaResultView>(m_ResultViewPrefab);
				}
				return m_ResultView;
			}
		}

		public GachaResultPackView ResultPackView
		{

			get{
				if (m_ResultPackView == null) {
					m_ResultPackView = InstantiateView<GachaResultPackView> (m_ResultPackViewPrefab);
				}
				return m_ResultPackView;
			}
		}


		public bool IsOpenPack { get { return m_IsOpenPack; } }

		public string CookieButtonPath { get { return m_CookieButtonPath; } }
		public string StoryButtonPath { get { return m_StoryButtonPath; } }
		public string CookiePackButtonPath { get { return m_CookiePackButtonPath; } }
		public string StoryPackButtonPath { get { return m_StoryPackButtonPath; } }
		public string MoreButtonPath { get { return m_MoreButtonPath; } }
		public string MorePackButtonPath { get { return m_MorePackButtonPath; } }

		public TopData TopData { get { return m_TopData; } }
		public DrawSingleData DrawSingleData { get { return m_DrawSingleData; } }
		public DrawPackData DrawPackData { get { return m_DrawPackData; } }

		#endregion

		void Start()
		{
			// Time.timeScale is global across scenes, so it is set back to 1 here.
			Time.timeScale = 1f;
			m_UiController = UiController.GetInstance ();
			m_UiController.SetHeaderBackgroundVisible (true);
			m_UiController.SetBackButtonVisible (false);
			m_UiController.SetHeaderVisible (true);
			m_UiController.SetFooterVisible (true);
			m_UiController.SetBgVisible (false);
			m_UiController.NativeSceneManager.SetEventReceiver (this);

			// Moves the fade under the UI controller and places it at local z = -500.
			m_Fade.transform.parent = m_UiController.transform;
			m_Fade.transform.localPosition = Vector3.back * 500f;

			//ステートの追加
			m_StateManager.AddState(GachaState.TOP, typeof(State_Top), this);
			m_StateManager.AddState(GachaState.SINGLE, typeof(State_Single), this);
			m_StateManager.AddState(GachaState.PACK, typeof(State_Pack), this);
			m_StateManager.AddState(GachaState.RESULT, typeof(State_Result), this);
			m_StateManager.AddState(GachaState.RESULT_PACK, typeof(State_ResultPack), this);

			//初回遷移
			m_TopLoadCount++;
			m_StateManager.Change(GachaState.TOP);

			//初期表示データ
			InitializeLoad();
		}

		void Update()
		{
			// Input is dispatched only on frames where mouse button 0 is pressed, held or
			// released. The first handler that returns true consumes it.
			if (Input.GetMouseButtonDown (0) || Input.GetMouseButton (0) || Input.GetMouseButtonUp (0)) {
				//これ先にしないと、左上バックボタンが効かなくなる					
				if (m_UiController.DispatchEvent ()) {
					return;
				}

				if (m_CurrentView != null) {
					if (m_CurrentView.Dispatch ()) {
						return;
					}
				}
			}
		}



		/// <summary>
		/// ViewのInstantiate
		/// </summary>
		/// <returns>生成したView.</returns>
		/// <param name="prefab">Prefab.</param>
		private T InstantiateView<T>(GameObject prefab) where T:GachaViewAbstract 
		{
			GameObject go = Instantiate(prefab) as GameObject;
			go.transform.parent = this.transform;
			// The += updates m_ViewPositionX before it is used, so the first view goes to x = 1000
			// and the next to 2000.
			go.transform.localPosition = Vector3.right * (m_ViewPositionX += 1000f);
			go.transform.localScale = Vector3.one;
			// T must sit on the prefab's root object, because GetComponent searches only that
			// object. Init then gives the view this controller.
			T controller = go.GetComponent<T> ();
			controller.Init (this);
			return controller;
		}

		public void ChangeState(GachaState state)
		{
			bool isFadinIn = false;
			bool isNext = true;

			// Only the transitions listed here are carried out, each behind a fade: the state
			// changes once the fade-in ends, and then the fade-out starts. Any other pair, such as
			// TOP to RESULT or SINGLE to TOP, leaves the state unchanged. From RESULT, every
			// target is allowed.
			switch (GetCurrentStateNo()) {
			case GachaState.TOP:
				isFadinIn = state == GachaState.PACK || state == GachaState.SINGLE;
				break;
			case GachaState.SINGLE:
				isFadinIn = state == GachaState.RESULT;
				break;
			case GachaState.PACK:
				isFadinIn = state == GachaState.RESULT_PACK || state == GachaState.TOP;
				break;
			case GachaState.RESULT:
				isFadinIn = true;
				break;
			case GachaState.RESULT_PACK:
				isFadinIn = state == GachaState.TOP || state == GachaState.PACK || state == GachaState.SINGLE;
				break;
			default:
				break;
			}

			if (isFadinIn) {
				m_Fade.In(delegate(){
					m_StateManager.Change(state);
					m_Fade.Out(null);
				});
			}

		}

		public GachaState GetCurrentStateNo()
		{
			return m_StateManager.CurrentStateNo;
		}

		/// <summary>
		/// 初期表示データ
		/// </summary>
		private void InitializeLoad()
		{
			//TOP画面データ
			HTTP.AjaxRequest("gacha/list", null, delegate (JSONObject data)
				{
					// The cost lookups in both draw paths read these lists, so draws depend on
					// this response having arrived. The failure handler below is empty.
					m_TopData = new TopData(data);					
					m_Abc = m_TopData.Abc;

					//Packの設定
					if(data.HasField("pack")){
						// Only whether a "pack" key exists matters; its value is never read.
						m_IsOpenPack = true;
					}

					//ボタンパス
					if(data.HasField("buttonCookie")){
						// Each path stays string.Empty when its key is absent.
						m_CookieButtonPath = data.GetField("buttonCookie").str;
					}
					if(data.HasField("buttonStory")){
						m_StoryButtonPath = data.GetField("buttonStory").str;
					}
					if(data.HasField("buttonCookiePack")){
						m_CookiePackButtonPath = data.GetField("buttonCookiePack").str;
					}
					if(data.HasField("buttonStoryPack")){
						m_StoryPackButtonPath = data.GetField("buttonStoryPack").str;
					}
					if(data.HasField("buttonMore")){
						m_MoreButtonPath = data.GetField("buttonMore").str;
					}
					if(data.HasField("buttonMorePack")){
						m_MorePackButtonPath = data.GetField("buttonMorePack").str;
					}

					//かまってちゃん画面の初期表示
					InitComplete();
					
					// This call also raises m_TopLoadCount. Below it, the m_TopView field is used
					// directly, not the lazy property.
					SetTopViewUI();

					if (m_InitialType == GachaType.COOKIE) {
						m_TopView.FirstDrawCookie (m_TopData.CookieGachaList);
					} 
					else {
						m_TopView.FirstDrawScenario(m_TopData.ScenarioGachaList, m_InitialScenarioId);
					}

					// Resetting here means a later load of the scene opens the cookie list unless
					// the statics are set again.
					m_InitialType = GachaType.COOKIE;
					m_InitialScenarioId = 0;
				}, delegate (RequestError requestError)
				{
				});

			//ユーザーキャラを取得しておいて、ユニット編成でキャラ選択した際にローディングが出ないようにしておく
			ModelManager<UserCharaModelManager, UserCharaModel>.I.GetModel ((System.Action<JSONObject>)null, null, false);
		}

		/// <summary>
		/// 初期表示ロード終了
		/// </summary>
		private void InitComplete()
		{
			m_Fade.Out(null);
		}

		/// <summary>
		/// TOPビューによるUIの変更
		/// </summary>
		public void SetTopViewUI()
		{

			// The count decides how much UI is reset. Above 2, the header, footer, background,
			// back button and header colliders are all restored. At 2, only the title is set, plus
			// the back button for the scenario list. Below 2, only the title is set. For example,
			// Start leaves the count at 1, so the first call sets just the title and raises the
			// count to 2.
			if (m_TopLoadCount > 2) {
				m_UiController.SetHeaderVisible (true);
				m_UiController.SetFooterVisible (true);
				m_UiController.SetBgVisible (false);
				m_UiController.SetBackButtonVisible (false);
				// A missing top view is treated as the cookie list. The scenario list shows the
				// back button, and OnTouchBackButton forwards a press of it to the current view.
				if (m_TopView == null || m_TopView.GachaType == GachaType.COOKIE) {
					m_UiController.SetTitle ("オススメキャラ召喚");
				} 
				else {
					m_UiController.SetTitle ("ストーリーキャラ召喚");
					m_UiController.SetBackButtonVisible (true);
				}
				m_UiController.SetHeaderBackgroundVisible (true);
				m_UiController.UiHeader.SetLeaderCharaCollider (true);
				m_UiController.UiHeader.SetCookieCollider (true);
			} else if (m_TopLoadCount == 2) {
				if (m_TopView == null || m_TopView.GachaType == GachaType.COOKIE) {
					m_UiController.SetTitle ("オススメキャラ召喚");
				} 
				else {
					m_UiController.SetTitle ("ストーリーキャラ召喚");
					m_UiController.SetBackButtonVisible (true);
				}
			} else {
				m_UiController.SetTitle ("オススメキャラ召喚");
			}
			m_TopLoadCount ++;
		}

		/// <summary>
		/// エフェクトビューによるUIの変更
		/// </summary>
		public void SetEffectViewUI()
		{
			m_UiController.SetHeaderVisible (false);
			m_UiController.SetFooterVisible (false);
			m_UiController.SetBgVisible (false);
			m_UiController.SetBackButtonVisible (false);
			m_UiController.SetHeaderBackgroundVisible (false);
		}

		/// <summary>
		/// リザルトビューによるUIの変更
		/// </summary>
		public void SetResultViewUI()
		{
			m_UiController.SetHeaderVisible (true);
			m_UiController.SetFooterVisible (false);
			m_UiController.SetBgVisible (true);
			m_UiController.SetTitle ("以下のキャラをゲットしました");
			m_UiController.SetBackButtonVisible (true);
			m_UiController.SetHeaderBackgroundVisible (true);
	}

		/// <summary>
		/// リザルトパック時のUIの変更
		/// </summary>
		public void SetResultPackViewUI()
		{
			// The order matters: SetResultViewUI turns the background on, and this line turns it
			// off again for the pack result.
			SetResultViewUI ();
			m_UiController.SetBgVisible (false);
		}

		#region ISeceneEventReceiver

		public void OnReceiveData(JSONObject data)
		{}
		public void OnRestartScene()
		{}
		public void OnLeaveScene()
		{}
		public void OnTouchBackButton()
		{
			// Nothing happens before CurrentView has been set.
			if (m_CurrentView != null) {
				m_CurrentView.OnTouchBackButton ();
			}
		}
		public bool OnTouchAndroidBackKey()
		{
			// Reports the Android back key as not handled here.
			return false;
		}
		public void OnTouchMenu (UiController.MenuType type)
		{}

		#endregion


		#region ガチャ抽選

		/// <summary>
		/// ガチャを引く（単発）
		/// </summary>
		/// <param name="singleData">Single data.</param>
		public void DrawSingleGacha(DrawSingleData singleData)
		{
			// Draws again from the gacha of an earlier single result, reusing its id and type.
			DrawSingleGacha (singleData.GachaId, singleData.GachaType);
		}

		/// <summary>
		/// ガチャを引く（パック）
		/// </summary>
		/// <param name="packData">Pack data.</param>
		public void DrawSingleGacha(DrawPackData packData)
		{
			// Starts a single draw, not a pack draw, for the gacha of a pack result.
			DrawSingleGacha (packData.GachaId, packData.GachaType);
		}
		/// <summary>
		/// ガチャを引く（単発）
		/// </summary>
		/// <param name="gachaId">Gacha identifier.</param>
		/// <param name="gachaType">Gacha type.</param>
		public void DrawSingleGacha(int gachaId, GachaType gachaType)
		{
			// コスト取得
			int cost = 0;
			// The cost stays 0 when the id is not in the list for its type, or when the type is
			// neither COOKIE nor SCENARIO. The method then returns without any popup. For example,
			// an id missing from CookieGachaList gives cost 0, and nothing happens.
			switch(gachaType){
			case GachaType.COOKIE:
				foreach (Data.Gacha g in m_TopData.CookieGachaList) {
					if (g.Id == gachaId) {
						cost = g.SingleCost;
						break;
					}
				}
				break;
			case GachaType.SCENARIO:
				foreach (Data.Gacha g in m_TopData.ScenarioGachaList) {
					if (g.Id == gachaId) {
						cost = g.SingleCost;
						break;
					}
				}
				break;
			default:
				break;
			}
			if (cost <= 0) {
				return;
			}

			// 所持クッキー数を取得
			int gold = (int)ModelManager <MyExtModelManager, MyExtModel>.I.Json.GetField ("gold").n;

			// ガチャを引く
			if(gold < cost){
				// With too little gold, only the shop prompt opens, and Yes opens the cookie
				// purchase screen. No controls are disabled on this path.
				PopupBase<PopupDialog>.I.OpenCustomYesNo(Util.Translate("GACHA_GO_SHOP"), delegate(PopupDialog.ButtonType bType) {
					switch (bType){
					case PopupDialog.ButtonType.Yes:
						UiController.GetInstance().CreateCookieController(null);
						break;
					case PopupDialog.ButtonType.No:
						break;
					}
				}, "移動する", "しない");
			}else{
				// The gacha buttons and header colliders stay disabled while the confirmation is
				// open and the request runs. They are turned back on only by a No answer, a server
				// error message, a request failure, or the view change.
				SetEnableGachaButton(false);
				m_UiController.UiHeader.SetBackButtonCollider (false);
				m_UiController.UiHeader.SetLeaderCharaCollider (false);
				m_UiController.UiHeader.SetCookieCollider (false);
				PopupBase<PopupDialog>.I.OpenConsumptionCookie("クッキーを消費して1人召喚しますか？", cost, delegate(PopupDialog.ButtonType buttonType) {
					switch (buttonType){
					case PopupDialog.ButtonType.Yes:
						// The state changes only after a successful, error-free response, because
						// DrawSingleAction calls the callback only then.
						DrawSingleAction(gachaId, gachaType, delegate(){
							ChangeState(GachaState.SINGLE);
						});
						break;
					case PopupDialog.ButtonType.No:
						m_UiController.UiHeader.SetBackButtonCollider (true);
						m_UiController.UiHeader.SetLeaderCharaCollider (true);
						m_UiController.UiHeader.SetCookieCollider (true);
						SetEnableGachaButton(true);
						break;
					}
				});
			}
		}

		/// <summary>
		/// ガチャを引く（単発）
		/// </summary>
		/// <param name="gachaId">Gacha identifier.</param>
		/// <param name="gachaType">Gacha type.</param>
		/// <param name="callback">Callback.</param>
		private void DrawSingleAction(int gachaId, GachaType gachaType, Action callback)
		{
			// A call made while a request is pending returns at once and never calls the callback.
			if (m_LockLoading) {
				return;
			}
			m_LockLoading = true;
			// Both results are cleared, so a view reads null rather than an earlier draw while the
			// new one is pending.
			m_DrawSingleData = null;
			m_DrawPackData = null;

			// Only SCENARIO selects the scenario endpoint; every other type uses the cookie
			// endpoint.
			string url = "gacha/draw-cookie";
			if (gachaType == GachaType.SCENARIO) {
				url = "gacha/draw-scenario";
			}

			Hashtable parameter = new Hashtable();
			parameter.Add("abc", m_Abc);
			parameter.Add("id", gachaId);
			// Emptied right after it is put into the parameters. A response refills it, and after
			// a failed request it stays empty.
			m_Abc = string.Empty;

			m_UiController.NativeSceneManager.ShowCommunicating ();
			HTTP.AjaxRequest(url, parameter, delegate (JSONObject data)
				{
					m_UiController.NativeSceneManager.HideLoading ();

					m_DrawSingleData = new DrawSingleData(data);
					// The response's Abc is kept even when the response carries an error.
					m_Abc = m_DrawSingleData.Abc;
					
					// A non-empty error turns the disabled controls back on, shows the message and
					// drops the result, so the callback and the state change are skipped.
					if (!string.IsNullOrEmpty(m_DrawSingleData.Error)) {
						m_UiController.UiHeader.SetBackButtonCollider (true);
						m_UiController.UiHeader.SetLeaderCharaCollider (true);
						m_UiController.UiHeader.SetCookieCollider (true);
						SetEnableGachaButton(true);
						PopupBase<PopupDialog>.I.OpenClose(m_DrawSingleData.Error, delegate (PopupDialog.ButtonType dialogType) {});
						m_DrawSingleData = null;
					}
					else if (callback != null) {
						callback();
					}
					// The lock is released in both outcomes. On success, this happens after the
					// callback has already requested the state change.
					m_LockLoading = false;
				}, delegate (RequestError requestError)
				{
					// On a request failure the lock is released and the buttons and colliders
					// are turned back on.
					m_UiController.UiHeader.SetBackButtonCollider (true);
					m_UiController.UiHeader.SetLeaderCharaCollider (true);
					m_UiController.UiHeader.SetCookieCollider (true);
					SetEnableGachaButton(true);
					m_LockLoading = false;
				}, null, delegate () {
					m_UiController.NativeSceneManager.HideLoading ();
				});

		}

		/// <summary>
		/// ガチャを引く（パック）
		/// </summary>
		/// <param name="packData">Pack data.</param>
		public void DrawPackGacha(DrawPackData packData)
		{
			DrawPackGacha (packData.GachaId, packData.GachaType);
		}
		/// <summary>
		/// ガチャを引く（パック）
		/// </summary>
		/// <param name="gachaId">Gacha identifier.</param>
		/// <param name="gachaType">Gacha type.</param>
		public void DrawPackGacha(int gachaId, GachaType gachaType)
		{
			// コスト取得
			int cost = 0;
			switch(gachaType){
			case GachaType.COOKIE:
				// This is the same lookup as in the single draw, but it reads PackCost. A missing
				// id or any other type gives 0, and the method returns without a popup.
				foreach (Data.Gacha g in m_TopData.CookieGachaList) {
					if (g.Id == gachaId) {
						cost = g.PackCost;
						break;
					}
				}
				break;
			case GachaType.SCENARIO:
				foreach (Data.Gacha g in m_TopData.ScenarioGachaList) {
					if (g.Id == gachaId) {
						cost = g.PackCost;
						break;
					}
				}
				break;
			default:
				break;
			}
			if (cost <= 0) {
				return;
			}

			// 所持クッキー数を取得
			int gold = (int)ModelManager <MyExtModelManager, MyExtModel>.I.Json.GetField ("gold").n;

			// ガチャを引く
			if(gold < cost){
				PopupBase<PopupDialog>.I.OpenCustomYesNo(Util.Translate("GACHA_GO_SHOP"), delegate(PopupDialog.ButtonType bType) {
					switch (bType){
					case PopupDialog.ButtonType.Yes:
						UiController.GetInstance().CreateCookieController(null);
						break;
					case PopupDialog.ButtonType.No:
						break;
					}
				}, "移動する", "しない");
			}else{
				SetEnableGachaButton(false);
				m_UiController.UiHeader.SetBackButtonCollider (false);
				m_UiController.UiHeader.SetLeaderCharaCollider (false);
				m_UiController.UiHeader.SetCookieCollider (false);
				PopupBase<PopupDialog>.I.OpenConsumptionCookie("クッキーを消費して11人召喚しますか？", cost, delegate(PopupDialog.ButtonType buttonType) {
					switch (buttonType){
					case PopupDialog.ButtonType.Yes:
						// The change to PACK is requested only from a successful response without
						// an error.
						DrawPackAction(gachaId, gachaType, delegate(){
							ChangeState(GachaState.PACK);
						});
						break;
					case PopupDialog.ButtonType.No:
						SetEnableGachaButton(true);
						m_UiController.UiHeader.SetBackButtonCollider (true);
						m_UiController.UiHeader.SetLeaderCharaCollider (true);
						m_UiController.UiHeader.SetCookieCollider (true);
						break;
					}
				});
			}
		}

		/// <summary>
		/// ガチャを引く（パック）
		/// </summary>
		/// <param name="gachaId">Gacha identifier.</param>
		/// <param name="gachaType">Gacha type.</param>
		/// <param name="callback">Callback.</param>
		private void DrawPackAction(int gachaId, GachaType gachaType, Action callback)
		{
			// This follows the same lock and clearing rules as DrawSingleAction.
			if (m_LockLoading) {
				return;
			}
			m_LockLoading = true;
			m_DrawSingleData = null;
			m_DrawPackData = null;
			string url = "gacha/draw-cookie-pack";
			// SCENARIO selects the scenario pack endpoint; all other types use the cookie pack
			// endpoint.
			if (gachaType == GachaType.SCENARIO) {
				url = "gacha/draw-cookie-pack-scenario";
			}

			Hashtable parameter = new Hashtable();
			parameter.Add("abc", m_Abc);
			parameter.Add("id", gachaId);
			m_Abc = string.Empty;

			HTTP.AjaxRequest(url, parameter, delegate (JSONObject data)
				{
					// Parsing appends the drawn characters to the cached user character JSON
					// before the error check below runs.
					m_DrawPackData = new DrawPackData(data);
					m_Abc = m_DrawPackData.Abc;

					if (!string.IsNullOrEmpty(m_DrawPackData.Error)) {
						m_UiController.UiHeader.SetBackButtonCollider (true);
						m_UiController.UiHeader.SetLeaderCharaCollider (true);						
						m_UiController.UiHeader.SetCookieCollider (true);
						SetEnableGachaButton(true);
						PopupBase<PopupDialog>.I.OpenClose(m_DrawPackData.Error, delegate (PopupDialog.ButtonType dialogType) {});
						m_DrawPackData = null;
					}
					else if (callback != null) {
						callback();
					}
					m_LockLoading = false;
				}, delegate (RequestError requestError)
				{
					m_UiController.UiHeader.SetBackButtonCollider (true);
					m_UiController.UiHeader.SetLeaderCharaCollider (true);
					m_UiController.UiHeader.SetCookieCollider (true);
					SetEnableGachaButton(true);
					m_LockLoading = false;
				});
		}

		#endregion

		/// <summary>
		/// ガチャボタン有効/無効
		/// </summary>
		/// <param name="enabled">If set to <c>true</c> enabled.</param>
		public void SetEnableGachaButton(bool enabled)
		{
			// The more buttons of the result views are set only while their state is current, and
			// they are reached through the fields. The top view's two buttons are set in every
			// state, so the top view must already exist.
			if (GetCurrentStateNo () == GachaState.RESULT) {
				m_ResultView.SetEnabledMoreButton (enabled);
			}
			if (GetCurrentStateNo () == GachaState.RESULT_PACK) {
				m_ResultPackView.SetEnabledMoreButton (enabled);
			}
			m_TopView.SetEnabledSingleGachaButton(enabled);
			m_TopView.SetEnabledPackGachaButton(enabled);
		}
	}
}
