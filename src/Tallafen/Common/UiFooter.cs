/*
 * Drives the bottom menu bar: it keeps one button component per menu type, slides the bar in and
 * out through an Animator, highlights the current menu, and decorates buttons with lock state,
 * event icons and an unread badge. Show activates the object and fires the slide-up trigger when
 * the bar is hidden or idle. It then requests the info model, which SetInfos applies when it
 * arrives, and reapplies tutorial locks. Button touches arrive in OnTouchMenu and go either to an
 * injected callback or to the controller. Every per-type method indexes the button dictionary, so
 * each type used must already be registered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Tallafen.Common
{
	public partial class UiFooter : MonoBehaviour {
		
		private JSONObject m_Infos;

		/// <summary>フッターのボタン</summary>
		private Dictionary<UiController.MenuType, UiFooterButton> m_FooterButtonDict = new Dictionary<UiController.MenuType, UiFooterButton>();

		/// <summary>コントローラ</summary>
		private UiController m_Controller;

		/// <summary>フッターのアニメーションステートの判定用</summary>
		private static int AnimatorShowState = Animator.StringToHash("Base Layer.UiFooterSlideUp");
		private static int AnimatorHideState = Animator.StringToHash("Base Layer.UiFooterSlideDown");
		private static int AnimatorDefaultState = Animator.StringToHash("Base Layer.Default");

		/// <summary>フッターのアニメーター</summary>
		private Animator m_Animator;


		/// <summary>
		/// When non-null, this replaces the default menu-change behaviour in OnTouchMenu; setting
		/// it back to null restores that behaviour.
		/// </summary>
		private Action<UiController.MenuType> m_OnTouchCallBack = null;

		public void SetOnTouchCallBack(Action<UiController.MenuType> callback) {
			this.m_OnTouchCallBack = callback;
		}

		/// <summary>
		/// ボタンのロック設定
		/// </summary>
		public void SetLock(UiController.MenuType type, bool isLocked)
		{
			this.m_FooterButtonDict[type].SetLock(isLocked);
		}

		public void SetCollideEnable(UiController.MenuType type, bool bEnable) {
			this.m_FooterButtonDict[type].SetCollideEnable(bEnable);
		}

		public Transform ButtonTrans(UiController.MenuType type)
		{
			return this.m_FooterButtonDict[type].transform;
		}

		/// <summary>
		/// フッターボタンのイベントハンドラ
		/// </summary>
		/// <param name="type">ボタン</param>
		public void OnTouchMenu(UiController.MenuType type)
		{	
			// The callback takes precedence: when it is set, the controller is not told about the
			// touch at all.
			if (this.m_OnTouchCallBack != null) {
				this.m_OnTouchCallBack (type);
				return;
			}

			this.m_Controller.OnChangeMenu(type, true);
		}

		/// <summary>
		/// シーンを変えるときに呼んで、選択中のボタンのみアクティブ表示にする
		/// </summary>
		/// <param name="type">今選択しているシーン</param>
		public void OnChangeScene(UiController.MenuType type) {
			// Exactly one button, the one matching type, gets the active sprite; if type has no
			// entry, every button ends up inactive.
			foreach (var key in this.m_FooterButtonDict.Keys) {
				if (key == type) {
					this.m_FooterButtonDict[key].SetBtnActive(true);
				} else {
					this.m_FooterButtonDict[key].SetBtnActive(false);
				}
			}
		}

		/// <summary>
		/// フッターを表示
		/// </summary>
		public void Show()
		{
			// The object is activated before the animator is read and triggered, so a footer
			// hidden with HideForce can be shown again this way.
			if (!this.gameObject.activeInHierarchy)
			{
				this.gameObject.SetActive(true);
			}

			// Show fires only from the hidden or default state, so calling it while already
			// sliding up or shown does not queue a second slide.
			if (this.m_Animator.GetCurrentAnimatorStateInfo(0).nameHash == AnimatorHideState
				|| this.m_Animator.GetCurrentAnimatorStateInfo(0).nameHash == AnimatorDefaultState)
			{
				this.m_Animator.SetTrigger("show");
			}

			// SetInfos runs from the success callback, with no error handler and the network flag
			// set to true; the tutorial lock below is applied in the same call without waiting for
			// it.
			ModelManager<InfoModelManager, InfoModel>.I.GetModel(
				//success
				(InfoModel infoModel)=>{
					this.SetInfos(infoModel);	
				},
				//error
				null,
				//network
				true
			);

			// チュートリアルの場合、フッターのボタンにLockがかけられている場合はLockする
			this._ControlTutorialLock();
		}

		/// <summary>
		/// フッターを隠す
		/// </summary>
		public void Hide()
		{
			// Only a fully shown footer is hidden; in any other state the call does nothing.
			if (this.m_Animator.GetCurrentAnimatorStateInfo(0).nameHash == AnimatorShowState)
			{
				// ボタンのアニメーションをリセットしておかないと
				// フッターが隠れたときにボタンがしきりなおしてない
				foreach (var btn in this.m_FooterButtonDict.Values)
				{
					btn.Reset();
				}
				this.m_Animator.SetTrigger("hide");
			}
		}
		
		/// <summary>
		/// 各ボタンの更新
		/// </summary>
		/// <param name="infoModel">Info model.</param>
		public void SetInfos(InfoModel infoModel)
		{

			int count = 0;

			// All event icons are cleared first, so a type absent from the new data loses the icon
			// it showed before.
			this.m_FooterButtonDict[UiController.MenuType.Farm].HideEventIcon();
			this.m_FooterButtonDict[UiController.MenuType.Quest].HideEventIcon();
			this.m_FooterButtonDict[UiController.MenuType.Unit].HideEventIcon();
			this.m_FooterButtonDict[UiController.MenuType.Status].HideEventIcon();
			this.m_FooterButtonDict[UiController.MenuType.Gacha].HideEventIcon();

			// Unread counts of present, message and friend entries are summed, footer entries load
			// an event icon onto their button, and any other type is ignored. Example: present 2,
			// message 3 and friend 0 give 5 on the Status badge.
			foreach (InfoModel.InfoData info in infoModel.InfosData)
			{
				switch (info.type)
				{
				case "present":
				case "message":
				case "friend":
					count += info.count;
					break;
				case "footerFarm":
					this.m_FooterButtonDict[UiController.MenuType.Farm].SetFooterIcon(info.path);
					break;
				case "footerQuest":
					this.m_FooterButtonDict[UiController.MenuType.Quest].SetFooterIcon(info.path);
					break;
				case "footerUnit":
					this.m_FooterButtonDict[UiController.MenuType.Unit].SetFooterIcon(info.path);
					break;
				case "footerStatus":
					this.m_FooterButtonDict[UiController.MenuType.Status].SetFooterIcon(info.path);
					break;
				case "footerGacha":
					this.m_FooterButtonDict[UiController.MenuType.Gacha].SetFooterIcon(info.path);
					break;
				}
			}
									
			//ステータス画面に未読件数を足して表示する
			if (count > 0)
			{
				// A total of zero or less hides the Status badge instead of showing 0.
				this.m_FooterButtonDict[UiController.MenuType.Status].SetNotificationCount(count);	
			}
			else
			{
				this.m_FooterButtonDict[UiController.MenuType.Status].HideNotificationCount();
			}
		}

		/// <summary>
		/// These toggle visibility directly, without the slide animation or the info refresh that
		/// Show performs.
		/// </summary>
		public void ShowForce() {
			this.gameObject.SetActive(true);
		}

		public void HideForce() {
			this.gameObject.SetActive(false);
		}

		private void _ControlTutorialLock()
		{
			// This method only adds locks; unlocking needs a separate SetLock call with false.
			if (UiController.GetInstance().NativeSceneManager.TutorialManager.IsFooterUnitLock())
			{
				this.SetLock(UiController.MenuType.Unit, true);
			}

			int currentTutorialId = UiController.GetInstance().NativeSceneManager.TutorialManager.CurrentTutorialId;
			// The gacha lock is applied only when the current tutorial id is neither 301 nor 201.
			if (UiController.GetInstance().NativeSceneManager.TutorialManager.IsFooterGachaLock() &&
				currentTutorialId != 301 && currentTutorialId != 201) // ガチャチュートリアルを抜けた
			{
				this.SetLock(UiController.MenuType.Gacha, true);
			}
		}
	}
}
