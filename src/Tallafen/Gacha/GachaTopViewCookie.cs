/*
 * Drives the top screen of the cookie gacha: given a list of gacha entries it shows a slide-in
 * list of banners when there is more than one entry, or goes straight to the content page for a
 * single entry. Tapping a list item is routed through an EventHandler whose param is the item
 * index; this picks m_GachaData, slides the list out and draws the content page. The content page
 * lays out super-rare thumbnails, a grid of rare thumbnails and a collapsible "more" area whose
 * heights are computed while those lists are drawn. It also shows rotating chara banners fetched
 * by URL and a recommendation message. m_IsLockTab is cleared in the animation callbacks, and the
 * single and pack draw buttons send the selected entry's id to the controller with the cookie
 * type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Tallafen.Common;
using Tallafen.Gacha.Data;
using EventHandler = Tallafen.Common.EventHandler;

namespace Tallafen.Gacha {
  /// <summary>
  /// クッキーガチャtopビューの制御を行う
  /// </summary>
  public class GachaTopViewCookie : Tallafen.Gacha.GachaTopViewAbstract {

    /****************************************
     * Fields
     ***************************************/
    [SerializeField] private GameObject m_ListItemPrefab;
    /// <summary>
    /// Parent of the "Message" TextMesh whose text becomes the recommendation line for the first
    /// super-rare chara.
    /// </summary>
    [SerializeField] private GameObject m_RecommentCharaEndMsg;
    /// <summary>
    /// Stays null until the first DrawRecommendCharaEndTimeMessage call.
    /// </summary>
    private string m_RecommendMessage;
    /// <summary>
    /// Collapsed height of the chara list box, set to 480 (300 + 180) by DrawSuperRareList.
    /// </summary>
    private float m_MinCharaListBoxHeight;
    /// <summary>
    /// Expanded height, computed by DrawRareList from the number of rare rows. Both heights must be
    /// set before DrawMoreInfo reads them, which DrawContentPage ensures by drawing the lists
    /// first.
    /// </summary>
    private float m_MaxCharaListBoxHeight;

    // **************************************************
    // ** Initialized
    // **************************************************
    public override void Init( GachaController gachaController ) {
      base.Init( gachaController );

      // The pack button's slide-list handler reports to this view's GameObject.
      SlideListEventHandler packButtonHandler = m_PackGachaButton.GetComponent< SlideListEventHandler >();
      packButtonHandler.controller = gameObject;
      
      // ゴールド更新
      MyExtModelManager.I.GetModel(
        ( myExt ) => {
          // Both gold values start from the same model value.
          m_CurrentGold = myExt.Gold;
          m_BeforeGold  = myExt.Gold;
        },
        null,
        false
      );
    }

    // ** Update

    protected override void Update() {
      CheckAutoBannerSwipe();
      Redraw();
    }

    // スライド範囲の取得
    public override float GetSlideRange() {
      float range = 0.0f;
      // States other than LIST and CONTENT leave the range at 0.
      switch ( m_PageState ) {
      case PageState.LIST:
        // Items are 260 apart, so 3 items give 3 * 260 - 150 = 630.
        range = m_ListPage.transform.childCount * 260.0f - 150f;
        break;
      case PageState.CONTENT:
        // World-space vertical distance from the gacha box to the notes, plus the notes' own
        // border height, less 360.
        float boxDiff = Mathf.Abs( m_GachaBox.transform.position.y - m_OtherContentNotes.transform.position.y );
        range = boxDiff + m_OtherContentNotes.GetComponent< exSpriteBorder >().height - 360f;
        break;
      }
      return range;
    }

    // ガチャバナーURL取得
    protected override string GetGachBannerURL( int charaId ) {
      DateTime dt = DateTime.Now;
      // The minute is floored to a multiple of ten: 37 gives 30 and 5 gives 0. Appended after the
      // yyyyMMddHH stamp, the query string stays the same within each ten-minute window and
      // changes at the next one.
      double min = Math.Floor( dt.Minute/10.0f )*10;
      string min_s = min.ToString();
      string dt_s = DateTime.Now.ToString( "yyyyMMddHH" );
      // {0} takes the gacha id, and the chara id is concatenated into the format string, giving
      // gacha/banner/cookie/<gachaId>/<charaId>.png plus the time query.
      return string.Format( "gacha/banner/cookie/{0}/" + charaId + ".png?" + dt_s + min_s , m_GachaData.Id );
    }

    // ガチャバナー：期間終了時のURL取得
    protected override string GetGachaBannerOverURL( int charaId ) {
      // Same folder as the live banner, but with an _endDate suffix and no time query.
      return string.Format( "gacha/banner/cookie/{0}/" + charaId + "_endDate.png", m_GachaData.Id );
    }
    // キャラリストボックスの最小縦幅
    protected override float GetMinCharaListBoxHeight() {
      return m_MinCharaListBoxHeight;
    }

    // キャラリストボックスの最大縦幅
    protected override float GetMaxCharaListBoxHeight() {
      return m_MaxCharaListBoxHeight;
    }

    // ページ内全キャラクター
    protected override List< GameObject > GetCharaListItems() {
      // Collects rare thumbnails and then normal ones; super-rare thumbnails are not included, so
      // DrawMoreInfo's visibility toggle never hides them.
      List< GameObject > list = new List< GameObject >();
      foreach ( Transform chara in m_CharaRareList.transform ) {
        list.Add( chara.gameObject );
      }
      foreach ( Transform chara in m_CharaNormalList.transform ) {
        list.Add( chara.gameObject );
      }
      return list;
    }

    // アイテムスライドイン
    protected override void SlideInItems( Action callback ) {
      int i = 0;
      foreach ( Transform item in m_ListPage.transform ) {
        Vector3 start = item.transform.localPosition;
        // Items start 1000 to the right, which is where DrawListItem places new items, and end at
        // x = 0; y and z are kept.
        start.x = 1000;
        Vector3 end = item.transform.localPosition;
        end.x = 0;
        // The delay grows by 0.1 per item, so the fourth item gets 0.3. Only the last item's tween
        // is handed the callback; with no children nothing calls it.
        TweenSlide( item.gameObject, start, end, 0.1f*i, ( i == m_ListPage.transform.childCount - 1 ) ? callback : null );
        ++i;
      }
    }

    // アイテムスライドアウト
    protected override void SlideOutItems( Action callback, bool immediate ) {
      // Immediate mode snaps every item to x = -1000 and then calls the callback synchronously, if
      // one is given.
      if ( immediate ) {
        foreach ( Transform item in m_ListPage.transform ) {
          Vector3 end = item.transform.localPosition;
          end.x = -1000;
          item.transform.localPosition = end;
        }
        if ( callback != null ) {
          callback();
        }
      } else {
        int i = 0;
        foreach ( Transform item in m_ListPage.transform ) {
          Vector3 start = item.transform.localPosition;
          start.x = 0;
          Vector3 end = item.transform.localPosition;
          end.x = -1000;
          // Same stagger as SlideInItems, but from x = 0 to -1000, and the callback goes only to
          // the last item's tween.
          TweenSlide( item.gameObject, start, end, 0.1f*i, ( i == m_ListPage.transform.childCount - 1 ) ? callback : null );
          ++i;
        }
      }
    }

    // 描画
    public override void Draw( List< Data.Gacha > gachaList ) {
      base.Draw( gachaList );

      // 有料ボタンの表示
      m_PackGachaButton.SetActive( m_GachaController.IsOpenPack );
      
      // Without the pack button the box is 150 shorter, and the other elements shift relative to
      // their current positions: the single buttons move down 10, the gold display up 120, and the
      // list and other boxes up 140.
      if ( ! m_GachaController.IsOpenPack ) { // 有料ガチャがOFFの場合
        // ガチャボックスを縮め、ボタン類の座標を調整する。
        exSpriteBorder btn = m_GachaBox.GetComponent< exSpriteBorder >();
        btn.height = btn.height - 150f;
        btn.offset = new Vector2( 0, 50f );
        
        TransformWrapper.SetLocalPositionY( m_SingleGachaButton.transform, m_SingleGachaButton.transform.localPosition.y - 10 );
        TransformWrapper.SetLocalPositionY( m_SingleGachaLoadButton.transform, m_SingleGachaLoadButton.transform.localPosition.y - 10 );
        TransformWrapper.SetLocalPositionY( m_Gold.gameObject.transform, m_Gold.transform.localPosition.y + 120 );
        TransformWrapper.SetLocalPositionY( m_CharaListBox.transform, m_CharaListBox.transform.localPosition.y + 140 );
        TransformWrapper.SetLocalPositionY( m_OtherBox.transform, m_OtherBox.transform.localPosition.y + 140 );
      }

      // 1回ボタンのロードボタンが有る場合はロード画像で置き換える
      if ( m_GachaController.CookieButtonPath != String.Empty ) {
        m_SingleGachaLoadButton.gameObject.SetActive( false );
        m_SingleGachaButton.gameObject.SetActive( false );
        TextureManager texMgr = new TextureManager();
        texMgr.Load( m_SingleGachaLoadButton,
                     m_GachaController.CookieButtonPath,
                     () => {
                       m_SingleGachaLoadButton.gameObject.SetActive( true );
                       m_SingleGachaLoadButton.renderer.material.shader = Shader.Find( "Mobile/Particles/Alpha Blended" );
                       return 1;
                     }
                   );
      }
      // 10回ボタンのロードボタンが有る場合はロード画像で置き換える
      if ( m_GachaController.CookiePackButtonPath != String.Empty ) {
        m_SingleGachaLoadButton.gameObject.SetActive( false );
        m_PackGachaButton.gameObject.SetActive( false );
        TextureManager texMgr = new TextureManager();
        texMgr.Load( m_PackGachaLoadButton,
                     m_GachaController.CookiePackButtonPath,
                     () => {
                       m_PackGachaLoadButton.gameObject.SetActive( true );
                       m_PackGachaLoadButton.renderer.material.shader = Shader.Find( "Mobile/Particles/Alpha Blended" );
                       return 1;
                     }
                   );
      }
      // More than one entry shows the list page first; otherwise the first entry opens directly.
      // Either way m_IsLockTab is cleared only when the slide animation's callback runs.
      if ( gachaList.Count > 1 ) {
        DrawListPage();
        ChangePageStateState( PageState.LIST );
        SlideInItems(
          () => {
            m_IsLockTab = false;
          }
        );
      } else {
        m_GachaData = m_GachaDataList[ 0 ];
        DrawContentPage();
        ChangePageStateState( PageState.CONTENT );
        SlideUpContent(
          () => {
            m_IsLockTab = false;
          }, true );
      }
    }

    // リストページの描画
    protected override void DrawListPage() {
      // Old items are destroyed first. Each entry's index sets both its row and the param that
      // OnTouchListItem later reads.
      DestroyChildren( m_ListPage );
      for ( int i = 0; i < m_GachaDataList.Count; ++i ) {
        DrawListItem( i, m_GachaDataList[i] );
      }
    }

    // リストページアイテムを描画
    private void DrawListItem( int index, Data.Gacha gacha ) {
      GameObject item = GameObject.Instantiate( m_ListItemPrefab ) as GameObject;
      item.transform.parent        = m_ListPage.transform;
      // Index 2 gives (1000, -520, 0): rows sit 260 apart and stay off to the right until
      // SlideInItems moves them to x = 0.
      item.transform.localPosition = Vector3.down * index * 260 + Vector3.right * 1000;
      m_TextureManager.Load( item, string.Format( "gacha/banner/cookie/{0}.png", gacha.Id ), null );
      item.transform.FindChild( "New" ).gameObject.SetActive( gacha.IsNew );
      EventHandler handler = item.GetComponent< EventHandler >();
      handler.controller = this.gameObject;
      // A tap calls OnTouchListItem by name, with the index passed as a string.
      handler.fn         = "OnTouchListItem";
      handler.param      = index.ToString();
    }

    // リストアイテム押下イベント
    public void OnTouchListItem( EventHandler eventHandler ) {
      int index = 0;
      // TryParse sets index to 0 when the param is not a number, so such a tap opens the first
      // entry.
      int.TryParse( eventHandler.param, out index );
      if ( index < 0 || m_GachaDataList.Count < index ) {
        return;
      }
      m_GachaData = m_GachaDataList[ index ];

      // Tabs stay locked from here until the content page has slid up, and the content is drawn
      // only after the list has finished sliding out.
      m_IsLockTab = true;
      SlideOutItems( () => {
        ChangePageStateState( PageState.CONTENT );
        DrawContentPage();
        SlideUpContent(
          () => {
            m_IsLockTab = false;
          }, false );
      }, false );
    }

    // コンテンツページを描画
    protected override void DrawContentPage() {
      // Order matters: the super-rare and rare lists set the min and max box heights that
      // DrawMoreInfo reads next.
      DrawSuperRareList( m_GachaData.GetSuperRareCharaList() );
      DrawRareList( m_GachaData.GetRareCharaList() );
      DrawMoreInfo();
      // Banners cycle through the super-rare charas; DrawGachaBoxBanners reads this list together
      // with m_BannerIndex.
      bannerCharas = m_GachaData.GetSuperRareCharaList();
      DrawGachaBoxBanners();
      m_GachaBannerPrevButton.SetActive( true );
      m_GachaBannerNextButton.SetActive( true );
      GachaTopView gachaTopView = m_GachaController.CurrentView as GachaTopView;
      m_SlideBanner.Init( gachaTopView, () => { OnTouchPrevButton(); }, () => { OnTouchNextButton(); } );
      // Reads the first super-rare chara, so that list must not be empty.
      DrawRecommendCharaEndTimeMessage( m_GachaData.GetSuperRareCharaList() );
    }

    // もっと見る
    protected override void DrawMoreInfo() {
      m_OpenMoreButton.SetActive( m_MoreState == MoreState.Close );
      m_CloseMoreButton.SetActive( m_MoreState == MoreState.Open );
      m_MoreNormalChara.SetActive( m_MoreState == MoreState.Open );
      // Open uses the height derived from the rare rows, and closed uses the fixed 480.
      m_CharaListBox.height = m_MoreState == MoreState.Open ? GetMaxCharaListBoxHeight() : GetMinCharaListBoxHeight();
      // The other box sits 100 below the bottom edge of the list box.
      TransformWrapper.SetLocalPositionY( m_OtherBox.transform, m_CharaListBox.transform.localPosition.y - m_CharaListBox.height - 100f );
      foreach ( GameObject item in GetCharaListItems() ) {
        // Only thumbnails whose world y is more than 100 above the other box stay active, so when
        // the box is collapsed the rows that fall below that line are hidden.
        item.SetActive( item.transform.position.y > m_OtherBox.transform.position.y + 100 );
      }
      OnChangeSlideRange();
    }

    // 超レア出現キャラリストを描画
    private void DrawSuperRareList( List< Chara > charas ) {
      DestroyChildren( m_CharaSuperRareList );
      float scrollObjWidthHalf = ( charas.Count > 1 ) ? 250.0f : 0f;
      float smallThumbnailSize = 300.0f;
      // The thumbnails are spread evenly across 500 units, from -250 to +250. With 3 charas each
      // step is 250, giving x = -250, 0, 250. With exactly one chara it sits at x = 0.
      float charaObjWidth = ( charas.Count > 1 ) ? scrollObjWidthHalf * 2 / ( charas.Count - 1 ) : 0f;
      for ( int i = 0; i < charas.Count; ++i ) {
        Chara        chara = charas[ i ];
        CharaBigThumb charaObj = CreateCharaBigThumb( chara,
                                                      m_CharaSuperRareList,
                                                      ( scrollObjWidthHalf - charaObjWidth * ( charas.Count - 1 - i ) ) * Vector3.right,
                                                      ThumbnailType.Vertical );
        if ( chara.NewChara == 1 ) {
          charaObj.ShowNewIcon();
        }
      }
      // The assignment inside the call stores 480 as the collapsed height and places the open
      // button at y = -480, whatever the number of super-rare charas.
      TransformWrapper.SetLocalPositionY( m_OpenMoreButton.transform, -( m_MinCharaListBoxHeight = smallThumbnailSize + 180 ) );
    }

    // 超レア以外のレアキャラリストを描画
    private void DrawRareList( List< Chara > charas ) {
      DestroyChildren( m_CharaRareList );
      float scrollObjWidthHalf = 230.0f;
      float rareLineHeight     = 185;
      int   maxCountOfLine     = 5;
      int   countOfLine        = 0;
      // Five per row across 460 units gives a step of 115.
      float charaObjWidth      = scrollObjWidthHalf * 2 / ( maxCountOfLine - 1 );
      float beforePosY         = float.MinValue;
      bool  hasNewChara        = false;
      for ( int i = 0; i < charas.Count; ++i ) {
        Chara chara = charas[ i ];
        // i % 5 is the column and i / 5 the row; integer division happens first, so Ceil changes
        // nothing. For example i = 6 gives x = 230 - 115 * 3 = -115 and y = -185.
        Vector3 pos = ( scrollObjWidthHalf - charaObjWidth * ( maxCountOfLine - 1 - i % maxCountOfLine ) ) * Vector3.right + Mathf.Ceil( i/maxCountOfLine ) * rareLineHeight * Vector3.down;
        CharaThumbCommon charaObj = CreateCharaCommon( chara,
                                                       m_CharaRareList,
                                                       pos,
                                                       ThumbnailType.Small );
        if ( chara.NewChara == 1 ) {
          charaObj.ShowNewIcon();
        }

        // A row is counted when y changes, and since rows fill in order each row is counted once:
        // 7 charas give 2.
        if ( beforePosY != pos.y ) {
          beforePosY = pos.y;
          ++countOfLine;
        }
      }
      if ( hasNewChara ) {
        GameObject charaNewflame = GameObject.Instantiate( m_CharaRareNewFramePrefab ) as GameObject;
        charaNewflame.transform.parent = m_CharaRareList.transform;
        Vector3 pos = Vector3.right * (-115) + Vector3.up*(-28) + Vector3.forward*1;
        charaNewflame.transform.localPosition = pos;
      }

      // The height is 30, plus the rare list's vertical offset, plus the rows: with the list at y
      // = -500 and 2 rows, 30 + 500 + 370 = 900. With no rare charas only 30 plus the offset
      // remains.
      m_MaxCharaListBoxHeight = 30.0f + Mathf.Abs( m_CharaRareList.transform.localPosition.y ) + countOfLine * rareLineHeight;
      // The close button sits at the bottom of the expanded box and the normal-chara area 60 above
      // it, while the other box is placed from the list box's current height.
      TransformWrapper.SetLocalPositionY( m_CloseMoreButton.transform, -m_MaxCharaListBoxHeight );
      TransformWrapper.SetLocalPositionY( m_OtherBox.transform, m_CharaListBox.transform.localPosition.y - m_CharaListBox.height - 100 );
      TransformWrapper.SetLocalPositionY( m_MoreNormalChara.transform, m_CloseMoreButton.transform.localPosition.y + 60 );
    }

    // ノーマルキャラリストを描画
    private void DrawNormalList( List< Chara > charas ) {
      DestroyChildren( m_CharaNormalList );
      for ( int i = 0; i < charas.Count; ++i ) {
        Chara chara      = charas[ i ];
        // Six per row, 100 apart; i / 6 is integer division, so i = 7 gives column 1, row 1, at
        // (100, -100).
        Vector3  charaPos = Vector3.right * ( 100 * ( i % 6 ) ) + Mathf.Ceil( i/6 ) * 100 * Vector3.down;
        GameObject charaObj = CreateChara( m_CharaNormalPlusPrefab, chara, m_CharaNormalList, charaPos, ThumbnailType.Small );
      }
    }

    // 超レアの出現終了時刻メッセージを描画
    private void DrawRecommendCharaEndTimeMessage( List< Chara > charas ) {
      int listCount = charas.Count;
      Chara chara = charas[ 0 ];

      GameObject text = m_RecommentCharaEndMsg.transform.FindChild( "Message" ).gameObject;
      // The template is read from the text mesh once, on the first call, while it still holds
      // the "{$chara}" token.
      if ( m_RecommendMessage == null ) m_RecommendMessage = text.GetComponent< TextMesh >().text;
      // Because the cached template still holds the token, repeated calls replace from the
      // original text rather than from the previous chara's name.
      string replacedMessage = m_RecommendMessage.Replace( "{$chara}", chara.Name );
      text.GetComponent< TextMesh >().text = replacedMessage;
    }

    // ガチャボックスのバナーを描画
    protected override void DrawGachaBoxBanners() {
      // Resets the banner strip to the origin and hides all three banners and their BannerOver
      // overlays behind the loading indicator until the textures arrive.
      m_Banners.transform.localPosition = new Vector3( 0, 0, 0 );
      GameObject currentBannerOver = m_CurrentBanner.transform.FindChild( "BannerOver" ).gameObject;
      GameObject prevBannerOver = m_PrevBanner.transform.FindChild( "BannerOver" ).gameObject;
      GameObject nextBannerOver = m_NextBanner.transform.FindChild( "BannerOver" ).gameObject;
      GameObject loading = m_GachaBoxBannersAndArrows.transform.FindChild( "Loading" ).gameObject;

      m_CurrentBanner.SetActive( false );
      m_PrevBanner.SetActive( false );
      m_NextBanner.SetActive( false );
      loading.SetActive( true );

      currentBannerOver.SetActive(false);
      prevBannerOver.SetActive(false);
      nextBannerOver.SetActive(false);

      List< Chara > charas  = bannerCharas;
      int currentIndex      = m_BannerIndex;
      // Neighbours wrap around: with 4 charas, index 0 has prev 3 and next 1, and index 3 has next
      // 0. With one chara all three indices are 0. An empty list fails on these reads, before the
      // try blocks.
      int prevIndex         = m_BannerIndex == 0 ? charas.Count - 1 : m_BannerIndex - 1;
      int nextIndex         = m_BannerIndex == charas.Count - 1 ? 0 : m_BannerIndex + 1;
      Chara currentChara    = charas[ currentIndex ];
      Chara prevChara       = charas[ prevIndex ];
      Chara nextChara       = charas[ nextIndex ];
      // 現在表示中のバナーと前後のバナーをロードします。
      try {
        // Each load has its own try, so an exception from one does not stop the other two, and
        // caught exceptions are discarded. Only the current banner's callback hides the loading
        // indicator.
        m_TextureManager.Load( m_CurrentBanner,
                               GetGachBannerURL( currentChara.Id ),
                               () => {
                                 m_CurrentBanner.SetActive( true );
                                 loading.SetActive( false );
                                 m_canDrawCurrentBanner = true;
                                 return 1;
                               } );
      }
      catch (Exception e){
      }
      try {
        m_TextureManager.Load( m_PrevBanner,
                               GetGachBannerURL( prevChara.Id ),
                               () => {
                                 m_PrevBanner.SetActive( true );
                                 m_canDrawPrevBanner = true;
                                 return 1;
                               } );
      }
      catch (Exception e){
      }

      try {
        m_TextureManager.Load( m_NextBanner,
                               GetGachBannerURL( nextChara.Id ),
                               () => {
                                 m_NextBanner.SetActive( true );
                                 m_canDrawNextBanner = true;
                                 return 1;
                               } );
      }
      catch (Exception e){
      }
    }

    // １回ガチャの押下可能状態の変更
    public override void SetEnabledSingleGachaButton( bool enabled ) {
      // The collider is toggled on both the normal button and its loaded-image variant, so
      // whichever is visible gets the same state.
      BoxCollider2D singleBtn = m_SingleGachaButton.GetComponent< BoxCollider2D >();
      singleBtn.enabled = enabled;
      BoxCollider2D singleLoadBtn = m_SingleGachaLoadButton.GetComponent< BoxCollider2D >();
      singleLoadBtn.enabled = enabled;
    }

    // 10回ガチャの押下可能状態の変更
    public override void SetEnabledPackGachaButton( bool enabled ) {
      BoxCollider2D packBtn = m_PackGachaButton.GetComponent< BoxCollider2D >();
      packBtn.enabled = enabled;
      BoxCollider2D packLoadBtn = m_PackGachaLoadButton.GetComponent< BoxCollider2D >();
      packLoadBtn.enabled = enabled;
    }

    /****************************************
     * Event Listener
     ***************************************/

    // 1回ガチャボタン押下
    public override void OnSingleButton() {
    // Uses whichever entry Draw or OnTouchListItem last selected.
    m_GachaController.DrawSingleGacha( m_GachaData.Id, Data.GachaType.COOKIE );
    }

    // 10回ガチャボタン押下
    public void OnPackButton() {
      // Same selection as OnSingleButton, but requests the pack draw.
      m_GachaController.DrawPackGacha( m_GachaData.Id, Data.GachaType.COOKIE );
    }

    // 10連ヒントボタン押下
    public void On10RenButton() {
    }
  }
}
