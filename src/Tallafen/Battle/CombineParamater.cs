/*
 * Plain data bundle grouping a combine's multi flag, lottery unit, position and cut-in flag.
 */
using UnityEngine;

namespace Tallafen.Battle
{
    public class CombineParamater
    {
        public bool isMulti;
        public UnitCombiner.LotteryUnit lotteryUnit;
        public Vector2 pos;
        public bool isCutin;
    }
}
