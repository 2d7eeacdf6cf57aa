using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// スキル発動の演出. 再生中は戦闘を止める.
	/// </summary>
	public class BattleSkillEffect : MonoBehaviour
	{
		public void Play()
		{
			gameObject.SetActive(true);
		}

		public void Stop()
		{
			gameObject.SetActive(false);
		}
	}
}
