using UnityEngine;

public partial class SimuController {

	/// <summary>
	/// Same formula as a unit hit in battle: attack / defense / 100 times the type rate of the
	/// attacker's type against the defender's, at least 1. Types are the ids "1" to "5".
	/// </summary>
	private float CalcDamage(string attack, string attackType, string defenceType) {
		float rate = Singleton<UnitTypeHelper>.I.GetMyRate(Unit.IntToType(int.Parse(attackType)), Unit.IntToType(int.Parse(defenceType)));
		float damage = (float.Parse(attack) / defense / 100.0f) * rate;
		if (damage <= 0) {
			damage = 1;
		}
		return damage;
	}
}
