/*
 * Slide-list view for episode descriptions. Added description objects are parented under the slide
 * frame's origin, so they move with it when slid. A scroll bar is drawn from the content height
 * and from the origin's vertical offset. Init must run first. SetBalloonAreaHeight stores the
 * height and redraws the bar, and OnMove redraws it on every drag once that height is nonzero.
 */
using UnityEngine;
using System;
using Tallafen.Common;

namespace Tallafen.Episode
{
	public class DescListView : SlideListViewBase
	{
		[SerializeField] private GameObject storyView;
		[SerializeField] private GameObject scrollBar;
		[SerializeField] private GameObject baseScrollBar;

		private readonly float SLIDE_ORIGIN = 0;
		/// <summary>
		/// Holds the largest absolute y movement from any single OnMove call since the last reset,
		/// not a running total.
		/// </summary>
		private float m_moveY;
		/// <summary>
		/// Zero means no height has been set yet, and OnMove then skips drawing.
		/// </summary>
		private float m_balloonAreaHeight;

		public void Init()
		{
			Init(SLIDE_ORIGIN);
			this.m_moveY = 0;
			m_SlideFrame.SetArrowEnable(false);
		}

		private GameObject getSlideFrameObject(){
			return this.m_SlideFrame.gameObject;
		}
		private GameObject getSlideOriginObject(){
			// The local y of this child is the scroll offset that GetScrollRatio divides by the
			// content height.
			return getSlideFrameObject().transform.FindChild("SlideOrigin").gameObject;
		}

		public override float GetSlideRange()
		{
			//slideエリアのサイズは常に0で設定させる
			return 0;
		}

		public void AddDesc(GameObject descObject)
		{
			descObject.transform.parent = m_SlideFrame.OriginTrans;
		}

		//==Event==
        public override void OnShow()
        {
        }

        public override void OnHide()
        {
        }

        public override void OnSelectItem(int itemId)
        {
        }

        public override void OnMove(Vector2 move)
        {
            base.OnMove(move);
			//yの移動距離を計測する
			if (Math.Abs(move.y) > this.m_moveY) {
				this.m_moveY = Math.Abs(move.y);
			}
			if(this.m_balloonAreaHeight != 0){
				DrawScroll();
			}
        }

		private void DrawScroll(){
			exSpriteBorder baseScrollBarExSprite = this.baseScrollBar.GetComponent<exSpriteBorder>();

			float height = 1;
			// Example: a track 200 high with content 500 high gives a handle scale of 0.4, so the
			// handle is 80 high. At a ratio of 0.5 it sits (200-80)*0.5 = 60 below the track's y.
			if(this.m_balloonAreaHeight > 0 && this.m_balloonAreaHeight > baseScrollBarExSprite.height){
				//スクロールの持ち手部分をアクティブにする
				if(!this.scrollBar.activeSelf){
					FlexibleScreen storyViewScreen = this.storyView.GetComponent<FlexibleScreen>();
					// This runs only while the handle is still hidden, and it moves the track to 7
					// units less than half the story view's width.
					this.baseScrollBar.transform.localPosition = new Vector3(
						storyViewScreen.width/2.0f - 7,
						this.baseScrollBar.transform.localPosition.y,
						this.baseScrollBar.transform.localPosition.z
						);
					this.scrollBar.SetActive(true);
				}
				//スクロール持ち手部分の長さ、位置を設定する
				height = baseScrollBarExSprite.height / this.m_balloonAreaHeight;
				float scrollRatio = GetScrollRatio();
				exSpriteBorder scrollBarExSprite = this.scrollBar.GetComponent<exSpriteBorder>();
				scrollBarExSprite.height = baseScrollBarExSprite.height * height;
				float y = (baseScrollBarExSprite.height - scrollBarExSprite.height) * scrollRatio;
				this.scrollBar.transform.localPosition = new Vector3(
					this.baseScrollBar.transform.localPosition.x,
					this.baseScrollBar.transform.localPosition.y - y,
					this.scrollBar.transform.localPosition.z
					);
				if(!this.baseScrollBar.activeSelf){
					this.baseScrollBar.SetActive(true);
				}
			}else{
				//スクロールの持ち手を非表示にする
				if(this.scrollBar.activeSelf){
					this.scrollBar.SetActive(false);
				}
				//スクロールの枠を非表示にする
				if(this.baseScrollBar.activeSelf){
					this.baseScrollBar.SetActive(false);
				}
			}
		}

		public float GetMoveY()
		{
			//yの移動距離を返す
			return this.m_moveY;
		}

		public void ResetMoveY()
		{
			//yの移動距離をリセットする
			this.m_moveY = 0;
		}

		public void SetBalloonAreaHeight(float ballonAreaHeight)
		{
			//吹き出し全体のエリアを計測する
			this.m_balloonAreaHeight = ballonAreaHeight;
			DrawScroll();
		}

		public float GetScrollRatio()
		{
			//スクロールの割合を返す
			GameObject slideOrigin = getSlideOriginObject();
			// Example: an origin y of 100 with content 500 high gives 0.2. A content height of
			// zero makes this float division give infinity or NaN.
			return slideOrigin.transform.localPosition.y / this.m_balloonAreaHeight;
		}

		public bool InInitialPosition()
		{
			//初期位置にいるかを返す
			float scrollRatio = GetScrollRatio();
			// Any positive ratio counts as scrolled away, and zero or a negative ratio counts as
			// the initial position.
			if(scrollRatio > 0){
				return false;
			}
			return true;
		}

		public void ResetPosition()
		{
			//位置を初期位置にする
			this.m_SlideFrame.ResetPosition();
		}

		public void SetSlideEnable(bool value)
		{
			this.m_SlideFrame.SetEnable(value);
		}

		public void SetSlideRange(float value)
		{
			this.m_SlideFrame.SetSlideRange(value);
		}
	}
}
