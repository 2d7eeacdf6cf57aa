/*
 * Shows an in-app web view inside a framed popup and turns messages from the page into game
 * actions. Open prefixes the host, and OpenInternal adds a timestamp, creates the WebViewObject
 * once, chains callbacks, sets cookies and sizes the frame. It then fades in the backdrop and
 * loads the page once the frame has slid in. DefaultCallback runs first for every message and
 * closes the view unless a share branch returns early. Close destroys the web view, hides the
 * popup, runs the close callback and clears the chain.
 */
using UnityEngine;
using System;
using Tallafen.Common;
using SNS;


public class WebViewManager : Singleton<WebViewManager>
{

	private WebViewObject mWebView;

	[SerializeField] GameObject webViewBg;
	[SerializeField] GameObject webViewFrameBase;
	[SerializeField] GameObject webViewFramePvP;

	[SerializeField] TextMesh m_title;

	[SerializeField] GameObject webViewCloseBtnBase;
	[SerializeField] GameObject webViewCloseBtnPvP;

	GameObject webViewFrame;
	GameObject webViewCloseBtn;

	bool m_CloseButtonStatus = true;
	bool m_isPvP = false;

	int frameMarginTop		= 80;
	int frameMarginBottom	= 50;
	int frameMarginLeft		= 18;
	int frameMarginRight	= 18;

	System.Action m_CloseCallback = null;

	public UiController UiController { private get; set; }

	SlideListItemBaseNonCollider m_FadeItem = null;
	SlideListItemBaseNonCollider m_SlideItem = null;

	System.Action<string> mCallback = null;

	protected void Awake()
	{
		GameObject.DontDestroyOnLoad(gameObject);
		base.Awake();
	}

	//------------------------------------------------------------------------
	// *Use a third party library* Open internal browser
	// .In - requestUrl:Request URL.
	//     - callback:Method to do in the delegation of the callback.
	//     - visibility:Display demarcation at the time of the creation of the WebView
	//     - closeCallback:Method to do in the delegation of the callback.
	//-----------------------------------------------------------------------
	public void Open(string url, System.Action<string> callback = null, bool visibility = false, System.Action closeCallback = null)
	{
		
		string requestUrl = "http://"+Setting.GetHostName()+url;

		OpenInternal (requestUrl, callback, visibility, closeCallback);

	}


	void OpenInternal(string requestUrl, System.Action<string> callback, bool visibility = false, System.Action closeCallback = null) {
		// Replaced on every call, so only the latest caller's close callback runs on Close.
		m_CloseCallback = closeCallback;


		//時刻付与
		double timeStamp = (DateTime.Now - new DateTime(1970, 1, 1,0,0,0,DateTimeKind.Utc)).TotalSeconds;
		// Appends the seconds as a t parameter, with '&' when a query already exists and '?'
		// otherwise, so each load uses a distinct URL.
		if (requestUrl.IndexOf ("?") != -1) {
			requestUrl = requestUrl + "&t=" + timeStamp ;
		} else {
			requestUrl = requestUrl + "?t=" + timeStamp ;
		}
		
		if (mWebView == null) {
			GameObject go = new GameObject("WebViewObject");
			
			mWebView = go.AddComponent<WebViewObject>();
			mWebView.transform.parent = transform;
		}


		// DefaultCallback is added only when the chain is empty, which holds after Close. Caller
		// callbacks are appended with +=, so they run after the default, and opening twice without
		// Close keeps both callers' callbacks.
		if(mCallback == null){
			this.mCallback = DefaultCallback;
		}
		
		if (callback != null) {
			this.mCallback += callback;
		}
		
		mWebView.Init (mCallback);

		//8-2 sn cookieに会員特典IDと種別をセットしてサーバに送信する
		String cookieToken = TallafenCookie.CreateTokenString ();
		
		// Sets three cookies on the host: the stored PT cookie matched against the full URL (empty
		// if none), a fresh token built without form data, and the native version name.
		mWebView.SetCookie(Setting.GetHostName(), TallafenCookie.getPtCookieName(),TallafenCookie.getPtCookieValue(requestUrl));
		mWebView.SetCookie(Setting.GetHostName(), "tallafentoken",cookieToken);
		
		var native_version_name = NetworkNative.getNativeVersionName();
		mWebView.SetCookie(Setting.GetHostName(), "apv",native_version_name);
		// 8-2 ed

		//特殊ワザ背景が表示され終わった後に、PageViewのPopUp系が挟まると頭の部分がちらちら見えるので、
		//初回表示時ではなく座標指定の時にwebviewを再生成させる。

		// コラボの場合は画面サイズが違うため
		if( m_isPvP ) {
			// PvP uses its own frame, its own close button and wider margins (30, 240, 30, 240
			// against 10, 60, 10, 60). SetMargins takes effect here only because mWebView was
			// created above.
			webViewFrame = webViewFramePvP;
			webViewCloseBtn = webViewCloseBtnPvP;
			SetMargins(30, 240, 30, 240);
		} else {
			webViewFrame = webViewFrameBase;
			webViewCloseBtn = webViewCloseBtnBase;
			SetMargins(10, 60, 10, 60);
		}

		this.gameObject.SetActive(true);
		webViewFrame.SetActive (true);

		// 背景を暗くフェードさせる
		m_FadeItem = this.gameObject.transform.FindChild("Fade").GetComponent<SlideListItemBaseNonCollider>();
		// Requires a child named Fade; its sprite's current alpha is passed to Init.
		if(m_FadeItem)
		{
			exSpriteBorder spriteBorder = m_FadeItem.GetComponent<exSpriteBorder>();
			if(spriteBorder) {
				Color cachedColor = spriteBorder.color;
				m_FadeItem.Init(null, m_FadeItem.transform.localPosition, 1, false, false, cachedColor.a);
				m_FadeItem.Show(true);
			}
		}

		// ゆっくりスライドさせる
		m_SlideItem = webViewFrame.transform.GetComponent<SlideListItemBaseNonCollider>();
		// The page is loaded and made visible only when the slide-in finishes, so the frame must
		// carry a SlideListItemBaseNonCollider or the page never loads.
		if(m_SlideItem)
		{
			m_SlideItem.Init(null, m_SlideItem.transform.localPosition, 1, false, true, 1);

			m_SlideItem.Show(true, ()=> {
				mWebView.LoadURL(requestUrl);
				mWebView.SetVisibility(visibility);
			});
			 
		} 
		App.PlaySound("PAGE", 1f, false);
	}



	//------------------------------------------------------------------------
	// Open the internal browser room callback method
	//-----------------------------------------------------------------------
	private void DefaultCallback(string msg)
	{
		//mailToの判定、終わり
		if (msg.StartsWith ("mailto:")) {
			// A mailto message gets an escaped footer with the user agent and app version before
			// the mail app opens. Like every branch without a return, it then falls through to
			// Close.
			var args = NetworkNative.getDefaultUserAgent();
			var versionName = "アプリバージョン:" + NetworkNative.getNativeVersionName();
			var nativeParam = System.Uri.EscapeDataString(String.Format("\n\n\n-----\n{0}\n{1}\n{2}", "※以下は消さないで下さい", args, versionName));
			msg += nativeParam;
			Application.OpenURL(msg);
		}
		if(msg.StartsWith("browser:")) {
			var url = msg.Replace("browser:", string.Empty);
			Application.OpenURL(url);
		}
		
		// Only "1" after the prefix passes true; anything else passes false.
		if(msg.StartsWith("restorePurchasedItem:")) {
			var hasError = msg.Replace("restorePurchasedItem:", string.Empty);
			var type = hasError.Equals("1") ? true : false;
			Native.RestorePurchasedItem(type);
		}

		if(msg.StartsWith("unity:click")) {
		}

		if(msg.StartsWith("clipboard:")) {
			var copyMsg = msg.Replace("clipboard:", string.Empty);
			var alertInfoTitle = string.Empty;
			var alertInfoMsg = string.Empty;
			Native.ClipBoardCopy(alertInfoTitle,alertInfoMsg,copyMsg);
		}
		// Clearing m_CloseCallback before the menu change keeps Close, which still runs at the
		// end, from calling the opener's close callback. UiController must be set, and an unknown
		// destination just closes the view.
		if(msg.StartsWith ("goto:")) {
			var locationMessage = msg.Replace("goto:", string.Empty);
			switch(locationMessage)
			{
			case "gacha":
				App.PlaySound("SELECT", 1f, false);
				m_CloseCallback = null;
				UiController.OnChangeMenu (UiController.MenuType.Gacha, true);
				break;
			case "quest":
				App.PlaySound("SELECT", 1f, false);
				m_CloseCallback = null;
				UiController.OnChangeMenu (UiController.MenuType.Quest, true);
				break;
			case "farm":
				m_CloseCallback = null;
				UiController.OnChangeMenu (UiController.MenuType.Farm, true);
				break;
			case "advanced":
				m_CloseCallback = null;
				UiController.UiHeader.OnTouchAdvancedSettingBanner();
				break;
			case "serial":
				m_CloseCallback = null;
				UiController.UiHeader.OnTouchSerialInputBanner();
				break;
			case "friendSearch":
				m_CloseCallback = null;
				UiController.UiHeader.OnTouchFriendSearchButton();
				break;
			case "present":
				m_CloseCallback = null;
				UiController.UiHeader.OnTouchPresentButton();
				break;
			}
		}
		
		//共通イニシャライザ
		string shareImageText = "合体RPG『魔女のニーナとツチクレの戦士』を一緒に楽しもう! ゲームをスタートして[ステイタス]>[フレンド]>[フレンドを検索]からフレンドIDを入力して、友達をフォローするとボーナスをゲットできるよ！";
		// The mail, line and twitter branches return early and leave the web view open. Each posts
		// the share text, the friend ID label, the code after the prefix and the URL line.
		string shareImageText_Friend = "\nフレンドID:";
		string shareImageText_URL = "\nhttp://publisher.example/game/";
		if(msg.StartsWith("mail:")) {
			var code = msg.Replace("mail:",string.Empty);
			var strMsg = shareImageText + shareImageText_Friend + code + shareImageText_URL;
			var snsObj = new SNSPostMail ();
			snsObj.Post (strMsg, () => {
				// Success
			}, (string error) => {
				// Failed
			});
			return;
		}
		if(msg.StartsWith("line:")) {
			var code = msg.Replace("line:" , string.Empty);
			var strMsg = shareImageText + shareImageText_Friend + code + shareImageText_URL;
			var snsObj = new SNSPostLine();
			snsObj.Post(strMsg, ()=> {
				// Success
			}, (string error) => {
				// Failed
			});
			return; 
		}
		if(msg.StartsWith("twitter:")) {

			//Twitterの時はフレンド申請に飛び込むので、フレンド申請のurlを入れるとうまくいかない！
			shareImageText = "合体RPG『魔女のニーナとツチクレの戦士』を一緒に楽しもう! ゲームをスタートしてフレンドIDを入力して、友達をフォローするとボーナスをゲットできるよ！";
			var code = msg.Replace("twitter:",string.Empty);
			var strMsg = shareImageText + shareImageText_Friend + code + shareImageText_URL;
			var snsObj = new SNSPostTwitter();
			snsObj.Post(strMsg, () => {
				// Success	
			}, (string error) => {
				// Failed
			});
			return; 
		}
		

		//↑をもって、すべて終了！
		//msgに何もなかった場合webviewを閉じる
		this.Close();
	}

	//------------------------------------------------------------------------
	// Method that closes the internal browser
	//-----------------------------------------------------------------------
	public void Close()
	{
		
		// This runs while m_isPvP still holds, so the close button of the mode being closed is
		// shown again; the flag is reset right after.
		ChangeCloseButtonStatus(true);
		m_isPvP = false;
		
		DestroyWebview();

		// With a fade item, deactivating the popup waits for the fade-out; otherwise it happens at
		// once.
		if(m_FadeItem)
		{
			m_FadeItem.Hide(true, ()=> { 
					gameObject.SetActive(false);
					webViewFrame.SetActive(false);
				} );
		}
		else {
			gameObject.SetActive(false);
			webViewFrame.SetActive(false);
		}

		if(m_SlideItem)
		{
			m_SlideItem.Hide(true);
		}
		// The close callback fires right away, before any fade-out ends, and the chain is then
		// cleared for the next Open.
		if(m_CloseCallback != null)
			m_CloseCallback();
		
		mCallback = null;

	}

	/// <summary>
	/// Hides the native view before destroying the component and its GameObject. Setting the
	/// reference to null makes the next Open build a new one.
	/// </summary>
	private void DestroyWebview(){
		if (mWebView != null) {
			mWebView.SetVisibility(false);
			GameObject.Destroy(mWebView);
			GameObject.Destroy(mWebView.gameObject);
			mWebView = null;
		}
	}

	/// <summary>
	/// Reports false while the close button is hidden, even when a web view exists.
	/// </summary>
	public bool IsOpened
	{
		get {
			if(!m_CloseButtonStatus) { return false; }
			return (mWebView != null);
		}
	}

	/// <summary>
	/// Does nothing without a web view. Layout uses a height of 1136 units, with the width scaled
	/// by the aspect ratio. On a 1920x1080 screen, userWidth is (int)(1136*1.778)=2019, and margins
	/// of 10, 60, 10, 60 give a frame of 1999 by 1016 at local Y 508.
	/// </summary>
	public void SetMargins(int left, int top, int right, int bottom)
	{

		if (mWebView != null) {
			float gameSizeWidth = UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
			//画面サイズが大きく変わるので補正する
			int userWidth =  (int)(1136f*gameSizeWidth);

			exSpriteBorder trans = webViewFrame.GetComponent<exSpriteBorder>();

			trans.renderCamera = this.gameObject.transform.parent.FindChild ("PopupCamera").GetComponent<Camera> ();

			//背景画像ののサイズ変更
			trans.width = userWidth - left - right;
			trans.height = 1136 - top - bottom ;

			webViewFrame.transform.SetLocalPositionY(568-top);


			// Native margins convert layout units to pixels after adding the frame's own insets.
			// Left is (10+18)*1920/2019, giving 26; top is (60+80)*1080/1136, giving 133; right is
			// 26; bottom is (60+50)*1080/1136, giving 104.
			float localScaleWidth = (float)UnityEngine.Screen.width/(float)userWidth;
			float localScaleHeight = (float)UnityEngine.Screen.height/1136f;

			//webviewのサイズ変更
			int widthMargin = (int)((left+frameMarginLeft) * localScaleWidth);
			int heightMargin = (int)((top+frameMarginTop) * localScaleHeight);
			int rightMargin = (int)((right+frameMarginRight) * localScaleWidth);
			int bottomMargin = (int)((bottom+frameMarginBottom) * localScaleHeight);


			// The close button is then placed 35 units inside the frame's left edge, at x =
			// 35-999.5 = -964.5 in the example.
			mWebView.SetMargins(widthMargin, heightMargin, rightMargin, bottomMargin);


			//閉じるボタン位置の変更
			webViewCloseBtn.transform.localPosition = new Vector3(35 - trans.width * 0.5f, webViewCloseBtn.transform.localPosition.y, webViewCloseBtn.transform.localPosition.z);
		}
	}

	public void SetTitle(string title)
	{
		m_title.text = title;
	}

	public void SetVisibility(bool v)
	{
		if (mWebView != null) {
			mWebView.SetVisibility(v);
		}
	}
	
	public void EvaluateJS(string js)
	{
		if (mWebView != null) {
			mWebView.EvaluateJS(js);
		}
	}

	public void setPvP() {
		m_isPvP = true;
	}

	/// <summary>
	/// Shows or hides the button for the current mode and records the state that IsOpened reads.
	/// </summary>
	public void ChangeCloseButtonStatus(bool status) {
		if( m_isPvP ) {
			webViewCloseBtnPvP.SetActive(status);
		} else {
			webViewCloseBtnBase.SetActive(status);
		}
		m_CloseButtonStatus = status;
	}

}
