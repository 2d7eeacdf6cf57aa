/*
 * Drives the PvP top screen of the multiplay view. On show it requests the player's PvP status
 * from the server, fills in the record, manner icon and streak texts, swaps in server-supplied
 * button and background images, then runs the show callback and sets the mode description texts.
 * Touch handlers move the owning MultiPlayView into the party, room-number or free-room flows, and
 * each one refuses when the character limit is reached. A record popup is created as a child on
 * demand, and the back button closes that popup, if present, before it leaves PvP. The help button
 * opens a web page, guarded so that only one is open at a time.
 */
using UnityEngine;
using System.Collections;
using Tallafen.Coop;
using System;
using Tallafen.Common;

namespace Tallafen.Quest.PvP
{

    public class PvPTopView : MultiPlayViewBase, IPVPHelpEventReceiver
    {
        /// <summary>
        /// Holds the numbers read from the pvp/status reply. MannerLevel stores a MannerLevel enum
        /// value as an int.
        /// </summary>
        public class CoopUserStatus
        {
            public int MaxSuccessiveCount = 0;
            public int MaxConsecutiveVictories = 0;
            public int ConsecutiveVictories = 0;
            public int TotalWinCount = 0;
            public int TotalBattleCount = 0;
            public int MannerLevel = 0;
            public int DayConsecutiveVictories = 0;
        }

        /// <summary>
        /// The values run from worst to best, so 0 to 4 double as indexes into m_UserMannerLevels,
        /// which must therefore hold at least five sprites in this order.
        /// </summary>
        public enum MannerLevel
        {
            VeryBad,
            Bad,
            Normal,
            Good,
            VeryGood
        }

        [SerializeField]
        private GameObject m_GoToBattleButton;
        /// <summary>
        /// Each ...Load object is the target a server image is loaded into, and its plain
        /// counterpart is hidden when a non-empty path arrives.
        /// </summary>
        [SerializeField]
        private GameObject m_GoToBattleButtonLoad;
        [SerializeField]
        private GameObject m_WorldBattleBack;
        [SerializeField]
        private GameObject m_WorldBattleBackLoad;
        [SerializeField]
        private GameObject m_FreeBattleBack;
        [SerializeField]
        private GameObject m_FreeBattleBackLoad;
        [SerializeField]
        private GameObject m_ZenkokuAchievementPopupPrefab;
        [SerializeField]
        private SpriteRenderer m_UserMannerIcon;
        [SerializeField]
        private Sprite[] m_UserMannerLevels;
        [SerializeField]
        private TextMesh m_UserSuccessiveCountText;
        [SerializeField]
        private TextMesh m_UserSuccessiveCountTextBase;
        [SerializeField]
        private TextMesh m_UserBattleCountText;
        [SerializeField]
        private TextMesh m_UserWinCountText;
        [SerializeField]
        private GameObject m_WorldBattle;
        [SerializeField]
        private GameObject m_FreeBattle;
        [SerializeField]
        private AutoResizeTextMesh m_WorldBattleDetailMesh;
        [SerializeField]
        private AutoResizeTextMesh m_FreeBattleDetailMesh;

        /// <summary>
        /// Created in OnInit and overwritten field by field on each status reply, so
        /// OnTouch_Senseki shows the latest values, or zeros before any reply.
        /// </summary>
        private CoopUserStatus m_CoopUserStatus;
        private bool m_IsOpenSenseki = false;
		private bool m_IsWebOpen = false;
        private bool m_IsTouchLoadButton = false;
        /// <summary>
        /// The last record popup created; OnTouchBackButton closes it while a child of that name is
        /// still present.
        /// </summary>
        private GameObject popup;
        private string m_WorldBattleDetail = string.Empty;
        private string m_FreeBattleDetail = string.Empty;
        /// <summary>
        /// These three flags are set while a server image load is pending and cleared in that
        /// load's completion callback; together they make up IsLoadingImage.
        /// </summary>
        private bool m_IsLoadButton = false;
        private bool m_IsLoadWorldImg = false;
        private bool m_IsLoadFreeImg = false;
        private SlideListItemBaseNonCollider m_PvPTopSlideList;

        public PvPTopView.CoopUserStatus coopUserStatus { get { return m_CoopUserStatus; } }
        private bool IsLoadingImage { get { return m_IsLoadButton || m_IsLoadWorldImg || m_IsLoadFreeImg; } }

        protected override void OnInit()
        {
            m_CoopUserStatus = new PvPTopView.CoopUserStatus();
            m_View.Controller.UiController.NativeSceneManager.SetIPVPHelpEventReceiver(this);

            m_PvPTopSlideList = gameObject.GetComponent<SlideListItemBaseNonCollider>();

            if (m_PvPTopSlideList != null)
            {
                m_PvPTopSlideList.Init(null, Vector3.zero, 0, true, true, 1.0f);
            }
        }

        protected override void OnShow()
        {
            m_View.Controller.UiController.SetHeaderVisible(true);
            m_View.Controller.UiController.SetFooterVisible(true);
            m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_MULTIPLAY_PVP"));
            m_View.Controller.UiController.UiHeader.SetPVPHelpButton(true);
            CoopManager.I.IsPvpFree = false;
            CoopManager.I.IsBackButton = true;
            // The slide list is shown only after the status reply and image wait, so the screen
            // appears with its data filled in; when the reply carries a message, this callback
            // never runs.
            getCoopUserStatus(() =>
            {
                // When the multiplay state is already PvP_BATTLE, both versions of the battle
                // button stop animating; OnTouch_GoBattle also ignores touches in that state.
                if (m_View.Controller.MyMultiState == (int)MultiPlayView.State.PvP_BATTLE)
                {
                    m_GoToBattleButton.GetComponent<Animator>().enabled = false;
                    m_GoToBattleButtonLoad.GetComponent<Animator>().enabled = false;
                }
                if (m_PvPTopSlideList != null)
                {
                    m_PvPTopSlideList.Show();
                }
            });
        }

        protected override void OnHide()
        {
            m_View.Controller.UiController.UiHeader.SetPVPHelpButton(false);

            if (m_PvPTopSlideList != null)
            {
                m_PvPTopSlideList.Hide();
            }
        }

        public override void OnTouchBackButton()
        {
            m_View.Controller.UiController.UiHeader.SetPVPHelpButton(false);
            // Instantiate appends (Clone) to a prefab's name, so this finds an open record popup
            // under this view; closing it takes priority over leaving PvP.
            if (gameObject.transform.FindChild("PvPZenkokuAchievementPopup(Clone)") != null)
            {
                popup.GetComponent<PvPZenkokuAchievementPopup>().OnClose();
           }
           else
           {
              m_View.Controller.ClosePvpAndGotoTop();
           }
        }

        private void OnTouch_GoBattle()
        {
            if (m_View.Controller.MyMultiState == (int)MultiPlayView.State.PvP_BATTLE) return;
            if (IsMaxChara()) return;

            // m_View is cast to MultiPlayView to switch to PvP_PARTY, and the footer is hidden for
            // that next screen.
            MultiPlayView v = m_View as MultiPlayView;
            v.ChangeState(MultiPlayView.State.PvP_PARTY);
            m_View.Controller.UiController.SetFooterVisible(false);
        }

        private void OnTouch_Senseki()
        {
            // ポップアップにデータ流し込んで表示
            popup = Instantiate(m_ZenkokuAchievementPopupPrefab, new Vector3(0f, 0f, 0f), Quaternion.Euler(0f, 0f, 0f)) as GameObject;
            // Parenting to this view lets OnTouchBackButton find the popup, and its render cameras
            // are set to the dispatcher's camera so it draws with this view.
            popup.transform.parent = gameObject.transform;
            Util.SetRenderCamerasRecursively(popup.transform, View.EventDispatcher.camera);
            popup.GetComponent<PvPZenkokuAchievementPopup>().Init(m_CoopUserStatus.TotalBattleCount,
                                                                        m_CoopUserStatus.TotalWinCount,
                                                                        m_CoopUserStatus.ConsecutiveVictories,
                                                                        m_CoopUserStatus.MaxConsecutiveVictories);
            popup.GetComponent<PvPZenkokuAchievementPopup>().Show();
        }



        private void OnTouch_FreeBoshu()
        {
            if (IsMaxChara()) return;

            m_View.Controller.CreatePvPFreeRoom();
            m_View.Controller.UiController.SetFooterVisible(false);
        }

        private void OnTouch_FreeSanka()
        {
            if (IsMaxChara()) return;

            m_View.Controller.MultiPlayView.ChangeState(MultiPlayView.State.PvP_INPUT_NUMBER);
            m_View.Controller.UiController.SetFooterVisible(false);
        }

        public void OnTouchPVPHelpButton()
        {
            // m_IsWebOpen blocks a second open while the page is up; the close callback clears it
            // so the button works again.
            if (!m_IsWebOpen)
            {
                m_IsWebOpen = true;
                m_View.Controller.UiController.WebViewManager.SetTitle("ヘルプ");
                m_View.Controller.UiController.WebViewManager.Open("/pvp/help", null, true, () =>
                  {
                      m_IsWebOpen = false;
                  });
            }
        }

        public bool IsMaxChara()
        {
            // The limit popup is shown here, so callers only need to return when this is true.
            if (m_View.Controller.UiController.NativeSceneManager.IsMaxChara())
            {
                m_View.Controller.UiController.NativeSceneManager.MaxCharaPopUp();
                return true;
            }
            return false;
        }

        private void getCoopUserStatus(Action callback = null)
        {
            Hashtable hash = new Hashtable();
            // The reply is handled in three ways: a message field shows an OK dialog and stops
            // without calling back; a pvpUserStatus field updates the stored numbers, images and
            // texts; anything else goes straight to the callback.
            HTTP.AjaxRequest("pvp/status", hash, (JSONObject data) =>
            {
                if (data.GetField("message") != null)
                {
                    PopupDialog.I.OpenOk(data.GetField("message").str, (PopupDialog.ButtonType bType) =>
                    {
                    });

                    return;
                }
                else if (data.HasField("pvpUserStatus"))
                {
                    JSONObject pvpUserStatus = data.GetField("pvpUserStatus");

                    // The counts arrive as JSON numbers and are cast to int, which drops any
                    // fraction.
                    m_CoopUserStatus.TotalBattleCount = (int)pvpUserStatus.GetField("totalBattleCount").n;
                    m_CoopUserStatus.MaxConsecutiveVictories = (int)pvpUserStatus.GetField("maxConsecutiveVictories").n;
                    m_CoopUserStatus.ConsecutiveVictories = (int)pvpUserStatus.GetField("consecutiveVictories").n;
                    m_CoopUserStatus.TotalWinCount = (int)pvpUserStatus.GetField("totalWinCount").n;
                    m_CoopUserStatus.DayConsecutiveVictories = (int)pvpUserStatus.GetField("dayConsecutiveVictories").n;

                    if (pvpUserStatus.HasField("WorldBattleButtonPath"))
                    {
                        string path = pvpUserStatus.GetField("WorldBattleButtonPath").str;
                        m_IsLoadButton = true;

                        // For a non-empty path, the default button is hidden and the image is
                        // loaded into its ...Load counterpart, which becomes active once the load
                        // completes; the world and free backgrounds below follow the same steps
                        // with their own flags.
                        if (path != string.Empty)
                        {
                            m_GoToBattleButton.SetActive(false);

                            TextureManager manager = new TextureManager();

                            manager.Load(m_GoToBattleButtonLoad, path, () =>
                            {
                                m_IsLoadButton = false;
                                // Each load callback clears its own flag, switches the material to
                                // the alpha-blended mobile particle shader and shows the loaded
                                // object.
                                m_GoToBattleButtonLoad.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

                                m_GoToBattleButtonLoad.SetActive(true);

                                return 1;
                            });
                        }
                    }
                    if (pvpUserStatus.HasField("WorldBattleBackPath"))
                    {
                        string path = pvpUserStatus.GetField("WorldBattleBackPath").str;
                        m_IsLoadWorldImg = true;

                        if (path != string.Empty)
                        {
                            m_WorldBattleBack.SetActive(false);

                            TextureManager manager = new TextureManager();

                            manager.Load(m_WorldBattleBackLoad, path, () =>
                            {
                                m_IsLoadWorldImg = false;
                                m_WorldBattleBackLoad.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

                                m_WorldBattleBackLoad.SetActive(true);

                                return 1;
                            });
                        }
                    }

                    if (pvpUserStatus.HasField("FreeBattleBackPath"))
                    {
                        string path = pvpUserStatus.GetField("FreeBattleBackPath").str;
                        m_IsLoadFreeImg = true;

                        if (path != string.Empty)
                        {
                            m_FreeBattleBack.SetActive(false);

                            TextureManager manager = new TextureManager();

                            manager.Load(m_FreeBattleBackLoad, path, () =>
                            {
                                m_IsLoadFreeImg = false;
                                m_FreeBattleBackLoad.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");

                                m_FreeBattleBackLoad.SetActive(true);

                                return 1;
                            });
                        }
                    }

                    // A missing detail field becomes an empty string, which SetDetatil later
                    // replaces with a translated default.
                    m_WorldBattleDetail = pvpUserStatus.HasField("WorldBattleDetail") ? pvpUserStatus.GetField("WorldBattleDetail").str : string.Empty;
                    m_FreeBattleDetail = pvpUserStatus.HasField("FreeBattleDetail") ? pvpUserStatus.GetField("FreeBattleDetail").str : string.Empty;

                    int connectionLevel = (int)pvpUserStatus.GetField("connectionLevel").n;

                    // A higher connectionLevel gives a better manner level, in bands of three: 0
                    // or -2 gives VeryGood, -5 gives Good, -8 gives Normal, -11 gives Bad, and -12
                    // or lower gives VeryBad.
                    if (connectionLevel > -3)
                        m_CoopUserStatus.MannerLevel = (int)MannerLevel.VeryGood;
                    else if (connectionLevel > -6)
                        m_CoopUserStatus.MannerLevel = (int)MannerLevel.Good;
                    else if (connectionLevel > -9)
                        m_CoopUserStatus.MannerLevel = (int)MannerLevel.Normal;
                    else if (connectionLevel > -12)
                        m_CoopUserStatus.MannerLevel = (int)MannerLevel.Bad;
                    else
                        m_CoopUserStatus.MannerLevel = (int)MannerLevel.VeryBad;

                    m_UserMannerIcon.sprite = m_UserMannerLevels[m_CoopUserStatus.MannerLevel];
                    m_UserBattleCountText.text = m_CoopUserStatus.TotalBattleCount.ToString();
                    m_UserWinCountText.text = m_CoopUserStatus.TotalWinCount.ToString();

                    // A streak of zero leaves the number blank and switches the label to the
                    // no-win text.
                    if (m_CoopUserStatus.ConsecutiveVictories > 0)
                    {
                        m_UserSuccessiveCountText.text = m_CoopUserStatus.ConsecutiveVictories.ToString();
                        m_UserSuccessiveCountTextBase.text = Util.Translate("QUEST_PVP_TOP_WIN");
                    }
                    else
                    {
                        m_UserSuccessiveCountText.text = string.Empty;
                        m_UserSuccessiveCountTextBase.text = Util.Translate("QUEST_PVP_TOP_NO_WIN");
                    }
                }
                if (callback != null)
                {
                    // Unity cannot start a coroutine on an inactive GameObject, so the view is
                    // activated first.
                    gameObject.SetActive(true);
                    StartCoroutine(WaitLoadImage(callback));
                }
            });
        }



        /// <summary>
        /// Runs the caller's callback and only then sets the detail texts, waiting one frame first
        /// if any image flag is set.
        /// </summary>
        private IEnumerator WaitLoadImage(Action callback)
        {
            if (IsLoadingImage)
            {
                yield return null;
            }

            callback();

            SetDetatil();
        }

        private void SetDetatil()
        {
            // An empty server string selects the translated default text for each mode before
            // AutoResizeTextMesh.SetText applies it.
            m_WorldBattleDetailMesh.SetText(m_WorldBattleDetail != string.Empty ? m_WorldBattleDetail : Util.Translate("QUEST_PVP_TOP_WORLD"));
            m_FreeBattleDetailMesh.SetText(m_FreeBattleDetail != string.Empty ? m_FreeBattleDetail : Util.Translate("QUEST_PVP_TOP_FREE"));
        }
    }
}
