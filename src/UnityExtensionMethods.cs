/*
 * Groups battle sides into two parties and compares them, and stores string labels on enum
 * members, which are read back through reflection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Tallafen;

#region BattleSideHelper
public static partial class BattleSideHelper
{
  /// <summary>
  /// Written as own.Equals(other), this call resolves to the enum's own Equals(object) instead of
  /// this extension; both compare the same values.
  /// </summary>
  public static bool Equals(this BattleSide own, BattleSide other)
  {
    return own == other;
  }
  /// <summary>
  /// True only when both sides fall in Own_And_Partner, or both fall in Enemy_And_Opponent. A side
  /// in neither group is never on the same side, not even with itself, so IsOtherSideWith returns
  /// true for it.
  /// </summary>
  public static bool IsSameSideWith(this BattleSide own, BattleSide other)
  {
    BattleSide own_Party = BattleSide.Own_And_Partner;
    BattleSide enemy_Party = BattleSide.Enemy_And_Opponent;
    if (own_Party.Contains(own) && own_Party.Contains(other))
    {
      return true;
    }
    if (enemy_Party.Contains(own) && enemy_Party.Contains(other))
    {
      return true;
    }
    return false;
  }

  public static bool IsOtherSideWith(this BattleSide own, BattleSide other)
  {
    return !own.IsSameSideWith(other);
  }

  /// <summary>
  /// Returns a new list on each call, so callers may change it freely.
  /// </summary>
  public static List<BattleSide> ListSimpleSide()
  {
    return new List<BattleSide>() {
    BattleSide.Own, BattleSide.Enemy, BattleSide.Partner, BattleSide.Opponent
    };
  }
}

#endregion


/// <summary>
/// Labels on an enum member, read back with GetLabels.
/// </summary>
[AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
public class LabeledArrayEnumAttribute : Attribute
{
  public LabeledArrayEnumAttribute(params string[] labels)
  {
    this.labels = labels;
  }
  private  string[] labels;

  public string[] Labels
  {
    get { return labels; }
  }

  /// <summary>
  /// The labels on the member named by value, or null when the member carries none.
  /// </summary>
  public static string[] GetLabels(Enum value)
  {
    // ToString gives the member's name. A value with no single named member finds no field, and
    // the method returns null.
    var field = value.GetType().GetField(value.ToString());
    if (field == null)
    {
      return null;
    }
    // AllowMultiple is false, so there is at most one attribute to take.
    var attrs = (LabeledArrayEnumAttribute[])field.GetCustomAttributes(typeof(LabeledArrayEnumAttribute), false);
    return attrs.Length > 0 ? attrs[0].labels : null;
  }
}
