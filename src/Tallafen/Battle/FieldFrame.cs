/*
 * Scales the frame to twice the given field sizes on x and z; for example 5 and 3 give 10 by 6.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// フィールドの枠. フィールドの大きさに合わせて広げる.
	/// </summary>
	public class FieldFrame : MonoBehaviour
	{
		public void Init(float fieldX, float fieldY)
		{
			transform.localScale = new Vector3(fieldX * 2, 1f, fieldY * 2);
		}
	}
}
