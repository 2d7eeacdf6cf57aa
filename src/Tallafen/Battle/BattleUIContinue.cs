/*
 * Runs the battle continue popup through a state field that public handlers set and that Update
 * reads each frame to fire the matching Animator trigger. Show first refreshes the cookie count
 * through Init's asynchronous model fetch, then opens the continue panel. OnContinue asks the
 * player to confirm spending cookies, and Send posts story/continue; on success the battle resumes
 * after 0.5 s. The retire path opens a return-to-top warning via ShowHint. Its confirm and the
 * gacha and party buttons go through CloseBattle, which marks the battle lost, posts story/result
 * and then retires to the chosen scene.
 */
namespace Tallafen.Battle
{
	using System;
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using Common;
	public class BattleUIContinue : BattleUI
	{
		#region Member
		/// <summary>
		/// Each value selects the Animator trigger that Update fires. Disable is the enum's default
		/// value, so a new instance starts there, and Update then only pins its local Z to 50000.
		/// </summary>
		private enum State
		{
			Disable,

			// コンティニュー開く
			OpenContinue,

			// TOPに戻る警告
			OpenHint,

			// TOPに戻る警告(チュートリアル専用)
			OpenHintInTutorial,

			// コンティニュー閉じる
			CloseContinue,
			// TOPに戻る警告(閉じる)
			CloseHint,
			// TOPに戻る警告(閉じる)(チュートリアル専用)
			CloseHintInTutorial,
		}
		private State state;

		// コンティニューボタン押下に必要なクッキー
		private const int AmountCookie = 5;

		[SerializeField]
		private Animator m_Animator;
		// バトル開始前のヒント
		[SerializeField]
		private TextMesh m_BattleTipsText;
		[SerializeField]
		private TextMesh m_BattleTipsInTutorialText;
		
		// コンティニューボタンを押したか
		private bool isTouch = false;

		// 現在所持しているクッキー数
		private int m_CurrentCookie = -1;

		#endregion
		
		// Animatorの状態
		private static int AnimatorOpenContinue1State = Animator.StringToHash("Base Layer.openContinue1");
		private static int AnimatorCloseContinueState = Animator.StringToHash("Base Layer.closeContinue");
		private static int AnimatorOpenHintState = Animator.StringToHash("Base Layer.openHint");
		private static int AnimatorOpenHintInTutorialState = Animator.StringToHash("Base Layer.openHintInTutorial");
		private static int AnimatorCloseHintState = Animator.StringToHash("Base Layer.closeHint");
		private static int AnimatorCloseHintInTutorialState = Animator.StringToHash("Base Layer.closeHintInTutorial");

		/// <summary>
		/// For each open or close state, the trigger is set again every frame until layer 0 reports
		/// the matching full-path state hash, so the hashes above must match the controller's layer
		/// and state names. The open states also activate the object first. The continue case
		/// compares against openContinue1, though the trigger is openContinue.
		/// </summary>
		void Update()
		{
			switch (state)
			{
				case State.Disable:
					transform.SetLocalPositionZ(50000);
					break;
				case State.OpenContinue:
					if (m_Animator.GetCurrentAnimatorStateInfo(0).nameHash != AnimatorOpenContinue1State)
					{
						gameObject.SetActive(true);
						m_Animator.SetTrigger("openContinue");
					}
					break;
				case State.OpenHint:
					if (m_Animator.GetCurrentAnimatorStateInfo(0).nameHash != AnimatorOpenHintState)
					{
						gameObject.SetActive(true);
						m_Animator.SetTrigger("openHint");
					}
					break;
				case State.OpenHintInTutorial:
					if (m_Animator.GetCurrentAnimatorStateInfo(0).nameHash != AnimatorOpenHintInTutorialState)
					{
						gameObject.SetActive(true);
						m_Animator.SetTrigger("openHintInTutorial");
					}
					break;
				case State.CloseContinue:
					if (m_Animator.GetCurrentAnimatorStateInfo(0).nameHash != AnimatorCloseContinueState)
					{
						m_Animator.SetTrigger("closeContinue");
					}
					break;
				case State.CloseHint:
					if (m_Animator.GetCurrentAnimatorStateInfo(0).nameHash != AnimatorCloseHintState)
					{
						m_Animator.SetTrigger("closeHint");
					}
					break;
				case State.CloseHintInTutorial:
					if (m_Animator.GetCurrentAnimatorStateInfo(0).nameHash != AnimatorCloseHintInTutorialState)
					{
						m_Animator.SetTrigger("closeHintInTutorial");
					}
					break;
			}
		}

		/// <summary>
		/// コンテニュー初期化.
		/// </summary>
		public void Init(System.Action callback)
		{
			// Reparents the popup under the popup view at the origin and makes it render with the
			// PopupCamera found under the UiController.
			transform.parent = UiController.GetInstance().PopupViewTrans;
			transform.localPosition = Vector3.zero;
			Camera popupCamera = FindObjectOfType<UiController>().transform.FindChild("PopupView/PopupCamera").gameObject.GetComponent<Camera>();

			Util.SetRenderCamerasRecursively(transform, popupCamera);
			
			// The model arrives asynchronously. Its gold field, or 0 when absent, feeds both the
			// battle's gold and the cookie count shown in the continue dialog, which stays -1
			// until this runs. The callback runs only after both are set.
			MyExtModelManager.I.GetModel((JSONObject myExt) =>
			{
				Singleton<BattleController>.I.battleData.gold = (myExt.HasField("gold") ? (int)myExt.GetField("gold").i : 0);
				m_CurrentCookie = ((myExt.HasField("gold")) ? (int)myExt.GetField("gold").i : 0);
				if(callback != null) callback();
			});
		}

		/// <summary>
		/// コンティニューUIを表示する.
		/// </summary>
		public void Show()
		{
			// The popup is hidden and the press guard is reset first; it opens only once Init's
			// fetch completes.
			gameObject.SetActive(false);
			this.isTouch = false;

			Init(() => 
			{
				state = State.OpenContinue;
				transform.SetLocalPositionZ(50000);
				gameObject.SetActive(true);
				m_BattleTipsText.characterSize = 6.5f;
				// Both tip texts get the same size and tips body, so a tip appears whichever panel
				// plays.
				m_BattleTipsText.text = UiController.GetInstance().getBattleTips().body;
				m_BattleTipsInTutorialText.characterSize = 6.5f;
				m_BattleTipsInTutorialText.text = UiController.GetInstance().getBattleTips().body;
			});
		}

		/// <summary>
		/// 開いているかどうか
		/// </summary>
		/// <returns><c>true</c>, if open was ised, <c>false</c> otherwise.</returns>
		public bool IsOpen()
		{
			// Reflects activeSelf only; Hide sets a close state without deactivating the object.
			return gameObject.activeSelf;
		}

		/// <summary>
		/// コンティニューUIを閉じる
		/// </summary>
		public void Hide()
		{
			state = State.CloseContinue;
		}

		/// <summary>
		/// バックキー
		/// </summary>
		public void OnBackKey()
		{
			// Back during the continue panel leads to the retire warning. From any other state,
			// including an open warning, it calls Show again, which refetches the model.
			if (state == State.OpenContinue)
			{
				OnRetire();
			}
			else
			{
				Show();
			}
		}

		/// <summary>
		/// TOPに戻る
		/// </summary>
		public void OnRetire()
		{
			ShowHint();
		}

		/// <summary>
		/// TOPに戻る警告 オブジェクトを表示する
		/// </summary>
		public void ShowHint()
		{
			// Stage 10102 at Beginner grade uses the tutorial warning; CloseBattle repeats the
			// same test to pick the matching close animation.
			if (battleController.battleData.stageId == 10102 && battleController.battleData.grade == Grade.Beginner)
			{
				state = State.OpenHintInTutorial;
			}
			else
			{
				state = State.OpenHint;
			}
		}

		/// <summary>
		/// ガチャに飛ぶ
		/// </summary>
		public void OnGoToGacha()
		{
			CloseBattle(() =>
			{
				Singleton<BattleController>.I.Retire(NativeSceneManager.Scene.TallafenGacha.ToString());
			});
		}

		/// <summary>
		/// ユニットパーティに飛ぶ
		/// </summary>
		public void OnGoToParty()
		{
			CloseBattle(() =>
			{
				Singleton<BattleController>.I.Retire(NativeSceneManager.Scene.TallafenUnit.ToString());
			});
		}

		/// <summary>
		/// TOPに戻る決定
		/// </summary>
		public void OnHintOK()
		{
			CloseBattle(() =>
			{
				Singleton<BattleController>.I.Retire(NativeSceneManager.Scene.TallafenQuest.ToString());
			});
		}

		private void CloseBattle(System.Action callback)
		{
			if (battleController.battleData.stageId == 10102 && battleController.battleData.grade == Grade.Beginner)
			{
				state = State.CloseHintInTutorial;
			}
			else
			{
				state = State.CloseHint;
			}
			// The battle is flagged as given up and lost before the result is posted, not after
			// the reply.
			Singleton<BattleController>.I.state = BattleController.State.Giveup;
			Singleton<BattleController>.I.m_isLose = true;

			var ht = new Hashtable ();
			
			var data = new JSONObject ();
			data.AddField("stats", battleController.battleStats.Out ());
			ht.Add("result", data.ToString());
			ht.Add("key", battleController.battleData.key);
			ht.Add("conCnt", battleController.continueCount);
			
			// The callback runs on any reply, so the scene change goes ahead whatever the server
			// answers. The request carries the stats JSON as a string, the battle key and the
			// current continue count.
			HTTP.AjaxRequest("story/result", ht, (JSONObject response) =>
			{
				callback();
			});
		}

		/// <summary>
		/// コンティニュー押下
		/// </summary>
		public void OnContinue()
		{
			// isTouch blocks repeat presses. It is cleared by No here, or by Send's reply after
			// Yes.
			if (isTouch) return;
			isTouch = true;

			// The continue panel closes while the confirmation dialog is up; No reopens it.
			state = State.CloseContinue;

			// AmountCookie is only handed to the dialog together with the current count; nothing
			// in this class deducts it.
			PopupDialog.I.OpenConsumptionCookie("クッキーを消費してコンティニューします", "※バトル中にアプリが終了した場合、途中復帰出来ませんのでご注意ください。", AmountCookie, m_CurrentCookie,
				(PopupDialog.ButtonType buttonType) => 
				{
					switch(buttonType)
					{
						case PopupDialog.ButtonType.Yes:
							_OnContinue();
							break;
						case PopupDialog.ButtonType.No:
							isTouch = false;
							state = State.OpenContinue;
							break;
					}
				});
		}

		/// <summary>
		/// コンンティニュー
		/// </summary>
		public void _OnContinue()
		{
			// The battle resumes 0.5 s after a successful continue reply. Send withholds this
			// callback on lack of gold, an error or a message.
			Send(false, () => 
			{
				Util.SetTimeout(0.5f, () =>
				{
					Singleton<BattleController>.I.Continue();
				});
			});
		}

		/// <summary>
		/// 閉じるアニメーションが終了した時呼ばれる
		/// </summary>
		public void OnCloseAnimationEnd()
		{
			StartCoroutine(_OnCloseAnimationEnd());
		}

		private IEnumerator _OnCloseAnimationEnd()
		{
			yield return 0;
		}

		/// <summary>
		/// 状態送信
		/// </summary>
		private void Send(bool withGolem, System.Action callback)
		{
			var battleController = Singleton<BattleController>.I;
			battleController.battleStats.state = BattleStats.State.SendResult;

			var stats = battleController.battleStats.GetBattleSideStats(battleController.battleData.ownSide);

			var ht = new Hashtable();
			
			var result = new JSONObject();
			result.AddField("stats", battleController.battleStats.Out());
			ht.Add("result", result.ToString());
			ht.Add("key", battleController.battleData.key);
			ht.Add("withGolem", withGolem ? 1 : 0);
			ht.Add("conCnt", battleController.continueCount);

			// Replies are checked in order: lackGold first, then error, then message. Each of
			// these ends the flow without the callback, and an error or message closes the battle
			// once OK is pressed.
			HTTP.AjaxRequest("story/continue", ht, (JSONObject data) =>
			{
				isTouch = false;

				if(data.HasField("lackGold"))
				{
					OpenConfirmBuyGoldDialog();
					return;
				}

				if(data.GetField("error") != null)
				{
					PopupDialog.I.OpenOk(data.GetField("error").str, bType => {
						switch(bType)
						{
							case PopupDialog.ButtonType.Ok:
								battleController.Close(string.Empty, false);
								break;
						}
					});
					return;
				}

				if (data.GetField("message") != null)
				{
					PopupDialog.I.OpenOk(data.GetField("message").str, bType => {
						switch (bType)
						{
						case PopupDialog.ButtonType.Ok:
							battleController.Close(string.Empty, false);
							break;
						}
					});
					return;
				}

				// Incremented only on success, so the conCnt sent is the count before this
				// continue: the first continue sends 0 and the next sends 1.
				battleController.continueCount++;

				if(callback != null) callback();
			});
		}

		private void OpenConfirmBuyGoldDialog()
		{
			PopupDialog.I.OpenCustomYesNo(Util.Translate("BATTLE_GO_SHOP"), bType => {
				switch(bType)
				{
					case PopupDialog.ButtonType.Yes:
						// Yes closes the panel, waits 0.5 s, hides it and opens the cookie
						// purchase UI. When that finishes, Show reopens the panel and rereads the
						// cookie count.
						state = State.CloseContinue;

						Util.SetTimeout(0.5f, () => {
							gameObject.SetActive(false);
							UiController.GetInstance().CreateCookieController(() => {
								Show();
							});
						});
						break;
					case PopupDialog.ButtonType.No:
						state = State.OpenContinue;
						break;
				}
			}, "移動する", "しない");
		}
	}
}
