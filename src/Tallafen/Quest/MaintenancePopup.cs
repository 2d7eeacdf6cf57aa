using System;
using Tallafen.Common;

namespace Tallafen.Quest
{
	/// <summary>
	/// メンテナンス通知: tells the player the server is under maintenance; the callback gets the
	/// button that closed the dialog.
	/// </summary>
	public class MaintenancePopup
	{
		static MaintenancePopup m_Instance;
		public static MaintenancePopup instance
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = new MaintenancePopup();
				}
				return m_Instance;
			}
		}

		public void Init(Action<PopupDialog.ButtonType> callback)
		{
			PopupDialog.I.OpenOk("ただいまメンテナンス中です。", callback);
		}
	}
}
