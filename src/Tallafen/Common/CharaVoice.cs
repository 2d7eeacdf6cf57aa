/*
 * Restarts the "TouchButton" clip on the required Animation component whenever OnSelect is called,
 * unless useAnimation is off. Each time the object is enabled, its scale is reset to one.
 */
using UnityEngine;
namespace Tallafen.Common
{
	[RequireComponent(typeof(Animation))]
	public class CharaVoice : SlideListEventListener 
	{
		[SerializeField]
		private bool useSound;
		[SerializeField]
		private int m_soundId;
		[SerializeField]
		private bool useAnimation = true;
		
		
		private void Awake( ) 
		{
			
		}
		private void OnEnable(){
					transform.localScale = Vector3.one;
			}
		protected override void OnSelect ()
		{
			if( this.useAnimation == true )
			{
				this.animation.Stop();
				this.animation.Play("TouchButton");
			}
		}
	}
}
