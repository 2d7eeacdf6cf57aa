/*
 * Runs the event-battle result screen as a chain of staged animations. Init reads the result JSON
 * into counter texts and two milestone reward lists (best and total), gathers every child renderer
 * for group fading, and creates the iterator ShowResultEnu without running it. Show plays a rank
 * effect and, 2.8 s after it starts, advances the iterator. From then on, each stage starts an
 * animation or timer whose callback calls MoveNext again, and a tap while isPlayingResult is set
 * also calls it to skip ahead. After the OK button appears, each OK tap pages through the best
 * milestones, then the total milestones, then the follow prompt or battle close.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Battle {
	/// <summary>
	/// Update is empty. Flow is carried entirely by isShow, isPlayingResult, CurrentState,
	/// m_tapType and the iterator, moved along by timers, tween callbacks and HandleMouseButton.
	/// </summary>
	public class BattleUIResultEvent : BattleUI {
		/// <summary>
		/// Set by Init and read by every later stage. Only some of its fields are guarded with
		/// HasField or null checks before use.
		/// </summary>
		public JSONObject ResultJson { get; private set; }

		/// <summary>
		/// Renderers whose object has this name are kept at alpha 1 while the best and total frames
		/// fade in, so the OK button stays visible between pages.
		/// </summary>
		private const string RESULT_OK_NAME = "resultOk";

		[SerializeField]
		private GameObject m_maxExpText;

		[SerializeField]
		private TextMesh m_destroyedExp;

		[SerializeField]
		private TextMesh m_destroyedDetailNum;

		[SerializeField]
		private TextMesh m_destroyedDetailPoint;

		[SerializeField]
		private TextMesh m_destroyedSumNum;

		[SerializeField]
		private TextMesh m_followExp;

		[SerializeField]
		private TextMesh m_sumExp;

		[SerializeField]
		private GameObject m_IncentiveBonus;

		[SerializeField]
		private ResultClearIncentive m_clearIncentivePrefab;

		private GameObject m_clearIncentiveBox;

		/// <summary>
		/// Recomputed for each reward inside ShowGetItems and only meaningful during that loop.
		/// </summary>
		private bool getIncentiveFlg;


		[SerializeField]
		private FollowConfirm m_followConfirmPrefab;
		private FollowConfirm m_followConfirm;

		[SerializeField]
		private CharaThumbCommon m_charaThumbPrefab;
		private CharaThumbCommon m_charaThumb;


		[SerializeField]
		private GameObject m_innerFrame;

		[SerializeField]
		private GameObject m_resultOkButton;
		private Animator m_resultButtonAnimator;

		[SerializeField]
		private Animator m_wakuAnimator;

		[SerializeField]
		private GameObject m_resultBestFrame;

		[SerializeField]
		private TextMesh m_resultBestNum;

		[SerializeField]
		private GameObject m_resultBestBonus;

		[SerializeField]
		private GameObject m_resultTotalFrame;

		[SerializeField]
		private TextMesh m_resultTotalNum;

		[SerializeField]
		private GameObject m_resultTotalBonus;

		/// <summary>
		/// Holds every reward box built for the current page. The OK handler destroys and clears
		/// them before the next page is built.
		/// </summary>
		private List<GameObject> m_clearIncentiveList = new List<GameObject> ();

		/// <summary>
		/// Horizontal press position stored on each mouse-down.
		/// </summary>
		private float m_buttonDownPosX;

		private int CurrentPage = 1;
		private readonly float SWIPE_BOUNDARY = 30.0f;


		enum State
		{
			Idle,
			HandleEvent,
			Wait,
		}
		/// <summary>
		/// Only a release in Idle is acted on. The OK tap sets Wait, and SetPage returns it to Idle
		/// after the next frame is built, so taps during a page change are ignored.
		/// </summary>
		private State CurrentState;
		/// <summary>
		/// Number of count-ups started since the last reset. Only the one that starts while it is 0
		/// plays the point sound, and it is zeroed before each stage.
		/// </summary>
		private int m_CountSeNum;

		private enum TapType
		{
			None,
			OK,
		}

		/// <summary>
		/// Set on a press that lands on the OK button, and reset to None after a release in Idle,
		/// so a release only counts when the press began on the button.
		/// </summary>
		private TapType m_tapType;

		/// <summary>
		/// The staged result sequence. It is advanced from timers, animation callbacks and taps,
		/// and each MoveNext runs exactly one step up to the next yield.
		/// </summary>
		private IEnumerator m_ShowResultEnumerator;
		/// <summary>
		/// Built in JSON order. Each best page takes the leading entries that share the first
		/// entry's DestroyNum and removes them.
		/// </summary>
		private List<EventIncentive> m_EventIncentiveBestList;
		private List<EventIncentive> m_EventIncentiveTotalList;

		/// <summary>
		/// Binds this UI to the battle UI camera. It also parks the OK button at y -1000, off the
		/// visible area, until ShowOkButton moves it to -530.
		/// </summary>
		private void Awake() {
			GetComponent<FlexibleScreen>().SetCamera(Singleton<BattleCameraUI>.I.camera);
			Util.SetRenderCamerasRecursively(transform, Singleton<BattleCameraUI>.I.camera);
			// Replaces any serialized value with this object's own Animator.
			m_wakuAnimator = GetComponent<Animator>();

			m_resultButtonAnimator = m_resultOkButton.GetComponent<Animator>();
			m_resultOkButton.transform.localPosition = new Vector3(0,-1000,-1);
		}

		private void Update() {
		}


		[SerializeField]
		private float m_Alpha = 0;
		/// <summary>
		/// Filled by InitSetRecursively. A child goes into at most one of the three sets.
		/// </summary>
		private HashSet<TextMesh> m_TextMeshSet = new HashSet<TextMesh>();
		private HashSet<exSpriteBorder> m_ExSpriteBorderSet = new HashSet<exSpriteBorder>();
		private HashSet<SpriteRenderer> m_SpriteRendererSet = new HashSet<SpriteRenderer>();
		/// <summary>
		/// Hides every collected renderer by zeroing alpha while keeping its RGB, ready for a
		/// fade-in.
		/// </summary>
		private void SetAlpha0 ()
		{
			foreach(var textMesh in m_TextMeshSet){
				textMesh.color = new Color(textMesh.color.r,textMesh.color.g,textMesh.color.b,0);
			}
			foreach(var exSpriteBorder in m_ExSpriteBorderSet){
				exSpriteBorder.color = new Color(exSpriteBorder.color.r,exSpriteBorder.color.g,exSpriteBorder.color.b,0);
			}
			foreach(var spriteRenderer in m_SpriteRendererSet){
				spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b,0);
			}
		}		
		/// <summary>
		/// Text meshes are always hidden. Sprite borders and sprite renderers named RESULT_OK_NAME
		/// are forced opaque and all others hidden.
		/// </summary>
		private void SetAlpha0WithoutOkButton ()
		{
			foreach(var textMesh in m_TextMeshSet){
				textMesh.color = new Color(textMesh.color.r,textMesh.color.g,textMesh.color.b,0);
			}
			foreach(var exSpriteBorder in m_ExSpriteBorderSet){
				if(exSpriteBorder.name == RESULT_OK_NAME)
					exSpriteBorder.color = new Color(exSpriteBorder.color.r,exSpriteBorder.color.g,exSpriteBorder.color.b,1);
				else
					exSpriteBorder.color = new Color(exSpriteBorder.color.r,exSpriteBorder.color.g,exSpriteBorder.color.b,0);
			}
			foreach(var spriteRenderer in m_SpriteRendererSet){
				if(spriteRenderer.name == RESULT_OK_NAME)
					spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b,1);
				else
					spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b,0);
			}
		}

		/// <summary>
		/// Deactivates the object, so nothing is visible until ShowInnerFrame turns it on after
		/// Show. Example: destroyCount 12 and baseExp 50 give "12" plus the translated suffix and
		/// "x50pt".
		/// </summary>
		public void Init(JSONObject resultJson) {
			ResultJson = resultJson;
			gameObject.SetActive(false);
			InitColorSet();

			// 撃破数設定
			JSONObject detail = ResultJson.GetField( "detail" );
			// The three detail texts are hidden here and turned on by DestroyCountUpAnimation.
			if ( detail != null )
			{
				m_destroyedDetailNum.text = Convert.ToString(detail.GetField("destroyCount").n) + Util.Translate("BATTLE_RESULT_DEFEAT_NUM");
				m_destroyedDetailPoint.text = "x" + Convert.ToString(detail.GetField("baseExp").n) + "pt";
				// Starts from destroyCount and is replaced by totalDestroyCount when that field
				// exists.
				m_destroyedSumNum.text = Convert.ToString(detail.GetField("destroyCount").n) + Util.Translate("BATTLE_RESULT_DEFEAT_NUM");

				if( detail.HasField( "totalDestroyCount" ) )
				{
					m_destroyedSumNum.text = Convert.ToString(detail.GetField("totalDestroyCount").n) + Util.Translate("BATTLE_RESULT_DEFEAT_NUM");
				}

				m_destroyedDetailNum.gameObject.SetActive( false );
				m_destroyedDetailPoint.gameObject.SetActive( false );
				m_destroyedSumNum.gameObject.SetActive( false );
			}
			// Best報酬情報作成
			m_EventIncentiveBestList = new List<EventIncentive>();
			JSONObject bestIncentives = ResultJson.GetField("maxIncentives"); 
			// A missing or JSON-null maxIncentives leaves the best list empty, so the OK tap skips
			// straight to the total pages.
			if( bestIncentives != null && bestIncentives.type != JSONObject.Type.NULL )
			{
				// 報酬情報をランキング順に作る
				foreach( JSONObject incentive in bestIncentives.list )
				{
					// Entries without "point" are skipped. For the rest, "incentives" is read
					// without a check and every reward is copied in order.
					if( incentive.HasField( "point"))
					{
						var ei = new EventIncentive();

						int destroyNum = (int)incentive.GetField( "point" ).n;
						ei.DestroyNum = destroyNum;

						var arr = incentive.GetField( "incentives" ).list;
						foreach (JSONObject reward in arr) {
							ei.Incentives.Add(reward);
						}

						m_EventIncentiveBestList.Add(ei);					
					}
				}
			}

			// Total報酬情報作成
			m_EventIncentiveTotalList = new List<EventIncentive> ();
			JSONObject totalIncentives = ResultJson.GetField("totalIncentives"); 
			// Same parsing as the best list, feeding the total pages.
			if( totalIncentives != null && totalIncentives.type != JSONObject.Type.NULL )
			{
				// 報酬情報をランキング順に作る
				foreach( JSONObject incentive in totalIncentives.list )
				{
					if( incentive.HasField( "point"))
					{
						var ei = new EventIncentive();

						int destroyNum = (int)incentive.GetField( "point" ).n;
						ei.DestroyNum = destroyNum;
						var arr = incentive.GetField( "incentives" ).list;
						foreach (JSONObject reward in arr) {
							ei.Incentives.Add(reward);
						}

						m_EventIncentiveTotalList.Add(ei);					
					}
				}
			}


			// Creating the iterator runs none of its body. The first step happens in Show's
			// delayed callback.
			m_ShowResultEnumerator = ShowResultEnu();

			m_maxExpText.SetActive( false );
			return;
		}


		/// <summary>
		/// Clears the sets before walking the hierarchy, so calling Init again does not keep
		/// renderers from an earlier walk.
		/// </summary>
		private void InitColorSet ()
		{
			m_Alpha = 0;
			m_TextMeshSet.Clear();
			m_ExSpriteBorderSet.Clear();
			m_SpriteRendererSet.Clear();
			InitSetRecursively(transform);
		}		
		/// <summary>
		/// Depth-first, with children added before their parent, and the root transform itself is
		/// never checked. The type priority is exSpriteBorder, then TextMesh, then SpriteRenderer,
		/// and the continue statements ensure a node with several of these lands only in the first
		/// matching set.
		/// </summary>
		private void InitSetRecursively( Transform trans )
		{
			foreach ( Transform child in trans)
			{
				InitSetRecursively(child);
				var ex = child.GetComponent<exSpriteBorder>();
				if( ex != null )
				{
					m_ExSpriteBorderSet.Add(ex);
					continue;
				}
				var tmesh = child.GetComponent<TextMesh>();
				if( tmesh != null )
				{
					m_TextMeshSet.Add(tmesh);
					continue;
				}
				var renderer = child.GetComponent<SpriteRenderer>();
				if( renderer != null )
				{
					m_SpriteRendererSet.Add(renderer);
					continue;
				}


			}
		}
		
		public void Refresh() {
			GetComponent<FlexibleScreen>().Refresh();
			return;
		}

		private bool isPlayingResult = false;

		bool isShow = false;

		/// <summary>
		/// isShow blocks repeat calls until ShowOkButton clears it. A missing rank, or a value
		/// matching none of the cases, keeps the D effect.
		/// </summary>
		public void Show() {
			if( isShow ) return;
			isShow = true;

			Refresh();

			// エフェクト
			WholeEffectManager.Type effectType = WholeEffectManager.Type.EventRankD;

			// ランク設定
			if( ResultJson.HasField( "rank" ) )
			{
				int rank = (int)ResultJson.GetField( "rank" ).n;
				switch( (EventRank)rank )
				{
					case EventRank.S:
						effectType = WholeEffectManager.Type.EventRankS;
						break;
					case EventRank.A:
						effectType = WholeEffectManager.Type.EventRankA;
						break;
					case EventRank.B:
						effectType = WholeEffectManager.Type.EventRankB;
						break;
					case EventRank.C:
						effectType = WholeEffectManager.Type.EventRankC;
						break;
					case EventRank.D:
						effectType = WholeEffectManager.Type.EventRankD;
						break;

				}
			}

			var wholeEffect = new WholeEffectManager.Parameter{
				type = effectType,
				oncomplete = () => {
				}
			};

			// 2.8 s after the effect starts, the first MoveNext runs ShowInnerFrame and the battle
			// controller switches to its event-result state.
			wholeEffect.onstart.action = () => {
				Util.SetTimeout(2.8f, () => {
				m_ShowResultEnumerator.MoveNext();
				battleController.state = BattleController.State.BattleEventResult;
				});
			};

			
			battleController.wholeEffectManager.PlayQueue( wholeEffect );
		}

		/// <summary>
		/// Each counter stage is a pair: the first call starts a tween whose callback calls
		/// MoveNext, which lands on the matching Complete call that writes the final value. A tap
		/// during isPlayingResult calls MoveNext early, so Complete stops the running tween and
		/// shows the exact number at once. After ShowOkButton the sequence ends and further
		/// MoveNext calls do nothing.
		/// </summary>
		private IEnumerator ShowResultEnu(){
			ShowInnerFrame();
			// Resumed by the 0.5 s timer in ShowInnerFrame.
			yield return null;

			// 結果描画開始
			isPlayingResult = true;

			// 撃破数設定
			DestroyCountUpAnimation();
			yield return null;
			DestroyCountUpAnimationComplete();

			// フォロー報酬設定
			FollowCountUpAnimation();
			yield return null;
			FollowCountUpAnimationComplete();

			// 合計設定
			SumCountUpAnimation();
			yield return null;
			SumCountUpAnimationComplete();

			// アイテム取得描画
			ShowGetItems();
			yield return null;
			ShowGetItemsComplete();

			// Okボタン
			ShowOkButton();
			yield break;
		}

		/// <summary>
		/// Hides everything, then after 0.1 s moves the screen to local z 50000, activates it, and
		/// fades all collected renderers from 0 to 1 over 0.5 s. The separate 0.5 s timer resumes
		/// the iterator while the fade is still running.
		/// </summary>
		private void ShowInnerFrame()
		{
			SetAlpha0();
			SetPage(CurrentPage);
			Util.SetTimeout(0.1f, () => {
				TransformWrapper.SetLocalPositionZ(transform, 50000f);
				gameObject.SetActive(true);
				SetAlpha0();

				m_wakuAnimator.SetTrigger("open");
				iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", 0.5f, "easetype", iTween.EaseType.linear,"onupdate",(System.Action<float>)(val => {
					foreach(var textMesh in m_TextMeshSet){
						textMesh.color = new Color(textMesh.color.r,textMesh.color.g,textMesh.color.b,val);
					}
					foreach(var exSpriteBorder in m_ExSpriteBorderSet){
						exSpriteBorder.color = new Color(exSpriteBorder.color.r,exSpriteBorder.color.g,exSpriteBorder.color.b,val);
					}
					foreach(var spriteRenderer in m_SpriteRendererSet){
						spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b,val);
					}
				}),"oncomplete",(System.Action)(()=>{
					foreach(var textMesh in m_TextMeshSet){
						textMesh.color = new Color(textMesh.color.r,textMesh.color.g,textMesh.color.b,1);
					}
					foreach(var exSpriteBorder in m_ExSpriteBorderSet){
						exSpriteBorder.color = new Color(exSpriteBorder.color.r,exSpriteBorder.color.g,exSpriteBorder.color.b,1);
					}
					foreach(var spriteRenderer in m_SpriteRendererSet){
						spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b,1);
					}
				})));

			});
			Util.SetTimeout(0.5f, () => {
				m_ShowResultEnumerator.MoveNext();
			});
		}


		/// <summary>
		/// Requires a non-empty best list, because entry 0 is read, and OK only calls it when Count
		/// &gt; 0. Example: DestroyNums 10, 10, 20 give incentiveCount 2, so boxes go at x -100 and
		/// 100, entries 0 and 1 are removed, and 20 is left for the next tap.
		/// </summary>
		private void ShowResultBestFrame()
		{
			SetAlpha0WithoutOkButton();
			Util.SetTimeout(0.1f, () => {
				TransformWrapper.SetLocalPositionZ(transform, 50000f);
				gameObject.SetActive(true);

				m_innerFrame.SetActive(false);
				m_resultBestFrame.SetActive(true);
				m_resultTotalFrame.SetActive(false);

				//報酬の個数を数える
				int incentiveCount = 0;
				int valiableCompare = 0;
				for(int i =0;i<m_EventIncentiveBestList.Count;i++)
				{
					if(i==0){
						valiableCompare = m_EventIncentiveBestList[i].DestroyNum;
						incentiveCount++;
					}else
					{
						//前の報酬獲得数と比較
						if(m_EventIncentiveBestList[i].DestroyNum == valiableCompare)
						{
							incentiveCount++;
						}
					}
				}


				// The frame shows the milestone value of the first entry, which all counted
				// entries share.
				var ei = m_EventIncentiveBestList[0];
				m_resultBestNum.text = ei.DestroyNum.ToString()+Util.Translate("BATTLE_RESULT_DEFEAT_NUM");
				SetAlpha0WithoutOkButton();

				m_wakuAnimator.SetTrigger("open");
				iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", 0.5f, "easetype", iTween.EaseType.linear,"onupdate",(System.Action<float>)(val => {
					foreach(var textMesh in m_TextMeshSet){
						textMesh.color = new Color(textMesh.color.r,textMesh.color.g,textMesh.color.b,val);
					}
					foreach(var exSpriteBorder in m_ExSpriteBorderSet){
						if(exSpriteBorder.name == RESULT_OK_NAME)
							exSpriteBorder.color = new Color(exSpriteBorder.color.r,exSpriteBorder.color.g,exSpriteBorder.color.b,1);
						else
							exSpriteBorder.color = new Color(exSpriteBorder.color.r,exSpriteBorder.color.g,exSpriteBorder.color.b,val);
					}
					foreach(var spriteRenderer in m_SpriteRendererSet){
						if(spriteRenderer.name == RESULT_OK_NAME)
							spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b,1);
						else{
							spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b,val);
						}
					}
				}),"oncomplete",(System.Action)(()=>{
					foreach(var textMesh in m_TextMeshSet){
						textMesh.color = new Color(textMesh.color.r,textMesh.color.g,textMesh.color.b,1);
					}
					foreach(var exSpriteBorder in m_ExSpriteBorderSet){
						exSpriteBorder.color = new Color(exSpriteBorder.color.r,exSpriteBorder.color.g,exSpriteBorder.color.b,1);
					}
					foreach(var spriteRenderer in m_SpriteRendererSet){
						spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b,1);
					}

					// アイテム取得描画
					
					App.StopSound();
					m_CountSeNum = 0;

					for( int i = 0; i < incentiveCount; i++ )
					{
						GameObject o = CreateIncentiveBestBox( m_EventIncentiveBestList[i], i, incentiveCount );
						m_clearIncentiveList.Add( o );
					}
					App.PlaySound( "BATTLE_RESULT_BONUS", 1.0f, false );
					Util.SetTimeout( () => {
						m_resultOkButton.SetActive( true );
					},1.5f );

					// 描画したEI削除
					for(int i = incentiveCount -1; i >= 0;i--)
					{
						m_EventIncentiveBestList.RemoveAt(i);
					}


					SetPage(CurrentPage);
				})));

			});
		}

		/// <summary>
		/// Same page logic as ShowResultBestFrame, applied to the total list and the total frame.
		/// </summary>
		private void ShowResultTotalFrame()
		{
			SetAlpha0WithoutOkButton();
			Util.SetTimeout(0.1f, () => {
				TransformWrapper.SetLocalPositionZ(transform, 50000f);
				gameObject.SetActive(true);

				m_innerFrame.SetActive(false);
				m_resultBestFrame.SetActive(false);
				m_resultTotalFrame.SetActive(true);

				SetAlpha0WithoutOkButton();
				//報酬の個数を数える
				int incentiveCount = 0;
				int valiableCompare = 0;
				for(int i =0;i<m_EventIncentiveTotalList.Count;i++)
				{
					if(i==0){
						valiableCompare = m_EventIncentiveTotalList[i].DestroyNum;
						incentiveCount++;
					}else
					{
						//前の報酬獲得数と比較
						if(m_EventIncentiveTotalList[i].DestroyNum == valiableCompare)
						{
							incentiveCount++;
						}
					}
				}


				var ei = m_EventIncentiveTotalList[0];
				m_resultTotalNum.text = ei.DestroyNum.ToString()+Util.Translate("BATTLE_RESULT_DEFEAT_NUM");
				m_wakuAnimator.SetTrigger("open");
				iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", 0.5f, "easetype", iTween.EaseType.linear,"onupdate",(System.Action<float>)(val => {
					foreach(var textMesh in m_TextMeshSet){
						textMesh.color = new Color(textMesh.color.r,textMesh.color.g,textMesh.color.b,val);
					}
					foreach(var exSpriteBorder in m_ExSpriteBorderSet){
						if(exSpriteBorder.name == RESULT_OK_NAME)
							exSpriteBorder.color = new Color(exSpriteBorder.color.r,exSpriteBorder.color.g,exSpriteBorder.color.b,1);
						else
							exSpriteBorder.color = new Color(exSpriteBorder.color.r,exSpriteBorder.color.g,exSpriteBorder.color.b,val);
					}
					foreach(var spriteRenderer in m_SpriteRendererSet){
						if(spriteRenderer.name == RESULT_OK_NAME)
							spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b,1);
						else
							spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b,val);
					}
					
				}),"oncomplete",(System.Action)(()=>{
					foreach(var textMesh in m_TextMeshSet){
						textMesh.color = new Color(textMesh.color.r,textMesh.color.g,textMesh.color.b,1);
					}
					foreach(var exSpriteBorder in m_ExSpriteBorderSet){
						exSpriteBorder.color = new Color(exSpriteBorder.color.r,exSpriteBorder.color.g,exSpriteBorder.color.b,1);
					}
					foreach(var spriteRenderer in m_SpriteRendererSet){
						spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b,1);
					}

					// アイテム取得描画

					App.StopSound();
					m_CountSeNum = 0;
					for( int i = 0; i < incentiveCount; i++ )
					{
						GameObject o = CreateIncentiveTotalBox( m_EventIncentiveTotalList[i], i, incentiveCount );
						m_clearIncentiveList.Add( o );
					}
					App.PlaySound( "BATTLE_RESULT_BONUS", 1.0f, false );
					Util.SetTimeout( () => {
						m_resultOkButton.SetActive( true );
					},1.5f );

					// 描画したEI削除
					for(int i = incentiveCount -1; i >= 0;i--)
					{
						m_EventIncentiveTotalList.RemoveAt(i);
					}



					SetPage(CurrentPage);
				})));

			});
		}

		/// <summary>
		/// Counts the text from 0 up to cnt after a 0.5 s delay. Under 50 takes 0.5 s, 50 to 99
		/// takes 1.0 s, and 100 or more takes 1.5 s. For cnt 0 the callback is routed through a
		/// 0-second timeout rather than called directly, so a callback that resumes the iterator is
		/// not invoked from inside the iterator's current step.
		/// </summary>
		private void CountUpAnimation( TextMesh t, int cnt, Action callback ){
			if( cnt == 0)
			{
				Util.SetTimeout( 0f, () => {
					callback();
				});
				return;
			}
			// upするスピード調整
			float _spedTime = 1.5f;
			if(cnt <100)
			{
				_spedTime = 1.0f;
                if(cnt <50)
				{
					_spedTime = 0.5f;
				}
			}



			iTween.ValueTo( t.gameObject, iTween.Hash(
				"from", 0f,
				"to", 1f,
				"time", _spedTime,
				"delay", 0.5f,
				"easetype", iTween.EaseType.linear,
				"onstart", (Action)(() => {
					if( m_CountSeNum < (int)1.0f ) App.PlaySound( "BATTLE_RESULT_POINT", 1.0f, false );
					m_CountSeNum++;
				}),
				"onupdate", (Action<float>)((val) => {
					// The shown value is cnt times progress, rounded. For cnt 80 at val 0.5 the
					// text shows "40".
					t.text = Convert.ToInt32(( cnt * val )).ToString();
				}),
				"oncomplete", (Action)(() => {
					// Completion stops all sound, not just the point sound, and then hands control
					// to the callback.
					m_CountSeNum --;
					App.StopSound();
					callback();
				})
			));

		}

		/// <summary>
		/// Same timing, sound and rounding rules as the TextMesh overload, applied to an
		/// exSpriteFont.
		/// </summary>
		private void CountUpAnimation( exSpriteFont t, int cnt, Action callback ){
			if( cnt == 0)
			{
				Util.SetTimeout( 0f, () => {
					callback();
				});
				return;
			}
			
			// upするスピード調整
			float _spedTime = 1.5f;
			if(cnt <100)
			{
				_spedTime = 1.0f;
                if(cnt <50)
				{
					_spedTime = 0.5f;
				}
			}



			iTween.ValueTo( t.gameObject, iTween.Hash(
				"from", 0f,
				"to", 1f,
				"time", _spedTime,
				"delay", 0.5f,
				"easetype", iTween.EaseType.linear,
				"onstart", (Action)(() => {
					if( m_CountSeNum < (int)1.0f ) App.PlaySound( "BATTLE_RESULT_POINT", 1.0f, false );
						m_CountSeNum++;
				}),
				"onupdate", (Action<float>)((val) => {
					t.text = Convert.ToInt32(( cnt * val )).ToString();
				}),
				"oncomplete", (Action)(() => {
					m_CountSeNum --;
					App.StopSound();
					callback();
				})
			));
		}

		/// <summary>
		/// Reveals the detail texts that Init hid and counts destroyExp up on m_destroyedExp. The
		/// callback resumes the iterator at DestroyCountUpAnimationComplete.
		/// </summary>
		private void DestroyCountUpAnimation()
		{
			App.StopSound();
			int exp = ResultJson.GetField( "destroyExp" ).i;

			m_destroyedDetailNum.gameObject.SetActive( true );
			m_destroyedDetailPoint.gameObject.SetActive( true );
			m_destroyedSumNum.gameObject.SetActive( true );

			m_CountSeNum = 0;

			CountUpAnimation( m_destroyedExp, exp, () => {
				m_ShowResultEnumerator.MoveNext();
				return;
			});

		}


		/// <summary>
		/// The tween is stopped only for a nonzero value, because a zero value never started one.
		/// Writing the final value makes a skipped count and a finished count end on the same
		/// number.
		/// </summary>
		private void DestroyCountUpAnimationComplete()
		{
			int exp = ResultJson.GetField( "destroyExp" ).i;
			if( exp !=0 ) iTween.Stop( m_destroyedExp.gameObject );
			m_destroyedExp.text = exp.ToString();
		}
		/// <summary>
		/// Same pattern as the destroy stage, using mutualFollowExp.
		/// </summary>
		private void FollowCountUpAnimation()
		{
			App.StopSound();
			int followExp = ResultJson.GetField( "mutualFollowExp" ).i;
			m_CountSeNum = 0;

			CountUpAnimation( m_followExp, followExp, () => {
				m_ShowResultEnumerator.MoveNext();
				return;
			});

		}
		private void FollowCountUpAnimationComplete()
		{
			App.StopSound();
			int followExp = ResultJson.GetField( "mutualFollowExp" ).i;
			if( followExp !=0 ) iTween.Stop( m_followExp.gameObject );
			m_followExp.text = followExp.ToString();
		}

		/// <summary>
		/// Same pattern, using the total exp. Its completion also shows or hides the max-exp label.
		/// </summary>
		private void SumCountUpAnimation()
		{
			App.StopSound();
			int sumExp = ResultJson.GetField( "exp" ).i;

			m_CountSeNum = 0;


			CountUpAnimation( m_sumExp, sumExp, () => {
				m_ShowResultEnumerator.MoveNext();
				return;
			});

		}

		private void SumCountUpAnimationComplete()
		{
			int sumExp = ResultJson.GetField( "exp" ).i;
			if( sumExp !=0 ) iTween.Stop( m_sumExp.gameObject );
			m_sumExp.text = sumExp.ToString();


			CheckMaxExp();
		}

		/// <summary>
		/// A missing maxExpFlg leaves the label hidden.
		/// </summary>
		private void CheckMaxExp()
		{
			bool flg = false;
			if( ResultJson.HasField( "maxExpFlg") )
			{
				flg = ResultJson.GetField("maxExpFlg").b;
			}

			m_maxExpText.SetActive( flg );
			return;
		}

		/// <summary>
		/// Keeps a reward when its chara or item is non-null, or its money or charaExp is positive.
		/// Example: chara and item null with charaExp 300 is kept, and with everything null or zero
		/// it is dropped. The iterator resumes after 1.5 s if any box was built, otherwise after
		/// 0.5 s.
		/// </summary>
		private void ShowGetItems(){
			App.StopSound();
			getIncentiveFlg = false;
			m_CountSeNum = 0;
			m_clearIncentiveList.Clear();

			JSONObject clearIncentive;

			var _clearIncentiveList = new List<JSONObject>();

			if( ResultJson.HasField("incentives") && ResultJson.GetField("incentives").type != JSONObject.Type.NULL)
			{
				clearIncentive = ResultJson.GetField("incentives");
				foreach( JSONObject j in clearIncentive.list)
				{
					// chara and item are read without HasField, so every reward entry is expected
					// to carry both keys, even if null.
					if((j.GetField("chara").type == JSONObject.Type.NULL && j.GetField("item").type == JSONObject.Type.NULL) &&
					   !((j.HasField("money") && j.GetField("money").type != JSONObject.Type.NULL && (int)j.GetField("money").n > 0) ||
				      (j.HasField("charaExp") && j.GetField("charaExp").type != JSONObject.Type.NULL && (int)j.GetField("charaExp").n > 0)))
				    {
						getIncentiveFlg = false;
					}else{
						getIncentiveFlg = true;
					}
					if( getIncentiveFlg ) _clearIncentiveList.Add( j );
				}
			}
			if( _clearIncentiveList.Count > 0 ) 
			{
				App.StopSound();
				int count = _clearIncentiveList.Count;
				for( int i = 0; i < count; i++ )
				{
					GameObject o = new GameObject();

					o = CreateIncentiveBox( _clearIncentiveList[i], i, count );
					m_clearIncentiveList.Add( o );
				}
				App.PlaySound( "BATTLE_RESULT_BONUS", 1.0f, false );
			}
			
			
			// 表示でないなら待ち時間0.5秒有、表示であれば報酬獲得の間に見る
			float waitTime = 0.5f;
			if( _clearIncentiveList.Count > 0 ) waitTime = 1.5f;

			Util.SetTimeout( waitTime, () => {
				m_ShowResultEnumerator.MoveNext();
			});
		}

		private void ShowGetItemsComplete()
		{
		}



		/// <summary>
		/// Inside this method ResultJson is the reward parameter, which hides the class property.
		/// Boxes sit at x -100/100 for two rewards and -150/0/150 for three, and any other count
		/// puts every box at 0.
		/// </summary>
		private GameObject CreateIncentiveBox( JSONObject ResultJson, int no , int maxCount )
		{
			JSONObject j = ResultJson;
			GameObject clearIncentiveBox = null;
			bool pConChara = false;
			clearIncentiveBox = new GameObject();

			clearIncentiveBox.name = "ClearIncentiveBox";
			clearIncentiveBox.transform.parent = m_IncentiveBonus.transform;
			//わかりやすく生成位置指定(仮)
			float xpos = 0;
			if( maxCount == 2 )
			{
				if( no == 0 )
				{
					xpos = -100;
				}
				else if( no == 1 )
				{
					xpos = 100;
				}
			}
			else if( maxCount == 3 )
			{
				if( no == 0 )
				{
					xpos = -150;
				}
				else if( no == 1 )
				{
					xpos = 0;
				}
				else if( no == 2 )
				{
					xpos = 150;
				}
			}

			// 絵のずれ調整
			float itemTextOffset = -40;

			// キャラの場合は微妙にずらす
			if( j.HasField( "chara" ) && j.GetField( "chara" ).type != JSONObject.Type.NULL )
			{
				itemTextOffset = -30;
				pConChara = true;
			}


			clearIncentiveBox.transform.localPosition = new Vector3 (xpos, -40, 0);

			var clearIncentive = Instantiate(m_clearIncentivePrefab) as ResultClearIncentive;

			clearIncentive.transform.parent = clearIncentiveBox.transform;
			clearIncentive.transform.localPosition = new Vector3 (0, -30, -1);
			clearIncentive.gameObject.layer = LayerMask.NameToLayer("BattleUI");

			clearIncentive.Init (j,itemTextOffset);

			// キャラ以外は遅れてカウントアップ
			if(!pConChara)
			{
				// After 1.5 s, looks up the ResultClearIncentive as the box's first child and
				// counts its item number up, then writes the exact value.
				Util.SetTimeout( 1.5f, () => {
					ResultClearIncentive clearIncentiveLocal = clearIncentiveBox.transform.GetChild(0).gameObject.GetComponent<ResultClearIncentive>();
					
					if( clearIncentiveLocal.m_itemNum > 0 ) 
					{
						// カウントアップアニメーション
						CountUpAnimation( clearIncentiveLocal.m_itemNumText, clearIncentiveLocal.m_itemNum, () => {
							clearIncentiveLocal.m_itemNumText.text = clearIncentiveLocal.m_itemNum.ToString();
						});
					}
				});
			}

			return clearIncentiveBox;
		}

		/// <summary>
		/// Parents boxes under the best bonus node at y -20. The x position depends on the
		/// milestone index no, so every reward of one milestone gets the same x. The delayed
		/// count-up targets only the last box, and is skipped when any reward in the milestone is a
		/// character.
		/// </summary>
		private GameObject CreateIncentiveBestBox( EventIncentive ei, int no, int maxCount )
		{
			GameObject clearIncentiveBox = null;
			bool pConChara = false;
			// Each reward in the milestone replaces clearIncentiveBox; earlier boxes are added to
			// m_clearIncentiveList here and the last one is returned, and pConChara stays true
			// once any reward is a character.
			foreach( var reward in ei.Incentives )
			{
				if( clearIncentiveBox != null ) m_clearIncentiveList.Add( clearIncentiveBox );
				clearIncentiveBox = new GameObject();
				
				clearIncentiveBox.name = "ClearIncentiveBox";
				clearIncentiveBox.transform.parent = m_resultBestBonus.transform;
				//わかりやすく生成位置指定(仮)
				float xpos = 0;
				if( maxCount == 2 )
				{
					if( no == 0 )
					{
						xpos = -100;
					}
					else if( no == 1 )
					{
						xpos = 100;
					}
				}
				else if( maxCount == 3 )
				{
					if( no == 0 )
					{
						xpos = -150;
					}
					else if( no == 1 )
					{
						xpos = 0;
					}
					else if( no == 2 )
					{
						xpos = 150;
					}
				}
				
				// 絵のずれ調整
				float itemTextOffset = -40;
				
				// キャラの場合は微妙にずらす
				if( reward.HasField( "chara" ) && reward.GetField( "chara" ).type != JSONObject.Type.NULL )
				{
					itemTextOffset = -30;
					pConChara = true;
				}
				clearIncentiveBox.transform.localPosition = new Vector3 (xpos, -20, 0);
				
				var clearIncentive = Instantiate(m_clearIncentivePrefab) as ResultClearIncentive;
				
				clearIncentive.transform.parent = clearIncentiveBox.transform;
				clearIncentive.transform.localPosition = new Vector3 (0, -30, -1);
				clearIncentive.gameObject.layer = LayerMask.NameToLayer("BattleUI");
				
				clearIncentive.Init (reward,itemTextOffset);
			}

			// キャラ以外は遅れてカウントアップ
			if(!pConChara)
			{
				Util.SetTimeout( 1.5f, () => {
					ResultClearIncentive clearIncentive = clearIncentiveBox.transform.GetChild(0).gameObject.GetComponent<ResultClearIncentive>();

					if( clearIncentive.m_itemNum > 0 ) 
					{
						// カウントアップアニメーション
						CountUpAnimation( clearIncentive.m_itemNumText, clearIncentive.m_itemNum, () => {
							clearIncentive.m_itemNumText.text = clearIncentive.m_itemNum.ToString();
						});
					}
				});
			}
			
			return clearIncentiveBox;
		}

		/// <summary>
		/// Same construction as CreateIncentiveBestBox, with boxes parented under the total bonus
		/// node.
		/// </summary>
		private GameObject CreateIncentiveTotalBox( EventIncentive ei ,int no, int maxCount )
		{
			GameObject clearIncentiveBox = null;
			bool pConChara = false;
			foreach( var reward in ei.Incentives )
			{
				if( clearIncentiveBox != null ) m_clearIncentiveList.Add( clearIncentiveBox );
				clearIncentiveBox = new GameObject();
				
				clearIncentiveBox.name = "ClearIncentiveBox";
				clearIncentiveBox.transform.parent = m_resultTotalBonus.transform;
				//わかりやすく生成位置指定(仮)
				float xpos = 0;
				if( maxCount == 2 )
				{
					if( no == 0 )
					{
						xpos = -100;
					}
					else if( no == 1 )
					{
						xpos = 100;
					}
				}
				else if( maxCount == 3 )
				{
					if( no == 0 )
					{
						xpos = -150;
					}
					else if( no == 1 )
					{
						xpos = 0;
					}
					else if( no == 2 )
					{
						xpos = 150;
					}
				}
				// 絵のずれ調整
				float itemTextOffset = -40;
				
				// キャラの場合は微妙にずらす
				if( reward.HasField( "chara" ) && reward.GetField( "chara" ).type != JSONObject.Type.NULL )
				{
					itemTextOffset = -30;
					pConChara = true;
				}
				clearIncentiveBox.transform.localPosition = new Vector3 (xpos, -20, 0);
				
				var clearIncentive = Instantiate(m_clearIncentivePrefab) as ResultClearIncentive;
				
				clearIncentive.transform.parent = clearIncentiveBox.transform;
				clearIncentive.transform.localPosition = new Vector3 (0, -30, -1);
				clearIncentive.gameObject.layer = LayerMask.NameToLayer("BattleUI");
				
				clearIncentive.Init (reward,itemTextOffset);
			}
			// キャラ以外は遅れてカウントアップ
			if(!pConChara)
			{
				Util.SetTimeout( 1.5f, () => {
					ResultClearIncentive clearIncentive = clearIncentiveBox.transform.GetChild(0).gameObject.GetComponent<ResultClearIncentive>();
					
					if( clearIncentive.m_itemNum > 0 ) 
					{
						// カウントアップアニメーション
						CountUpAnimation( clearIncentive.m_itemNumText, clearIncentive.m_itemNum, () => {
							clearIncentive.m_itemNumText.text = clearIncentive.m_itemNum.ToString();
						});
					}
				});
			}
			
			return clearIncentiveBox;
		}


		/// <summary>
		/// Moves the button on-screen, ends the tap-to-skip window, and clears isShow. CurrentState
		/// has been Idle since SetPage in ShowInnerFrame, so an OK release is accepted from here.
		/// </summary>
		private void ShowOkButton() {
			// ボタンを表示する
			m_resultOkButton.transform.localPosition = new Vector3( 0, -530, -1 );
			isPlayingResult = false;
			isShow = false;
		}

		/// <summary>
		/// The page argument is not read. Only the state is reset to Idle.
		/// </summary>
		public void SetPage( int page )
		{
			CurrentState = State.Idle;
			return;
		}

		/// <summary>
		/// A press while the result is playing skips one stage. A press on the OK button, found by
		/// raycast, arms the tap and plays touchStart. A release in Idle then acts 1 s later: it
		/// shows the next best page, else the next total page, else the follow prompt or the battle
		/// close.
		/// </summary>
		public override void HandleMouseButton() {

			// クリック時に結果表示を飛ばせるように
			if( Input.GetMouseButtonDown( 0 ) && isPlayingResult == true )
			{
				m_ShowResultEnumerator.MoveNext();
			}

			// タッチ開始
			if( Input.GetMouseButtonDown( 0 ) )
			{
				m_buttonDownPosX = Input.mousePosition.x;
				BattleUIButton.Type uiButton = BattleUIButton.Raycast( Input.mousePosition, null );
				switch( uiButton )
				{
					case BattleUIButton.Type.ResultOk:
						m_tapType = TapType.OK;
						ResetTrigger();
						m_resultButtonAnimator.SetTrigger( "touchStart" );
						break;
					default:
						break;
				}
			}



			// A release outside Idle leaves m_tapType as it is.
			if( Input.GetMouseButtonUp( 0 ) && CurrentState == State.Idle )
			{
				switch( m_tapType )
				{
				case TapType.OK:
					// ボタンを押した時
					CurrentState = State.Wait;
					ResetTrigger();
					m_resultButtonAnimator.SetTrigger( "touch" );
					App.StopSound();
					App.PlaySound( "OK", 1.0f, false );
					Util.SetTimeout( 1.0f, () => {
						if( m_EventIncentiveBestList.Count > 0)
						{
							for( int i = 0; i < m_clearIncentiveList.Count; i++ )
							{
								GameObject o = m_clearIncentiveList[i];
								Destroy( o );
							}
							m_clearIncentiveList.Clear();
							m_resultOkButton.SetActive( false );
							ShowResultBestFrame();
						}
						else
						{
							if( m_EventIncentiveTotalList.Count > 0)
							{
								for( int i = 0; i < m_clearIncentiveList.Count; i++ )
								{
									GameObject o = m_clearIncentiveList[i];
									Destroy( o );
								}
								m_clearIncentiveList.Clear();
								m_resultOkButton.SetActive( false );
								ShowResultTotalFrame();
							}
							else
							{
								for( int i = 0; i < m_clearIncentiveList.Count; i++ )
								{
									GameObject o = m_clearIncentiveList[i];
									Destroy( o );
								}
								m_clearIncentiveList.Clear();

								// フォロー状況のチェックをして、フォロー可能ならフォローの描画
								if( ResultJson.HasField( "helpUser" ) && 
									ResultJson.GetField("helpUserStatus").i == 0 && 
									ResultJson.HasField( "helpUserAbleFollow" ) &&
									ResultJson.GetField("helpUserAbleFollow").b)
								{
									// Only one prompt is created. In that case the battle closes
									// through the prompt's callback instead of here.
									if( m_followConfirm == null )
									{
										m_followConfirm = Instantiate(m_followConfirmPrefab) as FollowConfirm;
										m_followConfirm.Init(ResultJson.GetField("helpUser"), ()=>{
											battleController.Close(string.Empty, false);
										});
										m_followConfirm.transform.localPosition = new Vector3( 0, 0, -100 );
									}
								}
								else
								{
									battleController.Close(string.Empty, false);
								}

							}


						}
					});
					break;
				default:
					break;
				}

				m_tapType = TapType.None;
			}
		}

		/// <summary>
		/// Clears all three button triggers so a pending one cannot fire after the trigger set
		/// next.
		/// </summary>
		private void ResetTrigger() {
			m_resultButtonAnimator.ResetTrigger( "touchStart" );
			m_resultButtonAnimator.ResetTrigger( "touchEnd" );
			m_resultButtonAnimator.ResetTrigger( "touch" );
		}
	}
}
