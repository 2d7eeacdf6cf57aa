/*
 * Bundles the inputs CombineFactory reads to build a combine manager.
 */
using UnityEngine;

namespace Tallafen.Battle {
	public class CombineParameter {
		public bool isMulti = false;
		public UnitCombiner.LotteryUnit lotteryUnit;
		public Vector2 pos;
		public bool isCutin;
	}
}
