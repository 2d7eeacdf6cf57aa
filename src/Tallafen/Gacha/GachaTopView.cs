/*
 * Runs the gacha top screen, which switches between a cookie gacha view and a scenario gacha view
 * that share one slide frame. Init instantiates both views from prefabs, places them at the slide
 * frame's origin, and lets each view report its slide range back through SetSlideRange. The tab
 * handlers and the FirstDraw methods set m_GachaType and then call Draw. Draw updates the tab
 * sprites, shows only the matching view, resets the scroll and tweens the background camera
 * between two fixed poses. While the screen is open it is registered with the UI controller as a
 * slide receiver, so drags reach OnMove. Init must run before Open, Draw or any tab handler.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Gacha.Data;
using Tallafen.Common;

namespace Tallafen.Gacha
{
    /// <summary>
    /// Implements ISlideEventReceiver so the UI controller can send drag input to OnMove and
    /// identify this receiver through GetObject.
    /// </summary>
    public class GachaTopView: GachaViewAbstract, ISlideEventReceiver
    {
        [SerializeField]
        private SpriteRenderer m_CookieGachaTab; //!< クッキーガチャタブ

        [SerializeField]
        private SpriteRenderer m_ScenarioGachaTab; //!< シナリオガチャタブ

        [SerializeField]
        private Sprite m_CookieGachaTabOnSprite; //!< クッキーガチャタブON時スプライト

        [SerializeField]
        private Sprite m_CookieGachaTabOffSprite; //!< クッキーガチャOFFスプライト

        [SerializeField]
        private Sprite m_ScenarioGachaTabOnSprite; //!< シナリオガチャON時スプライト

        [SerializeField]
        private Sprite m_ScenarioGachaTabOffSprite; //!< シナリオガチャOFF時スプライト

        /// <summary>
        /// Fetched from the tab renderer's object in Init and used by DrawTabs after every sprite
        /// swap.
        /// </summary>
        private UISpriteColliderAdjust m_CookieGachaTabAdjust; //!< クッキーガチャタブのアジャスト

        private UISpriteColliderAdjust m_ScenarioGachaTabAdjust; //!< シナリオガチャタブのアジャスト

        [SerializeField]
        private SlideFrame m_SlideFrame; //!< スライドフレーム

        [SerializeField]
        private GameObject m_CookieViewPrefab; //!< クッキーガチャビュー

        private GachaTopViewCookie m_CookieView; //!< クッキーガチャビュー

        /// <summary>
        /// Set by the first Draw on the cookie tab, so that view's list is built once and only
        /// redrawn afterwards.
        /// </summary>
        private bool m_IsDrewCookieView; //!< クッキービューを生成したか

        [SerializeField]
        private GameObject m_ScenarioViewPrefab; //!< シナリオガチャビュー

        private GachaTopViewScenario m_ScenarioView; //!< シナリオガチャビュー

        /// <summary>
        /// Set by the first Draw on the scenario tab; later draws reset and redraw the view instead
        /// of building it again.
        /// </summary>
        private bool m_IsDrewScenarioiew; //!< シナリオビューを生成したか

        [SerializeField]
        private GameObject m_BackgroundCameraWrapper; //!< バックグラウンドカメララッパー

        [SerializeField]
        private GameObject m_BackgroundCamera; //!< バックグラウンドカメラ

        /// <summary>
        /// Starts as COOKIE, so OnCookieGachaTab does nothing until the scenario tab has been
        /// selected.
        /// </summary>
        private GachaType m_GachaType = GachaType.COOKIE; //!< 表示しているガチャのタイプ

        /// <summary>
        /// ガチャビュータイプ
        /// </summary>
        /// <value>ガチャビュータイプ.</value>
        public GachaType GachaType { get { return m_GachaType; } }

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="gachaController">ガチャコントローラ.</param>
        public override void Init(GachaController gachaController)
        {
            base.Init(gachaController);

            // ガチャビュー生成
            m_CookieView = ((GameObject)GameObject.Instantiate(m_CookieViewPrefab)).GetComponent<GachaTopViewCookie>();
            m_CookieView.Init(m_GachaController);
            // A child view can change its content height later, and this listener passes the new
            // range on so the frame's limits and enabled state follow it.
            m_CookieView.AddSlideChangeListener(x => SetSlideRange(x));

            m_ScenarioView = ((GameObject)GameObject.Instantiate(m_ScenarioViewPrefab)).GetComponent<GachaTopViewScenario>();
            m_ScenarioView.Init(m_GachaController);
            m_ScenarioView.AddSlideChangeListener(x => SetSlideRange(x));

            // スライドフレーム初期化
            m_SlideFrame.Init(0f);
            // Scrolling stays off until Draw or a view's listener supplies a positive range.
            m_SlideFrame.SetEnable(false);

            // ガチャビューを親にセットする
            m_CookieView.transform.parent = m_SlideFrame.OriginTrans;
            // Both views sit at the same origin and overlap. Draw hides the view that is not
            // selected, and moving the origin scrolls whichever view is visible.
            m_CookieView.transform.localPosition = Vector3.zero;
            m_ScenarioView.transform.parent = m_SlideFrame.OriginTrans;
            m_ScenarioView.transform.localPosition = Vector3.zero;

            m_CookieGachaTabAdjust = m_CookieGachaTab.GetComponent<UISpriteColliderAdjust>();
            m_ScenarioGachaTabAdjust = m_ScenarioGachaTab.GetComponent<UISpriteColliderAdjust>();
        }

        /// <summary>
        ///廃棄時の処理.
        /// </summary>
        private void OnDestroy()
        {
            // OnDestroy can run before Init or after the controller is gone, so both references
            // are checked before unregistering. This covers destruction while the screen is still
            // open.
            if (m_GachaController != null && m_GachaController.UiController != null)
            {
                m_GachaController.UiController.RemoveSlideEventReceiver(this);
            }
        }

        /// <summary>
        ///背景カメラを回転させる.
        /// </summary>
        private void LateUpdate()
        {
            Vector3 angle = m_BackgroundCameraWrapper.transform.localEulerAngles;
            // Spins the wrapper about Y at 10 degrees per second. The modulo keeps the angle in
            // [0, 360); for example, 355 + 0.5 × 10 = 360 wraps to 0.
            angle.y = (angle.y + Time.deltaTime * 10f) % 360f;
            m_BackgroundCameraWrapper.transform.localEulerAngles = angle;

            // Reads the slide origin's world Y every frame and hides the up arrow once that value
            // drops below 300.
            float originY = m_SlideFrame.transform.FindChild("SlideOrigin").transform.position.y;

            if (originY < 300)
            {
                m_SlideFrame.transform.FindChild("ArrowUp").gameObject.SetActive(false);
            }
        }

        /// <summary>
        ///画面を表示する.
        /// </summary>
        public override void Open()
        {
            base.Open();

            App.SetBgmVolume(1f);
            App.PlayBgmByTag("GACHA",0.7f,false);
            // Registration lasts until Close or OnDestroy, so slide input reaches OnMove only
            // while the screen is open.
            m_GachaController.UiController.AddSlideEventReceiver(this);
        }

        /// <summary>
        /// 画面を閉じる
        /// </summary>
        public override void Close()
        {
            base.Close();

            m_GachaController.UiController.RemoveSlideEventReceiver(this);
        }

        /// <summary>
        /// クッキーガチャタブを選択したときの処理
        /// </summary>
        public void OnCookieGachaTab()
        {
            // Selecting the tab that is already shown does nothing, so the animation and redraw
            // are not repeated.
            if (m_GachaType == GachaType.COOKIE)
            {
                return;
            }

            // Either child view can lock tab switching, and while one does, both tab handlers
            // ignore taps.
            if (m_CookieView.IsLockTab || m_ScenarioView.IsLockTab)
            {
                return;
            }

            // Calling Stop before Play restarts the tab's press animation from the beginning, even
            // if it is still running.
            EventHandler handler = m_CookieGachaTab.GetComponent<EventHandler>();
            handler.animation.Stop();
            handler.animation.Play();
            m_GachaType = GachaType.COOKIE;
            // Draw builds the cookie list only on its first call; after that this list argument is
            // ignored.
            Draw(m_GachaController.TopData.CookieGachaList);
            m_GachaController.UiController.SetTitle("オススメキャラ召喚");
        }

        /// <summary>
        /// シナリオガチャタブを選択したときの処理
        /// </summary>
        public void OnScenarioGachaTab()
        {
            if (m_GachaType == GachaType.SCENARIO)
            {
                return;
            }

            if (m_CookieView.IsLockTab || m_ScenarioView.IsLockTab)
            {
                return;
            }

            // Without top data there is no scenario list to pass to Draw, so the tap is ignored
            // and the cookie tab stays selected.
            if (m_GachaController.TopData == null)
            {
                return;
            }

            EventHandler handler = m_ScenarioGachaTab.GetComponent<EventHandler>();
            handler.animation.Stop();
            handler.animation.Play();
            m_GachaType = GachaType.SCENARIO;
            Draw(m_GachaController.TopData.ScenarioGachaList);
            m_GachaController.UiController.SetTitle("ストーリーキャラ召喚");
        }

        /// <summary>
        /// バックボタンを押した時
        /// </summary>
        public override void OnTouchBackButton()
        {
            // Routes the back press to whichever view is showing. The scenario view also drops its
            // list, and the null checks cover a press before Init.
            switch (m_GachaType)
            {
                case GachaType.COOKIE:
                    if (m_CookieView != null)
                    {
                        m_CookieView.OnTouchBackButton();
                    }
                    break;
                case GachaType.SCENARIO:
                    if (m_ScenarioView != null)
                    {
                        m_ScenarioView.OnTouchBackButton();
                        m_ScenarioView.RemoveScenarioGachaList();
                    }
                    break;
            }
        }
            
        /// <summary>
        /// 初回描画(クッキー)
        /// </summary>
        /// <param name="gachaList">ガチャ一覧.</param>
        public void FirstDrawCookie(List<Data.Gacha> gachaList)
        {
            m_GachaType = GachaType.COOKIE;
            Draw(gachaList);
        }

        /// <summary>
        /// Opens directly on the scenario tab and selects one story. storyId is 1-based, so storyId
        /// 3 selects list index 2. Draw runs first so the list exists before the item is selected.
        /// </summary>
        public void FirstDrawScenario(List<Data.Gacha> gachaList, int storyId)
        {
            m_GachaType = GachaType.SCENARIO;
            Draw(gachaList);
            m_ScenarioView.OnTouchListItemByIndex(storyId - 1);
        }

        /// <summary>
        ///描画を行う.
        /// </summary>
        /// <param name="gachaList">ガチャ一覧.</param>
        private void Draw(List<Data.Gacha> gachaList)
        {
            DrawTabs();

            // Both views stay instantiated and only their visibility changes, so each keeps its
            // objects across tab switches.
            m_CookieView.SetVisible(m_GachaType == GachaType.COOKIE);
            m_ScenarioView.SetVisible(m_GachaType == GachaType.SCENARIO);

            // Stays 0 for any type the switch does not handle, which turns scrolling off in
            // SetSlideRange.
            float slideRange = 0f;
            switch (m_GachaType)
            {
                case GachaType.COOKIE:
                    // gachaList is used only the first time each tab is drawn; later calls rely on
                    // Redraw.
                    if (!m_IsDrewCookieView)
                    {
                        m_IsDrewCookieView = true;
                        m_CookieView.Draw(gachaList);
                    }

                    m_CookieView.Redraw();

                    slideRange = m_CookieView.GetSlideRange();
                    break;
                case GachaType.SCENARIO:
                    if (!m_IsDrewScenarioiew)
                    {
                        m_IsDrewScenarioiew = true;
                        m_ScenarioView.Draw(gachaList);
                    }
                    else
                    {
                        // Unlike the cookie view, the scenario view is reset before it is redrawn
                        // on later visits.
                        m_ScenarioView.Reset();
                    }

                    m_ScenarioView.Redraw();
                    slideRange = m_ScenarioView.GetSlideRange();
                    break;
            }

            // スライド範囲を指定
            SetSlideRange(slideRange);

            // スライドフレームを戻す
            m_SlideFrame.SetPosition(0f);

            // カメラのアニメーションをタブに合わせて変化させる
            Vector3 startCameraPosition = new Vector3(0f, 6.5f, -17f);
            // The cookie tab moves the camera from the first pose to the second. For the scenario
            // tab the swap below reverses this path, so each tab's tween ends on its own pose.
            Vector3 startCameraAngles = new Vector3(0f, -60f, 0f);
            Vector3 endCameraPosition = new Vector3(0f, 9f, -15f);
            Vector3 endCameraAngles = new Vector3(0f, 0f, 0f);

            if (m_GachaType == GachaType.SCENARIO)
            {
                SwapVector3(ref startCameraPosition, ref endCameraPosition);
                SwapVector3(ref startCameraAngles, ref endCameraAngles);
            }

            // If the camera already rests on the target pose, for example when the same tab is
            // drawn again, no tween starts. Vector3 equality in Unity compares approximately.
            if (m_BackgroundCamera.transform.localPosition != endCameraPosition
                || m_BackgroundCamera.transform.localEulerAngles != endCameraAngles)
            {
                // Stops any tween still running on the camera, so two tweens never write its
                // transform at once.
                iTween.Stop(m_BackgroundCamera);

                // Tweens a value from 0 to 1 over one second and lerps both position and angles
                // with it. The tween starts from the fixed opposite pose, not from the current
                // transform.
                iTween.ValueTo(m_BackgroundCamera, iTween.Hash(
                    "from", 0f,
                    "to", 1f,
                    "time", 1f,
                    "easetype", iTween.EaseType.easeInOutCubic,
                    "onupdate", new System.Action<float>(
                        delegate(float nowValue)
                        {
                            m_BackgroundCamera.transform.localPosition = Vector3.Lerp(startCameraPosition, endCameraPosition, nowValue);
                            m_BackgroundCamera.transform.localEulerAngles = Vector3.Lerp(startCameraAngles, endCameraAngles, nowValue);
                        }
                    )
                ));
            }
        }

        /// <summary>
        /// Exchanges two vectors in place; Draw uses this to reverse the camera path for the
        /// scenario tab.
        /// </summary>
        private void SwapVector3(ref Vector3 x, ref Vector3 y)
        {
            Vector3 temp = x;
            x = y;
            y = temp;
        }

        /// <summary>
        ///タブ描画を行う.
        /// </summary>
        private void DrawTabs()
        {
            // Exactly one tab shows its On sprite for COOKIE or SCENARIO.
            switch (m_GachaType)
            {
                case GachaType.COOKIE:
                    m_CookieGachaTab.sprite = m_CookieGachaTabOnSprite;
                    m_ScenarioGachaTab.sprite = m_ScenarioGachaTabOffSprite;
                    break;
                case GachaType.SCENARIO:
                    m_CookieGachaTab.sprite = m_CookieGachaTabOffSprite;
                    m_ScenarioGachaTab.sprite = m_ScenarioGachaTabOnSprite;
                    break;
            }

            // Refits each tab's collider to the sprite that was just assigned.
            m_CookieGachaTabAdjust.Adjust();
            m_ScenarioGachaTabAdjust.Adjust();
        }

        /// <summary>
        /// スライドイベントを受け取る
        /// </summary>
        /// <param name="move">移動量.</param>
        public void OnMove(Vector2 move)
        {
            // Only the vertical part of the drag scrolls the frame; horizontal movement is
            // dropped.
            m_SlideFrame.Move(move.y);
        }

        /// <summary>
        /// 所持しているオブジェクトを返却する
        /// </summary>
        /// <returns>所持しているオブジェクト.</returns>
        public Object GetObject()
        {
            return this;
        }

        /// <summary>
        /// スライド可能範囲を設定する
        /// </summary>
        /// <param name="slideRange">スライド可能範囲.</param>
        public void SetSlideRange(float slideRange)
        {
            m_SlideFrame.SetSlideRange(slideRange);
            // A range of 0 or less turns scrolling off, and any positive range turns it on.
            m_SlideFrame.SetEnable(slideRange > 0);
        }

        /// <summary>
        /// スライド位置を直に変更する
        /// </summary>
        /// <param name="position">絶対位置.</param>
        public void SetSlidePosition(float position)
        {
            // Sets an absolute position, unlike OnMove, which moves by a delta.
            m_SlideFrame.SetPosition(position);
        }

        /// <summary>
        /// Turns scrolling off without changing the range. The next SetSlideRange enables it again
        /// if the range is positive.
        /// </summary>
        public void SlideFrameSetEnableFalse()
        {
            m_SlideFrame.SetEnable(false);
        }

        public void SlideFrameSetEnableTrue()
        {
            m_SlideFrame.SetEnable(true);
        }

        /// <summary>
        /// 単発ガチャボタンの可否を設定
        /// </summary>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        public void SetEnabledSingleGachaButton(bool enabled)
        {
            // Applied to both views, including the hidden one, so the state holds when the tabs
            // switch.
            m_CookieView.SetEnabledSingleGachaButton(enabled);
            m_ScenarioView.SetEnabledSingleGachaButton(enabled);
        }

        /// <summary>
        /// パックガチャボタンの可否を設定
        /// </summary>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        public void SetEnabledPackGachaButton(bool enabled)
        {
            m_CookieView.SetEnabledPackGachaButton(enabled);
            m_ScenarioView.SetEnabledPackGachaButton(enabled);
        }
    }
}
