/*
 * Stores the Unit passed to Init and exposes it read-only.
 */
using UnityEngine;

namespace Tallafen.Battle {
	public class UnitCharaImage : MonoBehaviour {
		Unit m_unit;
		public Unit unit {
			get {
				return m_unit;
			}
		}
		public void Init(Unit unit) {
			m_unit = unit;
		}
	}
}
