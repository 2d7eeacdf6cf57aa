/*
 * Confirmation screen for the registration data in AdvancedView.registData. setData copies it into
 * labels and masks the password. Close re-shows the question view. Register posts the data to
 * "advanced/create-game-account" over SSL, then turns the reply into a popup and a state change.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Status
{
	public class AdvancedConfView : MonoBehaviour
	{
		private AdvancedView m_advancedView;

		[SerializeField] private TextMesh m_mailAddress;
		[SerializeField] private TextMesh m_password;
		[SerializeField] private TextMesh m_question;
		[SerializeField] private TextMesh m_answer;

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="advancedView">Advanced view</param>
		public void Init(AdvancedView advancedView)
		{
			m_advancedView = advancedView;
			this.gameObject.SetActive(false);
		}

		/// <summary>
		/// 値の初期化
		/// </summary>
		public void setData()
		{
			m_mailAddress.text = m_advancedView.registData.mailAddress;
			// One asterisk per password character, so an 8-character password shows "********".
			// The password must be non-null.
			string passString = new string('*',m_advancedView.registData.password.Length);
			m_password.text = passString;
			m_question.text = m_advancedView.registData.questionText;
			m_answer.text = m_advancedView.registData.questionAnswer;
		}

		/// <summary>
		/// 入力画面へ戻る
		/// </summary>
		public void OnTouchCloseButton()
		{
			m_advancedView.advancedQuestionView.gameObject.SetActive(true);
			this.gameObject.SetActive(false);
		}

		/// <summary>
		/// 登録のタッチ
		/// </summary>
		public void OnTouchRegistButton()
		{
			// The request keys come from registData fields; the question type is sent as
			// secretQuestionType.
			System.Collections.Hashtable param = new System.Collections.Hashtable();
			param.Add("email",m_advancedView.registData.mailAddress);
			param.Add("password",m_advancedView.registData.password);
			param.Add("confirmPassword",m_advancedView.registData.passwordConf);
			param.Add("secretQuestionType",m_advancedView.registData.questionType);
			param.Add("secretQuestionAnswer",m_advancedView.registData.questionAnswer);
			// The communicating indicator shown here is hidden by the response handler and by the
			// last callback passed to AjaxRequestSSL.
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();

			HTTP.AjaxRequestSSL("advanced/create-game-account",param,
			                    (JSONObject data) => {
				UiController.GetInstance().NativeSceneManager.HideLoading();

				// Fields are checked in the order devMessage, error, errorMessage, success. The
				// first one present opens a popup and returns, so a reply with both error and
				// success shows only the error.
				if(data.GetField("devMessage") != null) {
					PopupBase<PopupDialog>.I.OpenOk(data.GetField("devMessage").str, type => { 
						switch(type) {
						// The devMessage popup's OK changes nothing, so this screen stays open.
						case PopupDialog.ButtonType.Ok:
							break;
						}
					});
					return;
				}

				if(data.GetField("error") != null) {
					PopupBase<PopupDialog>.I.OpenOk(data.GetField("error").str, type => { 
						switch(type) {
						case PopupDialog.ButtonType.Ok:
							// On error, OK resets the owning view to NONE and hides this screen.
							m_advancedView.ChangeState(AdvancedView.AdvancedState.NONE);
							this.gameObject.SetActive(false);
							break;
						}
					});
					return;
				}
				if(data.GetField("errorMessage") != null) {
					PopupBase<PopupDialog>.I.OpenOk(data.GetField("errorMessage").str, type => { 
						switch(type) {
						case PopupDialog.ButtonType.Ok:
							// On errorMessage, OK moves the owning view to EDIT instead.
							m_advancedView.ChangeState(AdvancedView.AdvancedState.EDIT);
							this.gameObject.SetActive(false);
							break;
						}
					});
					return;
				}
				if(data.GetField("success") != null) {
					// The popup text means "Registration complete"; OK switches the
					// StatusController to SETTING.
					PopupBase<PopupDialog>.I.OpenOk("登録完了しました", type => { 
						switch(type) {
						case PopupDialog.ButtonType.Ok:
							m_advancedView.Controller.ChangeState(StatusController.StatusState.SETTING);
							this.gameObject.SetActive(false);
							break;
						}
					});
					return;
				}
				
			},
			(RequestError requestError) => { 
			}, null, () => {
				UiController.GetInstance().NativeSceneManager.HideLoading();
			});
		}
	}
}
