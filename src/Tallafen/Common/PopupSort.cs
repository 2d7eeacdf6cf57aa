/*
 * Drives a modal popup with a description and a chosen set of buttons. Each Open method stores the
 * callback, chooses which frame and buttons to show, and sets IsOpen. Each button handler closes
 * the popup and reports which button was pressed. OpenOrigin builds the popup from a dictionary of
 * parts and can parent a caller-supplied object under the frame, so that object is destroyed when
 * the popup closes. Open uses a second frame and skips all button and size setup; the other Open
 * methods go through OpenInternal and the main frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Common
{
	public class PopupSort : PopupBase<PopupSort>
	{
		/// <summary>
		/// The values are bit flags, so several buttons can be combined with |; None shows no
		/// buttons.
		/// </summary>
		public enum ButtonType
		{
			None  = 0,
			Close = 1,
			Yes   = 2,
			No    = 4,
			Ok    = 8
		}
		// create parameter
		public enum PopupParts
		{
			/// <summary>
			/// Keys for OpenOrigin's dictionary. Desc, DescPosY, FrameHeight and ObjectPosY need
			/// values that Convert can handle, and Object needs a GameObject. For the button keys
			/// only their presence matters.
			/// </summary>
			Desc,
			DescPosY,
			FrameHeight,
			ButtonClose,
			ButtonYes,
			ButtonNo,
			ButtonOk,
			Object,
			ObjectPosY,
		}

		// ================================ [ public field ] ================================
		public System.Action<ButtonType> m_callback = null;  // 結果を受け取るためのコールバック処理

		// ================================ [ inspector field ] ================================
		[SerializeField] TextMesh m_desc;	// 説明文テキスト
		[SerializeField] TextMesh m_desc2;	// 説明文テキスト
		[SerializeField] GameObject m_yes;	// はいボタン
		[SerializeField] GameObject m_no;	// いいえボタン
		[SerializeField] GameObject m_ok;	// たいしたことねぇって！
		[SerializeField] GameObject m_close;	// 閉じるボタン
		[SerializeField] exSpriteBorder m_frameSpBrd;
		[SerializeField] exSpriteBorder m_frameSpBrd2;

		// ================================ [ inner field ] ================================
		private GameObject m_Object;
		private Vector3 m_defaultDescPos;

		public bool IsOpen { get; private set; }

		/// <summary>
		/// 初期化
		/// </summary>
		protected override void Init()
		{
			base.Init();
			m_frameSpBrd.gameObject.SetActive(false);
			m_frameSpBrd2.gameObject.SetActive(false);
			// Recorded once, so every handler can undo a DescPosY offset applied by OpenOrigin.
			m_defaultDescPos = this.m_desc.transform.localPosition;
		}

		/// <summary>
		/// リセット
		/// </summary>
		protected override void Reset()
		{
		}

		// ================================================================ [ public method ]
		/**
		 * 「閉じる」ボタン押下時
		 */
		public void OnClose()
		{
			// Every button handler follows the same order: close, clear the flag, destroy the
			// passed-in object, restore the description position moved by DescPosY, then report
			// through the callback, which may open this popup again. m_callback must be set, since
			// it is called without a null check.
			ClosePopup();
			IsOpen = false;
			OnDestroyInnerObject();
			this.m_desc.transform.localPosition = m_defaultDescPos;
			m_callback( ButtonType.Close );
		}

		/**
		 * 「はい」ボタン押下時
		 */
		public void OnYes()
		{
			ClosePopup();
			IsOpen = false;
			OnDestroyInnerObject();
			this.m_desc.transform.localPosition = m_defaultDescPos;
			m_callback( ButtonType.Yes );
		}

		/**
		 * 「いいえ」ボタン押下時
		 */
		public void OnNo()
		{
			ClosePopup();
			IsOpen = false;
			OnDestroyInnerObject();
			this.m_desc.transform.localPosition = m_defaultDescPos;
			m_callback( ButtonType.No );
		}

		/**
		 * 「たいしたことねぇって！」ボタン押下時
		 */
		public void OnOk()
		{
			ClosePopup();
			IsOpen = false;
			OnDestroyInnerObject();
			this.m_desc.transform.localPosition = m_defaultDescPos;
			m_callback( ButtonType.Ok );
		}
		
		/** 
		 * 「はい」「いいえ」のダイアログを開く
		 */
		public void OpenYesNo( string desc, System.Action<ButtonType> callback )
		{
			OpenPopup();
			m_callback = callback;
			OpenInternal( desc, ButtonType.Yes | ButtonType.No, true );
			IsOpen = true;
		}

		/** 
		 * 「たいしたことねぇって！」のダイアログを開く
		 */
		public void OpenOk( string desc, System.Action<ButtonType> callback )
		{
			OpenPopup();
			m_callback = callback;
			OpenInternal( desc, ButtonType.Ok, true );
			IsOpen = true;
		}

		/**
		 * 1回のみミスダイアログを開く
		 */
		public void Open( string desc, System.Action<ButtonType> callback )
		{
			OpenPopup();
			m_callback = callback;
			m_frameSpBrd.gameObject.SetActive(false);
			// Shows only the second frame and its text. The button objects keep whatever active
			// state an earlier open left them in.
			m_frameSpBrd2.gameObject.SetActive(true);
			// センタリングしない
			this.m_desc2.text = string.Format( "<color=white>{0}</color>", desc );
			IsOpen = true;
		}

		/**
		 * すでに生成されているオブジェクトを引き渡し、任意のタイミングで破棄
		 */
		public void OpenOrigin( Dictionary<PopupParts, System.Object> param, System.Action<ButtonType> callback )
		{
			OpenPopup();
			m_callback = callback;
			string desc           = string.Empty;
			ButtonType buttonType = ButtonType.None;
			// Defaults for any key that is absent: empty text, no buttons, object at y 0 and no
			// centring. Because centring stays off, Centering never overwrites a FrameHeight
			// value.
			int previewObjPosY    = 0;
			bool isCentaling = false;

			foreach ( PopupParts key in param.Keys )
			{
				switch ( key )
				{
				case PopupParts.Desc:
					desc = Convert.ToString( param[key] );
					break;

				case PopupParts.DescPosY:
					// Only y changes; x and z keep their current values. A fractional value is
					// rounded by Convert.ToInt32.
					this.m_desc.transform.localPosition = new Vector3( m_desc.transform.localPosition.x, Convert.ToInt32( param[key] ), m_desc.transform.localPosition.z );
					break;

				case PopupParts.FrameHeight:
					m_frameSpBrd.height = (float)Convert.ToInt32( param[key] );
					break;

				case PopupParts.ButtonClose:
					buttonType |= ButtonType.Close;
					break;

				case PopupParts.ButtonYes:
					buttonType |= ButtonType.Yes;
					break;

				case PopupParts.ButtonNo:
					buttonType |= ButtonType.No;
					break;

				case PopupParts.ButtonOk:
					buttonType |= ButtonType.Ok;
					break;

				case PopupParts.Object:
					m_Object = ( param[key] ) as GameObject;
					break;

				case PopupParts.ObjectPosY:
					previewObjPosY = Convert.ToInt32( param[key] );
					break;
				}
			}

			// Parented under the main frame so it moves and hides with it. Whichever button closes
			// the popup destroys it.
			if ( (m_Object) != null )
			{
				m_Object.transform.parent = m_frameSpBrd.transform;
				m_Object.transform.localPosition = new Vector3( 0f, previewObjPosY, -10f );
			}

			OpenInternal( desc, buttonType, isCentaling );
			IsOpen = true;
		}

		// ================================================================ [ public method ]
		public void OpenInternal( string desc, ButtonType type, bool isCentaling )
		{
			// Hides every button first so flags from an earlier open do not linger, then shows
			// each button whose flag is set.
			m_frameSpBrd.gameObject.SetActive(true);
			m_frameSpBrd2.gameObject.SetActive(false);
			this.m_desc.text = string.Format( "<color=white>{0}</color>", desc );
			m_close.SetActive(false);
			m_no.SetActive(false);
			m_ok.SetActive(false);
			m_yes.SetActive(false);
			if ( ( type & ButtonType.Close ) != 0 )
			{
				m_close.SetActive(true);
			}
			if ( ( type & ButtonType.No ) != 0 )
			{
				m_no.SetActive(true);
			}
			if ( ( type & ButtonType.Ok ) != 0 )
			{
				m_ok.SetActive(true);
			}
			if ( ( type & ButtonType.Yes ) != 0 )
			{
				m_yes.SetActive(true);
			}
			if( isCentaling )
			{
				Centering( desc );
			}
		}

		/// 説明文の行数に合わせてm_frameSpBrdを調整
		private void Centering( string desc )
		{
			string[] descList = desc.Split( '\n' );
			const float BASE_SIZE = 300f;
			const float ONE_LINE_SIZE = 30f;
			// Each line after the first adds 30 to a base of 300. Example: three lines give 300 +
			// 30 * 2 = 360, and the frame moves down by 180, half its height.
			float size = BASE_SIZE + ( ONE_LINE_SIZE * ( descList.Length - 1 ) );
			m_frameSpBrd.height = size;
			m_frameSpBrd.transform.localPosition = Vector3.down * ( size / 2f );
		}

		/// <summary>
		/// Destroys the object passed in through OpenOrigin, if any; when none was passed, nothing
		/// happens.
		/// </summary>
		private void OnDestroyInnerObject()
		{
			if ( m_Object != null )
			{
				Destroy( m_Object );
			}
		}
	}
}
