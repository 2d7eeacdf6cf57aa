/*
 * Builds the settings screen inside a scrollable frame and routes its buttons. OnInit sizes the
 * scroll range, adds a sound item and a frame-rate item, then loads the user setting model. Only
 * when that load returns is m_settingStatus filled, the view registered for slide events and the
 * setting boxes initialised with this view, so the boxes and IsFarmNoticeON depend on that
 * callback having run. The back and advanced buttons play the slide item's hide before changing
 * the controller state. The cache-clear path drops cached assets and models and restarts from the
 * opening scene.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Status
{
    public class SettingView : ViewBase<StatusController>, ISlideEventReceiver
    {
        [SerializeField]
        private SlideFrame m_SlideFrame;
        SlideListItemBaseNonCollider m_SlideItem = null;

        public SlideFrame SlideFrame { get { return m_SlideFrame; } }

        [SerializeField]
        private GoldPassEditView m_goldPassEditView;
        public GoldPassEditView goldPassEditView { get { return m_goldPassEditView; } set { m_goldPassEditView = value; } }

        [SerializeField]
        private GoldPassChangeView m_goldPassChangeView;
        public GoldPassChangeView goldPassChangeView { get { return m_goldPassChangeView; } set { m_goldPassChangeView = value; } }

        [SerializeField]
        private SettingSound m_settingSoundPrefab;
        private SettingSound m_settingSound;

        [SerializeField]
        private SettingFrameRateItem m_settingFrameRatePrefab;
        private SettingFrameRateItem m_settingFrameRate;

        ////////////////////////////////
        //	各ボタン設定
        ////////////////////////////////
        [SerializeField]
        private StopperBox m_stopperBox;
        [SerializeField]
        private GoldPassBox m_goldPassBox;

        [SerializeField]
        private FarmNoticeBox m_farmNoticeBox;

        [SerializeField]
        private FarmNightNoticeBox m_farmNightNoticeBox;

        // 通信して取得した情報
        private Dictionary<string, string> m_settingStatus = new Dictionary<string, string>();
        /// <summary>
        /// Keys are stopper, goldPass, farmNotice and farmNightNotice, each holding a text value
        /// such as on or off.
        /// </summary>
        public Dictionary<string, string> settingStatus { get { return m_settingStatus; } set { m_settingStatus = value; } }

        ////////////////////////////////

        /// <summary>
        /// Inits the view component.
        /// </summary>
        protected override void OnInit()
        {
            m_SlideFrame.Init(0f);
            m_SlideFrame.setArrowUpPosition(-15f);
            m_SlideFrame.setArrowDownPosition(-740f);
            // Scrolling covers whatever part of the Frame sprite is taller than 750. For example,
            // a height of 1200 allows 450 units of scrolling.
            float range = ((exSpriteBorder)m_SlideFrame.OriginTrans.FindChild("Frame").GetComponent<exSpriteBorder>()).height - 750;

            m_SlideFrame.SetSlideRange(range);
            
            // Sliding stays off until the show animation started in OnShow completes.
            m_SlideFrame.SetEnable(false);

            m_goldPassEditView.Hide();
            m_goldPassChangeView.gameObject.SetActive(false);

            SettingSound settingSound = Instantiate(m_settingSoundPrefab) as SettingSound;
            // Parented under the SlideOrigin child, found by name, 200 units down and one unit
            // forward in z.
            settingSound.transform.parent = m_SlideFrame.transform.FindChild("SlideOrigin");
            settingSound.transform.localPosition = new Vector3(0, -200, -1);
            settingSound.CurrentCamera = EventDispatcher.camera;
            // Sliding is turned off while the sound control is being touched and back on when the
            // touch ends, so dragging the control does not also scroll the frame.
            settingSound.OnTouchStartCallback = () => { m_SlideFrame.SetEnable(false); };
            settingSound.OnTouchEndCallback = () => { m_SlideFrame.SetEnable(true); };
            Util.ChangeLayersRecursively(settingSound.transform, "HomeUI");
            settingSound.Show();

            m_settingFrameRate = Instantiate(m_settingFrameRatePrefab) as SettingFrameRateItem;
            // This item goes under Frame itself rather than under the slide origin, at -810 inside
            // it.
            m_settingFrameRate.transform.parent = m_SlideFrame.OriginTrans.FindChild("Frame");
            m_settingFrameRate.transform.localPosition = new Vector3(0, -810, -1);
            m_settingFrameRate.CurrentCamera = EventDispatcher.camera;
            m_settingFrameRate.Init();
            Util.ChangeLayersRecursively(m_settingFrameRate.transform, "HomeUI");

            UserSettingModelManager.I.GetModel((JSONObject settingJson) =>
            {
                // stopper and goldPass are read without a HasField check, while the two farm
                // notices fall back to on and off when absent.
                m_settingStatus["stopper"] = settingJson.GetField("stopper").str;
                m_settingStatus["goldPass"] = settingJson.GetField("goldPass").str;
                if (settingJson.HasField("farmNotice"))
                {
                    m_settingStatus["farmNotice"] = settingJson.GetField("farmNotice").str;
                }
                else
                {
                    m_settingStatus["farmNotice"] = "on";
                }
                if (settingJson.HasField("farmNightNotice"))
                {
                    m_settingStatus["farmNightNotice"] = settingJson.GetField("farmNightNotice").str;
                }
                else
                {
                    m_settingStatus["farmNightNotice"] = "off";
                }

                // Registration and box setup happen only after the model arrives, so until then
                // drags are ignored and the boxes stay uninitialised.
                Controller.UiController.AddSlideEventReceiver(this);
                m_stopperBox.Init(this);
                m_goldPassBox.Init(this);
                m_farmNoticeBox.Init(this);
                m_farmNightNoticeBox.Init(this);

                // Shown last, once the settings are known.
                m_settingFrameRate.Show();
            });

            // This is null if the frame has no such component. OnShow and the back and advanced
            // handlers call it directly, so the frame is expected to carry one.
            m_SlideItem = m_SlideFrame.GetComponent<SlideListItemBaseNonCollider>();
            // 初期化.
            if (m_SlideItem)
            {
                m_SlideItem.Init(null, m_SlideItem.transform.localPosition, 1, false);
            }
        }

        public override void OnShow()
        {
            m_SlideFrame.ResetPosition();
            // Sliding is enabled only from the completion callback, after the show animation ends.
            m_SlideItem.Show(true, () =>
            {
                m_SlideFrame.SetEnable(true);
            });
        }

        public override void OnHide()
        {
            // Any open gold-pass sub-view is closed, so it is not left over the next time the view
            // shows.
            m_goldPassEditView.Hide();
            m_goldPassChangeView.gameObject.SetActive(false);
            m_SlideFrame.SetEnable(false);
        }

        override public void OnTouchBackButton()
        {

            // Each press closes at most one open sub-view, checked in the order confirmation,
            // edit, change. Only when none is open does the view hide and return to TOP.
            if (m_goldPassBox.goldPassConfView.IsOpen())
            {
                m_goldPassBox.goldPassConfView.OnTouchCloseButton();
                return;
            }

            if (m_goldPassEditView.IsOpen())
            {
                m_goldPassEditView.OnTouchCloseButton();
                return;
            }

            if (m_goldPassChangeView.IsOpen())
            {
                m_goldPassChangeView.OnTouchCloseButton();
                return;
            }

            // The state changes only after the hide finishes.
            m_SlideItem.Hide(false, () =>
            {
                Controller.ChangeState(StatusController.StatusState.TOP);
            });

        }


        public void OnTouchAdvancedButton()
        {
            // Same pattern as the back button: the state changes to ADVANCED once the hide
            // completes.
            m_SlideItem.Hide(false, () =>
            {
                Controller.ChangeState(StatusController.StatusState.ADVANCED);
            });
        }


        public void CacheClearButton()
        {

            // Only a Yes answer clears the cache. No does nothing.
            PopupDialog.I.OpenYesNo(Util.Translate("SETTING_CACHE_CLEAR_CONFIRM"), (bType) =>
            {
                switch (bType)
                {
                    case PopupDialog.ButtonType.Yes:
                        CacheClear();
                        break;
                    case PopupDialog.ButtonType.No: break;
                }
            });
        }


        void CacheClear()
        {
            // まずはSettingViewを隠す.
            this.m_SlideFrame.OriginTrans.gameObject.SetActive(false);

            // このタイミングで何もかも開放する.
            AssetBundleLoader.I.ClearCache();
            // The asset cache is cleared first, then every model manager listed here, including
            // the user setting model read in OnInit, before the opening scene is requested.
            ModelManager<MyModelManager, MyModel>.I.ClearModel();
            ModelManager<MyExtModelManager, MyExtModel>.I.ClearModel();
            ModelManager<UserDeckModelManager, UserDeckModel>.I.ClearModel();
            ModelManager<UserCharaModelManager, UserCharaModel>.I.ClearModel();
            ModelManager<UserUnitModelManager, UserUnitModel>.I.ClearModel();
            ModelManager<UserRodModelManager, UserRodModel>.I.ClearModel();
            ModelManager<UserItemModelManager, UserItemModel>.I.ClearModel();
            ModelManager<UserGolemModelManager, UserGolemModel>.I.ClearModel();
            ModelManager<UserSettingModelManager, UserSettingModel>.I.ClearModel();
            ModelManager<UserChatModelManager, UserChatModel>.I.ClearModel();
            ModelManager<InfoModelManager, InfoModel>.I.ClearModel();

            // The opening scene is opened and asset bundles are reloaded with an empty callback,
            // so nothing in this view runs after the reload.
            Controller.UiController.NativeSceneManager.OpenScene(NativeSceneManager.Scene.TallafenOpening.ToString(), null, true, true, true);
            Controller.UiController.NativeSceneManager.LoadAssetBundle(() => { });
        }


        public void OnMove(Vector2 move)
        {
            this.m_SlideFrame.Move(move.y);
        }

        public Object GetObject()
        {
            return this;
        }

        void OnDestroy()
        {
            if (this.Controller != null &&
                this.Controller.UiController != null)
            {
                this.Controller.UiController.RemoveSlideEventReceiver(this);
            }
        }

        public bool IsFarmNoticeON()
        {
            // Only the exact text off turns notices off. The on default, any other text, and
            // different casing such as Off all count as on. Reading the key before the model
            // callback in OnInit has filled it throws KeyNotFoundException.
            bool returnFlag = true;

            if (m_settingStatus["farmNotice"].Equals("off"))
            {
                returnFlag = false;
            }

            return returnFlag;
        }

        public void SetFarmNightNotice(bool bActive)
        {
            // The toggle is taken to be the box's first child.
            Transform button = m_farmNightNoticeBox.transform.GetChild(0);

            if (button != null)
            {
                SpriteRenderer sprite = button.GetComponent<SpriteRenderer>();
                BoxCollider collier = button.GetComponent<BoxCollider>();

                if (bActive)
                {
                    sprite.color = new Color(1, 1, 1);
                    //カバーをたたんでるとき03/05修正-No.(7)
                    collier.enabled = true;
                }
                else
                {
                    // Inactive dims the sprite to half brightness and disables its collider so it
                    // cannot be tapped. Active restores full white and re-enables the collider.
                    float fValue = 0.5f;
                    sprite.color = new Color(fValue, fValue, fValue);
                    //カバーをたたんでるとき03/05修正-No.(7)
                    collier.enabled = false;
                }
            }
        }
    }
}
