/*
 * Component with no behaviour; HideDebugMenu does nothing.
 */
using UnityEngine;

namespace Tallafen.Common
{
	public class UiControllerDebug : MonoBehaviour
	{
		public UiControllerDebug()
		{
		}

		public void HideDebugMenu()
		{
		}
	}
}
