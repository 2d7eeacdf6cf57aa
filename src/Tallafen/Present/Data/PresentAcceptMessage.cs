/*
 * Shows the response's result.acceptPopupMessage text in an OK-only popup whose button callback
 * does nothing; no popup appears when either field is absent.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Present.Data
{
	public class PresentAcceptMessage
	{
		public PresentAcceptMessage (JSONObject json)
		{
			if (json.HasField ("result")) {
				JSONObject resultPadding = json.GetField ("result");
				if (resultPadding.HasField ("acceptPopupMessage")) {
					PopupDialog.I.OpenOk (resultPadding.GetField ("acceptPopupMessage").str, (bType) => {
						switch (bType) {
						case PopupDialog.ButtonType.Ok:
							break;
						}
					});
				}
			}
		}
	}
}
