/*
 * Asks the server whether the account is already linked and moves the parent AdvancedView into a
 * matching state. Show activates the panel, puts up a communicating indicator and sends an
 * "advanced/already" request with no parameters. The success callback takes down the indicator and
 * then checks the reply's fields in a fixed order. An error, message or devMessage field opens a
 * dialog with that text. Otherwise accountType picks the state. For a known type, the address is
 * written into the shared registData before ChangeState, so it is already there when the state
 * changes.
 */
using System.Reflection;
using System.Collections;
using UnityEngine;


using Tallafen.Common;

namespace Tallafen.Status
{
    public class AdvancedTopView : MonoBehaviour
    {
        private AdvancedView m_advancedView;

        #region Function

        public void Init(AdvancedView advancedView)
        {
            this.m_advancedView = advancedView;
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);

            // The indicator shown here is taken down by HideLoading in both the success callback
            // and the completion callback.
            UiController.GetInstance().NativeSceneManager.ShowCommunicating();

            HTTP.AjaxRequest(
                "advanced/already",
                (Hashtable)null,
                (JSONObject data) =>
                {
                    UiController.GetInstance().NativeSceneManager.HideLoading();
                    // Because of this order, a reply that carries both an error and an accountType
                    // only shows the error, and the state is left unchanged.
                    if (data.GetField("error") != null)
                    {
                        // The Ok callback does nothing for any button, so closing the dialog
                        // leaves the view as it is.
                        PopupBase<PopupDialog>.I.OpenOk(data.GetField("error").str,
                            delegate(PopupDialog.ButtonType bType)
                            {
                                switch (bType)
                                {
                                    case PopupDialog.ButtonType.Ok:
                                        break;
                                    default:
                                        break;
                                }
                            });
                    }
                    else if (data.GetField("message") != null)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(data.GetField("message").str,
                            delegate(PopupDialog.ButtonType bType)
                            {
                                switch (bType)
                                {
                                    case PopupDialog.ButtonType.Ok:
                                        break;
                                    default:
                                        break;
                                }
                            });
                    }
                    else if (data.GetField("devMessage") != null)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(data.GetField("devMessage").str,
                            delegate(PopupDialog.ButtonType bType)
                            {
                                switch (bType)
                                {
                                    case PopupDialog.ButtonType.Ok:
                                        break;
                                    default:
                                        break;
                                }
                            });
                    }
                    else if (data.GetField("accountType") != null)
                    {
                        // "Advanced" reads account.email, and "Google" reads
                        // googleUserAccount.googleAccount. Any other value goes to NONE without
                        // touching mailAddress.
                        switch (data.GetField("accountType").str)
                        {
                            case "Advanced":
                                m_advancedView.registData.mailAddress = data.GetField("account").GetField("email").str;
                                m_advancedView.ChangeState(AdvancedView.AdvancedState.ALREADY);
                                break;
                            case "Google":
                                m_advancedView.registData.mailAddress = data.GetField("googleUserAccount").GetField("googleAccount").str;
                                m_advancedView.ChangeState(AdvancedView.AdvancedState.GOOGLE_ALREADY);
                                break;
                            default:
                                m_advancedView.ChangeState(AdvancedView.AdvancedState.NONE);
                                break;
                        }
                    }
                    else
                    {
                        // A reply with none of the recognised fields also falls back to NONE.
                        m_advancedView.ChangeState(AdvancedView.AdvancedState.NONE);
                    }
                },
                (RequestError requestError) =>
                {
                },
                (WWWProgressChanged)null,
                () =>
                {
                    // The indicator is hidden here as well as in the success callback.
                    UiController.GetInstance().NativeSceneManager.HideLoading();
                }
            );
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        #endregion
    }
}
