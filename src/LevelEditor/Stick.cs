/*
 * A map object with level, hit point, recovery and attack settings, which Level exports under
 * "rods". Gizmos draw a cube and a sphere colored by side so it shows in the scene view. Ids come
 * from a static counter shared by all instances, and SerializeImpl and DeserializeFromJson map the
 * fields to short JSON keys.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Tallafen.Battle;

namespace LevelEditor {
	public class Stick : LevelEditorComponent {
		public int id { get; private set; }
		/// <summary>
		/// Range limits only the inspector sliders; values set from code or JSON are not clamped.
		/// </summary>
		[Range(1, 1000000000)]
		public int num;
		[Range(1, 13)]
		public int lv;
		[Range(1, 1000000000)]
		public int hp;
		[Range(0, 9999)]
		public int recovery;
		[Range(1, 9999)]
		public int recoveryInterval;
		[Range(0.01f, 5f)]
		public int recoveryRange;
		[Range(0, 9999)]
		public int atk;
		[Range(1, 9999)]
		public int atkInterval;
		[Range(1, 9999)]
		public int atkRange;
		public BattleSide side = BattleSide.Own;
		public int dropMoney;
		private static int idCounter = 1;

		void OnDrawGizmosSelected() {
			DrawGizmos(1f);
		}
		
		void OnDrawGizmos() {
			DrawGizmos(0.2f);
		}

		/// <summary>
		/// alpha is 1 when selected and 0.2 otherwise. The matrix draws in local space, so the
		/// 2-unit cube follows position, rotation and scale. Own is blue, Partner green and any
		/// other side red, and the wire sphere shows recoveryRange.
		/// </summary>
		void DrawGizmos(float alpha) {
			Gizmos.color = new Color(0f, 0.3f, 0.2f, alpha);
			Gizmos.matrix = this.transform.localToWorldMatrix;
			Gizmos.DrawWireCube(Vector3.zero, Vector3.one * 2f);
			
			switch (side) {
			case BattleSide.Own:
				Gizmos.color = new Color(0, 0, 1, alpha);
				break;
			case BattleSide.Partner:
				Gizmos.color = new Color(0, 1, 0, alpha);
				break;
			default:
				Gizmos.color = new Color(1, 0, 0, alpha);
				break;
			}
			Gizmos.DrawSphere(Vector3.zero, 0.5f);
			Gizmos.DrawWireSphere(Vector3.zero, recoveryRange);
		}

		/// <summary>
		/// Each call takes the next number: three calls after CounterReset give ids 1, 2 and 3,
		/// whichever instances they run on.
		/// </summary>
		public void Init() {
			this.id = idCounter;
			idCounter++;
		}

		public static void CounterReset() {
			idCounter = 1;
		}
		
		protected override object SerializeImpl() {
			var elem = new Dictionary<string,object>();
			
			// id is 0 unless Init has run.
			elem["id"] = this.id;
			elem["side"] = (int)this.side;
			
			elem["num"] = this.num;
			elem["lv"] = this.lv;
			elem["hp"] = this.hp;
			// hp is exported as both current and maximum hit points.
			elem["mHp"] = this.hp;
			elem["r"] = this.recovery;
			elem["rInt"] = this.recoveryInterval;
			elem["rRange"] = this.recoveryRange;
			elem["atk"] = this.atk;
			elem["atkInt"] = this.atkInterval;
			elem["atkRange"] = this.atkRange;
			elem["dMoney"] = this.dropMoney;
			
			// Only the Y angle of the world rotation is kept.
			elem["rotateY"] = this.transform.rotation.eulerAngles.y;
			return elem;
		}
		
		public void DeserializeFromJson(object o) {
			var elem = o as Dictionary<string,object>;
			this.side = (BattleSide)Convert.ToInt32(elem["side"]);
			// JSON "x" and "y" are plane coordinates that become world x and z at height 0. A
			// missing key throws KeyNotFoundException, and num, dropMoney and id are not read.
			transform.position = new Vector3(Convert.ToSingle(elem["x"]), 0, Convert.ToSingle(elem["y"]));

			this.lv = Convert.ToInt32(elem["lv"]);
			this.hp = Convert.ToInt32(elem["mHp"]);
			this.recovery = Convert.ToInt32(elem["r"]);
			this.recoveryInterval = Convert.ToInt32(elem["rInt"]);
			this.recoveryRange = Convert.ToInt32(elem["rRange"]);
			this.atk = Convert.ToInt32(elem["atk"]);
			this.atkInterval = Convert.ToInt32(elem["atkInt"]);
			this.atkRange = Convert.ToInt32(elem["atkRange"]);

		}
	}
}
