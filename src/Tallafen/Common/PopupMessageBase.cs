using System;
using UnityEngine;

namespace Tallafen.Common
{
	/// <summary>
	/// The message part of PopupDialog: a text in a frame and the OK, Yes, No and Close buttons.
	/// A pressed button closes the popup and reports its type through m_callback.
	/// </summary>
	public abstract class PopupMessageBase : PopupBase<PopupDialog>
	{
		// ================================ [ public field ] ================================
		public Action<PopupDialog.ButtonType> m_callback = null;  // 結果を受け取るためのコールバック処理

		// ================================ [ inner field ] ================================
		protected exSpriteBorder m_Frame;	// 枠
		protected TextMesh m_Desc;			// 説明文テキスト
		protected GameObject m_ButtonOk;
		protected GameObject m_ButtonYes;
		protected GameObject m_ButtonNo;
		protected GameObject m_ButtonClose;

		private const float FRAME_BASE_HEIGHT = 300f;
		private const float FRAME_LINE_HEIGHT = 30f;

		/// <summary>
		/// True from an Open until a button closes the popup.
		/// </summary>
		public bool IsOpen { get; protected set; }

		/// <summary>
		/// 初期化
		/// </summary>
		protected override void Init()
		{
			if (GetComponent<Animation>() == null)
			{
				gameObject.AddComponent<Animation>();
			}
			base.Init();
			m_Frame = GetPart<exSpriteBorder>(m_popup.transform, "Frame");
			m_Desc = GetPart<TextMesh>(m_popup.transform, "Desc");
			m_ButtonOk = CreateButton("ButtonOk", OnOk);
			m_ButtonYes = CreateButton("ButtonYes", OnYes);
			m_ButtonNo = CreateButton("ButtonNo", OnNo);
			m_ButtonClose = CreateButton("ButtonClose", OnClose);
		}

		// ================================================================ [ public method ]
		/** 「OK」のダイアログを開く */
		public void OpenOk(string desc, Action<PopupDialog.ButtonType> callback)
		{
			HideParts();
			OpenMessage(desc, callback, m_ButtonOk);
		}

		/** 「はい」「いいえ」のダイアログを開く */
		public void OpenYesNo(string desc, Action<PopupDialog.ButtonType> callback)
		{
			HideParts();
			OpenMessage(desc, callback, m_ButtonYes, m_ButtonNo);
		}

		/** 「閉じる」のダイアログを開く */
		public void OpenClose(string desc, Action<PopupDialog.ButtonType> callback)
		{
			HideParts();
			OpenMessage(desc, callback, m_ButtonClose);
		}

		public void OnOk()
		{
			Finish(PopupDialog.ButtonType.Ok);
		}

		public void OnYes()
		{
			Finish(PopupDialog.ButtonType.Yes);
		}

		public void OnNo()
		{
			Finish(PopupDialog.ButtonType.No);
		}

		public void OnClose()
		{
			Finish(PopupDialog.ButtonType.Close);
		}

		public void OnCancel()
		{
			Finish(PopupDialog.ButtonType.Cancel);
		}

		// ================================================================ [ protected method ]
		/// <summary>
		/// Shows the text and the given buttons, after HideParts; the frame grows 30 per extra
		/// line.
		/// </summary>
		protected void OpenMessage(string desc, Action<PopupDialog.ButtonType> callback, params GameObject[] buttons)
		{
			m_callback = callback;
			m_Desc.text = desc;
			m_Desc.gameObject.SetActive(true);
			foreach (GameObject button in buttons)
			{
				button.SetActive(true);
			}
			m_Frame.height = FRAME_BASE_HEIGHT + FRAME_LINE_HEIGHT * (desc.Split('\n').Length - 1);
			Open();
		}

		/// <summary>
		/// Opens the popup with whatever parts the caller has shown.
		/// </summary>
		protected virtual void Open()
		{
			OpenPopup();
			IsOpen = true;
		}

		/// <summary>
		/// Hides the text and every button, so each Open shows only its own parts.
		/// </summary>
		protected virtual void HideParts()
		{
			m_Desc.gameObject.SetActive(false);
			m_ButtonOk.SetActive(false);
			m_ButtonYes.SetActive(false);
			m_ButtonNo.SetActive(false);
			m_ButtonClose.SetActive(false);
		}

		/// <summary>
		/// Closes, then reports. The callback may open the popup again, which stops the close.
		/// </summary>
		protected void Finish(PopupDialog.ButtonType type)
		{
			if (!IsOpen)
			{
				return;
			}
			Action<PopupDialog.ButtonType> callback = m_callback;
			m_callback = null;
			IsOpen = false;
			ClosePopup();
			if (callback != null)
			{
				callback(type);
			}
		}

		/// <summary>
		/// A button: a collider and a touch handler that calls onTouch.
		/// </summary>
		protected GameObject CreateButton(string name, Action onTouch)
		{
			GameObject button = GetPart<Transform>(m_popup.transform, name).gameObject;
			GetPart<BoxCollider>(button);
			ActionEventHandler handler = GetPart<ActionEventHandler>(button);
			handler.OnTouchEvent = (e) => onTouch();
			button.SetActive(false);
			return button;
		}

		/// <summary>
		/// The named child of parent, made when the prefab lacks it, with component T.
		/// </summary>
		protected static T GetPart<T>(Transform parent, string name) where T : Component
		{
			Transform trans = parent.FindChild(name);
			if (trans == null)
			{
				trans = new GameObject(name).transform;
				trans.parent = parent;
				trans.localPosition = Vector3.zero;
			}
			return GetPart<T>(trans.gameObject);
		}

		protected static T GetPart<T>(GameObject go) where T : Component
		{
			T comp = go.GetComponent<T>();
			if (comp == null)
			{
				comp = go.AddComponent<T>();
			}
			return comp;
		}
	}
}
