/*
 * Holds Inspector-editable settings for two camera moves, each tuned by a distance scale, a
 * rotation, a duration and an iTween easing curve. Action has one set of these values, while
 * ActionB has two parallel sets.
 */
using UnityEngine;
using System;


public class BattleSkillCameraWork : MonoBehaviour {
	/// <summary>
	/// Private but serialized, so Unity saves and edits it while callers reach it only through the
	/// getter.
	/// </summary>
	[SerializeField] Action m_action = new Action();
	public Action action { get { return m_action; } }

	[SerializeField] ActionB m_actionB = new ActionB();
	public ActionB actionB { get { return m_actionB; } }


	[Serializable]
	public class Action {
		/// <summary>
		/// Hidden from the Inspector, so from and to keep 0 and 1 unless code assigns them.
		/// </summary>
		[HideInInspector] public float from = 0f;
		public float distanceScale = 2f;
		public float rotation = 20f;
		[HideInInspector] public float to = 1f;
		public float time = 0.3f;
		public iTween.EaseType easeType = iTween.EaseType.easeInBack;
	};

	[Serializable]
	public class ActionB {
		[HideInInspector] public float fromPre = 0f;
		[HideInInspector] public float from = 0f;
		/// <summary>
		/// The Pre-suffixed fields form a second, separate set of settings beside the plain ones
		/// below.
		/// </summary>
		public float distanceScalePre = 1f;
		public float rotationPre = 22f;
		[HideInInspector] public float toPre = 1f;
		public float timePre = 0.5f;
		public iTween.EaseType easeTypePre = iTween.EaseType.easeInBack;

		public float distanceScale = 6f;
		public float rotation = 22f;
		[HideInInspector] public float to = 1f;
		public float time = 0.5f;
		public iTween.EaseType easeType = iTween.EaseType.easeInCubic;
	};
}
