/*
 * Base for the account screens inside AdvancedView. Each screen holds the AdvancedView it belongs
 * to and starts hidden. The screens share helpers for masked input, for the look of their confirm
 * button and for sending a change request. SendChange shows the first server message it finds and,
 * on success, returns to the status settings screen.
 */
using UnityEngine;
using System.Collections;
using Tallafen.Common;

namespace Tallafen.Status
{
	/// <summary>
	/// AdvancedView の中の1画面: Init で隠れ, Show / Hide で出入りする
	/// </summary>
	public class AdvancedSubView : MonoBehaviour
	{
		protected AdvancedView m_advancedView;

		/// <summary>
		/// 初期化
		/// </summary>
		public void Init(AdvancedView advancedView)
		{
			m_advancedView = advancedView;
			this.gameObject.SetActive(false);
		}

		/// <summary>
		/// 表示
		/// </summary>
		public virtual void Show()
		{
			this.gameObject.SetActive(true);
		}

		/// <summary>
		/// 非表示
		/// </summary>
		public void Hide()
		{
			this.gameObject.SetActive(false);
		}

		/// <summary>
		/// パスワード入力（伏せ字のキーボード）
		/// </summary>
		protected void InputSecure(System.Action<string> callback)
		{
			Keyboard.OpenInfo info = new Keyboard.OpenInfo();
			// Masked input always starts empty, so an earlier password is never put back into the
			// keyboard.
			info.text = string.Empty;
			info.secure = true;
			info.autocorrection = false;

			Keyboard.GetInstance().Open(info, callback);
		}

		/// <summary>
		/// 送信・次へボタンの見た目（入力が揃ったか）
		/// </summary>
		protected void SetButtonActive(GeneralButton button, bool active)
		{
			// The button needs a child named "Text" that carries a TextMesh for its label.
			var label = button.transform.FindChild("Text").GetComponent<TextMesh>();

			if(active)
			{
				button.buttonType = GeneralButton.ButtonType.Positive;
				label.color = Color.white;
			}
			else
			{
				button.buttonType = GeneralButton.ButtonType.Disable;
				label.color = Color.black;
			}
		}

		/// <summary>
		/// 変更の送信。サーバーのメッセージはその場で表示し、成功なら設定画面へ戻る
		/// </summary>
		protected void SendChange(string url, Hashtable param, string successText)
		{
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();

			HTTP.AjaxRequestSSL(url,param,
			                    (JSONObject data) => {
				UiController.GetInstance().NativeSceneManager.HideLoading();

				// The fields are checked in this order, and only the first one present is shown;
				// any of them ends the handling, even if success is also set.
				foreach(string key in new string[]{"devMessage","error","errorMessage"}) {
					if(data.GetField(key) != null) {
						PopupBase<PopupDialog>.I.OpenOk(data.GetField(key).str, type => { });
						return;
					}
				}
				if(data.GetField("success") != null) {
					PopupBase<PopupDialog>.I.OpenOk(successText, type => { 
						// Only the Ok button leads back to the settings state.
						switch(type) {
						case PopupDialog.ButtonType.Ok:
							m_advancedView.Controller.ChangeState(StatusController.StatusState.SETTING);
							break;
						}
					});
				}
			},
			(RequestError requestError) => { 
			}, null, () => {
				UiController.GetInstance().NativeSceneManager.HideLoading();
			});
		}
	}
}
