/*
 * Base for whole-screen effects driven by WholeEffectManager. One OnInit overload receives the
 * request's data, OnStart shows the object after EffectInfo.delay, and OnEnd hides it unless
 * dontHideOnEnd is set.
 */
using System;
using UnityEngine;

namespace Tallafen.Battle
{

public class WholeEffectObject : MonoBehaviour
{
	#region Serializeable

	[Serializable]
	public class EffectInfo
	{
		/// <summary>
		/// playTime is the number of seconds the manager waits after OnStart before ending the
		/// effect; delay is the wait before OnStart.
		/// </summary>
		public float playTime;
		public float delay;
		public bool canSkip;
		public bool dontHideOnEnd;
        public bool useUICamera = true;
	}

	#endregion

	#region Serialize

    [SerializeField] private EffectInfo m_EffectInfo;

	#endregion

	#region Field

	private BattleController m_battleController;

	#endregion

	#region Property

	public EffectInfo effectInfo
	{
		get
		{
			return m_EffectInfo;
		}
	}

	public BattleController battleController
	{
		get
		{
			// Found by the GameObject name "BattleController" on first access, then cached.
			if (m_battleController == null)
			{
				m_battleController = GameObject.Find("BattleController").GetComponent<BattleController>();
			}
			return m_battleController;
		}
	}
	#endregion

	#region Method

	/// <summary>
	/// Empty hooks for subclasses to override.
	/// </summary>
	public virtual void OnInit()
	{
	}
	public virtual void OnInit(Unit u)
	{
	}


    public virtual void OnInit(int cIId, string text)
    {
	}

    public virtual void OnInit(int cIId, int cIId2, PvPUiReady.PvPStatus ownPvPStatus, PvPUiReady.PvPStatus enemyPvPStatus)
    {

    }
    public virtual void OnInit(int visibleValue)
    {
    }


	public virtual void OnStart()
    {
        gameObject.SetActive(true);
    }
    public virtual void OnEnd()
    {
        if (!effectInfo.dontHideOnEnd)
        {
            gameObject.SetActive(false);
        }
    }
	#endregion
}
}
