/*
 * Drives a unit's model through animation states. CreateModel builds the model, finds its Root
 * transform, registers a state class for each State value, creates the attack effect and enters
 * Appear. While Attack is current, ChangeState queues Walk and Idle instead of switching, and
 * CallbackMotionEvent, driven by the animation, later drains that queue. StopMotion and
 * ResumeMotion freeze the Animator and restore its saved speed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class UnitModel : MonoBehaviour
{
	public enum State
	{
		Appear,
		Idle,
		Walk,
		Skill,
		Wish,
		Attack,
		Victory,
		Dead,
		Combine
	}
	
	public Tallafen.Battle.IAttackEffect AttackEffect;
	
	private IUnit m_Unit;
	
	private Transform m_Root;
	
	private GameObject m_Model;
	public GameObject Model { get { return m_Model; } }

	public Animator m_UnitAnimator { get; private set; }

	protected Tallafen.StateManager<State, UnitModel> m_StateManager = new Tallafen.StateManager<State, UnitModel>();
	/// <summary>
	/// Holds Walk and Idle requests made while Attack plays; duplicates accumulate until the queue
	/// is cleared.
	/// </summary>
	private List<State> m_StateStockList = new List<State>();

	public float Speed
	{
		get { return m_UnitAnimator.speed; }
		set { m_UnitAnimator.speed = value; }
	}
	
	/// <summary>
	/// Speed saved by StopMotion; starting at 1 means a ResumeMotion before any stop restores
	/// normal speed.
	/// </summary>
	float m_CheckedSpeed = 1.0f;
	
	public IUnit unit {
		get {
			return m_Unit;
		}
	}
	
	/// <summary>
	/// UnitThumbAnimator.EachThumbnailCollidersから呼び出し
	/// </summary>
	public void EachThumbnailColliders(UnitThumbAnimator.ColliderCallback callback, Vector3 pos, float size) {
		callback(pos, size, this);
	}
	
	public void Init()
	{
		if (m_Model == null) {
			// Without a model set, the first child is taken, so the transform needs at least one
			// child.
			m_Model = transform.GetChild(0).gameObject;
		}
		m_UnitAnimator = m_Model.GetComponent<Animator>();
		m_StateManager.AddState(State.Appear, typeof(Tallafen.Battle.UnitModel_State_Appear), this);
		m_StateManager.AddState(State.Idle, typeof(Tallafen.Battle.UnitModel_State_Idle), this);
		m_StateManager.AddState(State.Walk, typeof(Tallafen.Battle.UnitModel_State_Walk), this);
		m_StateManager.AddState(State.Attack, typeof(Tallafen.Battle.UnitModel_State_Attack), this);
		m_StateManager.AddState(State.Wish, typeof(Tallafen.Battle.UnitModel_State_Wish), this);
		m_StateManager.AddState(State.Skill, typeof(Tallafen.Battle.UnitModel_State_Skill), this);
		m_StateManager.AddState(State.Dead, typeof(Tallafen.Battle.UnitModel_State_Dead), this);
		m_StateManager.AddState(State.Victory, typeof(Tallafen.Battle.UnitModel_State_Victory), this);
		m_StateManager.AddState(State.Combine, typeof(Tallafen.Battle.UnitModel_State_Combine), this);
	}

	/// <summary>
	/// ユニットのゴーレムを作って子にし, 状態と攻撃エフェクトを用意する. 合体したユニットは合体のパーツで作る.
	/// </summary>
	public void CreateModel(Unit u)
	{
		m_Unit = u;
		var generator = Singleton<Tallafen.Battle.UnitModelGenerator>.I;
		GameObject model = null;
		if (generator != null)
		{
			model = u.combineUnitModelParameter != null
				? generator.Generate(u.combineUnitModelParameter)
				: generator.Generate(new Tallafen.Battle.UnitModelParameter { side = u.battleSide, level = u.level, baseType = u.type });
		}
		// Covers both a missing generator singleton and a combined generation that returned null.
		if (model == null)
		{
			model = new GameObject("Model");
			model.AddComponent<Animator>();
		}
		model.transform.parent = transform;
		model.transform.localPosition = Vector3.zero;
		m_Model = model;
		var root = model.transform.Find("Root");
		// Transform.Find with a plain name searches direct children only; without a Root child,
		// the model itself is used.
		m_Root = root != null ? root : model.transform;
		Init();
		AttackEffect = u.combineUnitModelParameter != null
			? Tallafen.Battle.AttackEffectFactory.Create(this, u.combineUnitModelParameter.type)
			: Tallafen.Battle.AttackEffectFactory.Create(this);
		if (AttackEffect != null)
		{
			AttackEffect.Init(u);
		}
		ChangeState(State.Appear);
	}
	
	public void ChangeState(State state)
	{
		// Only Walk and Idle are held back during Attack; any other state, e.g. Dead, switches at
		// once and leaves the queue as it is.
		if (CurrentState() != State.Attack) {
			m_StateManager.Change(state);
		} else {
			if (state == State.Walk || state == State.Idle) {
				m_StateStockList.Add(state);
			} else {
				m_StateManager.Change(state);
			}
		}
	}
	
	/// <summary>
	/// Switches even during Attack and leaves the queue untouched.
	/// </summary>
	public void ForceChangeState(State state)
	{
		m_StateManager.Change(state);
	}

	public void CancelStateQueue()
	{
		m_StateStockList.Clear();
	}
	
	public State CurrentState()
	{
		return m_StateManager.CurrentStateNo;
	}
	
	public Vector3 GetRootPos()
	{
		return m_Root.position;
	}

	public void StopMotion()
	{
		StartCoroutine(PlayStopMotion());
	}
	
	private IEnumerator PlayStopMotion()
	{
		// Waits while the Animator is already stopped so that zero is never saved as the speed to
		// restore; e.g. speed 1.5 is saved and then restored by ResumeMotion.
		while (m_UnitAnimator.speed == 0.0f) {
			yield return 0;
		}
		
		m_CheckedSpeed = m_UnitAnimator.speed;
		m_UnitAnimator.speed = 0.0f;
	}
	
	public void ResumeMotion()
	{
		m_UnitAnimator.speed = m_CheckedSpeed;
	}
	
	public void Set(int label, bool value)
	{
		m_UnitAnimator.SetBool(label, value);
	}
	
	public void SetTrigger(int label)
	{
		m_UnitAnimator.SetTrigger(label);
	}
	
	public void CallbackMotionEvent()
	{
		State state = CurrentState();
		if (state == State.Attack)
		{
			if (m_StateStockList.Count > 0)
			{
				// 移動優先
				if ((m_Unit.state & Unit.State.Walk) == Unit.State.Walk) {
					var walkList = from s in m_StateStockList where s == State.Walk select s;
					if (walkList.Count() > 0) {
						m_StateManager.Change(walkList.First());
						m_StateStockList.Clear();
						return;
					}
				}
				
				// 次にIdle
				var idleList = from s in m_StateStockList where s == State.Idle select s;
				if (idleList.Count() > 0)
					m_StateManager.Change(idleList.First());
				
				// The queue is emptied even when it held no Idle, so stale requests never replay.
				m_StateStockList.Clear();
			}
		}
	}
	public void SetOutLine(Color color)
	{
		m_Model.renderer.material.SetColor("_OutlineColor", color);
	}

	private IEnumerator SetTimeout(System.Action callback, float sec)
	{
		// Runs as a coroutine, waiting the given seconds before invoking the callback if one was
		// given.
		yield return new WaitForSeconds(sec);
		if (callback != null)
			callback();
	}
}
