/*
 * Holds a skill's inspector data. Unit.SerializeImpl calls SerializeInto on the Skill found on the
 * same GameObject and nests the result under "sk".
 */
using UnityEngine;
using ex2D;
using System;
using System.Collections.Generic;
using Tallafen.Battle;

namespace LevelEditor {
	public class Skill : LevelEditorComponent {
		[SerializeField] int id;
		[SerializeField] int eLv;
		[SerializeField] int lv;
		[SerializeField] string nm;
		[SerializeField] string cost;
		[SerializeField] string description;
		[SerializeField] BattleSkill.Range range;
		[SerializeField] float duration;
		[SerializeField] int effectId;
		[SerializeField] int effectType;
		[SerializeField] int number;
		[SerializeField] int v1;
		[SerializeField] int v2;
		[SerializeField] int v3;
		
		/// <summary>
		/// Builds a new dictionary on each call. range is written as its enum name rather than a
		/// number, and cost is not written.
		/// </summary>
		public Dictionary<string,object> SerializeInto() {
			var elem = new Dictionary<string,object>();
			elem["id"] = this.id;
			elem["elv"] = this.eLv;
			elem["lv"] = this.lv;
			elem["nm"] = this.nm;
			elem["desc"] = this.description;
			elem["range"] = this.range.ToString();
			elem["duration"] = this.duration;
			elem["effectId"] = this.effectId;
			elem["effectType"] = this.effectType;
			elem["number"] = this.number;
			elem["v1"] = this.v1;
			elem["v2"] = this.v2;
			elem["v3"] = this.v3;
			return elem;
		}
		
		public void DeserializeFromJson(object o) {
		}
	}
}
