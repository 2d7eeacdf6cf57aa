/*
 * Slides and fades a list item in or out, with a delay per index and an optional overshoot when
 * showing, and treats a tap as a selection only when the drag before it stayed small. Show and
 * Hide both go through Play, which stops any running animation and then either runs the Animate
 * coroutine or jumps straight to Complete. Complete snaps the item to its origin, sets the final
 * alpha, deactivates the object on hide, then runs the subclass hook and the callback. The touch
 * handlers share m_TouchMove from touch start to tap.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Tallafen.Common
{
	/// <summary>
	/// An item of a slide list: Show slides it in from the right while it fades in (with a small
	/// overshoot when bound), Hide slides it out, fades it and deactivates it. A tap that did not
	/// drag selects it and tells the list view its id.
	/// </summary>
	public class SlideListItemBase : EventListener
	{
		private const float SLIDE_OFFSET_X = 600f;	// 画面外の横位置
		private const float ANIM_TIME = 0.25f;
		private const float INDEX_DELAY = 0.05f;	// 順番ごとの遅れ
		private const float MOVE_LIMIT = 50f;		// これ以上動いたらタップではない

		protected SlideListViewBase m_ListView;
		protected Vector3 m_Origin;
		protected int m_Id;
		protected int m_Index;
		protected bool m_IsBound = true;
		protected bool m_IsSlide = true;
		protected float m_Alpha = 1f;

		private Vector2 m_TouchMove;

		public void Init(SlideListViewBase listView, Vector3 origin, int id)
		{
			m_ListView = listView;
			m_Origin = origin;
			m_Id = id;
			transform.localPosition = origin;
		}

		public void Show(bool isAnim = true, Action callback = null)
		{
			gameObject.SetActive(true);
			Play(true, isAnim, callback);
		}

		public void Hide(bool isAnim = true, Action callback = null)
		{
			Play(false, isAnim, callback);
		}

		/// <summary>
		/// Puts the item in its hidden state at once.
		/// </summary>
		public void HideForce()
		{
			Hide(false);
		}

		private void Play(bool isShow, bool isAnim, Action callback)
		{
			// Stopping first keeps a Show that interrupts a Hide (or the reverse) from having two
			// coroutines write position and alpha; the interrupted animation's callback never
			// runs.
			StopAllCoroutines();
			// 非アクティブではコルーチンが動かないので、すぐに終える
			if (isAnim && gameObject.activeInHierarchy)
			{
				StartCoroutine(Animate(isShow, callback));
			}
			else
			{
				Complete(isShow, callback);
			}
		}

		private IEnumerator Animate(bool isShow, Action callback)
		{
			if (m_Index > 0)
			{
				// Each index waits 0.05 s more than the one before, so index 4 starts 0.2 s after
				// index 0.
				yield return new WaitForSeconds(m_Index * INDEX_DELAY);
			}
			// With m_IsSlide false, from and to are both the origin, so only the alpha changes.
			Vector3 outside = m_IsSlide ? m_Origin + Vector3.right * SLIDE_OFFSET_X : m_Origin;
			Vector3 from = isShow ? outside : m_Origin;
			Vector3 to = isShow ? m_Origin : outside;
			// The loop ends before t reaches ANIM_TIME, so the last frame may stop short; Complete
			// sets the exact end values.
			for (float t = 0f; t < ANIM_TIME; t += Time.deltaTime)
			{
				float rate = t / ANIM_TIME;
				float move = rate;
				if (isShow && m_IsBound)
				{
					// 少し行き過ぎて戻る
					float r = rate - 1f;
					// Overshoot curve: at rate 0, move is 0; at rate 0.8, r = -0.2 and move = 1 +
					// 0.04 × 1.161264 ≈ 1.046, so the item passes the origin by about 4.6% before
					// settling.
					move = 1f + r * r * (2.70158f * r + 1.70158f);
				}
				transform.localPosition = from + (to - from) * move;
				SetAlphaColor(m_Alpha * (isShow ? rate : 1f - rate));
				yield return null;
			}
			Complete(isShow, callback);
		}

		private void Complete(bool isShow, Action callback)
		{
			// A hidden item rests at its origin, so a later Show without animation puts it
			// straight in place.
			transform.localPosition = m_Origin;
			SetAlphaColor(isShow ? m_Alpha : 0f);
			if (isShow)
			{
				OnCompleteShow();
			}
			else
			{
				gameObject.SetActive(false);
				OnCompleteHide();
			}
			if (callback != null)
			{
				callback();
			}
		}

		/// <summary>
		/// Sets the alpha of every sprite and text under the item.
		/// </summary>
		protected virtual void SetAlphaColor(float alpha)
		{
			// Passing true also reaches inactive children, so parts hidden now still carry the
			// right alpha when they are shown.
			foreach (exSpriteBase sprite in GetComponentsInChildren<exSpriteBase>(true))
			{
				sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
				exSpriteFont font = sprite as exSpriteFont;
				if (font != null)
				{
					font.topColor = new Color(font.topColor.r, font.topColor.g, font.topColor.b, alpha);
					font.botColor = new Color(font.botColor.r, font.botColor.g, font.botColor.b, alpha);
				}
			}
			foreach (TextMesh text in GetComponentsInChildren<TextMesh>(true))
			{
				text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
			}
			foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>(true))
			{
				sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
			}
		}

		/// <summary>タッチされた</summary>
		public virtual void OnSelect()
		{
		}

		/// <summary>表示の完了</summary>
		protected virtual void OnCompleteShow()
		{
		}

		/// <summary>非表示の完了</summary>
		protected virtual void OnCompleteHide()
		{
		}

		public override void OnTouchStart(EventDispatcher.MousePosition mPos)
		{
			m_TouchMove = Vector2.zero;
		}

		public override void OnTouchMove(EventDispatcher.MousePosition mPos)
		{
			// Summing absolute velocities counts back-and-forth drags too: 30 right then 30 left
			// totals 60, over MOVE_LIMIT, so no tap.
			m_TouchMove += new Vector2(Mathf.Abs(mPos.velocity.x), Mathf.Abs(mPos.velocity.y));
		}

		public override void OnTouchEnd(EventDispatcher.MousePosition mPos)
		{
		}

		public override void OnTouch(EventDispatcher.MousePosition mPos)
		{
			// スライド中の指離しは選択しない
			if (m_TouchMove.x + m_TouchMove.y > MOVE_LIMIT)
			{
				return;
			}
			// OnSelect runs even when no list view was given.
			OnSelect();
			if (m_ListView != null)
			{
				m_ListView.OnSelectItem(m_Id);
			}
		}
	}
}
