/*
 * Forwards end-of-animation, sound and voice calls, tags unchanged, to the assigned cut-in effect.
 */
using UnityEngine;

public class CutinMessenger : MonoBehaviour
{
	[SerializeField]
	private CutInEffect cutInEffect;

	public void EndAnimation()
	{
		cutInEffect.EndAnimation();
	}

	public void PlaySound(string tag)
	{
		cutInEffect.PlaySound(tag);
	}

	public void PlayVoice(string tag)
	{
		cutInEffect.PlayVoice(tag);
	}
}
