/*
 * Holds one battle skill read from JSON and applies it during a fight. The constructor copies the
 * parsed values, then works out from the type, range and parameters the target count, whether the
 * effect is destroyed when it finishes, and the straight-line distance base and growth. In play,
 * GetTargets filters a unit list by the range shape around the caster's position and facing, using
 * sizes from BattleSkillCalc, and FindTargets picks an aim direction for circle ranges.
 * ExecuteBeforLoop runs once per use, Execute runs for each target to deal damage, heal or attach
 * timed status items, and ExecuteAfterLoop returns false.
 */
using Tallafen.Battle;
using Tallafen.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

[Serializable]
public partial class BattleSkill
{
    #region 読み込み時に計算するもの
    
    /// <summary>
    /// Default straight-line length and per-level growth; the constructor replaces either one with
    /// parameters[1] or parameters[2] when that value is positive and the range is a straight line.
    /// </summary>
    const float STRAIGHT_DISTANCE_BASE = 6;
    const float STRAIGHT_DISTANCE_COEF = 1.2f;
    
    #endregion

    #region ユーザ設定
    
    [SerializeField] private int m_id;
    [SerializeField] private int m_effectLevel;
    [SerializeField] private int m_level;
    [SerializeField] private string m_skillName;
    [SerializeField] private Type m_type;
    [SerializeField] private Cost m_cost;
    [SerializeField] private Range m_range;
    [SerializeField] private int m_duration;
    [SerializeField] private int m_effectId;
    /// <summary>
    /// Effect values: ParseJson always fills three (v1, v2, v3). Execute reads index 0 as the
    /// amount, multiplier rate, odds or, for Stop, the duration; indexes 1 and 2 feed the
    /// straight-distance overrides.
    /// </summary>
    [SerializeField] private float[] m_parameters;
    [SerializeField] private string m_description;
    [SerializeField] private int m_number;

	/// <summary>
	/// Set by the constructor to 0 for Heal_Per_Second, Barrier_Damage and Move_Damage and to 1
	/// otherwise; BattleSkillCalc shrinks ranges when this is 0 at effectLevel 3.
	/// </summary>
	[SerializeField] private int m_requiredTargetNum;
	/// <summary>
	/// False only for Heal_Per_Second, Barrier_Damage and Damage_Heal, the types whose effect stays
	/// up after it plays.
	/// </summary>
	[SerializeField] private bool m_isDestroyEffectPlayEnd;


	#endregion

	#region プロパティ

	public int id { get { return m_id; } }
	public int effectLevel { get { return m_effectLevel; } }
	public int level { get { return m_level; } }
	public string skillName { get { return m_skillName; } }
	public Type type { get { return m_type; } }
	public Cost cost { get { return m_cost; } }
	public Range range { get { return m_range; } }
	public int duration { get { return m_duration; } }
	public int effectId { get { return m_effectId; } }
	public float[] parameters { get { return m_parameters; } }
	public string description { get { return m_description; } }
	public int number { get { return m_number; } }
	public int requiredTargetNum { get { return m_requiredTargetNum; } }
	public bool IsDestroyEffectPlayEnd { get{ return m_isDestroyEffectPlayEnd; } }

	GameObject m_particle;
	public GameObject particle { get { return m_particle; } set { m_particle = value; } }

	public Vector3 circlePosition;
	public Vector3 circleScale;
	public Vector3 barrierPosition;
	public Vector3 barrierScale;

    /// <summary>
    /// StraightDistance scales these as base × coef^(effectLevel − 1), so the defaults give 6 at
    /// level 1 and 8.64 at level 3.
    /// </summary>
    public float straightDistanceBase { get { return m_straightDistanceBase; } }
    public float straightDistanceCoef { get { return m_straightDistanceCoef; } }
    private float m_straightDistanceBase = STRAIGHT_DISTANCE_BASE;
    private float m_straightDistanceCoef = STRAIGHT_DISTANCE_COEF;

    #endregion

    #region static 

    /// <summary>
    /// Reads each key into a local, builds the Range from its comma string, and packs v1, v2, v3
    /// into the parameter array in that order; cost is not read here.
    /// </summary>
    public static BattleSkill ParseJson(JSONInStream inStream)
	{
		int id;         inStream.Content("id", out id);
		int elv;        inStream.Content("elv", out elv);
		int lv;         inStream.Content("lv", out lv);
		string name;    inStream.Content("nm", out name);
        string desc;    inStream.Content("desc", out desc);
		int effectType; inStream.Content("effectType", out effectType);
		string range;   inStream.Content("range", out range);
		int duration;   inStream.Content("duration", out duration);
		int effectId;   inStream.Content("effectId", out effectId);
		int number;     inStream.Content("number", out number);
		float v1;       inStream.Content("v1", out v1);
		float v2;       inStream.Content("v2", out v2);
		float v3;       inStream.Content("v3", out v3);
		var type = IntToSkillType(effectType);
		var param = new float[] {v1, v2, v3};
		return new BattleSkill(id, elv, lv, name, desc, new Range(range), duration, effectId, number, param, type);
	}

    /// <summary>
    /// Returns the enum's number, so Heal gives 2 and Heal_Health gives 22.
    /// </summary>
    public static int SkillTypeToInt(Type type)
    {
        return (int)type;
    }

    #endregion

    /// <summary>
    /// Shared by all instances and filled on the first construction; every Type maps to 1. Looking
    /// up a type that has no entry makes the Dictionary indexer throw KeyNotFoundException.
    /// </summary>
    private static Dictionary<Type, int> m_requiredParameterCounts = null;

	/// <summary>
	/// The straight-line override reads parameters[1] and parameters[2] before the count check, so
	/// skills with a straight range need at least three values or the array access throws first.
	/// </summary>
	public BattleSkill(int id, int effectLevel, int level, string name, string description,
                       Range range, int duration, int effectId, int number, float[] parameters, Type type, bool isDebug=false)
	{
		m_id = id;
		m_effectLevel = effectLevel;
		m_level = level;
		m_skillName = name;
        m_description = description;
		m_range = range;
		m_duration = duration;
		m_effectId = effectId;
		m_number = number;
		m_parameters = parameters;
		m_type = type;

		if (m_requiredParameterCounts == null)
		{
			m_requiredParameterCounts = new Dictionary<Type, int>();
			m_requiredParameterCounts[Type.Damage] = 1;
			m_requiredParameterCounts[Type.Heal] = 1;
			m_requiredParameterCounts[Type.Heal_Per_Second] = 1;
			m_requiredParameterCounts[Type.Enhance_Atk] = 1;
			m_requiredParameterCounts[Type.Enhance_Def] = 1;
			m_requiredParameterCounts[Type.Enhance_Speed] = 1;
			m_requiredParameterCounts[Type.Weaken_Atk] = 1;
			m_requiredParameterCounts[Type.Weaken_Def] = 1;
			m_requiredParameterCounts[Type.Weaken_Speed] = 1;
			m_requiredParameterCounts[Type.Poison] = 1;
			m_requiredParameterCounts[Type.Stop] = 1;
			m_requiredParameterCounts[Type.Jibaku_Damage] = 1;
			m_requiredParameterCounts[Type.Damage_Heal] = 1;
			m_requiredParameterCounts[Type.Extend_Base] = 1;
			m_requiredParameterCounts[Type.Shorten_Base] = 1;
			m_requiredParameterCounts[Type.Shorten_Combine] = 1;
			m_requiredParameterCounts[Type.Move_Damage] = 1;
			m_requiredParameterCounts[Type.Jibaku_Heal] = 1;
			m_requiredParameterCounts[Type.Death] = 1;
			m_requiredParameterCounts[Type.Strike_Damage] = 1;
			m_requiredParameterCounts[Type.Barrier_Damage] = 1;
            m_requiredParameterCounts[Type.Heal_Health] = 1;
		}

		m_requiredTargetNum = 1;
		if (m_type == BattleSkill.Type.Heal_Per_Second || m_type == BattleSkill.Type.Barrier_Damage || m_type == BattleSkill.Type.Move_Damage)
		{
			m_requiredTargetNum = 0;
		}

		m_isDestroyEffectPlayEnd = true;
		if (m_type == BattleSkill.Type.Heal_Per_Second || m_type == BattleSkill.Type.Barrier_Damage || m_type == BattleSkill.Type.Damage_Heal)
		{
			m_isDestroyEffectPlayEnd = false;
		}

        // Only positive values override. Parameters {30, 8, 0} on a Straight_Line give a base of 8
        // and keep the coefficient at 1.2.
        if (range.figure == RangeFigure.Straight_Line
            || range.figure == RangeFigure.Straight_Long_Line)
        {
            if (parameters[1] > 0)
            {
                m_straightDistanceBase = parameters[1];
            }
            if (parameters[2] > 0)
            {
                m_straightDistanceCoef = parameters[2];
            }
        }

        // Because every required count is 1, only an empty parameter array fails here; isDebug
        // skips the check.
        if (!isDebug && parameters.Length < m_requiredParameterCounts[type])
        {
            throw new Exception("Invaid Skill Parameters:" + name + " " + type + " params" + m_parameters);
        }
    }

	[Serializable]
	public class Range
	{
		public RangeFigure figure;
		public float[] parameters;

		/// <summary>
		/// Format is "figure,p0,p1,...": the first field is the RangeFigure number, and the rest
		/// become parameters, which may be empty. Parameters are parsed with the invariant culture,
		/// so the decimal separator is a dot.
		/// </summary>
		public Range(string str)
		{
			// "101,2.5,1" becomes Circle with parameters {2.5, 1}; "2" becomes Self with an empty
			// array. A non-numeric field makes int.Parse or float.Parse throw.
			string[] parts = str.Split(',');
			this.figure = (RangeFigure)(int.Parse(parts[0]));

			this.parameters = new float[parts.Length - 1];
			for (int i = 1; i < parts.Length; i++)
			{
				this.parameters[i - 1] = float.Parse(parts[i], CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Writes the figure number, then the parameters joined by commas, and leaves out the
		/// trailing comma when there are none.
		/// </summary>
		public override string ToString()
		{
			if (this.parameters.Length > 0)
			{
				return string.Format("{0},{1}", (int)this.figure, string.Join(",", parameters.Select(x => x.ToString()).ToArray()));
			}
			else
			{
				return string.Format("{0}", (int)this.figure);
			}
		}
	}

	public class Cost
	{
		public CostTarget target;
		public int value;
		public int duration;

		/// <summary>
		/// The string order is target, duration, value, which differs from the field order;
		/// "601,0,3" gives USE_GOLEM, duration 0, value 3.
		/// </summary>
		public Cost(string str)
		{
			string[] parts = str.Split(',');
			this.target = (CostTarget)(int.Parse(parts[0]));
			this.duration = int.Parse(parts[1]);
			this.value = int.Parse(parts[2]);
		}

		public override string ToString()
		{
			return string.Format("{0},{1},{2}", (int)this.target, this.duration, this.value);
		}
	}

	/// <summary>
	/// Each value must have an entry in the required-count table or the constructor's lookup
	/// throws; all 22 are listed there.
	/// </summary>
	public enum Type
	{
		Damage				= 1,
		Heal				= 2,
		Heal_Per_Second		= 3,
		Enhance_Atk			= 4,
		Enhance_Def			= 5,
		Enhance_Speed		= 6,
		Weaken_Atk			= 7,
		Weaken_Def			= 8,
		Weaken_Speed		= 9,
		Poison				= 10,
		Stop				= 11,
		Jibaku_Damage		= 12,
		Damage_Heal			= 13,
		Extend_Base			= 14,
		Shorten_Base		= 15,
		Shorten_Combine		= 16,
		Move_Damage			= 17,
		Jibaku_Heal			= 18,
		Death				= 19,
		Strike_Damage		= 20,
		Barrier_Damage		= 21,
		Heal_Health			= 22,
	}

	public enum Group
	{
		Normal = 1,
		Combine = 2,
	}

	/// <summary>
	/// Numbers match the first field of a Range string; GetTargets handles every figure, while
	/// FindTargets produces a result only for Circle.
	/// </summary>
	public enum RangeFigure
	{
		All             = 1,
		Self            = 2,
		Circle          = 101,
		Circle_Close    = 201,
		Circle_Far_Forward = 301,
		Fan_Close       = 401,
        Straight_Line   = 501,
        Straight_Long_Line = 601
	}

	public enum CostTarget
	{
		HP_DOWN      = 101,
		RODHP_DOWN   = 201,
		ATK_DOWN     = 301,
		DEF_DOWN     = 401,
		SPD_DOWN     = 501,
		USE_GOLEM    = 601
	}

	/// <summary>
	/// Overwrites id, effectId, type and the first three parameters in place, so the existing array
	/// needs at least three elements. It then recomputes the two derived flags; with Damage_Heal
	/// the target count ends at 1 and the effect is not destroyed at play end.
	/// </summary>
	public void DebugInit()
	{
		m_id = 1201;
		m_effectId = m_id;

		m_type = BattleSkill.Type.Damage_Heal;

		m_parameters[0] = 50;
		m_parameters[1] = 0.5f;
		m_parameters[2] = 0;

		m_requiredTargetNum = 1;
		if (m_type == BattleSkill.Type.Heal_Per_Second || m_type == BattleSkill.Type.Barrier_Damage)
		{
			m_requiredTargetNum = 0;
		}
		m_isDestroyEffectPlayEnd = true;
		if (m_type == BattleSkill.Type.Heal_Per_Second || m_type == BattleSkill.Type.Barrier_Damage || m_type == BattleSkill.Type.Damage_Heal)
		{
			m_isDestroyEffectPlayEnd = false;
		}
	}

	protected BattleSide GetTargetSide(Unit unit)
	{
		return GetTargetSide(type, unit);
	}

	/// <summary>
	/// Support types (heals, enhances, base shortening, Jibaku_Heal, Heal_Health) aim at the
	/// caster's own side; every other type, Damage included, aims at the other side.
	/// </summary>
	public static BattleSide GetTargetSide(BattleSkill.Type type, Unit unit)
	{
		switch (type)
		{
			case BattleSkill.Type.Heal:
			case BattleSkill.Type.Heal_Per_Second:
			case BattleSkill.Type.Enhance_Atk:
			case BattleSkill.Type.Enhance_Def:
			case BattleSkill.Type.Enhance_Speed:
			case BattleSkill.Type.Shorten_Base:
			case BattleSkill.Type.Shorten_Combine:
			case BattleSkill.Type.Jibaku_Heal:
			case BattleSkill.Type.Heal_Health:
				return BattleObject.SameSide(unit.battleSide);

			default:
				return BattleObject.OtherSide(unit.battleSide);
		}
	}

	/// <summary>
	/// Candidates come from units as given, with no side or field check in this method. Sizes come
	/// from BattleSkillCalc: at effectLevel 1 Across is 5 and Radius is 2.5, so rangeSquare is
	/// 6.25. An unknown figure returns an empty list.
	/// </summary>
	public List<Unit> GetTargets(Unit unit, List<Unit> units)
	{
		var targetSide = GetTargetSide(unit);
		var rangeAcross = BattleSkillCalc.Across(unit);
		var rangeRadius = BattleSkillCalc.Radius(unit);
		var rangeSquare = rangeRadius * rangeRadius;
		var targets = new List<Unit>();

		switch (range.figure)
		{
			// Ignores the unit list and returns just the caster.
			case RangeFigure.Self:		//自分
				targets.Add(unit);
				break;

			case RangeFigure.Circle:
			{
				var pos = unit.pos;
				foreach (var t in units)
				{
					// Squared distances avoid a square root; a unit exactly on the edge is kept.
					if ((t.pos - pos).sqrMagnitude > rangeSquare) {
						continue;
					}
					targets.Add(t);
				}
			} break;

			case RangeFigure.Circle_Close:
			{
				// Centre one radius ahead, so the circle's back edge touches the caster.
				var pos = unit.pos + unit.direction * rangeRadius;
				foreach (var t in units)
				{
					if ((t.pos - pos).sqrMagnitude > rangeSquare)
					{
						continue;
					}
					targets.Add(t);
				}
			} break;

			case RangeFigure.Circle_Far_Forward: //自分の前方
				{
					// Centre one Across (two radii) ahead: at level 1 the circle covers 2.5 to 7.5
					// ahead along the facing.
					var pos = unit.pos + unit.direction * rangeAcross;
					foreach (var t in units)
					{
						if ((t.pos - pos).sqrMagnitude > rangeSquare) {
							continue;
						}
						targets.Add(t);
					}
				} break;

			case RangeFigure.Fan_Close:
				{
					var pos = unit.pos;
					foreach (var t in units)
					{
						//ユニットの向きの角度
						float atan2_dir = Mathf.Atan2(unit.direction.y, unit.direction.x);     
						// Angles are in degrees, with atan2 negated, in the range −180 to 180;
						// both angles use the same convention, so comparing them is consistent.
						float dirAngle = -atan2_dir * 180 / Mathf.PI;

						//自身から見てこのユニットがどっち方向にあるか
						float atan2_to = Mathf.Atan2(t.pos.y - unit.pos.y, t.pos.x - unit.pos.x);
						float toAngle = -atan2_to * 180 / Mathf.PI;
						// The fan's reach is Across, not Radius.
						if ((t.pos - pos).sqrMagnitude > rangeAcross * rangeAcross)
						{
							continue;
						}

						//ユニットの向き30度の範囲にあるか
						bool isOk = false;
						// When the ±30° window crosses −180 it is split in two: a facing of −170
						// accepts −180..−140 and 160..180.
						if ((dirAngle - 30) <= -180)
						{
							if (-180 <= toAngle && toAngle <= dirAngle + 30)
							{
								isOk = true;
							}
							if (180 - (Math.Abs(dirAngle) + 30 - 180) <= toAngle && toAngle <= 180)
							{
								isOk = true;
							}

							if (!isOk)
							{
								continue;
							}
						}
						else if ((dirAngle + 30) >= 180)
						{
							if (-180 <= toAngle && toAngle <= -180 + (Math.Abs(dirAngle) + 30 - 180))
							{
								isOk = true;
							}
							if (dirAngle - 30 <= toAngle && toAngle <= 180)
							{
								isOk = true;
							}
							if (!isOk)
							{
								continue;
							}
						}
						else
						{
							if (!(dirAngle - 30 <= toAngle && toAngle <= dirAngle + 30))
							{
								continue;
							}
						}
						
						targets.Add(t);
					}
				}
				break;
			// Sole is the cross product of the offset with the facing, so with a unit-length
			// direction it is the sideways distance. Sole2 works out to their dot product, the
			// distance ahead. With facing (1,0), a unit at (3, 0.5) gives sole −0.5 and sole2 3,
			// which passes at level 1 (width 1, length 6). Units behind the caster have negative
			// sole2 and are dropped.
			case RangeFigure.Straight_Line:
				float wide = BattleSkillCalc.Wide(unit);
				// Uses the base length directly, without level growth.
				float straightDistance = straightDistanceBase;
				foreach (var t in units)   //ターゲットにしたいユニットたちを、しぼる
				{
					//自身から見てこのユニットがどっち方向にあるか
					var toTargetVec = t.pos - unit.pos;

					//まっすぐの直線の範囲のうち横の幅の中にいるか
					var sole = toTargetVec.x * unit.direction.y - toTargetVec.y * unit.direction.x;
					if (sole < -wide || wide < sole)
					{
						continue;
					}

					//自分の後ろと直線の伸びる先X mの中にいるか
					var dir90 = new Vector2(-unit.direction.y, unit.direction.x);
					var sole2 = toTargetVec.x * dir90.y - toTargetVec.y * dir90.x;
					if (sole2 < 0 || straightDistance < sole2)
					{
						continue;
					}

					targets.Add(t);
				}
				break;

			case RangeFigure.Straight_Long_Line:
				// Fixed half-width of 1, while the length grows with effectLevel through
				// StraightDistance.
				float wide2 = 1;         //-1~1
				float straightDistance2 = BattleSkillCalc.StraightDistance(unit);
				foreach (var t in units)   //ターゲットにしたいユニットたちを、しぼる
				{
					//自身から見てこのユニットがどっち方向にあるか
					var toTargetVec = t.pos - unit.pos;

					//まっすぐの直線の範囲のうち横に幅１の中にいるか
					var sole = toTargetVec.x * unit.direction.y - toTargetVec.y * unit.direction.x;
					if (sole < -wide2 || wide2 < sole)
					{
						continue;
					}

					//自分の後ろと直線の伸びる先X mの中にいるか
					var dir90 = new Vector2(-unit.direction.y, unit.direction.x);
					var sole2 = toTargetVec.x * dir90.y - toTargetVec.y * dir90.x;
					if (sole2 < 0 || straightDistance2 < sole2)
					{
						continue;
					}

					targets.Add(t);
				}
				break;
			case RangeFigure.All:
				foreach (var t in units)
				{
					targets.Add(t);
				}
				break;

			default:
				break;
		}
		return targets;
	}

	/// <summary>
	/// Carries the direction FindTargets chose toward a target.
	/// </summary>
	public class FindResult
	{
		public Vector2 direction;

		public FindResult(Vector2 dir)
		{
			direction = dir;
		}
	}

	/// <summary>
	/// Returns null for every figure except Circle, and for Circle when no unit qualifies.
	/// </summary>
	public FindResult FindTargets(Unit unit, List<Unit> units)
	{
		var targetSide = GetTargetSide(unit);

		switch (range.figure)
		{
			case RangeFigure.All:
				break;
			case RangeFigure.Circle:
				float rangeMinSqrt;
				// The ring spans parameters[0] ± parameters[1], with the inner bound clamped at 0.
				// Parameters {4, 1} accept distances 3 to 5, compared as squares 9 to 25. Circle
				// ranges need at least two parameters.
				if (range.parameters[0] > range.parameters[1])
				{
					rangeMinSqrt = Mathf.Pow(range.parameters[0] - range.parameters[1], 2); ;
				}
				else
				{
					rangeMinSqrt = 0;
				}
				float rangeMaxSqrt = Mathf.Pow(range.parameters[0] + range.parameters[1], 2);
				foreach (var t in units)
				{
					// Skips units IsOtherSideWith reports against the target side, and units not
					// in the field.
					if (BattleSideHelper.IsOtherSideWith(t.battleSide, targetSide) || !t.inField)
					{
						continue;
					}
					float sqrMag;
					sqrMag = (unit.pos - t.pos).sqrMagnitude;
					if (sqrMag < rangeMinSqrt || rangeMaxSqrt < sqrMag)
					{
						continue;
					}
					switch (type)
					{
						case BattleSkill.Type.Heal:
							// Heal only aims at units at or below half of max HP.
							if (t.hp > t.maxHp / 2)
							{
								continue;
							}
							break;

					}
					var dir = t.pos - unit.pos;
					// The first qualifying unit in list order wins; the result is the unit-length
					// direction from the caster to it.
					return new FindResult(dir.normalized);
				}
				break;
			default:
				break;
		}
		return null;
	}

	/// <summary>
	/// 実行前（最初の１回だけ）
	/// </summary>
	public bool ExecuteBeforLoop(Unit unit, IDictionary<string, object> skillContext)
	{
		switch (this.type)
		{
			case Type.Heal_Per_Second:
				{
					// Heal_Per_Second and Barrier_Damage register an effective circle with the
					// controller instead of acting per target; Execute does nothing for
					// Heal_Per_Second.
					Singleton<BattleController>.I.AddEffectiveCircle(this, "Healing", unit, GetTargetSide(unit));
				}
				break;
			case Type.Jibaku_Heal:
			case Type.Jibaku_Damage:
			{
				// Self-destruct types damage the caster by its full max HP and return Damage's
				// result; Execute still damages or heals each target afterwards.
				return unit.Damage(unit.maxHp, -1, BattleSide.Neutral);
			}
			case Type.Move_Damage:
				float distance = BattleSkillCalc.StraightDistance(unit);
				// Moves the caster's next position ahead by the level-scaled straight distance;
				// the SkillInvocation flag is only set on an active unit.
				unit.nextPos = unit.pos + unit.direction * distance;
				if (unit.IsActive())
				{
					unit.state |= Unit.State.SkillInvocation;
				}
				break;
			case Type.Barrier_Damage:
				{
					Singleton<BattleController>.I.AddEffectiveCircle(this, "Damage", unit, GetTargetSide(unit));
				}
				break;
		}
		return false;
	}

	/// <summary>
	/// 実行後（最後の１回だけ）
	/// </summary>
	public bool ExecuteAfterLoop(Unit unit, IDictionary<string, object> skillContext)
	{
		return false;
	}

	/// <summary>
	/// ターゲットごとに実行
	/// </summary>
	public bool Execute(Unit unit, Unit targetUnit, IDictionary<string, object> skillContext)
	{
		// A skill state is created for every type, before the switch, even when the case does not
		// use it.
		var skillState = targetUnit.CreateSkillState(this.type);

		switch (this.type)
		{
			case Type.Damage:
				// Floors the amount, so 12.9 deals 12. The returned value is Damage's result;
				// cases that break return false.
				int damage = Mathf.FloorToInt(this.m_parameters[0]);
				return targetUnit.Damage(damage, -1, BattleSide.Neutral);
			case Type.Heal:
				int recovery = Mathf.FloorToInt(this.m_parameters[0]);
				targetUnit.Recovery(recovery);
				break;
			case Type.Heal_Per_Second:
				break;
			case Type.Enhance_Atk:
				// The multiplier is 1 + rate, so 0.3 gives 1.3 for the skill's duration. The
				// afterAction removes the same item when the state ends; Defense and Speed follow
				// the same pattern.
				float addParam = 1 + m_parameters[0];
				var atkItem = new Tallafen.Battle.UnitStatus.Item(Tallafen.Battle.UnitStatus.ActionType.SKILL,
					Tallafen.Battle.UnitStatus.StatusType.Attack,
					Tallafen.Battle.UnitStatus.EffectType.UP,
					addParam,
					this.m_id,
					Tallafen.Battle.CombineSkill.CombineSkillType.Other,
					Tallafen.Battle.CombineSkill.EffectType.NONE);
				skillState.duration = duration;
				skillState.item = atkItem;
				skillState.afterAction = () => {
					targetUnit.RemoveStatus(skillState.item);
				};
				targetUnit.SetStatus(atkItem);
				break;
			case Type.Enhance_Def:
				float addParam2 = 1 + m_parameters[0];
				var defItem = new Tallafen.Battle.UnitStatus.Item(Tallafen.Battle.UnitStatus.ActionType.SKILL,
					Tallafen.Battle.UnitStatus.StatusType.Defense,
					Tallafen.Battle.UnitStatus.EffectType.UP,
					addParam2,
					this.m_id,
					Tallafen.Battle.CombineSkill.CombineSkillType.Other,
					Tallafen.Battle.CombineSkill.EffectType.NONE);
				skillState.duration = duration;
				skillState.item = defItem;
				skillState.afterAction = () => {
					targetUnit.RemoveStatus(skillState.item);
				};
				targetUnit.SetStatus(defItem);
				break;
			case Type.Enhance_Speed:
				float addParam3 = 1 + m_parameters[0];
				var spdItem = new Tallafen.Battle.UnitStatus.Item(Tallafen.Battle.UnitStatus.ActionType.SKILL,
					Tallafen.Battle.UnitStatus.StatusType.Speed,
					Tallafen.Battle.UnitStatus.EffectType.UP,
					addParam3,
					this.m_id,
					Tallafen.Battle.CombineSkill.CombineSkillType.Other,
					Tallafen.Battle.CombineSkill.EffectType.NONE);
				skillState.duration = duration;
				skillState.item = spdItem;
				skillState.afterAction = () => {
					targetUnit.RemoveStatus(skillState.item);
				};
				targetUnit.SetStatus(spdItem);
				break;
			case Type.Weaken_Atk:
				// The multiplier is 1 − rate, so 0.2 gives 0.8 attack; Defense and Speed weakening
				// repeat this pattern.
				float weakenParam = 1 - m_parameters[0];
				var weakenAtkItem = new Tallafen.Battle.UnitStatus.Item(Tallafen.Battle.UnitStatus.ActionType.SKILL,
					Tallafen.Battle.UnitStatus.StatusType.Attack,
					Tallafen.Battle.UnitStatus.EffectType.DOWN,
					weakenParam,
					this.m_id,
					Tallafen.Battle.CombineSkill.CombineSkillType.Other,
					Tallafen.Battle.CombineSkill.EffectType.NONE);
				skillState.duration = duration;
				skillState.item = weakenAtkItem;
				skillState.afterAction = () => {
					targetUnit.RemoveStatus(skillState.item);
				};
				targetUnit.SetStatus(weakenAtkItem);
				break;
			case Type.Weaken_Def:
				float weakenParam2 = 1 - m_parameters[0];
				var weakenDefItem = new Tallafen.Battle.UnitStatus.Item(Tallafen.Battle.UnitStatus.ActionType.SKILL,
					Tallafen.Battle.UnitStatus.StatusType.Defense,
					Tallafen.Battle.UnitStatus.EffectType.DOWN,
					weakenParam2,
					this.m_id,
					Tallafen.Battle.CombineSkill.CombineSkillType.Other,
					Tallafen.Battle.CombineSkill.EffectType.NONE);
				skillState.duration = duration;
				skillState.item = weakenDefItem;
				skillState.afterAction = () => {
					targetUnit.RemoveStatus(skillState.item);
				};
				targetUnit.SetStatus(weakenDefItem);
				break;
			case Type.Weaken_Speed:
				float weakenParam3 = 1 - m_parameters[0];
				var weakenSpdItem = new Tallafen.Battle.UnitStatus.Item(Tallafen.Battle.UnitStatus.ActionType.SKILL,
					Tallafen.Battle.UnitStatus.StatusType.Speed,
					Tallafen.Battle.UnitStatus.EffectType.DOWN,
					weakenParam3,
					this.m_id,
					Tallafen.Battle.CombineSkill.CombineSkillType.Other,
					Tallafen.Battle.CombineSkill.EffectType.NONE);
				skillState.duration = duration;
				skillState.item = weakenSpdItem;
				skillState.afterAction = () => {
					targetUnit.RemoveStatus(skillState.item);
				};
				targetUnit.SetStatus(weakenSpdItem);
				break;
			case Type.Poison:
				int poisonDamage = Mathf.FloorToInt(m_parameters[0]);
				var poisonItem = new Tallafen.Battle.UnitStatus.Item(Tallafen.Battle.UnitStatus.ActionType.SKILL,
					Tallafen.Battle.UnitStatus.StatusType.Poison,
					Tallafen.Battle.UnitStatus.EffectType.DOWN,
					poisonDamage,
					this.m_id,
					Tallafen.Battle.CombineSkill.CombineSkillType.Other,
					Tallafen.Battle.CombineSkill.EffectType.NONE);
				skillState.duration = duration;
				skillState.item = poisonItem;
				// Each time the state runs its action, it skips units out of the field. When
				// Damage returns true it relays the death, downs the unit, and sets the duration
				// to 0 so the state ends.
				skillState.action = () => {
					if (!targetUnit.inField)
					{
						return;
					}
					if (targetUnit.Damage(poisonDamage, -1, BattleSide.Neutral))
					{
						targetUnit.RelayDead();
						Singleton<BattleController>.I.DownUnit(targetUnit);
						skillState.duration = 0;
					}
				};
				skillState.afterAction = () => {
					targetUnit.RemoveStatus(skillState.item);
				};
				targetUnit.SetStatus(poisonItem);
				break;
			case Type.Stop:
				var stopItem = new Tallafen.Battle.UnitStatus.Item(Tallafen.Battle.UnitStatus.ActionType.SKILL,
					Tallafen.Battle.UnitStatus.StatusType.Stop,
					Tallafen.Battle.UnitStatus.EffectType.DOWN,
					0,
					this.m_id,
					Tallafen.Battle.CombineSkill.CombineSkillType.Other,
					Tallafen.Battle.CombineSkill.EffectType.NONE);
				// Unlike the other timed effects, the duration comes from parameters[0], not the
				// skill's duration, and the item value is 0.
				skillState.duration = m_parameters[0];
				skillState.item = stopItem;
				skillState.afterAction = () => {
					targetUnit.RemoveStatus(skillState.item);
				};
				targetUnit.SetStatus(stopItem);
				targetUnit.ResetTarget(targetUnit.IsExecutingMovingSkill());
				break;
			case Type.Jibaku_Damage:
			case Type.Damage_Heal:
				{
					int damage2 = Mathf.FloorToInt(this.m_parameters[0]);
					return targetUnit.Damage(damage2, -1, BattleSide.Neutral);
				}
				

			case Type.Jibaku_Heal:
				int recovery2 = Mathf.FloorToInt(this.m_parameters[0]);
				targetUnit.Recovery(recovery2);
				break;

			case Type.Death:
				{
					float odds = m_parameters[0];		//オッズ
					// Odds 0.35 become 35, passed to MyLucky with 100. On success the damage is
					// twice max HP; otherwise the miss icon shows for 1.5 seconds.
					if (MathUtil.MyLucky(Mathf.FloorToInt(odds * 100f), 100))		//倒す！
					{
						return targetUnit.Damage(targetUnit.maxHp * 2, -1, BattleSide.Neutral);
					}
					else
					{
						targetUnit.missIcon.gameObject.SetActive(true);
						Util.SetTimeout(1.5f, () => {
							targetUnit.missIcon.gameObject.SetActive(false);
						});
					}
				}
				break;
			case Type.Heal_Health:
				// Clears Poison and Stop states; no HP is restored.
				targetUnit.RemoveSkillState(Type.Poison);
				targetUnit.RemoveSkillState(Type.Stop);
				break;

			case Type.Strike_Damage:
				var damage4 = Mathf.FloorToInt(this.m_parameters[0]);
				float distance2 = BattleSkillCalc.StrikeDistance(unit);
				// Adds to the target's existing nextPos, so pushes from several strikes add up.
				// The damage is deferred to strikeDamageAction, so this case returns false.
				targetUnit.nextPos = targetUnit.nextPos + unit.direction * distance2;
				
				if (targetUnit.IsActive())
				{
					targetUnit.state |= Unit.State.SkillInvocation;
				}
				targetUnit.strikeDamageAction = () => {
					if (targetUnit.Damage(damage4, -1, BattleSide.Neutral))
					{
						targetUnit.RelayDead();
						Singleton<BattleController>.I.DownUnit(targetUnit);

					}
				};
				break;

			case Type.Move_Damage:
				var damage3 = Mathf.FloorToInt(this.m_parameters[0]);
				return targetUnit.Damage(damage3, -1, BattleSide.Neutral);
		}
		return false;
	}
}
