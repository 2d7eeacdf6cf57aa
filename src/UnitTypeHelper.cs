/*
 * Answers unit type matchup questions from serialized tables. The type parameter list holds paired
 * rates for each attacker and defender type id. Rates are divided by BaseRate, and a win or lose
 * result comes from comparing the pair. A unit's forceWinType overrides the table against that
 * enemy type. The stick type id lets the same table give rates against that type and from it. A
 * second list maps a bone and type pair to a number used to build a parameter name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public class UnitTypeHelper : Singleton<UnitTypeHelper>
{
    /// <summary>
    /// Table rates are divided by 5, so a stored rate of 10 gives 2.
    /// </summary>
    const float BaseRate = 5f;
    const int StickTypeId = 6;

    [SerializeField] TypeParamList m_typeParamList;
    [SerializeField] GolemTypeList m_golemTypeList;

    public static UnitModelBoneType TypeToBone(Unit.Type type)
    {
        switch (type)
        {
            #region Human
            case Unit.Type.Fencer:
            case Unit.Type.Magician:
            case Unit.Type.Angel:
                return UnitModelBoneType.Human;
            #endregion
            #region Devil
            case Unit.Type.Devil:
                return UnitModelBoneType.Devil;
            #endregion
            #region Dragon
            case Unit.Type.Dragon:
                return UnitModelBoneType.Dragon;
            #endregion
            default:
                return UnitModelBoneType.None;
        }
    }

    public string TypeToParam(UnitModelBoneType bone, Unit.Type type)
    {
        var golemTypeId = TypeToId(bone, type);
        // Example: number 7 gives "p07". Zero or negative, including no match, gives an empty
        // string.
        return 0 < golemTypeId ? string.Format("p{0:d2}", golemTypeId) : string.Empty;
    }
    public int TypeToId(UnitModelBoneType bone, Unit.Type type)
    {
        var list = m_golemTypeList.list.Where(t => t.boneId == (int)bone).Where(t => t.typeId == (int)type);
        // The first matching row is used, and no match gives 0.
        return 0 < list.Count() ? list.First().num : 0;
    }

    public struct Rate { public float my, enemy;}
    public Rate Of(float my, float enemy)
    {
        // Float arguments are truncated to int before matching, and the first matching row wins.
        // With no row, the default Rate has both values 0, so every GetMyRate variant then returns
        // 0.
        foreach (var p in m_typeParamList.list) if ((int)my == p.myTypeId && (int)enemy == p.enemyTypeId) return new Rate{my = p.myRate, enemy = p.enemyRate};
        return new Rate();
    }
    public float GetMyRate(IUnit my, IUnit enemy)
    {
        // A forced win returns a fixed 2 rather than a table rate divided by BaseRate.
        if (my.forceWinType != Unit.Type.None && my.forceWinType == enemy.type) return 2f;
        return GetMyRate(my.type, enemy.type);
    }
    public float GetMyRate(Unit.Type my, Unit.Type enemy)
    {
        return Of((int)my, (int)enemy).my/BaseRate;
    }
    public float GetMyRateToStick(Unit.Type my)
    {
        return Of((int)my, StickTypeId).my/BaseRate;
    }
    public float GetStickRate(Unit.Type enemy)
    {
        // The stick is the attacker here, so this is the stick's own rate against the enemy type.
        return Of(StickTypeId, (int)enemy).my/BaseRate;
    }

    public Unit.TypeMatch Compare(IUnit my, IUnit enemy)
    {
        // Only the first matching row's two rates are compared, and no matching row counts as a
        // draw.
        if (my.forceWinType != Unit.Type.None && my.forceWinType == enemy.type) return Unit.TypeMatch.Win;
        foreach (var p in m_typeParamList.list)
        {
            if ((int)my.type == p.myTypeId && (int)enemy.type == p.enemyTypeId)
            {
                if (p.myRate > p.enemyRate) return Unit.TypeMatch.Win;
                if (p.myRate < p.enemyRate) return Unit.TypeMatch.Lose;
                return Unit.TypeMatch.Draw;
            }
        }

        return Unit.TypeMatch.Draw;
    }
    public Unit.TypeMatch CompareStick(Unit.Type enemy)
    {
        foreach (var p in m_typeParamList.list)
        {
            if (p.myTypeId == StickTypeId && (int)enemy == p.enemyTypeId)
            {
                if (p.myRate > p.enemyRate) return Unit.TypeMatch.Win;
                if (p.myRate < p.enemyRate) return Unit.TypeMatch.Lose;
                return Unit.TypeMatch.Draw;
            }
        }

        return Unit.TypeMatch.Draw;
    }
    public List<Unit.Type> GetAdvantageTypes(IUnit my)
    {
        var list = new List<Unit.Type>();
        // forceWinType is appended even if the table already lists it, so it can appear twice.
        foreach (var p in m_typeParamList.list.Where(p => p.myTypeId == (float)my.type).Where(p => p.myRate > p.enemyRate)) list.Add((Unit.Type)p.enemyTypeId);
        if (my.forceWinType != Unit.Type.None) list.Add(my.forceWinType);
        return list;
    }
    /// <summary>
    /// Unlike GetAdvantageTypes, this one and GetDisAdvantageTypes take a Unit and ignore
    /// forceWinType.
    /// </summary>
    public List<Unit.Type> GetEqualsTypes(Unit my)
    {
        var list = new List<Unit.Type>();
        foreach (var p in m_typeParamList.list.Where(p => p.myTypeId == (float)my.type).Where(p => p.myRate == p.enemyRate)) list.Add((Unit.Type)p.enemyTypeId);
        return list;
    }
    public List<Unit.Type> GetDisAdvantageTypes(Unit my)
    {
        var list = new List<Unit.Type>();
        foreach (var p in m_typeParamList.list.Where(p => p.myTypeId == (float)my.type).Where(p => p.myRate < p.enemyRate)) list.Add((Unit.Type)p.enemyTypeId);
        return list;
    }
}
