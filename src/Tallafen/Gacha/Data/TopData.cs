/*
 * Builds the two gacha lists for the top screen, cookie and scenario, from the response to the
 * list request, and keeps that response's Abc value.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Gacha.Data
{
	public class TopData
	{
		#region プロパティ

		public List<Gacha> CookieGachaList { get; private set; }
		public List<Gacha> ScenarioGachaList { get; private set; }
		public string Abc { get; private set; }

		#endregion

		public TopData(JSONObject json)
		{
			List<Gacha> cookies = new List<Gacha> ();
			if (json.HasField ("cookies")) {
				foreach (JSONObject jCookie in json.GetField("cookies").list) {
					Gacha gacha = new Gacha (jCookie);
					// Entries whose Id is 0 or negative are dropped. A missing key gives an empty
					// list rather than null, and the controller's cost lookup iterates that list.
					if(gacha.Id > 0) {
						cookies.Add (gacha);
					}
				}
			}
			CookieGachaList = cookies;
			
			List<Gacha> scenarios = new List<Gacha> ();
			if (json.HasField ("scenarios")) {
				foreach (JSONObject jScenario in json.GetField("scenarios").list) {
					Gacha gacha = new Gacha (jScenario);
					if(gacha.Id > 0) {
						scenarios.Add (gacha);
					}
				}
			}
			ScenarioGachaList = scenarios;

			if (json.HasField ("abc")) {
				Abc = json.GetField ("abc").str;
			}
		}
	}
}
