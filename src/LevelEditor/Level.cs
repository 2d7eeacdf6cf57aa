/*
 * Level turns the editor scene into battle data and can load that data back. SerializeImpl
 * collects the child Field, CrystalBase, Item, Stick, Crystal, Unit and Boss components, calls
 * Serialize on each one and adds fixed battle settings. ToJson turns the result into a string,
 * which Start passes to BattleController before it loads the battle scene. DeserializeFromJson
 * reads the same shape back: it restores a few settings, rebuilds units under Units/Player and
 * Units/Enemy, and can rebuild the field through FieldManager.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
using Tallafen.Battle;
namespace LevelEditor {
	public class Level : LevelEditorComponent {
	
		/// <summary>
		/// Values m01 to m10 are 1 to 10, and the rest jump to 22, 24 and 25. SerializeImpl writes
		/// the int, so m22 is exported as mmId 22.
		/// </summary>
		public enum ModelId {
			m01 = 1,
			m02,
			m03,
			m04,
			m05,
			m06,
			m07,
			m08,
			m09,
			m10,
			m22 = 22,
			m24 = 24,
			m25 = 25
		}
		
		public WinType winType;
		[Range(1, 600)]
		public float timeLimit;
		public BattleController.ResultType resultType;
		public ModelId mapModelId;
		public string winText = "test";
		public bool isUiPvpPointDraw;


		private Tallafen.Common.UiController m_UiController;
		public Tallafen.Common.UiController UiController {
			get {
				return m_UiController;
			}
		}


		void Awake()
		{
		}

		/// <summary>
		/// The level is serialized into BattleController.s_debugParam before the "TallafenBattle"
		/// scene replaces this one.
		/// </summary>
		void Start() {
			BattleController.s_debugParam = ToJson(this);


			Application.LoadLevel("TallafenBattle");
		}
	
		private IEnumerator SetParam(string str)
		{
			Singleton<BattleController>.I.m_param = str;
	
			yield return 0;
		}
	
		/// <summary>
		/// Calls Init on the active Crystal children in ascending world x order and skips inactive
		/// ones, then calls Crystal.CounterReset.
		/// </summary>
		void Init() {
			var coll = GetComponentsInChildren<Crystal>();
			foreach(var c in coll.OrderBy(c=> c.transform.position.x)) {
				if (c.gameObject.activeSelf) {
					c.Init();
				}
			}
			Crystal.CounterReset();
		}


		/// <summary>
		/// Init runs first so the crystals are prepared before export. Only mmId, rType, tl, wTxt
		/// and wType come from inspector fields; every other top-level value is a constant.
		/// </summary>
		protected override object SerializeImpl() {
			Init();
			var r = new Dictionary<string,object>();
			r["mmId"] = (int)mapModelId;
			r["bgmId"] = 1;
			r["episodeNo"] = 0;
			r["episodeCondition"] = 0;
			r["episodeParameter"] = 0;
			r["maxEnemyCount"] = 5;
			r["cId"] = 0;
			r["sId"] = 0;
			r["golemCount"] = 100;
			r["canCon"] = 1;
			r["dNum"] = 1;
			r["gold"] = 28;
			r["level"] = 1;
			r["key"] = "YOUR_BATTLE_KEY";
			r["rType"] = (int)resultType;
			r["subTitle"] = "subtitle";
			r["title"] = "title";
			r["tl"] = timeLimit;
			r["wTxt"] = winText;
			r["wType"] = (int)winType;
			r["mapId"] = 1;
			r["saveInterval"] = 50;
			r["talks"] = new List<object>();
			r["bossTime"] = 60;
			var fields = GetComponentsInChildren<Field>();
			// Each Field writes the same "field" key, so only the last Field found is kept. With
			// no Field child the key is absent, and "item" below works the same way.
			foreach (var field in fields) {
				r["field"] = field.Serialize();
			}
			var crystalBases = GetComponentsInChildren<CrystalBase>();
			var crystalBasesList = new List<object>();
			foreach (var cb in crystalBases) {
				crystalBasesList.Add(cb.Serialize());
			}
			r["crystalBases"] = crystalBasesList;
			var items = GetComponentsInChildren<Item>();
			foreach (var item in items) {
				r["item"] = item.Serialize();
			}
			// Stick components are exported under "rods", separate from the Crystal list under
			// "crystals".
			var crystals = GetComponentsInChildren<Stick>();
			var crystalsList = new List<object>();
			foreach (var crystal in crystals) {
				crystalsList.Add(crystal.Serialize());
			}
			r["rods"] = crystalsList;
			var crystals2 = GetComponentsInChildren<Crystal>();
			var crystalsList2 = new List<object>();
			foreach (var crystal in crystals2) {
				crystalsList2.Add(crystal.Serialize());
			}
			r["crystals"] = crystalsList2;
			var units = GetComponentsInChildren<Unit>();
			var unitsList = new List<object>();
			foreach (var u in units) {
				unitsList.Add(u.Serialize());
			}
			r["units"] = unitsList;
			r["mainBossEnemyId"] = 1;
			var bosses = GetComponentsInChildren<Boss>();
			var bossesList = new List<object>();
			foreach (var b in bosses) {
				bossesList.Add(b.Serialize());
			}
			r["bossData"] = bossesList;
			var rr = new Dictionary<string,object>();
			rr["userBattleCurrent"] = r;
			return rr;
		}
		
		public static string ToJson(Level level) {
			var str = MiniJSON.Json.Serialize(level.Serialize());
			return Regex.Replace(str, @"\\u(....)", m => Convert.ToChar(Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
		}
		
		/// <summary>
		/// With no Field child, r["field"] throws KeyNotFoundException.
		/// </summary>
		public string FieldToJson() {
			Init();

			var r = new Dictionary<string,object>();
			var fields = GetComponentsInChildren<Field>();
			foreach (var field in fields) {
				r["field"] = field.Serialize();
			}
			var str = MiniJSON.Json.Serialize(r["field"]);
			return Regex.Replace(str, @"\\u(....)", m => Convert.ToChar(Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
		}
		
		/// <summary>
		/// A missing "userBattleCurrent", "wType", "tl" or "rType" key throws KeyNotFoundException.
		/// mapModelId and winText are not restored.
		/// </summary>
		public void DeserializeFromJson(string json, bool importPlayerUnits, bool importEnemyUnits, bool importField) {
			var userData = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
			userData = userData["userBattleCurrent"] as Dictionary<string, object>;
			
			// The field reader gets the full JSON text, not the unwrapped userData.
			var sr = new JSONInStream(json);
			
			winType = (WinType)Convert.ToInt32(userData["wType"]);
			timeLimit = Convert.ToSingle(userData["tl"]);
			resultType = (BattleController.ResultType)Convert.ToInt32(userData["rType"]);
		   var pUnitsRoot = this.transform.Find("Units/Player");
		   var eUnitsRoot = this.transform.Find("Units/Enemy");
		   var fieldRoot = this.transform;

			// Both imports read the same "units" list, and ImportUnits keeps only the entries
			// whose "side" matches.
			if (importPlayerUnits == true) {
				ImportUnits<Unit>(pUnitsRoot, userData["units"] as List<object>, BattleSide.Own);
			}
			
			if (importEnemyUnits == true) {
				ImportUnits<Unit>(eUnitsRoot, userData["units"] as List<object>, BattleSide.Enemy);
			}

			if (importField == true) {
				var fieldData = new FieldData();
				fieldData.SetData(sr);
				// Each field import creates a new FieldManager GameObject and builds the field
				// under this Level's transform.
				var fm = new GameObject("FieldManager").AddComponent<FieldManager>();
				
				fm.Create(fieldData, fieldRoot);
			}
		}
		
		/// <summary>
		/// For each entry a new "unit" GameObject gets a T component, which fills itself from the
		/// entry. Units on the matching side are parented under unitsRoot; for the others the
		/// component is destroyed.
		/// </summary>
		private void ImportUnits<T>(Transform unitsRoot, List<object> units, BattleSide battleSide) where T : Unit {
			foreach (var u in units) {
				var go = new GameObject("unit");
				var t = go.AddComponent<T>();
				
				t.DeserializeFromJson(u);

				if (t.side == battleSide) {
					t.transform.parent = unitsRoot;
				} else {
					UnityEngine.Object.Destroy(t);
				}
			}
		}
	}
}
