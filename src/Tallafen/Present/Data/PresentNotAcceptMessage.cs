/*
 * Works like the accept-message handler but reads result.notAcceptPopupMessage and shows it in an
 * OK popup whose callback does nothing; a missing field skips the popup.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Present.Data
{
	public class PresentNotAcceptMessage
	{
		public PresentNotAcceptMessage (JSONObject json)
		{
			if (json.HasField ("result")) {
				JSONObject resultPadding = json.GetField ("result");
				if (resultPadding.HasField ("notAcceptPopupMessage")) {
					PopupDialog.I.OpenOk (resultPadding.GetField ("notAcceptPopupMessage").str, (bType) => {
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
