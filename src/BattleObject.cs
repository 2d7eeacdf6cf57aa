/*
 * Base component for battle participants that holds a side, a 2D position, a collision radius and
 * optional spawn points, plus static helpers shared by all battle objects. Most behaviour methods
 * are virtual no-ops or fixed answers for subclasses to override. The static searches and
 * collision tests skip objects whose IsActive returns false.
 */
using UnityEngine;
using System.Collections.Generic;


public class BattleObject : MonoBehaviour {
	/// <summary>
	/// Search result holding the object and its squared distance, kept squared so callers compare
	/// without a square root.
	/// </summary>
	public class Nearest<Type> where Type : BattleObject {
		public Type		obj;
		public float	sqrDistance;
		public Nearest (Type obj, float sqrDistance) {
			this.obj = obj;
			this.sqrDistance = sqrDistance;
		}
	}
	public class Farthest<Type> where Type : BattleObject {
		public Type		obj;
		public float	sqrDistance;
		public Farthest (Type obj, float sqrDistance) {
			this.obj = obj;
			this.sqrDistance = sqrDistance;
		}
	}
	public enum ObjectType
	{
		Unit,
		Crystal,
	}
	[SerializeField] protected int m_id;
	public int	id { get { return m_id; } }

	[SerializeField] private		bool			m_debug;
	public			 bool			debug { get { return m_debug; } }

	private			BattleController		m_battleController;
	/// <summary>
	/// Found once by GameObject name and cached; the lookup repeats only while the cache is null.
	/// </summary>
	protected		BattleController		battleController {
		get {
			if (m_battleController == null) {
				m_battleController = GameObject.Find("BattleController").GetComponent<BattleController>();
			}
			return m_battleController;
		}
	}

	protected		ObjectType				m_objectType;
	public			ObjectType				objectType { get { return m_objectType; } }
	
	protected		float					m_collisionSize;
	public			float					collisionSize { get { return m_collisionSize; } }
	public			float					sqrCollisionSize { get { return Mathf.Pow(m_collisionSize, 2); } }

	protected		int						m_side;
	public			int						side { get { return m_side; } set { m_side = value; } }
	public			BattleSide				battleSide { get { return (BattleSide)side; } }

	public			bool					inField;

	public			float					sqrRecoveryRange;
	public			float					recoveryRange { get { return Mathf.Sqrt(sqrRecoveryRange); } }
	
	public			Vector2					pos, nextPos;

	[SerializeField]
	private			List<Vector3>			m_AppearPoints = new List<Vector3>();

	public virtual void BeforeTurn() {
	}

	public virtual void ExecuteTurn(ref HashSet<int> inActionUnitIds) {
	}

	public virtual bool IsActive() {
		return false;
	}

	public virtual bool IsAttackable(BattleObject targetObj, float sqrDistance = 0) {
		return false;
	}

	public virtual bool IsSortie() {
		return IsSortie((BattleSide)side);
	}
	public virtual bool IsSortie(BattleSide battleSide) {
		return (int)side == (int)battleSide;
	}

	/// <summary>
	/// Side 1 maps to 2, and every other value, including 0, maps to 1.
	/// </summary>
	public static int OtherSide(int side) {
		return side == 1 ? 2 : 1;
	}

	/// <summary>
	/// Each single side or combined pair on one team maps to the other team's combined pair;
	/// unlisted values such as Neutral give Neutral.
	/// </summary>
	public static BattleSide OtherSide(BattleSide side) {
		switch (side) {
			case BattleSide.Own:
			case BattleSide.Partner:
			case BattleSide.Own_And_Partner:
				return BattleSide.Enemy_And_Opponent;
			case BattleSide.Enemy:
			case BattleSide.Opponent:
			case BattleSide.Enemy_And_Opponent:
				return BattleSide.Own_And_Partner;
			default:
				return BattleSide.Neutral;
		}
	}

	public static BattleSide SameSide(BattleSide side) {
		switch (side) {
			case BattleSide.Own:
			case BattleSide.Partner:
			case BattleSide.Own_And_Partner:
				return BattleSide.Own_And_Partner;
			case BattleSide.Enemy:
			case BattleSide.Opponent:
			case BattleSide.Enemy_And_Opponent:
				return BattleSide.Enemy_And_Opponent;
			default:
				return BattleSide.Neutral;
		}
	}

	/// <summary>
	/// The base result is true only when the object is off the field; the damage arguments are
	/// ignored here.
	/// </summary>
	public virtual bool Damage(float damage, int currentHp = -1, BattleSide attackSide = default(BattleSide)) {
		return !inField;
	}

	#region Find

	/// <summary>
	/// Linear scan skipping objects outside targetSide per BattleSideHelper.Contains and inactive
	/// ones. Only strictly farther candidates are skipped, so among equally near objects the last
	/// in the list wins; no match returns null.
	/// </summary>
	public static Nearest<Type> FindNearestBySideNum<Type>(Vector2 pos, BattleSide targetSide, List<Type> targetObjects) where Type : BattleObject {
		Type	near = null;
		float	nearSqrDistance = float.MaxValue;
		foreach (var obj in targetObjects) {
			//サイド違い
			if (!BattleSideHelper.Contains(obj.battleSide, targetSide)) {
				continue;
			}
			if (!obj.IsActive()) {
				continue;
			}
			var d = (pos - obj.pos).sqrMagnitude;
			//近くない場合
			if (d > nearSqrDistance) {
				continue;
			}
			//近い
			near = obj;
			nearSqrDistance = d;
		}
		return near == null ? null : new Nearest<Type>(near, nearSqrDistance);
	}

	/// <summary>
	/// Here the side must equal targetSide exactly.
	/// </summary>
	public static Nearest<Type> FindNearestBySideNum<Type>(Vector2 pos, int targetSide, List<Type> targetObjects) where Type : BattleObject {
		Type	near = null;
		float	nearSqrDistance = float.MaxValue;
		foreach (var obj in targetObjects) {
			//サイド違い
			if (obj.side != (int)targetSide) {
				continue;
			}
			if (!obj.IsActive()) {
				continue;
			}
			var d = (pos - obj.pos).sqrMagnitude;
			//近くない場合
			if (d > nearSqrDistance) {
				continue;
			}
			//近い
			near = obj;
			nearSqrDistance = d;
		}
		return near == null ? null : new Nearest<Type>(near, nearSqrDistance);
	}

	public static Nearest<Type> FindNearest<Type>(Vector2 pos, List<Type> targetObjects) where Type : BattleObject {
		Type	near = null;
		float	nearSqrDistance = float.MaxValue;
		foreach (var obj in targetObjects) {
			if (!obj.IsActive()) {
				continue;
			}
			var d = (pos - obj.pos).sqrMagnitude;
			//近くない場合
			if (d > nearSqrDistance) {
				continue;
			}
			//近い
			near = obj;
			nearSqrDistance = d;
		}
		return near == null ? null : new Nearest<Type>(near, nearSqrDistance);
	}

	public static Farthest<Type> FindFarthest<Type>(Vector2 pos, List<Type> targetObjects) where Type : BattleObject {
	
		Type	far = null;
		// Starting at float.MinValue lets the first active object qualify; ties go to the later
		// object.
		float	farSqrDistance = float.MinValue;

		foreach (var obj in targetObjects) {
			if (!obj.IsActive()) {
				continue;
			}
			var d = (pos - obj.pos).sqrMagnitude;
			//遠くない場合
			if (d < farSqrDistance) {
				continue;
			}
			//遠い
			far = obj;
			farSqrDistance = d;
		}
		return far == null ? null : new Farthest<Type>(far, farSqrDistance);
	}

	#endregion

	#region Collision
	public virtual bool IsCollision(Vector2 pos) {
		if (!IsActive()) {
			return false;
		}
		// Strictly inside: a point exactly collisionSize away does not collide.
		return (pos - this.pos).sqrMagnitude < Mathf.Pow(collisionSize, 2);
	}

	public virtual bool IsCollision(Vector2 pos, float radius) {
		if (!IsActive()) {
			return false;
		}
		// Summed radii, e.g. collisionSize 1 and radius 0.5 collide below a squared distance of
		// 2.25.
		return (pos - this.pos).sqrMagnitude < Mathf.Pow(collisionSize + radius, 2);
	}
	#endregion

	#region Sortie
	public virtual Vector2 GetAppearPos() {
		if (m_AppearPoints.Count == 0) {
			// With no points, Vector3.one converts to Vector2 (1, 1).
			return Vector3.one;
		}
		int r = Random.Range (0, m_AppearPoints.Count);
		var point = this.transform.TransformPoint(m_AppearPoints[r]);
		// Points are local to this transform; world X and Z become the 2D position.
		return new Vector2(point.x, point.z);
	}
	#endregion Sortie

	#region UI

	public virtual void SetSelecting(bool selecting) {

	}
	#endregion UI

	public virtual float CalcDamage(Unit attackUnit) {
		// Attack is cast to int, then integer-divided by 100, e.g. 250 gives 2; results of 0 or
		// less become 1, so attack 99 deals 1.
		float d = (int)attackUnit.attack / 100;
		if (d <= 0) {
			d = 1;
		}
		return d;
	}
}
