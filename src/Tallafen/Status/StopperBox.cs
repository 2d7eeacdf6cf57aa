/*
 * Two-position slider for the "stopper" setting held in the settings view's settingStatus. Init
 * places the button from the stored "off" or "on" value. A drag disables the view's slide frame
 * and moves the button within ±50; on release the button snaps to one end. If the snapped side
 * differs from the stored value, the setting is updated locally and sent to the server, and the
 * settings returned replace the user setting model.
 */
using UnityEngine;
using System.Collections;

using Tallafen.Common;

namespace Tallafen.Status
{
	public class StopperBox : MonoBehaviour
	{
		private float m_MinPosX = -50.0f;
		private float m_MaxPosX = 50.0f;

		private SettingView m_view;
		
		[SerializeField]
		private UnityEngine.GameObject m_button;

		private float globalDefaultPositionX = 0.0f;
		private float localDefaultPositionX  = 0.0f;
		private float localPositionX   = 0.0f;

		public void Init(SettingView view)
		{
			// The button is deactivated while its position is set and activated again afterwards.
			m_button.SetActive(false);
			m_view = view;

			if(m_view.settingStatus["stopper"] == "off")
			{
				localPositionX = m_MinPosX;
			}
			else
			{
				localPositionX = m_MaxPosX;
			}
			
			TransformWrapper.SetLocalPositionX(this.m_button.transform, localPositionX);

			m_button.SetActive(true);
		}

		public void OnTouchStart(Tallafen.Common.EventHandler e)
		{
			// Disabling the slide frame keeps it still while the button is dragged; every path
			// through OnTouchEnd enables it again.
			m_view.SlideFrame.SetEnable(false);

			globalDefaultPositionX = e.mousePosition.current.x;
			localDefaultPositionX  = this.m_button.transform.localPosition.x;
		}

		public void OnTouchMove(Tallafen.Common.EventHandler e)
		{
			float globalPositionX = e.mousePosition.current.x;
			localPositionX = localDefaultPositionX + (globalPositionX - globalDefaultPositionX);
			
			if(localPositionX < m_MinPosX)
			{
				localPositionX = m_MinPosX;
			}
			else if(localPositionX > m_MaxPosX)
			{
				localPositionX = m_MaxPosX;
			}

			TransformWrapper.SetLocalPositionX(this.m_button.transform, localPositionX);
		}

		public void OnTouchEnd(Tallafen.Common.EventHandler e)
		{
			// スライダ移動終了時に右端以外であればゼロ（左端）に寄せる
			float globalPositionX = e.mousePosition.current.x;
			localPositionX = localDefaultPositionX + (globalPositionX - globalDefaultPositionX);
			
			// Only negative positions snap to off; exactly 0 snaps to on.
			if(localPositionX < 0.0f)
			{
				localPositionX = m_MinPosX;
			}
			else
			{
				localPositionX = m_MaxPosX;
			}

			TransformWrapper.SetLocalPositionX(this.m_button.transform, localPositionX);

			// Releasing on the side already stored sends nothing and only re-enables the slide
			// frame.
			if((localPositionX < 0.0f && m_view.settingStatus["stopper"] == "off") ||
				(localPositionX > 0.0f && m_view.settingStatus["stopper"] == "on"))
			{
				m_view.SlideFrame.SetEnable(true);
				return;
			}

			if(localPositionX < 0.0f)
			{
				m_view.settingStatus["stopper"] = "off";
			}
			else
			{
				m_view.settingStatus["stopper"] = "on";
			}

			// settingStatus is changed before the request is sent, and the slide frame is
			// re-enabled without waiting for the response. Both callbacks call HideLoading.
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			Hashtable sendData = new Hashtable();
			sendData.Add("stopper", m_view.settingStatus["stopper"]);
			
			HTTP.AjaxRequest("usersetting/replace", sendData,
				(JSONObject data) =>
				{
					UiController.GetInstance().NativeSceneManager.HideLoading();
					UserSettingModelManager.I.Json = data.GetField("setting");
				}, null, null, () =>
				{
					UiController.GetInstance().NativeSceneManager.HideLoading();
				}
			);

			m_view.SlideFrame.SetEnable(true);
		}
	}
}
