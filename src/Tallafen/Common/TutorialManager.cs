/*
 * Tracks the player's tutorial progress and sends the game into the matching tutorial.
 * _StartTutorial loads the player model, reads the server's current tutorial id "tuId", and opens
 * the matching scene or menu. When that id is zero or less, it unlocks the unit and gacha footers
 * and runs the caller's callback instead. Completion of each tutorial is cached in PlayerPrefs
 * under "TCPK_" plus the id, with three states: completed, not completed and unconfirmed (the
 * default). IsTutorialComplete asks the server only while a tutorial is unconfirmed, and the two
 * send methods cache completion only after a reply carrying no error or message.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Tallafen;
using Tallafen.Common;
using Tallafen.Farm;
using Tallafen.Battle;
using Tallafen.Gacha;
using Tallafen.Opening;
using TutorialController = Tallafen.Battle.TutorialController;

namespace Tallafen.Common
{
    public partial class TutorialManager : MonoBehaviour
    {
        /// <summary>
        /// The ids fall into ranges by area: 1 for the opening, the 100s for battle, the 200s for
        /// farm, 301, 401 and the 500s. _StartTutorial matches them against the server's "tuId".
        /// </summary>
        public const int TUTORIAL_ID_OPENING = 1;
        public const int TUTORIAL_ID_BATTLE1 = 101;
        public const int TUTORIAL_ID_BATTLE2 = 102;
        public const int TUTORIAL_ID_BATTLE3 = 103;
        public const int TUTORIAL_ID_FARM1 = 201;
        public const int TUTORIAL_ID_FARM2 = 202;
        public const int TUTORIAL_ID_FARM3 = 203;
        public const int TUTORIAL_ID_GACHA = 301;
        public const int TUTORIAL_ID_QUEST = 401;
        public const int TUTORIAL_ID_UNIT1 = 501;
        public const int TUTORIAL_ID_UNIT2 = 502;
        public const int TUTORIAL_ID_UNIT3 = 503;

        /// <summary>
        /// Every tutorial id except the opening; these are the same eleven ids that
        /// ResetTutorialCompletedPrefs resets one by one.
        /// </summary>
        public static int[] TUTORIAL_ID_LIST = new int[] {
            TUTORIAL_ID_BATTLE1, TUTORIAL_ID_BATTLE2, TUTORIAL_ID_BATTLE3,
            TUTORIAL_ID_FARM1,TUTORIAL_ID_FARM2,TUTORIAL_ID_FARM3,
            TUTORIAL_ID_GACHA,TUTORIAL_ID_QUEST,
            TUTORIAL_ID_UNIT1,TUTORIAL_ID_UNIT2,TUTORIAL_ID_UNIT3
        };

        /// <summary>
        /// PlayerPrefs keys for device-local flags used by the footer and confirm methods below.
        /// </summary>
        private const string TUTORIAL_UNIT_FOOTER = "TUF";
        private const string TUTORIAL_GACHA_FOOTER = "TGF";
        private const string TUTORIAL_UNIT_CONFIRM = "TUC";

        /// <summary>
        /// Prefix of each completion cache key; id 101, for example, gives the key "TCPK_101".
        /// </summary>
        public const string TUTORIAL_COMPLETE_PREFIX_KEY = "TCPK_";
        public const int TUTORIAL_NOT_COMPLETED = 0;
        public const int TUTORIAL_COMPLETED = 1;
        /// <summary>
        /// TutorialCompletedState returns this when nothing is stored for an id, meaning the server
        /// has not been asked yet.
        /// </summary>
        private const int TUTORIAL_UNCOMFIRMED = -1;

        public int CurrentTutorialId {get;set;}

        /// <summary>
        /// True only for positive ids; zero or less means no tutorial is in progress.
        /// </summary>
        public bool IsTutorial
        {
            get { return CurrentTutorialId > 0; }
        }

        /// <summary>
        /// Runs as a coroutine because the model load has to finish before the id can be read.
        /// dontTutorialCallback runs only when no tutorial is pending.
        /// </summary>
        public void StartTutorial(Action dontTutorialCallback = null)
        {
            StartCoroutine(_StartTutorial(dontTutorialCallback));
        }

        private IEnumerator _StartTutorial(Action dontTutorialCallback)
        {
            yield return StartCoroutine(ModelManager<MyModelManager, MyModel>.I.LoadModel() );

            // With no model JSON, the routine ends quietly: CurrentTutorialId keeps its earlier
            // value and no callback runs.
            if (ModelManager<MyModelManager, MyModel>.I.Json == null)
            {
                yield break;
            }

            // Reads the integer field. For example, 102 leads to the battle tutorial scene and 0
            // leads to the no-tutorial branch. Ids with no case, such as 103, change nothing on
            // screen.
            int currentTutorialId = ModelManager<MyModelManager, MyModel>.I.Json.GetField ("tuId").i;
            CurrentTutorialId = currentTutorialId;

            if (currentTutorialId > 0)
            {
                switch (CurrentTutorialId)
                {
                    case TUTORIAL_ID_OPENING:
                        {
                            // FindObjectOfType gives null when no TitleView is loaded, so this
                            // case needs the title scene to be open.
                            TitleView titleView = FindObjectOfType<TitleView>( );
                            titleView.StartOpening();
                        }
                        break;

                    case TUTORIAL_ID_BATTLE1:
                    case TUTORIAL_ID_BATTLE2:
                        {
                            // Already inside the battle tutorial scene, its controller is started
                            // directly; otherwise the scene manager is asked to open that scene.
                            if (Application.loadedLevelName == "TutorialTallafenBattle")
                            {
                                TutorialController tutorialController = FindObjectOfType<TutorialController>( );
                                tutorialController.Start();
                            }
                            else
                            {
                                UiController.GetInstance().NativeSceneManager.OpenScene("TutorialTallafenBattle", null, true, true, true);
                            }
                        }
                        break;
                    case TUTORIAL_ID_FARM1:
                    case TUTORIAL_ID_FARM2:
                    case TUTORIAL_ID_FARM3:
                        UiController.GetInstance().OnChangeMenu(UiController.MenuType.Farm, true);
                        break;
                    case TUTORIAL_ID_GACHA:
                        // AstBundles.Get passes a key list to its callback, and the scene opens
                        // only inside that callback, so the switch returns before the scene opens.
                        AstBundles.Get(NativeSceneManager.Scene.TutorialTallafenGacha, (List<AstKv> astKeyList) =>
                        {
                            UiController.GetInstance().NativeSceneManager.OpenScene(NativeSceneManager.Scene.TutorialTallafenGacha.ToString(), astKeyList, true, true, true);
                        });
                        break;
                    case TUTORIAL_ID_QUEST:
                        UiController.GetInstance().OnChangeMenu(UiController.MenuType.Quest, true);
                        break;
                    case TUTORIAL_ID_UNIT1:
                    case TUTORIAL_ID_UNIT2:
                    case TUTORIAL_ID_UNIT3:
                        // The unit tutorials unlock the unit footer before switching to the farm
                        // menu.
                        OpenFooterUnit();
                        UiController.GetInstance().OnChangeMenu(UiController.MenuType.Farm, true);
                        break;
                }
            }
            else
            {
                // Past every tutorial: the unit and gacha menus are open on this device too.
                OpenFooterUnit();
                OpenFooterGacha();
                if (dontTutorialCallback != null)
                {
                    dontTutorialCallback();
                }
            }
        }

        /// <summary>
        /// Reports one finished tutorial to "tutorial/complete" and shows the communicating
        /// indicator. Both the reply handler and the last delegate passed hide that indicator. On
        /// success the id is cached as completed before callback runs, so later IsTutorialComplete
        /// calls answer from the cache without a request.
        /// </summary>
        public void SendTutorialComplete(int tutorialId, System.Action callback)
        {
            Hashtable queryParams = new Hashtable();
            queryParams.Add("id", tutorialId);

            UiController.GetInstance().NativeSceneManager.ShowCommunicating();

            HTTP.AjaxRequest(
                "tutorial/complete",
                queryParams,
                delegate(JSONObject data)
                {
                    UiController.GetInstance().NativeSceneManager.HideLoading();

                    // An "error" or "message" field shows an OK dialog and ends the handler. In
                    // that case nothing is cached and callback is not invoked for this request.
                    if (data.GetField("error") != null)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(data.GetField("error").str, (bType) =>
                        {
                            switch (bType)
                            {
                                case PopupDialog.ButtonType.Ok:
                                    break;
                            }
                        });
                        return;
                    }

                    if (data.GetField("message") != null)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(data.GetField("message").str, (bType) =>
                        {
                            switch (bType)
                            {
                                case PopupDialog.ButtonType.Ok:
                                    break;
                            }
                        });

                        return;
                    }

                    SaveTutorialCompletedState(tutorialId, TUTORIAL_COMPLETED);

                    if (callback != null)
                    {
                        callback();
                    }

                    return;
                },
                null,
                null,
                () =>
                {
                    UiController.GetInstance().NativeSceneManager.HideLoading();
                }
            );
        }

        /// <summary>
        /// Same flow as SendTutorialComplete, but for several ids: they are written as a list with
        /// JSONOutStream and sent as the single "ids" parameter to the same endpoint.
        /// </summary>
        public void SendTutorialPluralComplete(List<int> tutorialIds, System.Action callback)
        {
            JSONOutStream json = new JSONOutStream();
            json.List();
            for(int i = 0 ; i < tutorialIds.Count ; i++)
            {
                json.Content(tutorialIds[i]);
            }
            json.End();

            Hashtable queryParams = new Hashtable();
            queryParams.Add("ids", json.Serialize());
            UiController.GetInstance().NativeSceneManager.ShowCommunicating();

            HTTP.AjaxRequest(
                "tutorial/complete",
                queryParams,
                delegate(JSONObject data)
                {
                    UiController.GetInstance().NativeSceneManager.HideLoading();

                    // Same stopping rule as the single report: an error or message leaves every id
                    // uncached and skips callback.
                    if (data.GetField("error") != null)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(data.GetField("error").str, (bType) =>
                        {
                            switch (bType)
                            {
                                case PopupDialog.ButtonType.Ok:
                                    break;
                            }
                        });
                        return;
                    }

                    if (data.GetField("message") != null)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(data.GetField("message").str, (bType) =>
                        {
                            switch (bType)
                            {
                                case PopupDialog.ButtonType.Ok:
                                    break;
                            }
                        });
                        return;
                    }

                    // Each id in the request is cached as completed, but only after the whole
                    // reply has succeeded. An empty list caches nothing and still calls callback.
                    foreach(int id in tutorialIds)
                    {
                        SaveTutorialCompletedState( id , TUTORIAL_COMPLETED);
                    }

                    if (callback != null)
                    {
                        callback();
                    }
                    return;
                },
                null,
                null,
                () =>
                {
                    UiController.GetInstance().NativeSceneManager.HideLoading();
                }
            );
        }

        /// <summary>
        /// Answers from the PlayerPrefs cache when it holds completed or not completed. Only the
        /// unconfirmed default (−1) sends a "tutorial/check" request. For a definite answer,
        /// exactly one callback runs; neither runs on an error, a message, or a reply without
        /// "completed".
        /// </summary>
        public void IsTutorialComplete(int tutorialId, Action endCallBack, Action yetCallBack)
        {
            int completedState = TutorialCompletedState(tutorialId);

            if (completedState == TUTORIAL_COMPLETED)
            {
                if (endCallBack != null)
                {
                    endCallBack();
                }
                return;
            }
            else if (completedState == TUTORIAL_NOT_COMPLETED)
            {
                if (yetCallBack != null)
                {
                    yetCallBack();
                }
                return;
            }

            Hashtable queryParams = new Hashtable();
            queryParams.Add("id", tutorialId);

            UiController.GetInstance().NativeSceneManager.ShowCommunicating();

            HTTP.AjaxRequest(
                "tutorial/check",
                queryParams,
                delegate(JSONObject data)
                {
                    UiController.GetInstance().NativeSceneManager.HideLoading();

                    if (data.GetField("error") != null)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(data.GetField("error").str, (bType) =>
                        {
                            switch (bType)
                            {
                                case PopupDialog.ButtonType.Ok:
                                    break;
                            }
                        });
                        return;
                    }

                    if (data.GetField("message") != null)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(data.GetField("message").str, (bType) =>
                        {
                            switch (bType)
                            {
                                case PopupDialog.ButtonType.Ok:
                                    break;
                            }
                        });
                        return;
                    }

                    if (data.GetField("completed") != null)
                    {
                        bool isCompleted = data.GetField("completed").b;

                        if (isCompleted)
                        {
                            // When "force" is absent or false, a completed reply is cached as
                            // completed and endCallBack runs.
                            if ( data.HasField("force") )
                            {
                                var isForce = data.GetField("force").b;

                                if( isForce )
                                {
                                    //強制的にチュートリアル未達成にする
                                    SaveTutorialCompletedState(tutorialId, TUTORIAL_NOT_COMPLETED);
                                    if (yetCallBack != null)
                                    {
                                        yetCallBack();
                                    }
                                }
                                else
                                {
                                    SaveTutorialCompletedState(tutorialId, TUTORIAL_COMPLETED);
                                    if (endCallBack != null)
                                    {
                                        endCallBack();
                                    }
                                }
                            }
                            else
                            {
                                SaveTutorialCompletedState(tutorialId, TUTORIAL_COMPLETED);
                                if (endCallBack != null)
                                {
                                    endCallBack();
                                }
                            }
                        }
                        else
                        {
                            // The cached 0 makes later calls answer yetCallBack from the cache,
                            // with no request, until something saves completed.
                            SaveTutorialCompletedState(tutorialId, TUTORIAL_NOT_COMPLETED);
                            if (yetCallBack != null)
                            {
                                yetCallBack();
                            }
                        }
                    }

                    return;
                },
                null,
                null,
                () =>
                {
                    UiController.GetInstance().NativeSceneManager.HideLoading();
                }
            );
        }

        /// <summary>
        /// Reads only the cache: unconfirmed (−1) also counts as not ended, and no server check is
        /// made.
        /// </summary>
        public bool IsTutorialEnd(int tutorialId)
        {
            bool isEnd = false;
            int completedState = TutorialCompletedState(tutorialId);

            if (completedState == TUTORIAL_COMPLETED)
            {
                isEnd = true;
            }
            return isEnd;
        }

        /// <summary>
        /// With no tutorial in progress, battle counts as finished; during a tutorial it depends on
        /// the cached state of the third battle tutorial.
        /// </summary>
        public bool IsTutorialBattleEnd()
        {
            if (IsTutorial == false)
            {
                return true;
            }
            return IsTutorialEnd(TUTORIAL_ID_BATTLE3);
        }

        public bool IsFooterUnitLock()
        {
            // PlayerPrefs.GetInt returns 0 for a missing key, so the footer counts as locked until
            // OpenFooterUnit stores 1.
            int ret = PlayerPrefs.GetInt(TUTORIAL_UNIT_FOOTER);
            return ret == 0 ? true : false;
        }

        public void OpenFooterUnit()
        {
            PlayerPrefs.SetInt(TUTORIAL_UNIT_FOOTER, 1);
            // PlayerPrefs.Save writes the flag out immediately instead of waiting for the
            // application to quit.
            PlayerPrefs.Save();
        }

        public void LockFooterUnit()
        {
            PlayerPrefs.SetInt(TUTORIAL_UNIT_FOOTER, 0);
            PlayerPrefs.Save();
        }

        public bool IsFooterGachaLock()
        {
            // As with the unit footer, a missing key reads as 0 and counts as locked.
            int ret = PlayerPrefs.GetInt(TUTORIAL_GACHA_FOOTER);
            return ret == 0 ? true : false;
        }

        public void OpenFooterGacha()
        {
            PlayerPrefs.SetInt(TUTORIAL_GACHA_FOOTER, 1);
            PlayerPrefs.Save();
        }

        public void LockFooterGacha()
        {
            PlayerPrefs.SetInt(TUTORIAL_GACHA_FOOTER, 0);
            PlayerPrefs.Save();
        }

        public bool IsUnitConfirmEnd()
        {
            // Only a stored 1 counts as done; a missing key reads as 0 and gives false.
            int ret = PlayerPrefs.GetInt(TUTORIAL_UNIT_CONFIRM);
            return ret == 1 ? true : false;
        }

        public void UnitTutorialConfirmEnd()
        {
            PlayerPrefs.SetInt(TUTORIAL_UNIT_CONFIRM, 1);
            PlayerPrefs.Save();
        }

        public void UnitTutorialConfirmReset()
        {
            PlayerPrefs.SetInt(TUTORIAL_UNIT_CONFIRM, 0);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Stores whatever value is given; the callers pass TUTORIAL_COMPLETED or
        /// TUTORIAL_NOT_COMPLETED. For example, id 201 with 1 stores 1 under "TCPK_201".
        /// </summary>
        public void SaveTutorialCompletedState( int tutorialId , int value)
        {
            PlayerPrefs.SetInt(TUTORIAL_COMPLETE_PREFIX_KEY + tutorialId.ToString(), value );
            PlayerPrefs.Save();
        }
        /// <summary>
        /// Returns −1 when nothing is stored, and that value is what makes IsTutorialComplete query
        /// the server.
        /// </summary>
        public int TutorialCompletedState( int tutorialId )
        {
            return PlayerPrefs.GetInt(TUTORIAL_COMPLETE_PREFIX_KEY + tutorialId.ToString(), TUTORIAL_UNCOMFIRMED);
        }

        /// <summary>
        /// チュートリアル完了フラグを初期化
        /// </summary>
        public void ResetTutorialCompletedPrefs()
        {
            // Sets each id back to unconfirmed rather than deleting its key, so the next
            // IsTutorialComplete call for it asks the server again. The opening id is left as it
            // is.
            PlayerPrefs.SetInt(TUTORIAL_COMPLETE_PREFIX_KEY + TUTORIAL_ID_BATTLE1, TUTORIAL_UNCOMFIRMED);
            PlayerPrefs.SetInt(TUTORIAL_COMPLETE_PREFIX_KEY + TUTORIAL_ID_BATTLE2, TUTORIAL_UNCOMFIRMED);
            PlayerPrefs.SetInt(TUTORIAL_COMPLETE_PREFIX_KEY + TUTORIAL_ID_BATTLE3, TUTORIAL_UNCOMFIRMED);

            PlayerPrefs.SetInt(TUTORIAL_COMPLETE_PREFIX_KEY + TUTORIAL_ID_FARM1, TUTORIAL_UNCOMFIRMED);
            PlayerPrefs.SetInt(TUTORIAL_COMPLETE_PREFIX_KEY + TUTORIAL_ID_FARM2, TUTORIAL_UNCOMFIRMED);
            PlayerPrefs.SetInt(TUTORIAL_COMPLETE_PREFIX_KEY + TUTORIAL_ID_FARM3, TUTORIAL_UNCOMFIRMED);
            PlayerPrefs.SetInt(TUTORIAL_COMPLETE_PREFIX_KEY + TUTORIAL_ID_GACHA, TUTORIAL_UNCOMFIRMED);
            PlayerPrefs.SetInt(TUTORIAL_COMPLETE_PREFIX_KEY + TUTORIAL_ID_QUEST, TUTORIAL_UNCOMFIRMED);

            PlayerPrefs.SetInt(TUTORIAL_COMPLETE_PREFIX_KEY + TUTORIAL_ID_UNIT1, TUTORIAL_UNCOMFIRMED);
            PlayerPrefs.SetInt(TUTORIAL_COMPLETE_PREFIX_KEY + TUTORIAL_ID_UNIT2, TUTORIAL_UNCOMFIRMED);
            PlayerPrefs.SetInt(TUTORIAL_COMPLETE_PREFIX_KEY + TUTORIAL_ID_UNIT3, TUTORIAL_UNCOMFIRMED);

            PlayerPrefs.Save();
        }
    }
}
