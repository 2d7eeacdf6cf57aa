/*
 * Gives button feedback on selection by optionally playing the configured sound and restarting the
 * "TouchButton" clip on the required Animation component; scale is reset to one on every enable.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Gacha
{
	[RequireComponent(typeof(Animation))]
	public class GachaButtonAnimation : SlideListEventListener 
	{
		[SerializeField]
		private bool useSound;
		[SerializeField]
		private int m_soundId;
		[SerializeField]
		private bool useAnimation = true;
		
		void Awake()
		{
		}
		
		void OnEnable()
		{
			this.transform.localScale = Vector3.one;
		}
		
		protected override void OnSelect()
		{
			if (this.useSound)
			{
				int soundId = 1;
				soundId = this.m_soundId;
				App.PlaySound( soundId );
			}
			
			if (useAnimation)
			{
				// Stopping first makes a repeated tap replay the clip from its start.
				animation.Stop();
				animation.Play("TouchButton");
			}
		}
	}
}
