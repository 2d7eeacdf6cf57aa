/*
 * Drives an orthographic camera that the player pans by dragging and zooms by pinching. The view
 * is kept inside a fixed 714×1024 area and is never smaller than 240×320. The view is held as a
 * world-space rectangle m_Rect: input handlers change it through UpdateScale and UpdatePosition,
 * and UpdateRect copies it onto the camera's size and position. Init must be called before any
 * input handling, because it sets the bounds and the starting view. Pinch and slide share m_State
 * and m_BeforePos, so a slide restarts cleanly after a pinch.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Community
{
	[RequireComponent(typeof(EventDispatcher))]
	public class CommunityCameraBase : MonoBehaviour
	{
		public enum State
		{
			Ready,
			Pinch,
			Slide,
		}
		protected State m_State;
		/// <summary>
		/// Bounds the view may not leave, centred on the origin by Init.
		/// </summary>
		protected Rect m_ArrowRect;
		protected Rect m_MinRect;
		protected Rect m_Rect;
		protected Vector3 m_BeforePos;
		protected float m_BeforeDist;
		/// <summary>
		/// Starting view computed by Init and restored by Reset.
		/// </summary>
		Rect m_InitRect;
		protected float m_timer;
		protected Vector3 m_beganPos;


		public void Init()
		{
			m_ArrowRect = new Rect( 0f, 0f, 714f, 1024f );
			m_MinRect = new Rect( 0f, 0f, 240f, 320f );
			float scale = m_ArrowRect.width / m_ArrowRect.height;
			// Fits the largest view of the screen's aspect inside the bounds, whose aspect is
			// 714/1024 ≈ 0.697. A 0.5625 screen gets half-height 512, giving a 576×1024 view. A
			// 0.75 screen gets half-height 714/0.75/2 = 476, giving a 714×952 view.
			if( scale > camera.aspect )
			{
				camera.orthographicSize = m_ArrowRect.height * 0.5f;
			}
			else
			{
				camera.orthographicSize = m_ArrowRect.width / camera.aspect * 0.5f;
			}
			float h = camera.orthographicSize * 2f;
			float w = h * camera.aspect;
			m_InitRect = new Rect( 0f, 0f, w, h );
			m_InitRect.center = Vector2.zero;
			m_ArrowRect.center = Vector2.zero;
			m_Rect = m_InitRect;
			OnInit();
		}

		public bool HandleEvent()
		{
			// Pinch is tried first, and slide runs only when no pinch input is present; true means
			// the camera consumed the input.
			if( CheckPinch() == false && CheckSlide() == false ) return false;
			return true;
		}

		public bool CheckPinch()
		{
			// Fire2 lets a mouse pinch around the screen centre when there are no touches.
			if( Input.touchCount != 2 && Input.GetButton( "Fire2" ) == false ) return false;

			TouchPhase phase = TouchPhase.Canceled;

			Vector3 pos1 = Vector3.zero;
			Vector3 pos2 = Vector3.zero;

			if( Input.touchCount > 0 )
			{
				// Of two touches, a begin in either wins over an end, and an end wins over a move.
				// If neither finger began, ended or moved, the phase stays Canceled: nothing
				// changes, but the input is still claimed.
				if( Input.GetTouch( 0 ).phase == TouchPhase.Began ||
					Input.GetTouch( 1 ).phase == TouchPhase.Began )
				{
					phase = TouchPhase.Began;
				}
				else if( Input.GetTouch( 0 ).phase == TouchPhase.Ended ||
						 Input.GetTouch( 1 ).phase == TouchPhase.Ended )
				{
					phase = TouchPhase.Ended;
				}
				else if( Input.GetTouch( 0 ).phase == TouchPhase.Moved ||
						 Input.GetTouch( 1 ).phase == TouchPhase.Moved )
				{
					phase = TouchPhase.Moved;
				}

				pos1 = Input.GetTouch( 0 ).position;
				pos2 = Input.GetTouch( 1 ).position;
			}
			else
			{
				if( Input.GetMouseButtonDown( 0 ) )
				{
					phase = TouchPhase.Began;
				}
				else if( Input.GetMouseButton( 0 ) )
				{
					phase = TouchPhase.Moved;
				}
				else if( Input.GetMouseButtonUp( 0 ) )
				{
					phase = TouchPhase.Ended;
				}
				pos1 = new Vector3( Screen.width / 2f, Screen.height / 2f );
				pos2 = Input.mousePosition;
			}

			switch( phase )
			{
			case TouchPhase.Began:
			{
				m_BeforeDist = Vector3.Distance( pos1, pos2 );
				// Clamping to 1 keeps the later ratio from dividing by zero.
				if( m_BeforeDist < 1f ) m_BeforeDist = 1f;
				m_BeforePos = camera.ScreenToWorldPoint( Vector3.Lerp( pos1, pos2, 0.5f ) );
				m_State = State.Pinch;
				break;
			}
			case TouchPhase.Moved:
			{
				float afterDist = Vector3.Distance( pos1, pos2 );
				if( afterDist < 1f ) afterDist = 1f;
				// Spreading the fingers from 100 to 200 pixels gives 0.5, which halves the view
				// size, i.e. zooms in.
				float ratio = m_BeforeDist / afterDist;

				//二本指の中点を向いたままのズーム
				Vector3 pos = Vector3.Lerp( pos1, pos2, 0.5f );
				Vector3 afterPos = camera.ScreenToWorldPoint( pos );
				Vector3 diff = afterPos - m_BeforePos;
				UpdateScale( ratio, pos );
				// Panning by the negated drift of the midpoint's world point makes the content
				// follow the fingers.
				UpdatePosition( -diff );
				UpdateRect();
				UpdateOverlay();

				m_BeforeDist = afterDist;
				// Re-sampled after UpdateRect, so the next frame measures against the moved
				// camera.
				m_BeforePos = camera.ScreenToWorldPoint( pos );
				break;
			}
			case TouchPhase.Ended:
				m_State = State.Ready;
				break;
			}

			return true;
		}

		public bool CheckSlide()
		{
			TouchPhase phase = TouchPhase.Canceled;
			Vector3 pos = Vector3.zero;
			if( Input.touchCount > 0 )
			{
				phase = Input.GetTouch( 0 ).phase;
				// Any touch that arrives while not already sliding is treated as a new press, so
				// the first frame after a pinch resets the anchor instead of jumping the view.
				phase = m_State != State.Slide ? TouchPhase.Began : Input.GetTouch( 0 ).phase;
				pos = Input.GetTouch( 0 ).position;
			}
			else
			{
				if( Input.GetMouseButtonDown( 0 ) || m_State != State.Slide )
				{
					phase = TouchPhase.Began;
				}
				else if( Input.GetMouseButton( 0 ) )
				{
					phase = TouchPhase.Moved;
				}
				else if( Input.GetMouseButtonUp( 0 ) )
				{
					phase = TouchPhase.Ended;
				}
				pos = Input.mousePosition;
			}
			switch( phase )
			{
			case TouchPhase.Began:
			{
				m_timer = 0f;
				m_beganPos = pos;
				m_BeforePos = camera.ScreenToWorldPoint( pos );
				m_State = State.Slide;
				// Returning false on the press frame leaves that frame unconsumed by the camera.
				return false;
			}
			case TouchPhase.Moved:
			{
				// The timer only advances in frames where a move was seen.
				m_timer += Time.deltaTime;
				Vector3 afterPos = camera.ScreenToWorldPoint( pos );
				Vector2 diff = afterPos - m_BeforePos;
				UpdatePosition( -diff );
				UpdateRect();
				UpdateOverlay();
				m_BeforePos = camera.ScreenToWorldPoint( pos );
				break;
			}
			case TouchPhase.Ended:
				m_State = State.Ready;
				// A release under 0.3 seconds that travelled less than a tenth of the screen width
				// (108 pixels on a 1080-wide screen) counts as a tap and is not consumed.
				if( m_timer < 0.3f && Vector3.Distance( m_beganPos, pos ) < Screen.width / 10f )
				{
					return false;
				}
				break;
			}

			return true;
		}


		/// <summary>
		/// Zooms by rate about the screen point originPos, so the world point under it stays put.
		/// The view is shifted so its centre sits on that point, resized, clamped by one uniform
		/// factor per axis (which keeps the aspect), then shifted back by the new size. Example: a
		/// 714×1024 view at rate 0.1 becomes 71.4 wide. The width clamp scales it by 240/71.4 to
		/// 240×344, and the height clamp leaves it alone since 344 exceeds 320.
		/// </summary>
		protected void UpdateScale( float rate, Vector3 originPos )
		{
			//原点になる画面座標を原点0中心座標に変換し-0.5~0.5の座標へ変換して画面場所に合わせる
			Vector3 originRatio = camera.ScreenToViewportPoint( originPos ) - Vector3.one * 0.5f;

			Vector2 center = m_Rect.center;
			center.x += m_Rect.width * originRatio.x;
			center.y += m_Rect.height * originRatio.y;
			m_Rect.center = center;

			m_Rect.width *= rate;
			m_Rect.height *= rate;

			float adjustRate = Mathf.Max( Mathf.Min( m_ArrowRect.width, m_Rect.width ), m_MinRect.width ) / m_Rect.width;
			m_Rect.width *= adjustRate;
			m_Rect.height *= adjustRate;
			rate *= adjustRate;

			adjustRate = Mathf.Max( Mathf.Min( m_ArrowRect.height, m_Rect.height ), m_MinRect.height ) / m_Rect.height;
			m_Rect.width *= adjustRate;
			m_Rect.height *= adjustRate;
			rate *= adjustRate;

			center.x -= m_Rect.width * originRatio.x;
			center.y -= m_Rect.height * originRatio.y;
			m_Rect.center = center;
		}

		protected void UpdatePosition( Vector2 pos )
		{
			// After moving, each axis is pushed back inside the bounds, checking the low edge
			// before the high one.
			m_Rect.center += pos;
			Vector2 center = m_Rect.center;
			if( m_Rect.xMin < m_ArrowRect.xMin )
			{
				center.x += m_ArrowRect.xMin - m_Rect.xMin;
			}
			else if( m_Rect.xMax > m_ArrowRect.xMax )
			{
				center.x += m_ArrowRect.xMax - m_Rect.xMax;
			}
			if( m_Rect.yMin < m_ArrowRect.yMin )
			{
				center.y += m_ArrowRect.yMin - m_Rect.yMin;
			}
			else if( m_Rect.yMax > m_ArrowRect.yMax )
			{
				center.y += m_ArrowRect.yMax - m_Rect.yMax;
			}

			m_Rect.center = center;
		}

		protected void UpdateRect()
		{
			// Orthographic size is half the view height; only the camera's x and y are changed, so
			// its depth stays.
			camera.orthographicSize = m_Rect.height / 2f;
			Vector3 pos = camera.transform.localPosition;
			pos.x = m_Rect.center.x;
			pos.y = m_Rect.center.y;
			camera.transform.localPosition = pos;
		}


		public void Reset()
		{
			m_Rect = m_InitRect;
			UpdateRect();
		}

		public void Hide()
		{
			camera.enabled = false;
		}
		public void Show()
		{
			camera.enabled = true;
		}
		/// <summary>
		/// Hook called after each pan or zoom step; empty here.
		/// </summary>
		protected virtual void UpdateOverlay()
		{
		}
		/// <summary>
		/// Hook called at the end of Init, after the starting view is set.
		/// </summary>
		protected virtual void OnInit()
		{
		}
	}
}
