/*
 * Shows a yes/no popup with translated promotion text. Yes opens the advanced setting banner
 * through the UI header, and No runs the caller's cancel callback.
 */
using UnityEngine;

namespace Tallafen.Common
{
    public class AdvancedPromote : MonoBehaviour
    {
		public static void ShowAdvancedPopup (System.Action cancelCallback) {
            PopupBase<PopupDialog>.I.OpenCustomYesNo (Util.Translate("ADVANCED_PROMOTE_POPUP"), (bType)=>{
				switch(bType)
				{
					case PopupDialog.ButtonType.Yes:
						UiController.GetInstance().UiHeader.OnTouchAdvancedSettingBanner();
						break;
					case PopupDialog.ButtonType.No:
						cancelCallback();
						break;
				}
			},"登録する","しない");
		}
	}
}
