/*
 * Keeps one static cookie jar shared by all callers, keyed by domain and name, and moves it to and
 * from storage through Serialize under COOKIE_STORE_KEY. SetCookieString parses a response cookie
 * into the jar. GetCookieString and getCookieValue pick the live cookies whose domain and path
 * match a request URL, escaping values for sending. CreateTokenString builds an encrypted,
 * timestamped token.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


namespace Tallafen.Common
{
	public class TallafenCookie
	{
		
		public const string COOKIE_STORE_KEY = "COOKIE_STORE";
		private const string PT_COOKIE_NAME = "tallafenpt" ;
		
		
		#region 変数
		[System.Serializable]
		public class CookieOne {
			public string cKey;
			public string cValue;
			public DateTime cExpires = DateTime.MinValue;
			public string cDomain = "";
			public string cPath = "";
		}
		/// <summary>
		/// Keyed by CreateHashKey, so storing a cookie with an existing domain and name replaces
		/// the old entry, while the same name under another domain is kept as a separate entry.
		/// </summary>
		public static Dictionary<string, CookieOne> Cookie = new Dictionary<string, CookieOne>();
		#endregion
		
		#region アクション
		

		
		
		//********************************
		//	Coolieのロード
		//********************************
		public static void LoadCookie()
		{
			IList<CookieOne> cookieDatas = Serialize.Load<IList<CookieOne>>(COOKIE_STORE_KEY);
			// No stored data clears the jar. Otherwise a new dictionary replaces it and each saved
			// cookie is keyed again, with a later duplicate key overwriting an earlier one.
			if(cookieDatas == null) {
				Cookie.Clear();
			}
			else{
				Cookie = new Dictionary<string, CookieOne>();
				foreach(CookieOne a in cookieDatas){
					string cookieHashKey = TallafenCookie.CreateHashKey(a);
					Cookie[cookieHashKey] = a;
				}
			}
		}

		//********************************
		//	Coolieの保存
		//********************************
		public static void SaveCookie(){
			IList<CookieOne> cookieDatas = new List<CookieOne>();
			foreach(KeyValuePair<string, CookieOne> one in Cookie) {
				cookieDatas.Add(one.Value);
			}
			Serialize.Save<IList<CookieOne>>(COOKIE_STORE_KEY, cookieDatas);
		}


		//********************************
		//	Cookie初期化
		//********************************
		public static void DeleteCookie()
		{
			Cookie.Clear();
			PlayerPrefs.DeleteKey (COOKIE_STORE_KEY);
			
			App.SetUserHash(null);
			
			PlayerPrefs.DeleteKey ("user.hashkey");
		}
		

		//********************************
		// 指定したURLに対するCookieを"; "区切りで出力
		// -- Unityで|(縦棒)を含むクエリを発行すると文字化けする問題への対応のため、URLEncodeする
		//********************************
		public static string GetCookieString(string requestUrl,Dictionary<string,string> addCookie) {
			
			string cookieString = string.Empty;
			string delimiter = "";
			foreach(KeyValuePair<string, CookieOne> one in Cookie) {
				// A cookie left at DateTime.MinValue has no expiry and is always sent; any other
				// cookie is sent only if it expires later than now.
				if(one.Value.cExpires == DateTime.MinValue || one.Value.cExpires.CompareTo(System.DateTime.Now) == 1){
					int pietypactureIndex = requestUrl.IndexOf("://"+one.Value.cDomain+one.Value.cPath);
					if(pietypactureIndex >= 4 && pietypactureIndex <= 5){
						cookieString += delimiter + one.Value.cKey + "=" + WWW.EscapeURL(one.Value.cValue, System.Text.Encoding.UTF8);
						delimiter = "; ";
					}
				}
			}
			// Extra cookies are appended after the stored ones without any expiry or URL check,
			// escaped the same way.
			if(addCookie != null){
				foreach(KeyValuePair<string, string> one in addCookie) {
					cookieString += delimiter + one.Key + "=" + WWW.EscapeURL(one.Value, System.Text.Encoding.UTF8);
					delimiter = "; ";
				}
			}
			return cookieString;
		}

		//********************************
		// "; "区切りでセットしたCookieをもとにCookieテーブルに登録
		// -- Unityで|(縦棒)を含むクエリを発行すると文字化けする問題への対応のため、URLEncodeする
		//********************************
		public static void SetCookieString(string cookieString, string requestUrl) {
			
			if(cookieString == null || (cookieString.Length == 0)){ return; } //文字がない場合はそのまま、リターン
			var pietyActure_uri = new Uri(requestUrl);	//URI取得
			string domain_pctr = "";
			string path_pctr = "";
			
			//Cookieを分割する
			string[] cookies = cookieString.Split(new string[]{"; "}, StringSplitOptions.None);
			string cookieHash = "";
			CookieOne cookieData = new CookieOne();
			for(int j=0;j<cookies.Length;j++){
				
				string[] one = cookies[j].Split('=');
				if(j==0){	//一行目はCookie名＋値。ドメインはリクエストURLのドメイン、パスは最終スラッシュまでのURLを取得
					cookieHash = one[0];
					cookieData.cKey = cookieHash;
					cookieData.cValue = WWW.UnEscapeURL(one[1], System.Text.Encoding.UTF8);
					// Defaults come from the request. Authority keeps a non-default port, and the
					// path is cut after its last slash, so "/a/b/page.php" gives "/a/b/".
					cookieData.cDomain = pietyActure_uri.Authority;
					cookieData.cPath = pietyActure_uri.AbsolutePath.Substring(0, pietyActure_uri.AbsolutePath.LastIndexOf('/')+1);
				}
				else{	//一行目以外は、Cookieのカスタムパラメーターなので取得
					// Only expires, domain and path are read; secure and unknown attributes change
					// nothing.
					switch(one[0]){
					case "expires":
						cookieData.cExpires = System.DateTime.Parse(one[1]);
						break;
					case "domain":
						cookieData.cDomain = one[1];
						break;
					case "path":
						cookieData.cPath = one[1];
						break;
					case "secure":
						break;
					}
				}
			}
			if(cookieHash != "") {
				Cookie[TallafenCookie.CreateHashKey(cookieData)] = cookieData;
			}
		}
		#endregion
		
		#region PT
		public static string getPtCookieName () {
			return PT_COOKIE_NAME;
		}
		public static string getPtCookieValue(string requestUrl){
			return getCookieValue(PT_COOKIE_NAME,requestUrl);
		}
		

		//********************************
		// Cookieから指定したサイトに対するPT.を出力
		//********************************
		public static string getCookieValue(string cookieKey, string requestUrl) {
			foreach(KeyValuePair<string, CookieOne> one in Cookie) {
				if(one.Value.cKey != cookieKey) {
					continue;
				}
				// Returns the value of the first live cookie with this name that matches the URL
				// the same way GetCookieString does, or an empty string if there is none.
				if(one.Value.cExpires == DateTime.MinValue || one.Value.cExpires.CompareTo(System.DateTime.Now) == 1){
					int pietypactureIndex = requestUrl.IndexOf("://"+one.Value.cDomain+one.Value.cPath);
					if(pietypactureIndex >= 4 && pietypactureIndex <= 5){
						return one.Value.cValue;
					}
				}
			}
			return "";
		}
		#endregion
		
		#region トークン生成
		//********************************
		// トークン作成
		//********************************
		public static string CreateTokenString(WWWForm wwwForm=null) {
			
			string plainText;
			uint timeStamp = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1,0,0,0,DateTimeKind.Utc)).TotalSeconds;
			plainText = MD5.Hash("") + "_1_" + timeStamp.ToString();
			if(wwwForm == null){
				
				plainText = MD5.Hash("") + "_1_" + timeStamp.ToString();
			}
			else{
				// With a form, its raw body is read as ASCII and URL-unescaped before hashing, so
				// the token depends on the parameters being sent.
				string sendParam = System.Text.Encoding.ASCII.GetString(wwwForm.data);
				sendParam = WWW.UnEscapeURL(sendParam);
				plainText = MD5.Hash(sendParam) + "_1_" + timeStamp.ToString();
			}
			// The whole plain text (hash, then "_1_", then Unix seconds as a uint) is encrypted by
			// CryptAES.
			return CryptAES.Encrypt(plainText);
		}
		#endregion
		
		


		public TallafenCookie ()
		{
		}

		public static string CreateHashKey(CookieOne iCookieOne)
		{
			return iCookieOne.cDomain + "_" + iCookieOne.cKey;
		}
		
	}
}
