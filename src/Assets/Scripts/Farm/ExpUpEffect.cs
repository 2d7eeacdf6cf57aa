/*
 * Starts its Animator through the Start trigger, and CompleteAnim destroys the whole GameObject
 * when invoked.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	[RequireComponent(typeof(Animator))]
	public class ExpUpEffect : MonoBehaviour
	{
		public static readonly float EFFECT_WIDTH = 240F;

		public void StartAnim()
		{
			Animator animator = GetComponent<Animator>();
			animator.SetTrigger("Start");
		}
		public void CompleteAnim()
		{
			Destroy(gameObject);
		}
	}
}
