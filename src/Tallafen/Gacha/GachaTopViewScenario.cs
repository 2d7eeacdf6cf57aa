/*
 * Shows scenario gacha offers either as a list of sliding banners or as a detail page for one
 * offer, chosen by how many offers Draw receives. Draw sets up the buttons and picks the page.
 * Tapping a list banner slides the list out and builds the detail page, and Reset slides back to
 * the list. The detail page is built top to bottom: featured characters, a super rare row, a rare
 * grid, then the box below. Each list step places the next list's container and records the min or
 * max list box height that DrawMoreInfo later applies. A three-slot banner carousel cycles through
 * the featured characters, and m_IsLockTab is cleared in the final callback of each slide
 * sequence.
 */
using System;
using System.Collections.Generic;


using UnityEngine;

using MiniJSON;

using Tallafen.Gacha.Data;
using Tallafen.Common;
using Tallafen.Units;
using Chara = Tallafen.Gacha.Data.Chara;

namespace Tallafen.Gacha
{
	public class GachaTopViewScenario : GachaTopViewAbstract
	{
		// なるべくスライドが端から端まで行くようにする
		private const float SLIDE_BANNER_HEIGHT = 200.0f;
																					
		[SerializeField] private GameObject m_ListItemPrefab;
		[SerializeField] private GameObject m_CharaScenarioList;
		[SerializeField] private GameObject m_CharaScenarioPrefab;
		public List<GameObject> m_CharaScenarioCharas;
		[SerializeField] private GameObject m_Contents;
		[SerializeField] private GameObject m_NoMessage;

		/// <summary>
		/// Closed and open heights of the character list box. DrawScenratioList sets the min, and
		/// DrawRareList or DrawNormalList sets the max, so both stay 0 until DrawContentPage has
		/// run its list steps.
		/// </summary>
		private float m_MinCharaListBoxHeight;
		private float m_MaxCharaListBoxHeight;

		#region イベント受付
		public override void Init (GachaController gachaController)
		{
			base.Init (gachaController);
		}
		
		/// <summary>
		/// Runs every frame: the auto banner swipe check comes first, then Redraw.
		/// </summary>
		protected override void Update ()
		{
			CheckAutoBannerSwipe ();

			Redraw();
		}

		#endregion

		#region 抽象メソッドオーバーライド

        public override float GetSlideRange()
        {
            float range = 0;
            switch (m_PageState)
            {
                case PageState.LIST:
                    // The list range is total banner height minus 600, floored at 0. Five banners
                    // give 5*200-600 = 400; two banners give -200, which is clamped to 0, so the
                    // list does not scroll.
                    range = (m_GachaDataList.Count * SLIDE_BANNER_HEIGHT) - 600.0f;
                    if (range < 0) range = 0;
                    break;

                case PageState.CONTENT:

                    // The content range is the vertical distance from the gacha box to the notes
                    // block, plus the notes block's height, minus 390. It stays 0 when the top
                    // data has no scenario gachas.
                    if (m_GachaController.TopData.ScenarioGachaList.Count > 0)
                    {
                        float y1 = Mathf.Abs(this.m_GachaBox.transform.position.y - m_OtherContentNotes.transform.position.y);

                        // 登場キャラと除外物が固定なので、このようにしています
                        range = y1 + m_OtherContentNotes.GetComponent<exSpriteBorder>().height - 390.0f;
                    }
                    break;
            }
            return range;
        }

		// Scenario
		protected override string GetGachBannerURL (int charaId)
		{
			// The gacha id fills {0} and the character id becomes the file name, so gacha 7 and
			// character 12 give gacha/banner/story/7/12.png.
			return string.Format ("gacha/banner/story/{0}/" + charaId.ToString() + ".png", m_GachaData.Id);
		}

		protected override string GetGachaBannerOverURL (int charaId)
		{
			// The overlay path depends only on the gacha id; charaId is not used.
			return string.Format ("gacha/banner/story/{0}/chapter.png", m_GachaData.Id);
		}

		protected override float GetMinCharaListBoxHeight ()
		{
			return m_MinCharaListBoxHeight;
		}

		protected override float GetMaxCharaListBoxHeight ()
		{
			return m_MaxCharaListBoxHeight;
		}

		/// <summary>
		/// Collects children in super rare, rare, then normal order. DrawMoreInfo uses this list to
		/// hide characters that fall below the box underneath.
		/// </summary>
		protected override List<GameObject> GetCharaListItems ()
		{
			List<GameObject> result = new List<GameObject>();
			foreach(Transform obj in m_CharaSuperRareList.transform)
			{
				result.Add(obj.gameObject);
			}
			foreach(Transform obj in m_CharaRareList.transform)
			{
				result.Add(obj.gameObject);
			}
			foreach(Transform obj in m_CharaNormalList.transform)
			{
				result.Add(obj.gameObject);
			}
			return result;
		}
		
		#endregion
		
		#region 描画 - ビュー

		/// <summary>
		/// Slides each list banner in from x = 1000 to x = 0, each starting 0.1 later than the one
		/// before. Only the last banner's tween carries the callback, so it fires once when the
		/// final banner arrives, and not at all when the list has no children.
		/// </summary>
		protected override void SlideInItems (Action callback)
		{
			int count = 0;
			foreach(Transform tf in this.m_ListPage.transform)
			{
				Vector3 from = tf.transform.localPosition;
				from.x = 1000.0f;
				Vector3 to = tf.transform.localPosition;
				to.x = 0.0f;
				TweenSlide(tf.gameObject, from, to, 0.1f*count, count == (this.m_ListPage.transform.childCount - 1) ? callback : null);
				count++;

			}
		}

		protected override void SlideOutItems (Action callback, bool immediate)
		{
			// Immediate mode jumps banners straight to x = -1000 and calls back synchronously;
			// otherwise they tween out with the same stagger as SlideInItems.
			if(immediate)
			{
				foreach(Transform tf in this.m_ListPage.transform)
				{
					Vector3 from = tf.transform.localPosition;
					from.x = -1000.0f;
					tf.transform.localPosition = from;
				}
				if(callback != null) callback();
			}
			else
			{
				int count = 0;
				foreach(Transform tf in this.m_ListPage.transform)
				{
					Vector3 from = tf.transform.localPosition;
					from.x = 0.0f;
					Vector3 to = tf.transform.localPosition;
					to.x = -1000.0f;
					TweenSlide(tf.gameObject, from, to, 0.1f*count, count == (this.m_ListPage.transform.childCount - 1) ? callback : null);
					count++;
				}
			}
		}

		public override void Draw(List<Data.Gacha> gachaList)
		{
			base.Draw(gachaList);

			this.m_PackGachaButton.SetActive(m_GachaController.IsOpenPack);

			// パック無し
			if(m_GachaController.IsOpenPack == false)
			{
				// ボタンの位置
				exSpriteBorder border = m_GachaBox.GetComponent<exSpriteBorder>();
				// Without packs the pack button is hidden. The gacha box therefore shrinks by 150,
				// and the single buttons, gold display, character list box and box below move up
				// to close the gap.
				border.height = border.height - 150.0f;
				border.offset = new Vector2(0.0f, 0.0f);
				TransformWrapper.SetLocalPositionY(m_SingleGachaButton.transform, m_SingleGachaButton.transform.localPosition.y + 10); 
				TransformWrapper.SetLocalPositionY(m_SingleGachaLoadButton.transform, m_SingleGachaLoadButton.transform.localPosition.y + 10); 
				TransformWrapper.SetLocalPositionY(m_Gold.gameObject.transform, m_Gold.transform.localPosition.y + 140); 

				// キャラリストの位置
				TransformWrapper.SetLocalPositionY(m_CharaListBox.transform, m_CharaListBox.transform.localPosition.y + 140);

				// その他の位置
				TransformWrapper.SetLocalPositionY(m_OtherBox.transform, m_OtherBox.transform.localPosition.y + 140);
			}

			// A configured story button image replaces the stock button. Both single buttons are
			// hidden, and the load button reappears with an alpha-blended shader once its texture
			// has loaded. The pack block below does the same for the pack buttons.
			if(m_GachaController.StoryButtonPath != string.Empty)
			{
				m_SingleGachaLoadButton.gameObject.SetActive(false);
				m_SingleGachaButton.gameObject.SetActive(false);
				new TextureManager().Load(m_SingleGachaLoadButton, m_GachaController.StoryButtonPath, () => {
					m_SingleGachaLoadButton.gameObject.SetActive(true);
					m_SingleGachaLoadButton.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
					return 1;
				});
			}

			if(m_GachaController.StoryPackButtonPath != string.Empty)
			{
				m_PackGachaLoadButton.gameObject.SetActive(false);
				m_PackGachaButton.gameObject.SetActive(false);
				new TextureManager().Load(m_PackGachaLoadButton, m_GachaController.StoryPackButtonPath, () => {
					m_PackGachaLoadButton.gameObject.SetActive(true);
					m_PackGachaLoadButton.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
					return 1;
				});
			}

			// ガチャリストが複数場合はリスト表示
			if(gachaList.Count > 1)
			{
				// With several offers the list is built and shown, and tabs unlock once every
				// banner has slid in.
				DrawListPage();
				ChangePageStateState (PageState.LIST);

				SlideInItems(() => {
					m_IsLockTab = false;
				});
				m_NoMessage.SetActive(false);

			}
			// ガチャリストが1つの場合はコンテンツ表示
			else if(gachaList.Count == 1)
			{
				// A single offer skips the list and opens its detail page directly. With no offers
				// the content state is still selected, but its contents are hidden behind the
				// no-offers message.
				m_GachaData = m_GachaDataList[0];
				DrawContentPage();
				ChangePageStateState (PageState.CONTENT);
				
				SlideUpContent(() => {
					m_IsLockTab = false;
				}, true);
				m_Contents.SetActive(true);
				m_NoMessage.SetActive(false);
			}
			else
			{
				ChangePageStateState (PageState.CONTENT);
				
				SlideUpContent(() => {
					m_IsLockTab = false;
				}, true);
				m_Contents.SetActive(false);
				m_NoMessage.SetActive(true);
			}
		}

		protected override void DrawListPage()
		{
			// The list is rebuilt from scratch, so a repeat call replaces the banners rather than
			// appending to them.
			DestroyChildren(m_ListPage);
			for(int i = 0; i < m_GachaDataList.Count; i++)
			{
				DrawListItem(i, m_GachaDataList[i]);
			}
		}
		
		private void DrawListItem(int index, Data.Gacha gacha)
		{
			GameObject item = Instantiate (m_ListItemPrefab) as GameObject;
			item.transform.parent = m_ListPage.transform;
			// Banner i sits at y = -i*200 and starts off-screen at x = 1000, where SlideInItems
			// picks it up; index 3 starts at (1000, -600).
			item.transform.localPosition = (Vector3.down * index * SLIDE_BANNER_HEIGHT) + (Vector3.right * 1000.0f);
			item.SetActive(false);
			// The item is hidden until its banner texture has loaded.
			m_TextureManager.Load(item, string.Format ("gacha/banner/story-list/{0}.png", gacha.Id), () => {
				item.SetActive(true);
				return 1;
			});

			// NEW
			item.transform.FindChild ("New").gameObject.SetActive(gacha.IsNew);

			// イベント
			SlideListEventHandler handler = item.GetComponent<SlideListEventHandler>();
			// Touches are routed back to this object's OnTouchListItem, with the list index passed
			// as a string.
			handler.controller = base.gameObject;
			handler.fn = "OnTouchListItem";
			handler.param = index.ToString();
		}
		
		public void OnTouchListItem (SlideListEventHandler eventHandler)
		{
			int index = 0;
			// A param that does not parse leaves index at 0, which selects the first offer.
			Int32.TryParse(eventHandler.param, out index); 
			if(index < 0 || m_GachaDataList.Count < index) return;

			eventHandler.animation.Stop();
			eventHandler.animation.Play("TouchButton");
			m_GachaData = m_GachaDataList[index];

			m_IsLockTab = true;
			// The steps are chained through callbacks: slide the list out, then switch state,
			// build the detail page and slide it up, and only after that unlock tabs.
			SlideOutItems(() => {
				ChangePageStateState(PageState.CONTENT);
				DrawContentPage();
				SlideUpContent(() => {
					m_IsLockTab = false;
				}, false);
			}, false);
		}

		public void OnTouchListItemByIndex (int index)
		{
			// Same flow as a tap, but with no touch animation, and both slides run in immediate
			// mode.
			if(index < 0 || m_GachaDataList.Count < index) return;

			m_GachaData = m_GachaDataList[index];

			m_IsLockTab = true;
			SlideOutItems(() => {
				ChangePageStateState(PageState.CONTENT);
				DrawContentPage();
				SlideUpContent(() => {
					m_IsLockTab = false;
				}, true);
			}, true);
		}

		protected override void DrawContentPage()
		{
			// Order matters here. The featured list sets the min box height and the rare list sets
			// the max before DrawMoreInfo applies one of them. bannerCharas must also be set
			// before the banner index is reset and the banners are drawn.
			DrawScenratioList (m_GachaData.GetScenarioCharaList ());
			DrawSuperRareList (m_GachaData.GetSuperRareCharaList ());
			DrawRareList (m_GachaData.GetRareCharaList ());
			DrawMoreInfo ();
			SetBannerCharas(m_GachaData.GetScenarioCharaList ());
			m_BannerIndex = 0;
			DrawGachaBoxBanners ();
			DrawGachaBoxBannerOver ();

			m_GachaBannerPrevButton.SetActive (true);
			m_GachaBannerNextButton.SetActive (true);

			// The cast gives null if the current view is not a GachaTopView, and that value is
			// passed straight to the slide banner.
			GachaTopView topView = this.m_GachaController.CurrentView as GachaTopView;

			this.m_SlideBanner.Init( 

				topView,
									
				() => {	
					OnTouchPrevButton();
				},
				
				() => {
					OnTouchNextButton();
				}

			);
		}
		
		#endregion
		
		#region 描画 - ガチャボックス
		
		// キャラリスト以下
		protected override void DrawMoreInfo ()
		{
			m_OpenMoreButton.SetActive (m_MoreState == MoreState.Close);
			m_CloseMoreButton.SetActive (m_MoreState == MoreState.Open);
			m_MoreNormalChara.SetActive (m_MoreState == MoreState.Open);
			// Closed uses the min height and open uses the max, matching the button visibility
			// above, which follows m_MoreState.
			m_CharaListBox.height = m_MoreState == MoreState.Close ? (int)GetMinCharaListBoxHeight () : (int)GetMaxCharaListBoxHeight ();
			// The box below sits 100 under the list box's bottom edge. Only characters above its
			// top plus 100 stay active, so a closed list hides the characters past the cut.
			TransformWrapper.SetLocalPositionY(m_OtherBox.transform, m_CharaListBox.transform.localPosition.y - m_CharaListBox.height - 100);

			foreach (GameObject item in GetCharaListItems()) {
				item.SetActive (item.transform.position.y > m_OtherBox.transform.position.y + 100);
			}

			// The box height has changed, so the slide range is recomputed.
			OnChangeSlideRange ();
		}
		
		/// <summary>
		/// Lays the featured characters out two per row, 290 apart. It then moves the super rare
		/// container just below the last row and records the closed box height as rows*290 + 80,
		/// which also positions the open-more button. For 3 characters there are 2 rows, so the
		/// super rare list drops 580 and the min height is 660.
		/// </summary>
		private void DrawScenratioList (List<Chara> charas)
		{
			DestroyChildren (m_CharaSuperRareList);
			
			// 定数	defines
			float gapH = 160.0f;
			float gapV = 290.0f;
			// Even indexes go left (x = -160) and odd ones go right (x = 160); an odd count's last
			// character is centred. i / 2 is integer division, so each pair shares a row. With 3
			// characters the positions are (-160, 0), (160, 0) and (0, -290).
			for (int i = 0; i < charas.Count; i++) {
				Chara chara = charas [i];
				// 位置
				float x = gapH * ((i % 2) == 0 ? -1 : 1);
				// 奇数の最後は中央に置く
				if ((charas.Count % 2) != 0) {
					if (i == (charas.Count - 1)) x = 0;
				}
				float y = Mathf.Ceil ((float)(i / 2)) * gapV;
				Vector3 position = new Vector3 (x, -y, 0);

				// チャラ
				GameObject chara_obj = CreateChara (m_CharaScenarioPrefab, chara, m_CharaScenarioList, position, ThumbnailType.Bust);
				{
					// レアリティ
					int count = 0;
					// The first Rarity / 10 icons are shown, using integer division, so a rarity
					// of 35 lights 3 icons.
					foreach (Transform rarity in chara_obj.transform.FindChild("Rarities").transform) {
						rarity.gameObject.SetActive (count < (chara.Rarity / 10));
						count++;
					}

					// 名前の長さの調整
					if (chara.Name.Length > 10)
					{
						// Names longer than 10 characters are squeezed to 80% width.
						Transform tf = chara_obj.transform.FindChild ("Name/Value");
						Vector3 vector = tf.localScale;
						vector.x = 0.8f;
						tf.localScale = vector;
					}
				}

				#region チラ対応
				// These objects live under m_CharaScenarioList, which this method does not clear,
				// so they are tracked here for RemoveScenarioGachaList to destroy.
				this.m_CharaScenarioCharas.Add(chara_obj);
				#endregion
			}
			
			// 位置調整
			TransformWrapper.SetPositionY (m_CharaSuperRareList.transform, m_CharaScenarioList.transform.position.y - Mathf.Ceil ((float)charas.Count / 2.0f) * gapV);
			
			// ベースボックスの高さ
			m_MinCharaListBoxHeight = Mathf.Ceil ((float)charas.Count / 2.0f) * gapV + 80.0f;

			// もっとみる
			TransformWrapper.SetLocalPositionY (m_OpenMoreButton.transform, -m_MinCharaListBoxHeight);
		}

		/// <summary>
		/// Places super rare characters in one centred row, then puts the rare list container
		/// ceil(count / 5) * 300 + 10 below it.
		/// </summary>
		private void DrawSuperRareList (List<Chara> charas)
		{
			DestroyChildren (m_CharaSuperRareList);

			// 定数	defines
			float gapH = 250.0f;
			float gapV = 300.0f;
			
			if (charas.Count == 2)
				gapH = 125.0f;
			// Characters span from -gapH to +gapH in equal steps. Three characters land at -250, 0
			// and 250, and two use the narrower 125 so they sit at -125 and 125. With one or no
			// characters, offset and x are forced to 0, replacing the result of dividing by count
			// - 1.
			float offset = (gapH * 2) / (charas.Count - 1);
			if (charas.Count <= 1)
				offset = 0;
			
			for (int i = 0; i < charas.Count; i++) {
				Chara chara = charas [i];
				// 位置
				float x = gapH - (offset * ((charas.Count - 1) - i));
				if (charas.Count <= 1)
					x = 0;
				Vector3 position = Vector3.right * x;
				
				// チャラ
				CharaBigThumb chara_obj = CreateCharaBigThumb (chara, m_CharaSuperRareList, position, ThumbnailType.Vertical);
				if (chara.NewChara == 1)
					chara_obj.ShowNewIcon ();
			}
			
			// 位置調整
			TransformWrapper.SetPositionY (m_CharaRareList.transform, m_CharaSuperRareList.transform.position.y - Mathf.Ceil ((float)charas.Count / 5.0f) * gapV - 10.0f);
		}

		/// <summary>
		/// Lays rare characters out in rows of five, then sizes the list box and records the open
		/// height from the rare container's depth plus rows * 185.
		/// </summary>
		private void DrawRareList (List<Chara> charas)
		{
			DestroyChildren (m_CharaRareList);

			float gapH = 230.0f;
			float gapV = 185.0f;
			int charaPerCol = 5;
			int row = 0;
			// Five columns at 115 spacing give x = -230, -115, 0, 115, 230. Each row is i / 5 by
			// integer division, and rows are 185 apart.
			float offset = (gapH * 2) / (charaPerCol - 1);
			float prevY = float.MinValue;
			bool hasNewChara = false;
			for (int i = 0; i < charas.Count; i++) {
				Chara chara = charas [i];
				
				// 位置
				Vector3 position = Vector3.right * (gapH - (offset * ((charaPerCol) - 1 - (i % charaPerCol))))
					+ Vector3.down * Mathf.Ceil ((float)(i / charaPerCol)) * gapV;

				CharaThumbCommon ct = CreateCharaCommon (chara, m_CharaRareList, position, ThumbnailType.Small);
				if (chara.NewChara == 1)
					ct.ShowNewIcon ();

				// Counts distinct row y values, so 7 characters give 2 rows.
				if (prevY != position.y) {
					prevY = position.y;
					row++;
				}
			}

			if (hasNewChara) {
				GameObject frame = Instantiate (m_CharaRareNewFramePrefab) as GameObject;
				frame.transform.parent = m_CharaRareList.transform;
				Vector3 offset2 = Vector3.right * -115.0f + Vector3.up * -28.0f + Vector3.forward * 1.0f;
				frame.transform.localPosition = offset2;
			}
			
			// ベースボックスと位置調整
			m_CharaListBox.height = Mathf.Abs (m_CharaRareList.transform.localPosition.y) + row * gapV;
			// The open height is 30 more than the box height set just above. The close button goes
			// at that depth, the box below goes 100 under the list box, and the extra
			// normal-character block goes 60 above the close button.
			m_MaxCharaListBoxHeight = 30.0f + Mathf.Abs(m_CharaRareList.transform.localPosition.y) + row * gapV;
			TransformWrapper.SetLocalPositionY (m_CloseMoreButton.transform, -m_MaxCharaListBoxHeight);
			TransformWrapper.SetLocalPositionY(m_OtherBox.transform, m_CharaListBox.transform.localPosition.y - m_CharaListBox.height - 100);
			TransformWrapper.SetLocalPositionY (m_MoreNormalChara.transform, m_CloseMoreButton.transform.localPosition.y + 60.0f);
		}

		/// <summary>
		/// A six-per-row grid at 100 spacing starting from x = 0, sized the same way as
		/// DrawRareList but without the extra 30 on the open height.
		/// </summary>
		private void DrawNormalList (List<Chara> charas)
		{
			DestroyChildren (m_CharaNormalList);
			
			float gapH = 100.0f;
			float gapV = 100.0f;
			int row = 0;
			float prevY = float.MinValue;
			for (int i = 0; i < charas.Count; i++) {
				Chara chara = charas [i];

				// 位置
				Vector3 position = Vector3.right * gapH * (i % 6) + Vector3.down * Mathf.Ceil ((float)(i / 6)) * gapV;
				
				//ノーマルキャラプラスプレファブ利用 ステータス変更見れてしまうので
				GameObject chara_obj = CreateChara (m_CharaNormalPlusPrefab, chara, m_CharaNormalList, position, ThumbnailType.Small);

				if (prevY != position.y) {
					prevY = position.y;
					row++;
				}
			}
			
			// ベースボックスと位置調整
			m_CharaListBox.height = Mathf.Abs (m_CharaNormalList.transform.localPosition.y) + row * gapV;
			m_MaxCharaListBoxHeight = Mathf.Abs(m_CharaNormalList.transform.localPosition.y) + row * gapV;
			TransformWrapper.SetLocalPositionY (m_CloseMoreButton.transform, -m_MaxCharaListBoxHeight);
			TransformWrapper.SetLocalPositionY(m_OtherBox.transform, m_CharaListBox.transform.localPosition.y - m_CharaListBox.height - 100);
		}
		
		/// <summary>
		/// When the list has two or fewer entries, its own elements are appended once, so [a, b]
		/// becomes [a, b, a, b] and [a] becomes [a, a]. The list passed in is modified and then
		/// stored as bannerCharas.
		/// </summary>
		private void SetBannerCharas(List<Chara> charas)
		{
			// 複数ある場合は衝突判定が発生するので要素数 2以下なら要素を追加してしまう。
			if (charas.Count <= 2)
			{
				int length = charas.Count;
				for (int i = 0; i < length; i++) {
					charas.Add (charas [i]);
				}
			}
			bannerCharas = charas;
		}

		protected override void DrawGachaBoxBanners ()
		{
			// Resets the carousel strip to its origin and hides all three slots until their
			// textures load again.
			m_Banners.transform.localPosition = new Vector3 (0.0f, 0.0f, 0.0f);
			m_CurrentBanner.SetActive(false);
			m_PrevBanner.SetActive(false);
			m_NextBanner.SetActive(false);

			List<Chara> charaList = bannerCharas;
			int currentIndex = this.m_BannerIndex;
			// Neighbours wrap around the ends. With 4 characters and index 0, prev is 3 and next
			// is 1; with index 3, next is 0.
			int prevIndex = (this.m_BannerIndex == 0) ? charaList.Count-1 : this.m_BannerIndex - 1;
			int nextIndex = (this.m_BannerIndex == charaList.Count-1) ? 0 : this.m_BannerIndex + 1;
			Chara currentChara = charaList [currentIndex];	
			Chara prevChara = charaList [prevIndex];
			Chara nextChara = charaList [nextIndex];

			// Each load has its own try, so an exception from one slot is discarded and the other
			// slots still load. The m_canDraw flags are set only when a texture arrives.
			try {
				// 現在のバナー
				m_TextureManager.Load (m_CurrentBanner, GetGachBannerURL (currentChara.Id), () => {
					m_CurrentBanner.SetActive(true);
					this.m_canDrawCurrentBanner = true;
					return 1;
				});
			} catch {}
			
			try {
				// 前のバナー
				m_TextureManager.Load (m_PrevBanner, GetGachBannerURL (prevChara.Id), () => {
					m_PrevBanner.SetActive(true);
					this.m_canDrawPrevBanner = true;
					return 1;
				});
			} catch {}
			
			try {
				// 次のバナー
				m_TextureManager.Load (m_NextBanner, GetGachBannerURL (nextChara.Id), () => {
					m_NextBanner.SetActive(true);
					this.m_canDrawNextBanner = true;
					return 1;
				});
			} catch {}
		}

		// スキンをいれないとarrow.png が表示されたままです。
		private void DrawGachaBoxBannerOver ()
		{
			// The overlay is found by child name and hidden until its per-gacha texture loads. 0
			// is passed because the overlay path ignores the character id.
			GameObject bannerOver = m_GachaBoxBannersAndArrows.transform.FindChild ("BannerOver").gameObject;
			bannerOver.SetActive(false);
				new TextureManager().Load (bannerOver, GetGachaBannerOverURL (0), () => {
				bannerOver.SetActive(true);
				return 1;
			});
		}

		#endregion

		#region ボタンイベント

		// ガチャを回すボタンの有効・無効切り替え
		public override void SetEnabledSingleGachaButton(bool enabled)
		{
			// The stock and loaded-texture button colliders are toggled together, since Draw may
			// show either one.
			BoxCollider2D collider = this.m_SingleGachaButton.GetComponent<BoxCollider2D>();
			collider.enabled = enabled;

			BoxCollider2D collider2 = this.m_SingleGachaLoadButton.GetComponent<BoxCollider2D>();
			collider2.enabled = enabled;
		}

		// ガチャを回すボタンの有効・無効切り替え
		public override void SetEnabledPackGachaButton(bool enabled)
		{
			BoxCollider2D collider = this.m_PackGachaButton.GetComponent<BoxCollider2D>();
			collider.enabled = enabled;

			BoxCollider2D collider2 = this.m_PackGachaLoadButton.GetComponent<BoxCollider2D>();
			collider2.enabled = enabled;
		}
	
		public override void OnSingleButton ()
		{
			// 1回ガチャ
			m_GachaController.DrawSingleGacha (m_GachaData.Id, Data.GachaType.SCENARIO);
		}
	
		public void OnPackButton ()
		{
			// 10回ガチャ
			m_GachaController.DrawPackGacha (m_GachaData.Id, Data.GachaType.SCENARIO);
		}

		public void RemoveScenarioGachaList()
		{
			foreach(GameObject obj in this.m_CharaScenarioCharas)
			{
				Destroy(obj);
			}
		}
		#endregion
		
		#region 戻る
		
		public override void Reset () {
			// With one or no offers there is no list page to return to, so Reset does nothing.
			if(m_GachaDataList.Count <= 1) return;

			// Featured characters are destroyed before the content slides down. The list is then
			// rebuilt and slid in, and tabs unlock after the last banner arrives.
			this.RemoveScenarioGachaList();
						
			SlideDownContent (() => {
				ChangePageStateState (PageState.LIST);
				DrawListPage();
				SlideInItems (() => {
					m_IsLockTab = false;
				});


			}, true);
		}
		#endregion
	}
}
