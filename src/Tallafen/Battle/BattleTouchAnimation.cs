/*
 * Plays the required Animation component, either its default clip or a named one, without
 * restarting a clip that is already playing. The private event methods forward to the public
 * callbacks.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	[RequireComponent(typeof(Animation))]
	public class BattleTouchAnimation : MonoBehaviour
	{
		[SerializeField] private string m_AnimationName = string.Empty;

		public System.Action OnStart;
		public System.Action<int> OnEvent;
		public System.Action OnEnd;

		public void Play()
		{
			// An empty name means the component's default clip.
			if (m_AnimationName == string.Empty)
			{
			    if (!animation.isPlaying)
			    {
			        animation.Play();
			    }
			}
			else
			{
                if (!animation.IsPlaying(m_AnimationName))
                {
                    animation.Play(m_AnimationName);
                }
			}
		}

		private void StartEvent()
		{
			if(OnStart != null){
				OnStart();
			}
		}

		/// <summary>
		/// Overloads by name with the parameterless version, so one method name can carry an
		/// integer value.
		/// </summary>
		private void StartEvent(int value)
		{
			if(OnEvent != null){
				OnEvent(value);
			}
		}

		private void EndEvent()
		{
			if(OnEnd != null){
				OnEnd();
			}
		}
	}
}
