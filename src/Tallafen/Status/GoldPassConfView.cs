/*
 * A MonoBehaviour panel that asks for a single gold password and sends it to
 * usersetting/updatepassword as both password and confirmPassword. InputGoldPassword stores the
 * typed text and shows it masked, and CheckButtonActive gives the submit button its positive style
 * whenever anything was entered. The reply decides the outcome. An error field is shown while the
 * panel stays open. A type of reset closes the panel and runs completeCallback after the success
 * message. Any other reply closes it through errorCallback. Both callbacks are invoked without a
 * null check, so they need to be set before the panel is used.
 */
using UnityEngine;
using System.Collections;
using Tallafen.Common;

namespace Tallafen.Status
{
    public class GoldPassConfView : MonoBehaviour
    {

        [SerializeField]
        private TextMesh m_password;
        [SerializeField]
        private GeneralButton m_submitButton;
        /// <summary>
        /// True once passwordText is non-empty. It only picks the button style.
        /// </summary>
        private bool m_submitFlg = false;

        public System.Action OnTouchCloseCallback;
        public System.Action OnTouchSubmitCallback;

        public System.Action completeCallback = null;
        public System.Action errorCallback = null;

        string passwordText = string.Empty;

        /// <summary>
        /// Clears the stored entry and its display before activating, so the button starts in its
        /// disabled style.
        /// </summary>
        public void Show()
        {
            passwordText = string.Empty;

            m_password.text = passwordText;

            this.gameObject.SetActive(true);

            CheckButtonActive();
        }

        public bool IsOpen()
        {
            return this.gameObject.activeSelf;
        }


        public void InputGoldPassword()
        {

            Keyboard.OpenInfo info = new Keyboard.OpenInfo();
            info.text = string.Empty;
            // Unlike the other panels, autocorrection is left at the OpenInfo default here.
            info.secure = true;


            Keyboard.GetInstance().Open(info, (inputText) =>
            {
                // Any input is accepted, including non-alphanumeric text. An empty entry disables
                // the button again.
                passwordText = inputText;
                m_password.text = new string('*', passwordText.Length);

                CheckButtonActive();
            });
        }



        void CheckButtonActive()
        {
            // Example: "x" enables the button and an empty string disables it. No length rule
            // applies here.
            if (passwordText.Length > 0)
            {
                m_submitFlg = true;
            }
            else
            {
                m_submitFlg = false;
            }

            ChangeNextButtonRenderer();

        }


        void ChangeNextButtonRenderer()
        {
            var label = m_submitButton.transform.FindChild("Text").GetComponent<TextMesh>();

            if (m_submitFlg == true)
            {
                m_submitButton.buttonType = GeneralButton.ButtonType.Positive;
                label.color = Color.white;
            }
            else
            {
                m_submitButton.buttonType = GeneralButton.ButtonType.Disable;
                label.color = Color.black;
            }
        }


        public void OnTouchCloseButton()
        {
            // インデックスに任せるとなぜかunselectedにならない、、
            Keyboard.Destroy();

            this.gameObject.SetActive(false);
            // Closing counts as the error outcome: the panel hides first, then errorCallback runs.
            errorCallback();
        }

        public void OnTouchSubmitButton()
        {

            // インデックスに任せるとなぜかunselectedにならない、、
            Keyboard.Destroy();

            // Submission does not re-check the entry, and the same value fills both password
            // fields of the request.
            UiController.GetInstance().NativeSceneManager.ShowCommunicating();

            // AJAX
            var parameters = new Hashtable();
            parameters.Add("password", passwordText);
            parameters.Add("confirmPassword", passwordText);

            HTTP.AjaxRequestSSL("usersetting/updatepassword", parameters,
                (data) =>
                {

                    UiController.GetInstance().NativeSceneManager.HideLoading();

                    // パスワードチェック.
                    if (data.GetField("error"))
                    {

                        PopupDialog.I.OpenOk(data.GetField("error").str, (bType) => {
                            switch (bType)
                            {
                                case PopupDialog.ButtonType.Ok: break;
                            }
                        });

                        return;
                    }

                    // Only a reply whose type equals "reset" counts as success. Its success field
                    // supplies the popup message, and the panel is hidden before the popup
                    // appears.
                    if (data.HasField("type") &&
                        data.GetField("type").str == "reset")
                    {
                        this.gameObject.SetActive(false);
                        PopupDialog.I.OpenOk(data.GetField("success").str, (bt) => {
                            // completeCallback runs for whichever button closes the popup, since
                            // the button type is not checked here.
                            completeCallback();
                        });

                    }
                    else
                    {
                        // Any other reply without an error field is treated as a wrong password.
                        // The panel closes and errorCallback runs only when Ok is pressed.
                        PopupDialog.I.OpenOk(Util.Translate("COMMON_ERROR_PASSWORD"), (bType) => {
                            switch (bType)
                            {
                                case PopupDialog.ButtonType.Ok:
                                    {
                                        this.gameObject.SetActive(false);
                                        errorCallback();
                                    }
                                    break;
                            }
                        });
                    }


                },
                null, null, () =>
                { // always
                    UiController.GetInstance().NativeSceneManager.HideLoading();
                });
        }
    }

}
