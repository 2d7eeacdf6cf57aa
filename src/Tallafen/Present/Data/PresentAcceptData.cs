/*
 * Appends each character in the response's result.receiveUserCharas array to the cached
 * user-character JSON, and skips adding when any field is missing or the cache is null.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Present.Data
{
	public class PresentAcceptData
	{
		public PresentAcceptData (JSONObject json)
		{
			if (json.HasField ("result")) {
				JSONObject resultPadding = json.GetField ("result");
				if (resultPadding.HasField ("receiveUserCharas")) {
					foreach(JSONObject userChar in resultPadding.GetField ("receiveUserCharas").list){
						if(ModelManager<UserCharaModelManager, UserCharaModel>.I.Json != null){
							ModelManager<UserCharaModelManager, UserCharaModel>.I.Json.Add(userChar);
						}
					}
				}
			}
		}
	}
}
