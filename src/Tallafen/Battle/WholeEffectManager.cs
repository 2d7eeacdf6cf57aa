/*
 * Queues whole-screen battle effects and plays them one at a time. Update takes the next Parameter
 * when nothing is playing and the battle state allows it. Play may freeze the battle in
 * InWholeEffect, then runs and waits for the onstart future before PlayEffect loads or reuses the
 * prefab and calls the matching OnInit. PollStart waits the effect's delay before OnStart, and
 * PollEnd waits its playTime before End, which a skipping click can also reach. m_CurrentParam,
 * m_CurrentEffect and IsPlaying are the state these steps share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ex2D.UI;
using Tallafen.Common;
using UnityEngine;

namespace Tallafen.Battle
{

public class WholeEffectManager : MonoBehaviour
{
	#region Serializeable

	/// <summary>
	/// Each value maps to a prefab through m_ResultEffectInfos and to a pause rule in IsStop.
	/// </summary>
	public enum Type
	{
		Win,
		Lose,
		TimeUp,

		StartCamera,
		Start,
		BossDefeat,
		BossAppear,
		DominateCrystal,
		DominateCrystal_Enemy,
		CautionCrystal,
		DefeatRemainEnemy,
		CautionTimer1,
		CautionTimer2,
		DominateCrystalAll,

		OwnUnitDefeat,
		OwmUnitAppear,
		EnemyUnitDefeat,
		EnemyUnitAppear,

		EnemySokogeki,
		EnemyKisyu,

		Finish,
		EventRankS,
		EventRankA,
		EventRankB,
		EventRankC,
		EventRankD,

		EventDefeatCount,
		StartNonSkipCamera,
        StartPvP,
	}
	
	[Serializable]
	private class EffectObjectInfo
	{
		public Type type;
		public string prefabPath;
	}

	/// <summary>
	/// Per-request settings. The unit, cIId, cIId2 and visibleValue fields pick the OnInit
	/// overload, and the defaults let checkCanStart pass, do nothing on completion and return the
	/// battle to InBattle.
	/// </summary>
	[Serializable]
	public class Parameter
	{
		public Type type;
		public Unit unit;

        public int cIId;
        public int cIId2;
        public PvPUiReady.PvPStatus ownPvpStatus;
        public PvPUiReady.PvPStatus enemyPvpStatus;

		public string text;
		public int visibleValue;

		public Func<bool> checkCanStart = () => true;
		public Future onstart = Future.Empty();
		public System.Action oncomplete = () => {};
		public Vector3 offset = Vector3.zero;
		public BattleController.State completedState = BattleController.State.InBattle;
	}

	#endregion

	#region Serialize

    [SerializeField] private List<EffectObjectInfo> m_ResultEffectInfos;

	[SerializeField] private Transform m_Field;
	[SerializeField] private Transform m_3DField;
    [SerializeField] private Camera m_Camera;
	#endregion

	#region Field

	private WholeEffectObject m_CurrentEffect;
	private Parameter m_CurrentParam;
    private bool m_IsPlaying;
	private Queue<Parameter> m_Queue = new Queue<Parameter>();
	/// <summary>
	/// Holds one instance per type, created on first play and kept until OnDestroy.
	/// </summary>
	private Dictionary<Type, WholeEffectObject> m_EffectMap = new Dictionary<Type, WholeEffectObject>();

	#endregion

	#region Properties

	public Type GetCurrentType()
	{
		// Before any request has been dequeued, this reports Start.
		if (m_CurrentParam == null)
		{
			return Type.Start;
		}
		else
		{
			return m_CurrentParam.type;
		}
	}

	public bool IsPlaying
	{
		get 
		{
			return m_IsPlaying;
		}
		set 
		{ 
			m_IsPlaying = value;
		}
	}

	/// <summary>
	/// True for types that pause the battle: Play switches the state to InWholeEffect, and End sets
	/// completedState. EnemyKisyu and BossAppear pause only when enemy events aren't skipped, and
	/// unlisted types don't pause.
	/// </summary>
	private bool IsStop()
	{
		switch (m_CurrentParam.type)
		{
			case Type.EnemyKisyu:
				return (!Singleton<BattleController>.I.SkipEnemyEvent);
			case Type.BossAppear:
				return (!Singleton<BattleController>.I.SkipEnemyEvent);

			case Type.CautionCrystal:
			case Type.DefeatRemainEnemy:
			case Type.CautionTimer1:
			case Type.CautionTimer2:
            case Type.DominateCrystal:
            case Type.DominateCrystal_Enemy:
            case Type.DominateCrystalAll:
            case Type.OwnUnitDefeat:
            case Type.OwmUnitAppear:
            case Type.EnemyUnitDefeat:
            case Type.EnemyUnitAppear:
            case Type.EnemySokogeki:
            case Type.EventDefeatCount:
				return false;

			case Type.Win:
			case Type.Lose:
			case Type.TimeUp:
			case Type.StartCamera:
			case Type.Start:
			case Type.BossDefeat:
			case Type.Finish:
			case Type.EventRankS:
			case Type.EventRankA:
			case Type.EventRankB:
			case Type.EventRankC:
			case Type.EventRankD:
				return true;

			default:
				return false;
		}
	}
	#endregion

	#region MonoBehaviour

    private void Awake()
    {
        m_Camera.enabled = false;
        IsPlaying = false;
    }

    private void Update()
    {
        if (IsPlaying)
        {
            return;
        }
        if (m_Queue.Count() == 0)
        {
            return;
		}

		// Effects wait while these states are active; CombinePopup blocks only in single-player
		// battles.
		if (Singleton<BattleController>.I.state == BattleController.State.ConfirmSkill ||
			Singleton<BattleController>.I.state == BattleController.State.Menu ||
			Singleton<BattleController>.I.state == BattleController.State.SkillEffect ||
			Singleton<BattleController>.I.state == BattleController.State.InEpisode ||
			(Singleton<BattleController>.I.state == BattleController.State.CombinePopup &&
				!Singleton<BattleController>.I.IsMulti))
		{
			return;
		}

		// A request whose checkCanStart fails is still dequeued, and it is dropped rather than
		// retried.
		m_CurrentParam = m_Queue.Dequeue();
		if (m_CurrentParam.checkCanStart())
		{
			// 今はどの処理でもおかない限りは再生できない
			IsPlaying = true;
			StartCoroutine(Play());
		}
    }

	private IEnumerator Play()
	{
		if (IsStop())
		{
			// beforeState is saved here, but End sets completedState, not this value.
			Singleton<BattleController>.I.beforeState = Singleton<BattleController>.I.state;
			Singleton<BattleController>.I.state = BattleController.State.InWholeEffect;
		}
		// 無名クラス用の変数
		var param = m_CurrentParam;
		if (param.onstart != null && param.onstart.action != null)
		{
			param.onstart.action();
		}
		// Yields one frame at a time until the onstart future reports completed; a null future
		// skips the wait.
		while (param.onstart != null && !param.onstart.completed)
		{
			yield return 0;
		}
		PlayEffect();
	}
		
    public void PlayQueue(WholeEffectManager.Type t, Unit target, System.Action completeAction)
	{
        // Queues a request with the given type, unit and completion callback, leaving the other
        // fields at their defaults.
        m_Queue.Enqueue(new WholeEffectManager.Parameter()
		{
			type = t,
			onstart = Future.Empty(),
			oncomplete = completeAction,
            unit = target,
		});
    }
	public void PlayQueue(Parameter parameter)
	{
		m_Queue.Enqueue(parameter);
	}
    private void PlayEffect()
    {
		var param = m_CurrentParam;
		// Only a type with exactly one configured entry is played.
		var infos = m_ResultEffectInfos.Where(r => r.type == param.type);
		if (infos.Count() != 1)
		{
			return;
		}

		var info = infos.First();

        if (m_EffectMap.ContainsKey(param.type))
        {
            m_CurrentEffect = m_EffectMap[param.type];
        }
        else
        {
            WholeEffectObject effect = null;
            // A new effect is loaded under m_Field and kept inactive until OnStart.
            Util.GetResourceObject(ref effect, info.prefabPath, m_Field);
            effect.gameObject.SetActive(false);

            m_EffectMap.Add(param.type, effect);
            m_CurrentEffect = effect;
        }
        m_CurrentEffect.transform.SetLocalPosition(param.offset);

		// The overload is chosen in this order: unit first, then cIId (cIId2 selects the PvP
		// overload with own and enemy ids), then a nonzero visibleValue, else the plain OnInit.
		// For example, cIId 5 with cIId2 0 calls OnInit(5, text).
		if (param.unit != null)
		{
			m_CurrentEffect.OnInit(param.unit);
        }
        else if (param.cIId != 0)
        {
            if(param.cIId2 != 0)
            {
                m_CurrentEffect.OnInit(param.cIId, param.cIId2, param.ownPvpStatus, param.enemyPvpStatus);
            }
            else
            {
                m_CurrentEffect.OnInit(param.cIId, param.text);
            }
        }
        else if (param.visibleValue != 0)
        {
            m_CurrentEffect.OnInit(param.visibleValue);
        }
        else
		{
			m_CurrentEffect.OnInit();
        }
		StartCoroutine(PollStart(param));
    }

	public WholeEffectObject Get(WholeEffectManager.Type type)
	{
		if (m_EffectMap.ContainsKey(type))
		{
			return m_EffectMap[type];
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// A left click ends the current effect early, but only while it plays and its EffectInfo
	/// allows skipping.
	/// </summary>
	public void HandleMouseButton()
	{
		if (m_CurrentEffect == null)
		{
			return;
		}

		if (!IsPlaying)
		{
			return;
		}

		if (!m_CurrentEffect.effectInfo.canSkip)
		{
			return;
		}

		if (Input.GetMouseButtonDown(0))
		{
			End();
		}
	}

	public void OnDestroy()
	{
		foreach (var t in m_EffectMap.Keys)
		{
			Util.DestroyResourceGameObject(m_EffectMap[t].gameObject);
		}
		m_EffectMap.Clear();
	}
	#endregion

	#region Method

    private IEnumerator PollStart(WholeEffectManager.Parameter param)
    {
        // If another request has become current during the delay, this one is not started.
        yield return new WaitForSeconds(m_CurrentEffect.effectInfo.delay);

	    if (m_CurrentEffect != null && m_CurrentParam == param)
	    {
            m_Camera.enabled = m_CurrentEffect.effectInfo.useUICamera;
            m_CurrentEffect.OnStart();
            StartCoroutine(PollEnd(param));
        }
    }

    private IEnumerator PollEnd(WholeEffectManager.Parameter param)
    {
        yield return new WaitForSeconds(m_CurrentEffect.effectInfo.playTime);

        // If a click already ended this effect, End's IsPlaying check makes this call do nothing.
        if (m_CurrentParam == param)
        {
            End();
        }
    }

    private void End()
    {
	    if (m_CurrentEffect != null && IsPlaying)
	    {
            if (!m_CurrentEffect.effectInfo.dontHideOnEnd)
            {
                m_Camera.enabled = false;
            }

            IsPlaying = false;
			if (IsStop())
            {
                Singleton<BattleController>.I.state = m_CurrentParam.completedState;
            }
            // The effect's OnEnd and the reset of m_CurrentEffect run only when oncomplete is set;
            // with dontHideOnEnd the effect stays current.
            if (m_CurrentParam.oncomplete != null)
            {
                m_CurrentEffect.OnEnd();
                if (!m_CurrentEffect.effectInfo.dontHideOnEnd)
                {
                    m_CurrentEffect = null;
                }
                m_CurrentParam.oncomplete();
            }
        }
    }
	#endregion
}
}
