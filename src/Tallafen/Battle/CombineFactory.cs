/*
 * Chooses the combine manager for a request. Five-unit combines get FiveCombineManager,
 * initialized without the cut-in flag, and other combines get CombineManager honoring isCutin.
 * Coop requests always get CombineCoopManager.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Battle{
	public class CombineFactory {
		public static CombineManager Create(CombineParameter parameter, GameObject go) {
			if (parameter.lotteryUnit.combineNum == 5) {
				return go.AddComponent<FiveCombineManager>().Init(parameter.lotteryUnit, parameter.pos);
			}
			return go.AddComponent<CombineManager>().Init(parameter.lotteryUnit, parameter.pos, parameter.isCutin);
		}
		public static CombineCoopManager CreateCoop(CombineParameter parameter, GameObject go) {
			return go.AddComponent<CombineCoopManager>().Init(parameter.lotteryUnit, parameter.pos);
		}
	}
}
