/*
 * Reveals the combined unit with camera work. After the unit is registered and placed, soul
 * particles fly from each material unit to it while the camera zooms in. The zoom-in callback
 * shows the unit and scales it up over four seconds. The zoom-out callback hands over the target
 * unit's control settings, and only then does the state advance. Control passes ZoomUp,
 * OnComplete_ZoomUp, ZoomOut, OnComplete_ZoomOut in that order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Battle
{
  public class CombineManager_State_UnitAppear : State<CombineManager>
  {
    public override void OnEnter()
    {
      // Combines only if an earlier state, such as a skipped five-combine, left combineUnit null.
      if (Owner.combineUnit == null)
      {
        Owner.combineUnit = Singleton<UnitCombiner>.I.Combine(Owner.lotteryUnit);
      }

      Owner.battleController.units.Add(Owner.combineUnit);
      Owner.battleController.uiMain.MiniMap.AddUnit(Owner.combineUnit);
      if (Owner.combineUnit.side == 1)
      {
        Unit.currentFollowUnits = new List<Unit>() { Owner.combineUnit };
      }

      // The position is set before ZoomUp, which reads combineUnit.pos as the point to zoom on.
      Owner.combineUnit.pos = Owner.targetPos;

      Owner.combineUnit.CombineAppearCircle();
      GolemSoulEffect();
      Singleton<BattleCameraMain>.I.ZoomUp(Owner.combineUnit.pos, OnComplete_ZoomUp);
    }

    void GolemSoulEffect()
    {
      foreach (var targetUnit in Owner.lotteryUnit.materialUnits)
      {
        GameObject soulEffect = null;
        soulEffect = Util.GetResourceGameObject(ref soulEffect, "Effect/DeathEffect/GolemSoulEffect_2_Small", true);
        var pos = targetUnit.transform.position;
        soulEffect.transform.position = pos;
        var currentPos = pos;
        // diff is taken once, so each particle flies to where the combined unit stood at this
        // moment. It starts after 0.6 and arrives 1.3 later, and val 0.5 puts it halfway.
        var diff = Owner.combineUnit.transform.position - soulEffect.transform.position;
        var soulEffectParticle = soulEffect.GetComponent<ParticleSystem>();
        Util.ChangeLayersRecursively(soulEffect.transform, "BattleUnit");

        iTween.ValueTo(soulEffect.gameObject,
          iTween.Hash(
            "delay", 0.6f,
            "from", 0f,
            "to", 1f,
            "time", 1.3f,
            "easetype", iTween.EaseType.linear,
            "onstart", (System.Action)(() =>
            {
              soulEffectParticle.Play();
            }),
            "onupdate", (System.Action<float>)((float val) =>
            {
              soulEffect.transform.position = currentPos + diff * val;
            }),
            "oncomplete", (System.Action)(() =>
            {
              soulEffectParticle.Stop();
              Object.Destroy(soulEffect);
            })));
      }
    }

    private void OnComplete_ZoomUp()
    {
      Owner.combineUnit.Appear(true);

      //Scale up
      var p = Const.BattleCharaSize[Owner.lotteryUnit.combineNum];
      // Height is multiplied by the table entry for combineNum, and the model is scaled to p.scale
      // outright. The shadow goes to its current scale times p.scale, for example 0.8 × 2 = 1.6.
      Owner.combineUnit.characterController.height *= p.height;
      iTween.ScaleTo(
        Owner.combineUnit.model.gameObject,
        iTween.Hash(
          new object[] {
            "x", p.scale, 
            "y", p.scale, 
            "z", p.scale, 
            "time", 4f }));
        iTween.ScaleTo(
          Owner.combineUnit.shadow,
          iTween.Hash(
            new object[] {
              "x", p.scale * Owner.combineUnit.shadow.transform.localScale.x, 
              "y", p.scale * Owner.combineUnit.shadow.transform.localScale.y, 
              "z", p.scale * Owner.combineUnit.shadow.transform.localScale.z, 
              "time", 4f}));

      Singleton<BattleCameraMain>.I.ZoomOut(1.0f, OnComplete_ZoomOut);
    }

    private void OnComplete_ZoomOut()
    {
      // An own-side unit takes the target unit's auto flag and target position, and also its
      // target object when one is set.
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
