/*
 * Plays the time-up sound, scheduled through Util.SetTimeout with a zero delay rather than called
 * directly, and activates the effect object.
 */
using UnityEngine;
using System;
using Tallafen.Common;

namespace Tallafen.Battle
{
    public class WholeEffectTimeUpObject : WholeEffectObject
    {
        private static Action btm;

        public override void OnStart()
        {
            //フレームアウトさせるためにいったん間をおく
            Util.SetTimeout(() =>
            {
                App.PlaySound("BATTLE_TIMEUP", 1f, false);
            }, 0f);
            gameObject.SetActive(true);
        }
    }
}
