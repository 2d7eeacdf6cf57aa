/*
 * Shows a tutorial image through Animator triggers. Init sets the sprite, copies the parent's
 * layer onto itself and the sprite object, turns off the "Img" child's collider unless
 * touch-to-close is wanted, and fires "Show". Close or OnTouch fires "Hide". OnCompleteHideAnim
 * then destroys the object, so the image must have a parent before Init is called.
 */
using UnityEngine;

namespace Tallafen.Common
{
	public class TutorialImg : MonoBehaviour 
	{
		[SerializeField]
		private SpriteRenderer m_SpriteRanderer;
		[SerializeField]
		private Animator m_Animator;

		public void Init(Sprite img , bool isTouchClose =false)
		{
			m_SpriteRanderer.sprite = img;

			if( !isTouchClose )
			{
				transform.FindChild("Img").GetComponent<Collider>().enabled = false;
			}

			gameObject.layer = transform.parent.gameObject.layer;
			m_SpriteRanderer.gameObject.layer = transform.parent.gameObject.layer;

			m_Animator.SetTrigger("Show");
		}

		public void Close()
		{
			m_Animator.SetTrigger("Hide");
		}

		public void OnCompleteHideAnim()
		{
			Destroy(this.gameObject);
		}

		public void OnTouch()
		{
			Close();
		}
	}
}
