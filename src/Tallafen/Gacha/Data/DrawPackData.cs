/*
 * Turns the JSON returned by a pack draw request into read-only values: the gacha id and type,
 * every drawn character both as a UserChara and as its Chara, the error text, the Abc value, the
 * present message and the popup flag. While reading the characters it also appends each one not
 * marked as a received present to the user character model's cached JSON, if that cache exists.
 * The three rarity lists are not stored; each is filtered from CharaList through GetListByRarity
 * when read.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Gacha.Data
{
	public class DrawPackData
	{
		#region プロパティ

		public int GachaId { get; private set; }
		public GachaType GachaType { get; private set; }
		public List<UserChara> UserCharaList { get; private set; }
		public List<Chara> CharaList { get; private set; }
		/// <summary>
		/// Each of these three properties filters CharaList again on every read and returns a new
		/// list, so keep the result when it is needed more than once.
		/// </summary>
		public List<Chara> SuperRareCharaList { get { return GetListByRarity (UnitRarity.S); } }
		public List<Chara> RareCharaList { get { return GetListByRarity (UnitRarity.R); } }
		public List<Chara> NormalCharaList { get { return GetListByRarity (UnitRarity.NP); } }

		public string Error { get; private set; }
		public string Abc { get; private set; }
		public string ReceivePresentMessage { get; private set; }

		public bool IsShowAdvancedPromotePopup { get; private set; }

		#endregion

		public DrawPackData(JSONObject json)
		{
			int gachaId = 0;
			if (json.HasField ("id")) {
				// A missing field, or text that does not parse as an integer, leaves the id at 0.
				// The type below works the same way, and a failed type parse casts 0 to GachaType.
				int.TryParse (json.GetField ("id").ToString(), out gachaId);
			}
			GachaId = gachaId;			

			int type = 0;
			if (json.HasField ("type")) {
				int.TryParse (json.GetField ("type").ToString(), out type);
			}
			GachaType = (GachaType)type;
			
			List<UserChara> userCharas = new List<UserChara>();
			List<Chara> charas = new List<Chara>();
			if (json.HasField ("charas")) {
				foreach(JSONObject jUserChara in json.GetField("charas").list) {
					UserChara userChara = new UserChara (jUserChara);
					userCharas.Add (userChara);
					charas.Add (userChara.Chara);
					// Skipped when the cache is null. Characters received as presents are still
					// listed here but are never added to the cache.
					if(ModelManager <UserCharaModelManager, UserCharaModel>.I.Json != null  && !userChara.IsReceivePresent){
						ModelManager<UserCharaModelManager, UserCharaModel>.I.Json.Add(jUserChara);
					}
				}
			}
			UserCharaList = userCharas;
			CharaList = charas;
			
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
			// Only a parsed value of exactly 1 sets the flag; 0, any other number, text or a
			// missing field leave it false.
			IsShowAdvancedPromotePopup = isShow == 1?true:false;
		}

		public List<Chara> GetListByRarity(UnitRarity rare)
		{
			List<Chara> ret = new List<Chara> ();
			foreach (Chara chara in CharaList){
				// Rarity is an int, so the enum is cast before the comparison; charas of any other
				// rarity are left out.
				if(chara.Rarity == (int)rare){
					ret.Add(chara);
				}
			}
			return ret;
		}
	}
}
