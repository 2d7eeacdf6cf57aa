/*
 * Plays a story gacha opening: hidden on Awake, Init sets the number texture for the id, Play
 * shows the object and starts its animation, and IsPlaying reports that animation's state.
 */
using UnityEngine;

namespace Tallafen.Episode
{
	public class StoryGacha_Opening : MonoBehaviour
	{
		[SerializeField] GameObject m_Number;

		void Awake()
		{
			gameObject.SetActive(false);
		}

		public void Init(int storyGachaId)
		{
			m_Number.renderer.material.mainTexture = AstHelper.LoadFromStoryGachaNumberAsTexture2D(Ast.StoryGacha, storyGachaId);
		}

		public void Play()
		{
			gameObject.SetActive(true);
			animation.Play();
		}

		public bool IsPlaying()
		{
			return animation.isPlaying;
		}

		public void OnEnd()
		{
			gameObject.SetActive(false);
		}

		public void OnSkip()
		{

		}

	}
}
