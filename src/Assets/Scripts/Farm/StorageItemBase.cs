/*
 * Base behaviour for a storage card that fades and slides into place and reports touches to its
 * StorageView. Init caches the child sprites and Animation, records the current local position as
 * the rest point, calls the OnInit hook and hides the card. Show and Hide animate alpha and
 * position together and switch the collider, and subclasses plug in through the virtual hooks.
 */
using System;
using UnityEngine;


namespace Tallafen.Farm
{
	public class StorageItemBase : MonoBehaviour
	{
		protected exSprite m_Board;
		protected exSprite m_Icon;
		protected exSprite m_Title;
		protected TextMesh m_Desc;
		protected Animation m_Animation;
		protected StorageView m_View;
		protected StorageView.ItemType m_ItemType;
		protected Vector3 m_Origin;
		protected Collider m_Collider;


		public void Init(StorageView view)
		{
			m_View = view;

			m_Board = GetComponent<exSprite>();
			m_Icon = transform.FindChild("Icon").GetComponent<exSprite>();
			m_Title = transform.FindChild("Title").GetComponent<exSprite>();
			m_Desc = transform.FindChild("Desc").GetComponent<TextMesh>();
			m_Animation = GetComponent<Animation>();
			m_Origin = transform.localPosition;

			m_Collider = GetComponent<Collider>();
			m_Collider.enabled = false;

			// OnInit runs before Hide because Hide goes through SetAlphaColor, whose
			// OnSetAlphaColor hook uses widgets a subclass sets up in OnInit; m_Origin must
			// already be recorded too.
			OnInit();
			Hide(false);
		}

		public void SetAlphaColor(float alpha)
		{
			m_Board.color = new Color(
				m_Board.color.r,
				m_Board.color.g,
				m_Board.color.b,
				alpha
			);
			m_Icon.color = new Color(
				m_Icon.color.r,
				m_Icon.color.g,
				m_Icon.color.b,
				alpha
			);
			m_Title.color = new Color(
				m_Title.color.r,
				m_Title.color.g,
				m_Title.color.b,
				alpha
			);
			m_Desc.color = new Color(
				m_Desc.color.r,
				m_Desc.color.g,
				m_Desc.color.b,
				alpha
			);

			OnSetAlphaColor(alpha);
		}

		public void OnTouchItemStart()
		{
			m_View.OnTouchItemStart(m_ItemType);
		}

		public void OnTouchItemEnd()
		{
			m_View.OnTouchItemEnd(m_ItemType);
		}

		public void PlayTouchAnim()
		{
			App.PlaySound("SELECT", 1f, false);
			// Stopping first restarts the clip from its start if it is already playing.
			m_Animation.Stop();
			m_Animation.Play("TouchStorageItem");
		}

		public void CompleteAnim()
		{
			OnSelectItem();
		}

		public void Show(bool isAnim)
		{
			// Cancels any running show or hide tween so two tweens never drive the same card.
			iTween.Stop(gameObject);
			if (isAnim)
			{
				Vector3 tmpPos = m_Origin + Vector3.down * 40f;
				transform.localPosition = tmpPos;

				iTween.ValueTo(gameObject, iTween.Hash(
					new object[]{
				"from", 0f,
				"to", 1f,
				"time", 0.3f,
				"easetype", iTween.EaseType.easeOutQuad,
				"onupdate", (Action<float>)((nowValue) => {
							SetAlphaColor(nowValue);
							// Linear blend from 40 units below the origin to the origin; at
							// nowValue 0.5 the card sits 20 units low at half alpha.
							transform.localPosition = tmpPos * (1f - nowValue) + m_Origin * nowValue;
						}),
				"oncomplete", (Action)(() => {
							// The collider is enabled only once the tween completes, so the card
							// can't be touched while it slides in.
							m_Collider.enabled = true;
							OnShowComplete();
						})
			})
				);
			}
			else
			{
				transform.localPosition = m_Origin;
				m_Collider.enabled = true;
				SetAlphaColor(1f);
				OnShowComplete();
			}
		}

		public void Hide(bool isAnim)
		{
			OnHideStart();
			iTween.Stop(gameObject);
			if (isAnim)
			{
				Vector3 tmpPos = m_Origin + Vector3.down * 40f;
				// Starts at the origin and, as the value falls from 1 to 0, sinks 40 units while
				// fading; the collider stays on until the tween ends.
				transform.localPosition = m_Origin;

				iTween.ValueTo(gameObject, iTween.Hash(
					new object[]{
				"from", 1f,
				"to", 0f,
				"time", 0.3f,
				"easetype", iTween.EaseType.easeOutQuad,
				"onupdate", (Action<float>)((nowValue) => {
							SetAlphaColor(nowValue);
							transform.localPosition = tmpPos * (1f - nowValue) + m_Origin * nowValue;
						}),
				"oncomplete", (Action)(() => {
							m_Collider.enabled = false;
						})
			})
				);
			}
			else
			{
				transform.localPosition = m_Origin;
				m_Collider.enabled = false;
				SetAlphaColor(0f);
			}
		}

		protected virtual void OnShowComplete()
		{
		}

		protected virtual void OnHideStart()
		{
		}

		protected virtual void OnInit()
		{
		}

		protected virtual void OnSetAlphaColor(float alpha)
		{
		}

		public virtual void OnSelectItem()
		{
		}
	}
}
