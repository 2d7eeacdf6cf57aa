/*
 * Parses the JSON returned by a single draw request. It reads the same id, type, error, Abc,
 * present message and popup fields as the pack result, but only one character, under "chara".
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Gacha.Data
{
	public class DrawSingleData
	{
		#region プロパティ

		public int GachaId { get; private set; }
		public GachaType GachaType { get; private set; }
		public UserChara UserChara { get; private set; }
		public Chara Chara { get; private set; }
		public int RestCount { get; private set; }
		public int RequiredCount { get; private set; }
		public string Error { get; private set; }
		public string Abc { get; private set; }
		public string ReceivePresentMessage { get; private set; }	

		public bool IsShowAdvancedPromotePopup { get; private set; }	

		#endregion

		public DrawSingleData(JSONObject json)
		{
			int gachaId = 0;
			if (json.HasField ("id")) {
				int.TryParse (json.GetField ("id").ToString(), out gachaId);
			}
			GachaId = gachaId;			

			int type = 0;
			if (json.HasField ("type")) {
				int.TryParse (json.GetField ("type").ToString(), out type);
			}
			GachaType = (GachaType)type;

			// Without a "chara" field, UserChara and Chara stay null, just as Error stays null
			// without "error". The controller checks Error with IsNullOrEmpty before it uses the
			// result.
			if (json.HasField ("chara")) {
				JSONObject charaJson = json.GetField ("chara");
				UserChara = new UserChara (charaJson);
				Chara = UserChara.Chara;
				// As in the pack result, the character is appended to the cached user character
				// JSON only when that cache exists and the character is not a received present.
				if(ModelManager<UserCharaModelManager, UserCharaModel>.I.Json != null && !UserChara.IsReceivePresent){
					ModelManager<UserCharaModelManager, UserCharaModel>.I.Json.Add(charaJson);
				}
			}
			if (json.HasField ("error")) {
				Error = json.GetField ("error").str;
			}
			if (json.HasField ("abc")) {
				Abc = json.GetField ("abc").str;
			}
			if (json.HasField ("receiveCharaPresentMessage")) {
				ReceivePresentMessage = json.GetField ("receiveCharaPresentMessage").str;
			}

			int isShow = 0;
			if (json.HasField ("isShowAdvancedPromotePopup")) {
				int.TryParse (json.GetField ("isShowAdvancedPromotePopup").ToString(), out isShow);
			}
			// True only when the field parses to exactly 1.
			IsShowAdvancedPromotePopup = isShow == 1?true:false;
		}
	}
}
