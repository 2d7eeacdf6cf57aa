/*
 * Manages the top header bar: user name and level, mana, cookie count, experience meter, leader
 * portrait, back button, title and optional buttons. Init finds the background, back button and
 * title under fixed child paths, caches the animators and hides optional buttons, so it must run
 * before Show, Hide or the back-button checks. Show and Hide fire animator triggers gated on the
 * current state, and UpdateData and UpdateExtData push JSON values into the child widgets. Touch
 * handlers forward to the scene manager or controller. The banner handlers either jump to the
 * Status menu with a flag left set, or, when already in that scene, switch StatusController state
 * directly.
 */
using UnityEngine;
using System;

using Tallafen.Common;
using Tallafen.Status;

namespace Tallafen.Common
{
	public class UiHeader : MonoBehaviour {

		private UiController m_Controller;

		[SerializeField]
		private UiHeaderUser m_User;

		[SerializeField]
		private UiHeaderMana m_Mana;

		[SerializeField]
		private UiHeaderCookie m_Cookie;

		[SerializeField]
		private UiHeaderExp m_Exp;

		[SerializeField]
		private UiHeaderArugiraChallengeButton m_ArugiraChallengeButton;

		[SerializeField]
		private GameObject m_PVPHelpButton;

		[SerializeField]
		private CountUpEffect m_ManaCountUpEffect;

		[SerializeField]
		private SpriteRenderer m_LeaderCharaImage;

		/// <summary>後ヘのボタン</summary>
		private GameObject m_BackButton;

		/// <summary>タイトル</summary>
		private AutoResizeTextMesh m_Title;

		/// <summary>クリア時間ボタン</summary>
		[SerializeField]
		private GameObject m_ClearTimeButton;

		private Animator m_Animator;
		/// <summary>
		/// Header states are named the opposite way from the footer's: slide-down means shown and
		/// slide-up means hidden.
		/// </summary>
		private static int AnimatorShowState = Animator.StringToHash("Base Layer.UiHeaderSlideDown");
		private static int AnimatorHideState = Animator.StringToHash("Base Layer.UiHeaderSlideUp");
		private static int AnimatorDefaultState = Animator.StringToHash("Base Layer.Default");

		/// <summary>ヘッダー背景とそのアニメーター </summary>
		private GameObject m_Background;
		private Animator m_BackgroundAnimator;
		/// <summary>帯のアニメーションステートの判定用</summary>
		public static int AnimatorBackgroundShowState = Animator.StringToHash("Base Layer.UiBackgroundShow");
		public static int AnimatorBackgroundHideState = Animator.StringToHash("Base Layer.UiBackgroundHide");


		public CountUpEffect ManaCountUpEffect {
			get {
				return this.m_ManaCountUpEffect;
			}
		}

		/// <summary>
		/// True only when the header and back button are both active and the header animator is
		/// neither hidden nor at its default state; when it returns true, reading it also
		/// re-enables the back button's collider.
		/// </summary>
		public bool IsVisibleBackButton
		{
			get
			{
				if (!this.gameObject.activeSelf ||
					!this.m_BackButton.activeSelf)
				{
					return false;
				}
				if (this.m_Animator.GetCurrentAnimatorStateInfo(0).nameHash == AnimatorHideState
				    || this.m_Animator.GetCurrentAnimatorStateInfo(0).nameHash == AnimatorDefaultState) {

					return false;
				}
				SetBackButtonCollider (true);
				return true;
			}
		}

		/// <summary>
		/// Guards only the cookie shop and leader icon handlers; the other touch handlers ignore
		/// it.
		/// </summary>
		private bool m_IsEnableTouch = true;
		public void SetEnableTouch(bool isEnable) {
			this.m_IsEnableTouch = isEnable;
		}

		/// <summary>
		/// Set before switching to the Status menu from the leader icon, and cleared when the
		/// leader list is opened directly; other code reads it through the property.
		/// </summary>
		private bool m_MoveTouchLeader = false;
		public bool MoveTouchLeader {
			get {
				return this.m_MoveTouchLeader;
			}
			set {
				this.m_MoveTouchLeader = value;
			}
		}

		/// <summary>
		/// Like MoveTouchLeader, this flag and the next three are set when a banner sends the
		/// player to the Status menu, and cleared when the handler switches the status state
		/// itself.
		/// </summary>
		private bool m_Advanced = false;
		public bool Advanced
		{
			get {
				return this.m_Advanced;
			}
			set {
				this.m_Advanced = value;
			}
		}

		private bool m_Serial = false;
		public bool Serial
		{
			get
			{
				return this.m_Serial;
			}
			set
			{
				this.m_Serial = value;
			}
		}

		private bool m_friendSearch = false;
		public bool FriendSearch
		{
			get
			{
				return this.m_friendSearch;
			}
			set
			{
				this.m_friendSearch = value;
			}
		}

		private bool m_Present = false;
		public bool Present
		{
			get
			{
				return this.m_Present;
			}
			set
			{
				this.m_Present = value;
			}
		}

		//------------------------------------------------------
		// 初期化処理
		//------------------------------------------------------
		public void Init(UiController controller)
		{
			this.m_Controller = controller;
			
			// FindChild returns null for a missing path, so a renamed child makes these lines
			// throw.
			this.m_Background = transform.FindChild("Background").gameObject;
			this.m_BackgroundAnimator = this.m_Background.GetComponent<Animator>();

			this.m_BackButton = transform.FindChild("BackButton").gameObject;
			this.m_Title = transform.FindChild("Background/Title").GetComponent<AutoResizeTextMesh>();

			this.m_Animator = this.GetComponent<Animator>();
			
			// Optional buttons start hidden and touch starts enabled, so a re-initialised header
			// returns to the same default state.
			this.SetArugiraChallengeButtonVisible(false);
			this.SetClearTimeButtonVisiBle(false);
			this.SetPVPHelpButton(false);
			this.m_MoveTouchLeader = false;
			this.SetEnableTouch(true);
		}
		
		/// <summary>
		/// ヘッダー表示
		/// </summary>
		public void Show()
		{
			//ヘッダーの状態が隠れているか、初期状態なら表示
			if (this.m_Animator.GetCurrentAnimatorStateInfo(0).nameHash == AnimatorHideState
				|| this.m_Animator.GetCurrentAnimatorStateInfo(0).nameHash == AnimatorDefaultState)
			{
				// The name and leader portrait refresh only when the slide actually starts, so
				// repeated Show calls while the header is visible skip them.
				this.m_Animator.SetTrigger("show");
				this.m_User.UpdateName();
				this._ShowLeaderCharaImage();
			}
		}
		
		/// <summary>
		/// ヘッダー非表示
		/// </summary>
		public void Hide()
		{
			//ヘッダーの状態が表示されていたら
			if (this.m_Animator.GetCurrentAnimatorStateInfo(0).nameHash == AnimatorShowState)
			{
				// The header hides only from the fully shown state, so a Hide during the
				// slide-down does nothing.
				this.m_Animator.SetTrigger("hide");
			}
		}
		
		/// <summary>
		/// ヘッダー背景の色を切り替え
		/// </summary>
		/// <param name="isVisible">If set to <c>true</c> is visible.</param>
		public void SetBackgroundVisible(bool isVisible)
		{
			if (isVisible)
			{
				// The background animator uses capitalised trigger names, unlike the header's show
				// and hide, and each trigger fires only from the opposite settled state.
				if (this.m_BackgroundAnimator.GetCurrentAnimatorStateInfo(0).nameHash == AnimatorBackgroundHideState)
				{
					this.m_BackgroundAnimator.SetTrigger("Show");
				}
			}
			else
			{
				if (this.m_BackgroundAnimator.GetCurrentAnimatorStateInfo(0).nameHash == AnimatorBackgroundShowState)
				{
					this.m_BackgroundAnimator.SetTrigger("Hide");
				}
			}
		}
		
		/// <summary>
		/// 戻るボタンの表示
		/// </summary>
		/// <param name="isVisible">If set to <c>true</c> is visible.</param>
		public void SetBackButtonVisible(bool isVisible)
		{
			// The collider is enabled whether the button is being shown or hidden.
			this.m_BackButton.SetActive(isVisible);
			SetBackButtonCollider (true);
		}
		
		/// <summary>
		/// タイトル設定
		/// </summary>
		/// <param name="title">Title.</param>
		public void SetTitle(string title)
		{
			this.m_Title.SetText(title);
		}

		/// <summary>
		/// クリア時間ボタンを表示
		/// </summary>
		public void SetClearTimeButtonVisiBle(bool isVisible)
		{
			this.m_ClearTimeButton.SetActive(isVisible);
		}

		/// <summary>
		/// PVP Help ボタンを表示
		/// </summary>
		public void SetPVPHelpButton(bool isVisible)
		{
			this.m_PVPHelpButton.SetActive(isVisible);
		}

		/// <summary>
		/// マナと経験値を更新
		/// </summary>
		public void UpdateData(JSONObject data)
		{
			// Fields m and mxm feed the mana widget, lv sets the level, and mxce and ce feed the
			// exp widget; each number is truncated to int.
			this.m_Mana.SetValue((int)data.GetField("m").n, (int)data.GetField("mxm").n);

			this.m_User.SetName(data.GetField("nmForUnity").str);
			this.m_User.SetLevel((int)data.GetField("lv").n);

			int maxExp = (int)data.GetField("mxce").n;

			this.m_Exp.SetValue((int)data.GetField("ce").n, maxExp);

			//現在の経験値
			float exp = (int)data.GetField("exp").n;
			//次レベルに必要な経験値
			float nextLevelExp = (int)data.GetField("nExp").n;
			//percentで出力するために100をかける
			int howMuchHollowRight = nextLevelExp == 0 ? 0 : (int)((exp / nextLevelExp) * 100.0f);

			// The rate is a truncated percentage of exp over nExp, and 0 when nExp is 0. Example:
			// exp 30 and nExp 120 give 0.25, times 100, so 25.
			this.m_User.SetRate(howMuchHollowRight);
		}
		
		/// <summary>
		/// 非同期で取得できるデータを更新
		/// </summary>
		public void UpdateExtData(JSONObject data)
		{
			// Only the gold field is read; the cookie widget animates from its last stored value
			// to this one.
			this.m_Cookie.SetValue((int)data.GetField("gold").n);
		}
		
		/// <summary>
		/// 戻るボタンのイベントハンドラ
		/// </summary>
		public void OnTouchBackButton()
		{
			m_Controller.NativeSceneManager.OnTouchBackButton();
		}
		
		/// <summary>
		/// ヘッダーのクッキー追加ボタンのイベントハンドラ
		/// </summary>
		public void OnTouchCookieShop()
		{
			if (!this.m_IsEnableTouch) {
				return;
			}
			// No callback is passed to the cookie controller.
			this.m_Controller.CreateCookieController(null);
		}

		/// <summary>
		/// ユニットのソートボタンのイベントハンドラ
		/// </summary>
		public void OnTouchSortButton()
		{
			m_Controller.NativeSceneManager.OnTouchSortButton();
		}
		
		/// <summary>
		/// ユニットのレベルアップボタンのイベントハンドラ
		/// </summary>
		public void OnTouchLevelUpButton()
		{
			m_Controller.NativeSceneManager.OnTouchLevelUpButton();
		}
		
		/// <summary>
		/// ユニットのコンプボタンのイベントハンドラ
		/// </summary>
		public void OnTouchCompoButton()
		{
			m_Controller.NativeSceneManager.OnTouchCompoButton();
		}
		
		/// <summary>
		/// アルギーラチャレンジボタンのラベルを差し替え
		/// </summary>
		public void SetArugiraChallengeButtonLabel(Sprite img)
		{
			this.m_ArugiraChallengeButton.SetLabel(img);
		}
		
		/// <summary>
		/// アルギーラチャレンジボタンの表示
		/// </summary>
		/// <param name="isVisible">If set to <c>true</c> is visible.</param>
		public void SetArugiraChallengeButtonVisible(bool isVisible)
		{
			this.m_ArugiraChallengeButton.SetActive(isVisible);
		}
		
		/// <summary>
		/// アルギーラチャレンジボタンのイベントハンドラ
		/// </summary>
		public void OnTouchArugiraChallengeButton()
		{
			m_Controller.NativeSceneManager.OnTouchArugiraChallengeButton();
		}
		
		/// <summary>
		/// クリア時間ポップアップボタンのイベントハンドラ
		/// </summary>
		public void OnTouchClearTimePopupButton()
		{
			m_Controller.NativeSceneManager.OnTouchClearTimePopupButton();
		}
		
		/// <summary>
		/// Help ボタンのイベントハンドラ
		/// </summary>
		public void OnTouchPVPHelpButton()
		{
			m_Controller.NativeSceneManager.OnTouchPVPHelpButton();
		}

		private void _ShowLeaderCharaImage()
		{
			// Without loaded data, the portrait keeps whatever sprite it already had.
			JSONObject data = ModelManager<MyModelManager, MyModel>.I.Json;
			if (data != null)
			{
				int charaImageID = (int)data.GetField("lCIID").n;
				this.SetLeaderCharaImage(charaImageID);
			}
		}

		/// <summary>
		/// リーダーボタンの画像変更
		/// </summary>
		public void SetLeaderCharaImage(int charaImageID)
		{
			// Ids of zero or less leave the current sprite unchanged.
			if (charaImageID > 0) {
				this.m_LeaderCharaImage.sprite = CharaManager.I.GetCharaThumbSpriteFromCharacters (charaImageID);
			}
		}

		/// <summary>
		/// リーダーボタンのコライダー設定
		/// </summary>
		public void SetLeaderCharaCollider(bool bEnable)
		{
			// The BoxCollider is looked up on every call, so this throws if the portrait object
			// has none.
			this.m_LeaderCharaImage.gameObject.GetComponent<BoxCollider>().enabled = bEnable;
		}

		public void SetCookieCollider(bool bEnable) {
			// Expects a child named AddButton, carrying a BoxCollider, under the cookie widget.
			m_Cookie.transform.FindChild ("AddButton").GetComponent<BoxCollider>().enabled = bEnable;
		}

		public void SetBackButtonCollider(bool bEnable) {
			m_BackButton.gameObject.GetComponent<BoxCollider>().enabled = bEnable;
		}

		public void OnTouchLeaderIcon() {
			if (!this.m_IsEnableTouch) {
				return;
			}
			App.PlaySound("SELECT", 1f, false);

			// On Yes inside the status scene, the flag is cleared and the open StatusController
			// switches to the leader list. Elsewhere, MoveTouchLeader is set and the menu changes
			// to Status.
			PopupBase<PopupDialog>.I.OpenYesNo(Util.Translate("UNIT_CONFIRM_SELECT_LEADER"), delegate(PopupDialog.ButtonType bType) {
				switch (bType)
				{
					case PopupDialog.ButtonType.Yes:
						bool isSatusScene = this.m_Controller.NativeSceneManager.IsSatusScene();
						if (isSatusScene)
						{
							//chage status top - leaderlist - detail -> leaderlist
							this.m_MoveTouchLeader = false;
							// Assumes a StatusController exists in the scene; FindObjectOfType
							// returns null otherwise, and the next line throws.
							StatusController changeControll = GameObject.FindObjectOfType<StatusController>();
							changeControll.ChangeState(StatusController.StatusState.LEADER_LIST);
						}
						else
						{
							//status scene
							this.m_MoveTouchLeader = true;
							this.m_Controller.OnChangeMenu(UiController.MenuType.Status, true);
						}
					break;
					case PopupDialog.ButtonType.No:
						break;
				}
			});
		}

		/// <summary>
		/// 残り時間のイベントハンドラ
		/// </summary>
		public void OnTouchClearTimeButton()
		{
			PopupBase<PopupDialog>.I.OpenYesNo(Util.Translate("UNIT_CONFIRM_SELECT_LEADER"), delegate(PopupDialog.ButtonType bType) {
				switch (bType)
				{
					case PopupDialog.ButtonType.Yes:
					break;
					case PopupDialog.ButtonType.No:
						break;
				}
			});
		}

		/// <summary>
		/// Unlike the leader icon, this handler and the three banner handlers below act at once,
		/// with no confirmation dialog and no touch-enable check.
		/// </summary>
		public void OnTouchAdvancedSettingBanner()
		{
			App.PlaySound("SELECT", 1f, false);
			bool isSatusScene = this.m_Controller.NativeSceneManager.IsSatusScene();
			if (!isSatusScene)
			{
				//status scene
				this.m_Advanced = true;
				this.m_Controller.OnChangeMenu(UiController.MenuType.Status, true);
			}
			else
			{
				//change status top - advanced 
				this.m_Advanced = false;
				StatusController changeControll = UnityEngine.Object.FindObjectOfType<StatusController>();
				changeControll.ChangeState(StatusController.StatusState.ADVANCED);
			}
		}

		public void OnTouchSerialInputBanner()
		{
			App.PlaySound("SELECT", 1f, false);
			bool isSatusScene = this.m_Controller.NativeSceneManager.IsSatusScene();
			if (!isSatusScene)
			{
				//status scene
				this.m_Serial = true;
				this.m_Controller.OnChangeMenu(UiController.MenuType.Status, true);
			}
			else
			{
				//change status top - serial
				this.m_Serial = false;
				StatusController changeControll = UnityEngine.Object.FindObjectOfType<StatusController>();
				changeControll.ChangeState(StatusController.StatusState.SERIAL);
			}
		}

		public void OnTouchFriendSearchButton()
		{
			App.PlaySound("SELECT", 1f, false);
			bool isSatusScene = this.m_Controller.NativeSceneManager.IsSatusScene();
			if (!isSatusScene)
			{
				//status scene
				this.m_friendSearch = true;
				this.m_Controller.OnChangeMenu(UiController.MenuType.Status, true);
			}
			else
			{
				//change status top - friend search
				this.m_friendSearch = false;
				StatusController changeControll = UnityEngine.Object.FindObjectOfType<StatusController>();
				changeControll.ChangeState(StatusController.StatusState.FRIEND_TOP);
				// After switching to the friend top view, the same call also opens the search on
				// it.
				changeControll.FriendTopView.OnTouchFriendSearch();
			}
		}

		public void OnTouchPresentButton()
		{
			App.PlaySound("SELECT", 1f, false);
			bool isSatusScene = this.m_Controller.NativeSceneManager.IsSatusScene();
			if (!isSatusScene)
			{
				//status scene
				this.m_Present = true;
				this.m_Controller.OnChangeMenu(UiController.MenuType.Status, true);
			}
			else
			{
				//change status top - present
				this.m_Present = false;
				StatusController changeControll = UnityEngine.Object.FindObjectOfType<StatusController>();
				changeControll.ChangeState(StatusController.StatusState.PRESENT);
			}
		}

		public void OnTouchEXP()
		{
			// Each of these two handlers opens its own popup and closes the other one.
			this.m_Exp.ShowPopMaxEXP();
			this.m_Mana.HidePopMaxMana();
		}
		
		public void OnTouchMana()
		{
			this.m_Mana.ShowPopMaxMana();
			this.m_Exp.HidePopMaxEXP();
		}
	}

}
