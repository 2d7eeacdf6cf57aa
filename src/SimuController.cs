/*
 * Debug battle simulator drawn with Unity's immediate-mode GUI: OnGUI lays out stage inputs, three
 * buttons and editable grids for five member slots and eight enemy slots on every GUI pass. The
 * two update buttons send typed values to debug endpoints through HTTP.AjaxRequest, and the
 * response callbacks overwrite the Params objects in memberDeck and enemyDeck, which the grids
 * then show and let the user edit as text. Start must fill both decks before the first OnGUI pass,
 * because the grid code reads every slot directly. EnemyAttack and Battle work on the same deck
 * arrays as the simulation state.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public partial class SimuController : MonoBehaviour {

	/// <summary>
	/// Stage id and level typed by the user; the update stage data button sends them as the stageId
	/// and level request parameters.
	/// </summary>
	private string m_stageId = "31012";
	private string m_stageLevel = "1";

	/// <summary>
	/// Slot counts matter: ShowEnemies draws exactly eight enemy rows and ShowMember exactly five
	/// member rows, matching these lengths.
	/// </summary>
	private Params[] enemyDeck = new Params[8];
	private Params[] memberDeck = new Params[5];

	/// <summary>
	/// Number of Crystal objects Battle creates per run.
	/// </summary>
	private int crystalCount = 3;
	private int rodLevel = 1;
	private int reSpawn = 30;

	private float defense = 1.0f;

	#region cs
	/// <summary>
	/// Per-unit stats are kept as strings so the GUI text fields can edit them directly; numeric
	/// work parses hp with float.Parse, so hp must stay a parseable number. EnemyAttack sets
	/// diedTurn and deadCount when a member's hp reaches zero.
	/// </summary>
	private class Params
	{
		public string charaId = "110001";
		public string type = string.Empty;
		public string rarity = string.Empty;
		public string level = "10";
		public string maxHp = string.Empty;
		public string maxAtk = string.Empty;
		public string hp = "0";
		public int diedTurn;
		public int deadCount;
	}
	#region 軸
	private class Crystal
	{
		private int rodLevel = 1;
		private int value = -100;
	}
	#endregion
	#endregion

	// Use this for initialization
	void Start () {
		// Both decks are filled here rather than at declaration, because new Params[n] holds only
		// null references.
		ClearEnemyDeck();
		for (int i = 0; i < memberDeck.Length; i++) {
			memberDeck[i] = new Params();
		}
	}
	/// <summary>
	/// Replaces every enemy slot with a default Params, discarding earlier values.
	/// </summary>
	private void ClearEnemyDeck() {
		for (int i = 0; i < enemyDeck.Length; i++) {
			enemyDeck[i] = new Params(); 
		}
	}

	/// <summary>
	/// Layout scales with the screen: on a 1000x500 screen aX is 200, aY 10, fields are 300 wide
	/// and 60 high, the second input row sits at y 73, and the three buttons sit at y 138 with x
	/// 20, 400 and 800.
	/// </summary>
	void OnGUI() {
		var aX = Screen.width * 0.2f;
		var aY = Screen.height * 0.02f;
		var dimensionW = Screen.width * 0.3f;
		var dimensionH = dimensionW * 0.2f;

		Label(new Rect(aX * 0.1f , aY , dimensionW , dimensionH), "stage id: ");
		m_stageId = TextField(new Rect(aX, aY, dimensionW, dimensionH), m_stageId);
		Label(new Rect(aX * 0.1f , aY + dimensionH + 3 , dimensionW , dimensionH), "stage level: ");
		m_stageLevel = TextField(new Rect(aX, aY + dimensionH + 3, dimensionW, dimensionH), m_stageLevel);

		// stageの現在の状態を取ってくる
		if (Button(new Rect(aX * 0.1f , aY + dimensionH * 2 + 8 , dimensionW , dimensionH),"update stage data")) {
			// Resets the enemy slots first, so slots missing from the response show defaults
			// rather than the previous stage's values; the slots are filled later, when the
			// callback runs.
			ClearEnemyDeck();
			var hashParams = new Hashtable();
			hashParams.Add("stageId", m_stageId);
			hashParams.Add("level", m_stageLevel);
			HTTP.AjaxRequest("debug/stageparam" , hashParams , (json) => {
				var list = json.GetField("enemies").list;
				var i = 0;
				// Response enemies fill slots in order from index 0; the numeric fields t, mHp,
				// atk and hp are stored as text via ToString.
				foreach (JSONObject chara in list) {
					enemyDeck[i] = new Params();
					enemyDeck[i].type = chara.GetField("t").n.ToString();
					enemyDeck[i].maxHp = chara.GetField("mHp").n.ToString();
					enemyDeck[i].maxAtk = chara.GetField("atk").n.ToString();
					enemyDeck[i].hp = chara.GetField("hp").n.ToString();

					i++;
				}
			});
		}

		// キャラのステを取ってくる
		if(Button(new Rect(aX * 2, aY + dimensionH * 2 + 8, dimensionW, dimensionH), "update member status")) {
			// Request keys are numbered from 1: slot 0 sends charaId1 and level1, slot 4 sends
			// charaId5 and level5.
			var hashParams = new Hashtable();
			for (int i = 0; i < memberDeck.Length; i++) {
				hashParams.Add("charaId" + (i + 1), memberDeck[i].charaId);
				hashParams.Add("level" + (i + 1), memberDeck[i].level);
			}
			HTTP.AjaxRequest("debug/charaparam" , hashParams , (json) => {
				var list = json.GetField("charas").list;
				foreach (JSONObject c in list) {
					Params param = null;
					// Matches each returned character to a slot by comparing the typed charaId
					// with the numeric charaId rendered as text, e.g. 110001 becomes "110001"; the
					// loop stops at the first match, so a duplicated id updates only the first
					// slot.
					for (int pi = 0; pi < memberDeck.Length; pi++) {
						if(memberDeck[pi].charaId.Equals(c.GetField("charaId").n.ToString())) {
							param = memberDeck[pi];
							break;
						} 
					}
					param.maxAtk = c.GetField("attack").n.ToString();
					param.maxHp = c.GetField("maxHp").n.ToString();
					// Every status update resets hp to full.
					param.hp = param.maxHp;
					param.type = c.GetField("type").n.ToString();
				}
			});
		}

		if(Button(new Rect(aX * 4 , aY + dimensionH * 2 + 8 , dimensionW * 0.4f , dimensionH),"battle")) {
			Battle();
		}

		ShowMember();
		ShowEnemies();
	}
	#region mathematics
	/// <summary>
	/// Returns false without acting if the enemy's hp is zero or below. Otherwise shuffles the
	/// members by random Guid keys and hits the first one whose hp is not negative, so at most one
	/// member is damaged per call.
	/// </summary>
	private bool EnemyAttack(Params enemy , int turn) {
		if (float.Parse(enemy.hp) <= 0) return false;
		var members = memberDeck.OrderBy((i) => Guid.NewGuid()).ToArray();
		foreach (var member in members) {
			var memberHp = float.Parse(member.hp);
			if (memberHp < 0) continue;
			var damage = CalcDamage(enemy.maxAtk, enemy.type , member.type);
			memberHp -= damage;
			member.hp = memberHp.ToString();
			// A knockout clamps hp to "0", counts the death and records the turn.
			if (memberHp <= 0) {
				member.hp = "0";
				member.deadCount++;
				member.diedTurn = turn;
			}
			return true;
		}
		return false;

	}
	/// <summary>
	/// Builds crystalCount Crystal objects (three by default) and walks 1500 turns, visiting every
	/// enemy slot on each turn.
	/// </summary>
	private void Battle() {
		var crystal = new Crystal[crystalCount];
		for (int i = 0; i < crystal.Length; i++) {
			crystal[i] = new Crystal();
		}
		const int turnsForBattle = 1500;
		for (int turn = 0; turn < turnsForBattle; turn++) {
			foreach (var enemy in enemyDeck) {

			}
		}
	}
	#endregion

	#region show GUIs

	/// <summary>
	/// Draws six label/field rows per member; GUI_id advances by 7, leaving one empty row between
	/// members. GUI_id takes 1, 8, 15, 22 and 29, so there are exactly five passes, param_i 0 to 4.
	/// </summary>
	private void ShowMember() {
		var aX = Screen.width * 0.6f;
		var aY = Screen.height * 0.02f * 7;
		var dimensionW = Screen.width * 0.2f;
		var dimensionH = dimensionW * 0.17f;
		var GUI_id = 1;
		var param_i = 0;
		for (; GUI_id <= 32; param_i++) {
			var gi = GUI_id;

			SmallLabel(new Rect(aX * 0.8f , aY + dimensionH * gi + 5 , dimensionW , dimensionH), "chara id: ");
			memberDeck[param_i].charaId = SmallTextField(new Rect(aX, aY + dimensionH * gi++ + 3, dimensionW, dimensionH), memberDeck[param_i].charaId);

			SmallLabel(new Rect(aX * 0.8f , aY + dimensionH * gi + 5 , dimensionW , dimensionH), "level: ");
			memberDeck[param_i].level = SmallTextField(new Rect(aX, aY + dimensionH * gi++ + 3, dimensionW, dimensionH), memberDeck[param_i].level);

			SmallLabel(new Rect(aX * 0.8f , aY + dimensionH * gi + 5 , dimensionW , dimensionH), "unit type: ");
			// The field shows UnitTypeName of the stored value and writes its result back, so from
			// the first pass a code from 1 to 5 is held as its name.
			memberDeck[param_i].type = SmallTextField(new Rect(aX, aY + dimensionH * gi++ + 3, dimensionW, dimensionH), UnitTypeName(memberDeck[param_i].type));

			SmallLabel(new Rect(aX * 0.8f , aY + dimensionH * gi + 5 , dimensionW , dimensionH), "max hp: ");
			memberDeck[param_i].maxHp = SmallTextField(new Rect(aX, aY + dimensionH * gi++ + 3, dimensionW, dimensionH), memberDeck[param_i].maxHp);

			SmallLabel(new Rect(aX * 0.8f , aY + dimensionH * gi + 5 , dimensionW , dimensionH), "hp: ");
			memberDeck[param_i].hp = SmallTextField(new Rect(aX, aY + dimensionH * gi++ + 3, dimensionW, dimensionH), memberDeck[param_i].hp);

			SmallLabel(new Rect(aX * 0.8f , aY + dimensionH * gi + 5 , dimensionW , dimensionH), "attack: ");
			memberDeck[param_i].maxAtk = SmallTextField(new Rect(aX, aY + dimensionH * gi++ + 3, dimensionW, dimensionH), memberDeck[param_i].maxAtk);

			GUI_id += 7;
		}
	}

	/// <summary>
	/// Four rows per enemy with a step of 5; GUI_id runs 1, 6, 11, 16, 21, 26, 31, 36, so eight
	/// passes cover param_i 0 to 7.
	/// </summary>
	private void ShowEnemies() {
		var aX = Screen.width * 0.2f;
		var aY = Screen.height * 0.02f * 7;
		var dimensionW = Screen.width * 0.2f;
		var dimensionH = dimensionW * 0.17f;
		var GUI_id = 1;
		var param_i = 0;
		for (; GUI_id <= 40; param_i++) {
			var gi = GUI_id;

			SmallLabel(new Rect(aX * 0.06f , aY + dimensionH * gi + 5 , dimensionW , dimensionH), "unit type: ");
			enemyDeck[param_i].type = SmallTextField(new Rect(aX, aY + dimensionH * gi++ + 3, dimensionW, dimensionH), UnitTypeName(enemyDeck[param_i].type));

			SmallLabel(new Rect(aX * 0.06f , aY + dimensionH * gi + 5 , dimensionW , dimensionH), "max hp: ");
			enemyDeck[param_i].maxHp = SmallTextField(new Rect(aX, aY + dimensionH * gi++ + 3, dimensionW, dimensionH), enemyDeck[param_i].maxHp);

			SmallLabel(new Rect(aX * 0.06f , aY + dimensionH * gi + 5 , dimensionW , dimensionH), "hp: ");
			enemyDeck[param_i].hp = SmallTextField(new Rect(aX, aY + dimensionH * gi++ + 3, dimensionW, dimensionH), enemyDeck[param_i].hp);

			SmallLabel(new Rect(aX * 0.06f , aY + dimensionH * gi + 5 , dimensionW , dimensionH), "attack: ");
			enemyDeck[param_i].maxAtk = SmallTextField(new Rect(aX, aY + dimensionH * gi++ + 3, dimensionW, dimensionH), enemyDeck[param_i].maxAtk);

			GUI_id += 5;
		}	
	}

	private void Label(Rect rect, string value) {
		GUI.Label(rect, value);
	}
	/// <summary>
	/// Each helper copies the skin style before changing its color and size, leaving the shared
	/// skin unchanged; null text is drawn as empty.
	/// </summary>
	private void SmallLabel(Rect rect, string value) {
		if (value == null) value = string.Empty;
		var style = new GUIStyle(GUI.skin.label);
		style.normal.textColor = Color.white;
		style.fontSize = 9;
		GUI.Label(rect, value, style);
	}
	private string TextField(Rect rect, string value) {
		if (value == null) value = string.Empty;
		var style = new GUIStyle(GUI.skin.textArea);
		style.normal.textColor = Color.white;
		style.fontSize = 20;
		
		return GUI.TextField(rect, value, style);
	}
	private string SmallTextField(Rect rect, string value) {
		if (value == null) value = string.Empty;
		var style = new GUIStyle(GUI.skin.textArea);
		style.normal.textColor = Color.white;
		style.fontSize = 9;
		return GUI.TextField(rect, value, style);
	}
	/// <summary>
	/// Returns true on the GUI pass in which the button is clicked.
	/// </summary>
	private bool Button(Rect rect, string buttonName) {
		var style = new GUIStyle(GUI.skin.button);
		style.normal.textColor = Color.white;
		style.fontSize = 13;
		style.alignment = TextAnchor.MiddleLeft;
		return GUI.Button(rect, buttonName, style);
	}
	#endregion
	#region waste string functions
	/// <summary>
	/// Maps type codes 1 to 5 to fixed display names; null becomes empty, and any other text,
	/// including an already mapped name, is returned unchanged, so applying it twice gives the same
	/// result.
	/// </summary>
	private string UnitTypeName(string i) {
		if (i == null) return string.Empty;
		if (i.Equals("1")) return "剣士";
		if (i.Equals("2")) return "魔導士";
		if (i.Equals("3")) return "天使";
		if (i.Equals("4")) return "悪魔";
		if (i.Equals("5")) return "ドラゴン";
		return i;
	}
	#endregion
}
