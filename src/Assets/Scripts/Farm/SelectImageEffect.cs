/*
 * Puts the given sprite on the child Image, starting fully transparent, and plays the
 * SelectImageEffect animation; CompleteAnim destroys the object.
 */
using UnityEngine;

namespace Tallafen.Farm {
	[RequireComponent (typeof(Animation))]
	public class SelectImageEffect : MonoBehaviour {
		public void StartAnim(Sprite sprite) {
			SpriteRenderer image = transform.FindChild("Image").GetComponent<SpriteRenderer>();
			image.color = Color.clear;
			image.sprite = sprite;
			animation.Play("SelectImageEffect");
		}
		
		public void CompleteAnim() {
			Destroy(gameObject);
		}
	}
}
