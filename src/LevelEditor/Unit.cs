/*
 * A unit placed in the editor. SerializeImpl writes its stats under short keys and nests a skill
 * when a Skill component sits on the same GameObject. It then passes the dictionary to
 * Enemy.SerializeInto when an Enemy component is present, or to Enemy.SerializeIntoNotEnemy
 * otherwise. DeserializeFromJson, used by Level.ImportUnits, restores part of these values.
 */
using UnityEngine;
using System.Collections.Generic;
using LevelEditorNamespace = LevelEditor;
using System;
using Tallafen.Gacha;
using Ionic.Zlib;

namespace LevelEditor {
	public class Unit : LevelEditorComponent {
		[SerializeField] string charaName;
		[Range(1, 9999)]
		public float hp;
		[SerializeField] int golemCost;
		[SerializeField] global::Unit.Type type;
		[Range(1, 13)]
		public int typeLevel;
		[Range(0, 9999)]
		public float atk;
		[Range(0, 1f)]
		public float spd;
		[SerializeField] int huId;
		[SerializeField] bool isFriend;
		[SerializeField] int status;
		[SerializeField] int characterId;
		public int startNum;
		[SerializeField] int rarity;
		[SerializeField] int voice;
		[SerializeField] int eId;
		[SerializeField] int eLv;
		public BattleSide side = BattleSide.Own;

		/// <summary>
		/// Stays -1 unless the JSON entry has "__index".
		/// </summary>
		[HideInInspector]
		public int __index = -1;

		void OnDrawGizmosSelected() {
		}
		
		void OnDrawGizmos() {
		}
		
		void DrawGizmos(float alpha) {
		}

		protected override object SerializeImpl() {
			var elem = new Dictionary<string, object>();

			elem["side"] = (int)this.side;
			// The ground plane is x and z, so world z is exported as "y" and height is dropped.
			elem["x"] = this.transform.position.x;
			elem["y"] = this.transform.position.z;
			elem["hp"] = this.hp;
			// Type also goes out as "CT" and character id as "CI", and "cLv" is fixed at 99.
			elem["mHp"] = this.hp;
			elem["t"] = global::Unit.TypeToInt(this.type);
			elem["tLv"] = this.typeLevel;
			elem["cost"] = this.golemCost;
			elem["atk"] = this.atk;
			elem["spd"] = this.spd;
			elem["huId"] = this.huId;
			// The bool is stored as 1 or 0.
			elem["isFriend"] = this.isFriend == true ? 1 : 0;
			elem["startNum"] = this.startNum;
			elem["status"] = this.status;
			elem["cId"] = this.characterId;
			elem["cLv"] = 99;
			elem["CI"] = this.characterId;
			elem["CR"] = this.rarity;
			elem["CT"] = global::Unit.TypeToInt(this.type);
			elem["cNm"] = this.charaName;
			elem["cV"] = this.voice;
			elem["eId"] = this.eId;

			var skill = this.GetComponent<Skill>();
			if (skill != null) {
				elem["sk"] = skill.SerializeInto();
			}

			var enemy = GetComponent<Enemy>();
			if (enemy != null) {
				enemy.SerializeInto(elem);
			} else {
				Enemy.SerializeIntoNotEnemy(elem);
			}
			return elem;
		}

		/// <summary>
		/// "sId" must be present or KeyNotFoundException is thrown, and a nonzero value adds a
		/// Skill component. "mHp" passes through an int, so a stored 12.7 becomes hp 13.
		/// </summary>
		public void DeserializeFromJson(object u) {
			var elem = u as Dictionary<string,object>;

			this.side = (BattleSide)Convert.ToInt32(elem["side"]);
			this.charaName = elem["cNm"] as string;
			this.hp = Convert.ToInt32(elem["mHp"]);
			this.type = global::Unit.IntToType(Convert.ToInt32(elem["t"]));
			this.atk = Convert.ToSingle(elem["atk"]);
			this.spd = Convert.ToSingle(elem["spd"]);
			this.characterId = Convert.ToInt32(elem["cId"]);
			// JSON x and y become world x and z at height 0, the reverse of SerializeImpl.
			transform.position = new Vector3(Convert.ToSingle(elem["x"]), 0, Convert.ToSingle(elem["y"]));

			if (Convert.ToInt32(elem["sId"]) != 0) {
				var s = this.gameObject.AddComponent<Skill>();
				s.DeserializeFromJson(elem);
			}
			if (elem.ContainsKey("__index")) {
				this.__index = Convert.ToInt32(elem["__index"]);
			}
		}
	}
}
