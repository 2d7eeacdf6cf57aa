/*
 * Shared base for the gacha top views. Subclasses supply the layout, banners and item slides,
 * while this class holds the gacha list, page and more states, banner index and tab lock. Draw
 * resets per-list state and locks tabs. Going back from the content page chains slide-down, page
 * switch, list redraw and slide-in, and unlocks tabs only when the last slide completes. Banner
 * paging wraps around, and when a subclass calls CheckAutoBannerSwipe every frame it advances on
 * its own every five seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tallafen.Common;
using Tallafen.Gacha.Data;

namespace Tallafen.Gacha
{
	/// <summary>
	/// ガチャtopビュー（クッキー・シナリオ）の共通部分
	/// リストページとコンテンツページの切り替え、バナーの送り、キャラサムネイルの生成、スライド範囲の通知を行う
	/// </summary>
	public abstract class GachaTopViewAbstract : MonoBehaviour
	{
		public enum PageState
		{
			LIST,
			CONTENT,
		}

		public enum MoreState
		{
			Close,
			Open,
		}

		public enum ThumbnailType
		{
			Small,
			Vertical,
			Bust,
		}

		/// <summary>
		/// バナーの自動送りの間隔（秒）
		/// </summary>
		private const float AUTO_BANNER_SWIPE_TIME = 5.0f;

		#region serializeField
		[SerializeField] protected GameObject m_ListPage;
		[SerializeField] protected GameObject m_ContentPage;
		[SerializeField] protected GameObject m_GachaBox;
		[SerializeField] protected GameObject m_SingleGachaButton;
		[SerializeField] protected GameObject m_SingleGachaLoadButton;
		[SerializeField] protected GameObject m_PackGachaButton;
		[SerializeField] protected GameObject m_PackGachaLoadButton;
		[SerializeField] protected exSpriteFont m_Gold;
		[SerializeField] protected exSpriteBorder m_CharaListBox;
		[SerializeField] protected GameObject m_CharaSuperRareList;
		[SerializeField] protected GameObject m_CharaRareList;
		[SerializeField] protected GameObject m_CharaNormalList;
		[SerializeField] protected GameObject m_OtherBox;
		[SerializeField] protected GameObject m_OtherContentNotes;
		[SerializeField] protected GameObject m_OpenMoreButton;
		[SerializeField] protected GameObject m_CloseMoreButton;
		[SerializeField] protected GameObject m_MoreNormalChara;
		[SerializeField] protected GameObject m_CharaBigThumbPrefab;
		[SerializeField] protected GameObject m_CharaThumbPrefab;
		[SerializeField] protected GameObject m_CharaNormalPlusPrefab;
		[SerializeField] protected GameObject m_CharaRareNewFramePrefab;
		[SerializeField] protected GameObject m_GachaBoxBannersAndArrows;
		[SerializeField] protected GameObject m_Banners;
		[SerializeField] protected GameObject m_CurrentBanner;
		[SerializeField] protected GameObject m_PrevBanner;
		[SerializeField] protected GameObject m_NextBanner;
		[SerializeField] protected GameObject m_GachaBannerPrevButton;
		[SerializeField] protected GameObject m_GachaBannerNextButton;
		[SerializeField] protected SlideBanner m_SlideBanner;
		#endregion

		protected GachaController m_GachaController;
		protected TextureManager m_TextureManager;
		protected List<Data.Gacha> m_GachaDataList = new List<Data.Gacha>();
		protected Data.Gacha m_GachaData;
		protected PageState m_PageState = PageState.LIST;
		protected MoreState m_MoreState = MoreState.Close;
		/// <summary>
		/// True while a slide sequence runs. OnTouchBackButton ignores touches while it is set and
		/// clears it only in the final slide-in callback.
		/// </summary>
		protected bool m_IsLockTab;
		/// <summary>
		/// Index into bannerCharas, kept within 0..Count-1 by MoveBanner.
		/// </summary>
		protected int m_BannerIndex;
		protected List<Chara> bannerCharas;
		/// <summary>
		/// These three flags are cleared together by MoveBanner before the banners are redrawn.
		/// </summary>
		protected bool m_canDrawCurrentBanner;
		protected bool m_canDrawPrevBanner;
		protected bool m_canDrawNextBanner;
		protected int m_CurrentGold;
		protected int m_BeforeGold;

		/// <summary>
		/// Seconds since the last banner move. Every move, manual or automatic, resets it, and so
		/// does any frame where auto swipe does not apply.
		/// </summary>
		private float m_BannerTimer;
		private List<Action<float>> m_SlideChangeListeners = new List<Action<float>>();

		/// <summary>
		/// タブ切り替えを止めているか（スライド中）
		/// </summary>
		public bool IsLockTab { get { return m_IsLockTab; } }

		#region 抽象メソッド
		public abstract float GetSlideRange();
		protected abstract string GetGachBannerURL(int charaId);
		protected abstract string GetGachaBannerOverURL(int charaId);
		protected abstract float GetMinCharaListBoxHeight();
		protected abstract float GetMaxCharaListBoxHeight();
		protected abstract List<GameObject> GetCharaListItems();
		protected abstract void SlideInItems(Action callback);
		protected abstract void SlideOutItems(Action callback, bool immediate);
		protected abstract void DrawListPage();
		protected abstract void DrawContentPage();
		protected abstract void DrawGachaBoxBanners();
		protected abstract void DrawMoreInfo();
		public abstract void SetEnabledSingleGachaButton(bool enabled);
		public abstract void SetEnabledPackGachaButton(bool enabled);
		public abstract void OnSingleButton();
		#endregion

		/// <summary>
		/// This must run before anything uses m_GachaController or m_TextureManager; each call
		/// creates a new TextureManager.
		/// </summary>
		public virtual void Init(GachaController gachaController)
		{
			m_GachaController = gachaController;
			m_TextureManager = new TextureManager();
		}

		protected virtual void Update()
		{
		}

		/// <summary>
		/// ガチャ一覧を受け取って描画を始める（続きは各ビュー）
		/// </summary>
		public virtual void Draw(List<Data.Gacha> gachaList)
		{
			// The list is stored by reference. The more section is closed, and the banners restart
			// at index 0.
			m_GachaDataList = gachaList;
			m_MoreState = MoreState.Close;
			m_BannerIndex = 0;
			m_BannerTimer = 0f;
			// スライドが終わるまでタブを切り替えさせない
			m_IsLockTab = true;
		}

		/// <summary>
		/// 毎フレームの再描画（所持ゴールド：読み込み済みのmyExtの数）
		/// </summary>
		public void Redraw()
		{
			JSONObject myExt = MyExtModelManager.I.Json;
			if (myExt != null && myExt.HasField("gold"))
			{
				// The gold number is cast to int, dropping any fraction. When myExt or its gold
				// field is missing, the last value read is shown unchanged.
				m_CurrentGold = (int)myExt.GetField("gold").n;
			}
			if (m_BeforeGold != m_CurrentGold)
			{
				m_BeforeGold = m_CurrentGold;
			}
			m_Gold.text = m_CurrentGold.ToString();
		}

		/// <summary>
		/// リストへ戻す（基底では何もしない）
		/// </summary>
		public virtual void Reset()
		{
		}

		/// <summary>
		/// 戻る：コンテンツページからリストページへ
		/// </summary>
		public virtual void OnTouchBackButton()
		{
			// Back is ignored outside the content page, with one gacha or none in the list, or
			// while a slide is running.
			if (m_PageState != PageState.CONTENT || m_GachaDataList.Count <= 1 || m_IsLockTab)
			{
				return;
			}
			m_IsLockTab = true;
			// Each step starts in the previous step's completion callback. The list is drawn only
			// after the content page is fully down, and tabs unlock only after the items have slid
			// in.
			SlideDownContent(() => {
				ChangePageStateState(PageState.LIST);
				DrawListPage();
				SlideInItems(() => {
					m_IsLockTab = false;
				});
			}, false);
		}

		/// <summary>
		/// もっと見る：開く・閉じるボタン共通。開閉を切り替えてキャラリスト以下を描き直す
		/// </summary>
		public void OnTouchMoreButton()
		{
			// One handler serves both the open and close buttons, so it flips the state rather
			// than setting it.
			m_MoreState = m_MoreState == MoreState.Close ? MoreState.Open : MoreState.Close;
			DrawMoreInfo();
		}

		public void SetVisible(bool visible)
		{
			gameObject.SetActive(visible);
		}

		/// <summary>
		/// スライド範囲が変わったときの通知先を登録する
		/// </summary>
		public void AddSlideChangeListener(Action<float> listener)
		{
			m_SlideChangeListeners.Add(listener);
		}

		protected void OnChangeSlideRange()
		{
			// The range is read once, and the same value goes to every listener in the order they
			// were added.
			float range = GetSlideRange();
			foreach (Action<float> listener in m_SlideChangeListeners)
			{
				listener(range);
			}
		}

		protected void ChangePageStateState(PageState state)
		{
			m_PageState = state;
			// Exactly one of the two pages is active afterwards, and listeners are then told the
			// range for the new page.
			m_ListPage.SetActive(state == PageState.LIST);
			m_ContentPage.SetActive(state == PageState.CONTENT);
			OnChangeSlideRange();
		}

		#region スライド
		protected void TweenSlide(GameObject target, Vector3 from, Vector3 to, float delay, Action callback)
		{
			// The target jumps to from first, so the tween always starts there whatever the
			// current position. The move lasts 0.3 s in local space with easeOutCubic.
			target.transform.localPosition = from;
			Hashtable args = iTween.Hash("position", to, "islocal", true, "time", 0.3f, "delay", delay, "easetype", iTween.EaseType.easeOutCubic);
			if (callback != null)
			{
				// The completion callback is attached only when one is given.
				args.Add("oncomplete", callback);
			}
			iTween.MoveTo(target, args);
		}

		/// <summary>
		/// コンテンツページを下から上げる
		/// </summary>
		protected void SlideUpContent(Action callback, bool immediate)
		{
			Vector3 to = m_ContentPage.transform.localPosition;
			to.y = 0f;
			Vector3 from = to;
			// Only y changes: the page rises from 1500 units below to 0, keeping its x and z.
			from.y = -1500f;
			SlideContent(from, to, callback, immediate);
		}

		/// <summary>
		/// コンテンツページを下へ下げる
		/// </summary>
		protected void SlideDownContent(Action callback, bool immediate)
		{
			Vector3 from = m_ContentPage.transform.localPosition;
			from.y = 0f;
			Vector3 to = from;
			to.y = -1500f;
			SlideContent(from, to, callback, immediate);
		}

		private void SlideContent(Vector3 from, Vector3 to, Action callback, bool immediate)
		{
			// Immediate mode jumps to the end and runs the callback at once, within the same call.
			if (immediate)
			{
				m_ContentPage.transform.localPosition = to;
				if (callback != null)
				{
					callback();
				}
				return;
			}
			TweenSlide(m_ContentPage, from, to, 0f, callback);
		}
		#endregion

		#region バナー
		/// <summary>
		/// コンテンツページ表示中は一定時間ごとに次のバナーへ送る
		/// </summary>
		protected void CheckAutoBannerSwipe()
		{
			// Auto swipe needs the content page and at least two banners. Otherwise the timer
			// stays at 0, so leaving and returning starts a fresh five-second count.
			if (m_PageState != PageState.CONTENT || bannerCharas == null || bannerCharas.Count <= 1)
			{
				m_BannerTimer = 0f;
				return;
			}
			m_BannerTimer += Time.deltaTime;
			if (m_BannerTimer >= AUTO_BANNER_SWIPE_TIME)
			{
				// OnTouchNextButton resets the timer through MoveBanner, so the next swipe comes
				// five seconds later.
				OnTouchNextButton();
			}
		}

		public void OnTouchPrevButton()
		{
			MoveBanner(-1);
		}

		public void OnTouchNextButton()
		{
			MoveBanner(1);
		}

		private void MoveBanner(int step)
		{
			m_BannerTimer = 0f;
			if (bannerCharas == null || bannerCharas.Count == 0)
			{
				return;
			}
			// Adding Count keeps the sum non-negative before the modulo, since the C# % operator
			// keeps the sign. With 3 banners, index 0 and step -1 give (0 - 1 + 3) % 3 = 2, and
			// index 2 with step 1 gives 0.
			m_BannerIndex = (m_BannerIndex + step + bannerCharas.Count) % bannerCharas.Count;
			m_canDrawCurrentBanner = false;
			m_canDrawPrevBanner = false;
			m_canDrawNextBanner = false;
			DrawGachaBoxBanners();
		}
		#endregion

		#region キャラ
		protected void DestroyChildren(GameObject parent)
		{
			foreach (Transform child in parent.transform)
			{
				// Destroy is deferred to the end of the frame, so the children stay under parent
				// until then.
				Destroy(child.gameObject);
			}
		}

		/// <summary>
		/// キャラのサムネイルを生成して親の下に置く
		/// </summary>
		protected GameObject CreateChara(GameObject prefab, Chara chara, GameObject parent, Vector3 position, ThumbnailType type)
		{
			GameObject obj = (GameObject)Instantiate(prefab);
			obj.transform.parent = parent.transform;
			obj.transform.localPosition = position;
			// The type picks which component on the instance is set up. The prefab must carry
			// CharaBigThumb for Vertical and CharaThumbCommon for Small.
			switch (type)
			{
			case ThumbnailType.Vertical:
				obj.GetComponent<CharaBigThumb>().ShowGachaChara(chara);
				break;
			case ThumbnailType.Small:
				obj.GetComponent<CharaThumbCommon>().ShowGachaChara(chara);
				break;
			case ThumbnailType.Bust:
				// Bust sets only the name text, and only when a Name/Value child with a TextMesh
				// exists.
				Transform name = obj.transform.FindChild("Name/Value");
				if (name != null && name.GetComponent<TextMesh>() != null)
				{
					name.GetComponent<TextMesh>().text = chara.Name;
				}
				break;
			}
			return obj;
		}

		protected CharaBigThumb CreateCharaBigThumb(Chara chara, GameObject parent, Vector3 position, ThumbnailType type)
		{
			// GetComponent returns null when the instance has no CharaBigThumb.
			return CreateChara(m_CharaBigThumbPrefab, chara, parent, position, type).GetComponent<CharaBigThumb>();
		}

		protected CharaThumbCommon CreateCharaCommon(Chara chara, GameObject parent, Vector3 position, ThumbnailType type)
		{
			return CreateChara(m_CharaThumbPrefab, chara, parent, position, type).GetComponent<CharaThumbCommon>();
		}
		#endregion
	}
}
