/*
 * Brings a coop combined unit onto the field without camera work. It combines first if no earlier
 * state did, registers the unit with the battle and the minimap, places it at the owner's target
 * position and grows it over two seconds. For an own-side unit it also copies the target unit's
 * auto flag and targets, then advances.
 */
using UnityEngine;

namespace Tallafen.Battle
{
  public class CombineCoopManager_State_UnitAppear : State<CombineCoopManager>
  {
    public override void OnEnter()
    {
      if (Owner.combineUnit == null)
      {
        Owner.combineUnit = Singleton<UnitCombiner>.I.Combine(Owner.lotteryUnit);
      }

      Owner.battleController.units.Add(Owner.combineUnit);
      Owner.combineUnit.CombineAppearCircle();
      Owner.battleController.uiMain.MiniMap.AddUnit(Owner.combineUnit);
      // For side 1, the follow list is replaced by a list holding only the new unit.
      if (Owner.combineUnit.side == 1)
      {
        Unit.currentFollowUnits = new System.Collections.Generic.List<Unit>() { Owner.combineUnit };
      }
      Owner.combineUnit.Appear(false);

      // The thumbnail stays hidden until a 0.25 delay passes, then it is shown again and updated
      // for the target position.
      Owner.combineUnit.thumbnail.gameObject.SetActive(false);
      Util.SetTimeout(delegate(){
        Owner.combineUnit.thumbnail.gameObject.SetActive(true);
        Owner.combineUnit.updateThumbnail(Owner.targetPos);
      }, 0.25f);
      Owner.combineUnit.pos = Owner.targetPos;
      // Const.BattleCharaSize is indexed by combineNum. Height is multiplied and the model scale
      // is set outright. The shadow scale becomes its current scale times p.scale, for example 1.5
      // × 2 = 3.
      var p = Const.BattleCharaSize[Owner.lotteryUnit.combineNum];
      Owner.combineUnit.characterController.height *= p.height;
      iTween.ScaleTo(
        Owner.combineUnit.model.gameObject,
        iTween.Hash(
          new object[] {
            "x", p.scale, 
            "y", p.scale, 
            "z", p.scale, 
            "time", 2f }));
        iTween.ScaleTo(
          Owner.combineUnit.shadow,
          iTween.Hash(
            new object[] {
              "x", p.scale * Owner.combineUnit.shadow.transform.localScale.x, 
              "y", p.scale * Owner.combineUnit.shadow.transform.localScale.y, 
              "z", p.scale * Owner.combineUnit.shadow.transform.localScale.z, 
              "time", 2f}));

      if (Owner.combineUnit.battleSide == BattleSide.Own)
      {
        var targetUnit = Owner.lotteryUnit.targetUnit;
        Owner.combineUnit.auto = targetUnit.auto;
        Owner.combineUnit.SetTargetPosSimple(targetUnit.targetPos, true);
        if (targetUnit.targetObject != null)
        {
          Owner.combineUnit.SetTargetObjectSimple(targetUnit.targetObject);
        }
      }

      Owner.NextState();
    }
  }
}
