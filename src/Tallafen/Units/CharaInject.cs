/*
 * Lets a held touch pour exp from a pool into one character, shows progress as a filled ring mesh,
 * and posts the amount kept when the touch ends. Init reads the character's level, max level and
 * exp and fetches a per-level threshold map, and InjectStart refuses presses until that map has
 * arrived. While the state is OnTouch, Update moves exp each frame at a rate that rises with hold
 * time, handles level-ups, fires particles and sounds at the 20% marks, and refreshes the ring and
 * labels. InjectEnd rounds exp down to the last mark, animates that refund and posts the rest;
 * InjectCancel clears the batch with no request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Common;

namespace Tallafen.Units
{
	public class CharaInject : MonoBehaviour
	{
		[System.Serializable]
		private class Prefabs
		{
			public GameObject blueParticle;
			public GameObject greenParticle;
			public GameObject yellowParticle;
			public GameObject redParticle;
			public GameObject purpleParticle;
			public GameObject rainbowParticle;
		}

		/// <summary>
		/// InjectStart moves NotTouch to OnTouch, InjectEnd moves it to OnTouchEnd, and the
		/// snap-back tween's completion or InjectCancel returns it to NotTouch. Only NotTouch
		/// accepts a press, so a press made during the tween is ignored.
		/// </summary>
		private enum TouchState
		{
			NotTouch,
			OnTouch,
			OnTouchEnd,
		}

		/// <summary>
		/// Exp taken from the pool and not yet posted; Update keeps it at or under
		/// m_charaExpDefault, and the pool label shows the difference.
		/// </summary>
		public int m_injectExp;

		[SerializeField] private TextMesh		m_charaExp;
		private int m_charaExpDefault;
		[SerializeField] private TextMesh		m_debugText;
		[SerializeField] private MeshFilter		m_meshFilter;
		[SerializeField] private GameObject		m_injectParticle1;
		[SerializeField] private GameObject		m_injectParticle2;

		[SerializeField]
		private float							m_MaxAddRate				= 12f;
		[SerializeField]
		private float							m_AccelStartTime			= 2f;
		[SerializeField]
		private float							m_AccelEndTime				= 40f;
		[SerializeField]
		private Prefabs							prefabs;
		private Dictionary<string, Vector3>		particlePos = new Dictionary<string, Vector3> () {
			{ "blue", new Vector3(1.157547f, 1.624626f, 0f) },
			{ "green", new Vector3(-1.157547f, 1.624626f, 0f) },
			{ "yellow", new Vector3(-1.882164f, -0.5787728f, 0f) },
			{ "red", new Vector3(0, -1.961399f, 0f) },
			{ "purple", new Vector3(1.882164f, -0.5787728f, 0f) },
			{ "rainbow", new Vector3(0, 0, 0) },
		};

		/// <summary>
		/// Both turn true 4.4 s after InjectStart; each time Update replays the looping sound,
		/// isInjectingSoundEnd is held false for 4.2 s.
		/// </summary>
		private bool isInjectStartSoundEnd													= false;
		private bool isInjectingSoundEnd													= false;

		private UnitController				m_controller;
		private JSONObject					m_userChara;
		private JSONObject					m_charaExpMap;

		private int							m_lv;
		private int							m_maxLv;
		private int							m_exp;
		/// <summary>
		/// Cumulative exp marks inside the current level at 20% steps, read by setNextExp;
		/// m_nextExp equals m_nextExp100, the exp that completes the level.
		/// </summary>
		private int							m_nextExp20;
		private int							m_nextExp40;
		private int							m_nextExp60;
		private int							m_nextExp80;
		private int							m_nextExp100;
		private int							m_nextExp;
		private float						touchTimer					= 0;
		private TouchState					touchState					= TouchState.NotTouch;
		private float						m_from						= 0;
		private float						m_to						= 0;

		/// <summary>
		/// Builds a 360-slice ring with every value 0, so all vertices sit at the centre and
		/// nothing shows. RefreshMeshCircle only rewrites this mesh's vertices, so this mesh must
		/// exist before it runs.
		/// </summary>
		private void Start ()
		{
			m_injectExp = 0;

			var vals = new List<float> ();
			for (var i = 0; i < 360; i++) {
				vals.Add (0);
			}
			m_meshFilter.sharedMesh = CreateExpMesh.Run (vals);
			m_meshFilter.sharedMesh.name = "rainbowMesh";
		}

		/// <summary>
		/// The request's error callback does nothing, so on failure m_charaExpMap stays null and
		/// InjectStart keeps refusing presses.
		/// </summary>
		public void Init (UnitController controller, JSONObject userChara)
		{
			m_userChara					= userChara;
			m_controller				= controller;
			m_lv						= (int)m_userChara.GetField ("lv").n;
			m_maxLv						= (int)m_userChara.GetField ("maxLv").n;
			m_exp						= (int)m_userChara.GetField ("exp").n;

			UiController.GetInstance().NativeSceneManager.ShowCommunicating ();
			HTTP.AjaxRequest (
				"chara/get-chara-exp-map",
				null,
				(data) => {
					UiController.GetInstance().NativeSceneManager.HideLoading ();
					JSONObject	json	= MyModelManager.I.Json;
					m_charaExpDefault	= (int)json.GetField ("ce").n;
					m_charaExp.text		= json.GetField ("ce").n.ToString ();
					m_charaExpMap		= data.GetField ("charaExpMap");
					setNextExp ();

					// 現在の値から、次の計算する
					var before			= System.Convert.ToInt32 (m_controller.EnhancementView.nextExp.text);
					var after			= m_nextExp - m_exp;
					if (before == after) {
						m_controller.EnhancementView.nextExp.text = "" + after;
					} else {
						iTween.ValueTo (
							gameObject,
							iTween.Hash(
								"from",         	before,
								"to",           	after,
								"time",     		0.25f,
								"easetype", 		"easeInExpo",
								"onupdate",         (System.Action<float>)((float val) => {
									m_controller.EnhancementView.nextExp.text = "" + (int)val;
								}),
								"oncomplete",       new System.Action(() => {
									m_controller.EnhancementView.nextExp.text = "" + after;
								})
							)
						);
					}

					var percent			= (float)m_exp / (float)m_nextExp;
					RefreshMeshCircle (percent);
				},
				(requestError) => {
				},
				null,
				() => {
					UiController.GetInstance().NativeSceneManager.HideLoading ();
				}
			);
		}

		/// <summary>
		/// Looks up m_lv as a string key, then the sub-keys "20" to "100". Does nothing before
		/// Init's request fills the map, and must be rerun whenever m_lv changes.
		/// </summary>
		private void setNextExp ()
		{
			if (m_charaExpMap == null) { return; }
			m_nextExp20			= m_charaExpMap.GetField ("" + m_lv).GetField ("20").i;
			m_nextExp40			= m_charaExpMap.GetField ("" + m_lv).GetField ("40").i;
			m_nextExp60			= m_charaExpMap.GetField ("" + m_lv).GetField ("60").i;
			m_nextExp80			= m_charaExpMap.GetField ("" + m_lv).GetField ("80").i;
			m_nextExp100		= m_charaExpMap.GetField ("" + m_lv).GetField ("100").i;
			m_nextExp			= m_charaExpMap.GetField ("" + m_lv).GetField ("100").i;
		}

		/// <summary>
		/// The first 0.5 s of a hold turns the inject particles on but moves no exp; at max level
		/// the hold is ended through InjectEnd.
		/// </summary>
		private void Update ()
		{
			if (touchState != TouchState.OnTouch) { return; }
	
			touchTimer									+= Time.deltaTime;
			m_injectParticle1.SetActive (true);
			m_injectParticle2.SetActive (true);
			if (touchTimer < 0.5f) { return; }

			if (m_lv == m_maxLv) {
				InjectEnd ();
				return;
			}

			int addExp;
			int beforeExp										= m_exp;

			// Per-frame exp, not scaled by deltaTime, rises linearly with hold time from minRate
			// at m_AccelStartTime to maxRate at m_AccelEndTime, is clamped outside that span, then
			// truncated. With m_nextExp 1000 and the defaults: minRate 20, maxRate 240, a ≈ 5.79,
			// b ≈ 8.42, so 1 s gives 14.2, clamped to 20; 20 s gives 124; 40 s gives 240.
			var maxItemTime										= 50f;
			var minRate											= 1f   * m_nextExp / maxItemTime;
			var maxRate											= m_MaxAddRate * m_nextExp / maxItemTime;
			var touchTimeA										= m_AccelStartTime;
			var touchTimeB										= m_AccelEndTime;
			var a												= (maxRate - minRate) / (touchTimeB - touchTimeA);
			var b												= -(maxRate * touchTimeA - minRate * touchTimeB) / (touchTimeB - touchTimeA);
			addExp												= (int)Mathf.Clamp (a * touchTimer + b, minRate, maxRate);

			// 表示
			if (m_charaExpDefault < (m_injectExp + addExp)) {
				addExp											= (m_charaExpDefault - m_injectExp);
			}
			// Reaching the level's requirement counts only the amount needed, raises the level,
			// restarts exp at 0 and rereads the marks; the rest of that frame's step is dropped.
			if (m_nextExp > m_exp + addExp) {
				m_exp											+= addExp;
				m_injectExp										+= addExp;
				m_controller.EnhancementView.nextExp.text		= m_nextExp.ToString();
			} else {
				addExp											= m_nextExp - m_exp;
				m_injectExp										+= addExp;
				m_lv++;
				m_exp											= 0;
				setNextExp ();
				m_controller.EnhancementView.SetCharaLevel (m_lv.ToString ());
				m_controller.EnhancementView.PlayLevelupEffect (m_lv);
				App.PlaySound ("UNIT_CHARA_LEVEL_UP_OK");
			}

			var particles										= new List<GameObject> ();

			// 特定の値超えたとき
			if(beforeExp < m_exp) {
				if(m_exp == m_nextExp20 || (beforeExp - m_nextExp20) * (m_exp - m_nextExp20) < 0) {
					particles.Add (Instantiate (prefabs.purpleParticle) as GameObject);
					particles[particles.Count - 1].transform.parent					= m_meshFilter.transform.parent;
					particles[particles.Count - 1].transform.localPosition			= particlePos["purple"];
					App.PlaySound ("UNIT_CHARA_LEVEL_UP_20_PER");
				} else if (m_exp == m_nextExp40 || (beforeExp - m_nextExp40) * (m_exp - m_nextExp40) < 0) {
					particles.Add (Instantiate (prefabs.blueParticle) as GameObject);
					particles[particles.Count - 1].transform.parent					= m_meshFilter.transform.parent;
					particles[particles.Count - 1].transform.localPosition			= particlePos["blue"];
					App.PlaySound ("UNIT_CHARA_LEVEL_UP_20_PER");
				} else if (m_exp == m_nextExp60 || (beforeExp - m_nextExp60) * (m_exp - m_nextExp60) < 0) {
					particles.Add (Instantiate (prefabs.greenParticle) as GameObject);
					particles[particles.Count - 1].transform.parent					= m_meshFilter.transform.parent;
					particles[particles.Count - 1].transform.localPosition			= particlePos["green"];
					App.PlaySound ("UNIT_CHARA_LEVEL_UP_20_PER");
				} else if (m_exp == m_nextExp80 || (beforeExp - m_nextExp80) * (m_exp - m_nextExp80) < 0) {
					particles.Add (Instantiate (prefabs.yellowParticle) as GameObject);
					particles[particles.Count - 1].transform.parent					= m_meshFilter.transform.parent;
					particles[particles.Count - 1].transform.localPosition			= particlePos["yellow"];
					App.PlaySound ("UNIT_CHARA_LEVEL_UP_20_PER");
				}
			} else if (beforeExp > m_exp) {
				particles.Add (Instantiate (prefabs.redParticle) as GameObject);
				particles[particles.Count - 1].transform.parent						= m_meshFilter.transform.parent;
				particles[particles.Count - 1].transform.localPosition				= particlePos["red"];
				particles.Add (Instantiate (prefabs.rainbowParticle) as GameObject);
				particles[particles.Count - 1].transform.parent						= m_meshFilter.transform.parent;
				particles[particles.Count - 1].transform.localPosition				= particlePos["rainbow"];
			}

			if (particles.Count > 0) {
				Util.SetTimeout (0.5f, () => {
					foreach (GameObject particle in particles) {
						Destroy (particle);
					}
				});
			}

			if (isInjectStartSoundEnd && isInjectingSoundEnd) {
				isInjectingSoundEnd								= false;
				App.PlaySound ("UNIT_CHARA_LEVEL_UP_DOING");
				Util.SetTimeout (() => {
					isInjectingSoundEnd								= true;
				}, 4.2f);
			}

			var percent = (float)m_exp / (float)m_nextExp;
			RefreshMeshCircle (percent);
			m_charaExp.text						= (m_charaExpDefault - m_injectExp).ToString();
			m_controller.EnhancementView.nextExp.text			= (m_nextExp - m_exp).ToString();
			m_debugText.text									= (percent * 100).ToString ();
		}

		/// <summary>
		/// Index i is 1 when i &lt;= 360 × percent, so 0.25 gives 91 ones (0 to 90). The first 350
		/// entries are then moved to the end, so the filled run starts at index 10. Only the
		/// vertices change; the triangles and UVs stay those Start built.
		/// </summary>
		private void RefreshMeshCircle (float percent)
		{
			var vals												= new List<float> ();
			for (var i = 0; i < 360; i++) {
				if (i <= 360 * percent) {
					vals.Add (1);
				} else {
					vals.Add (0);
				}
			}
			var MESH_DIV                                            = 9;
			var _firstVals                                          = vals.GetRange (0, vals.Count - 1 - MESH_DIV);
			vals.RemoveRange (0, vals.Count - 1 - MESH_DIV);
			vals.AddRange (_firstVals);
			m_meshFilter.sharedMesh.vertices						= CreateExpMesh.CalcurateVertices (vals);
		}

		/// <summary>
		/// Accepts a press only from NotTouch once the map has loaded, and opens the sound-loop
		/// gates 4.4 s after the start sound begins.
		/// </summary>
		public void InjectStart ()
		{
			if (touchState == TouchState.NotTouch && m_charaExpMap != null) {
				m_controller.EnhancementView.UpCircle();
				touchState						= TouchState.OnTouch;
				App.PauseBgm ();
				App.PlaySound ("UNIT_CHARA_LEVEL_UP_START");
				Util.SetTimeout (() => {
					isInjectStartSoundEnd								= true;
					isInjectingSoundEnd									= true;
				}, 4.4f);
			}
		}

		/// <summary>
		/// The sound and BGM lines run on every call, even with no active press; everything after
		/// the state check runs only for an active press.
		/// </summary>
		public void InjectEnd ()
		{
			App.StopSound ();
			App.PlaySound ("UNIT_CHARA_LEVEL_UP_END");
			App.ResumeBgm ();

			if (touchState != TouchState.OnTouch) { return; }

			touchState							= TouchState.OnTouchEnd;
			touchTimer							= 0;

			m_injectParticle1.SetActive (false);
			m_injectParticle2.SetActive (false);

			setNextExp ();

			// Exp のマスを補完する
			if (m_exp < m_nextExp20) {
				m_injectExp                     -= m_exp;
				m_from                          = m_exp;
				m_to                            = 0;
				m_exp                           = 0;
			} else if (m_exp < m_nextExp40) {
				m_injectExp                     -= m_exp - m_nextExp20;
				m_from                          = m_exp;
				m_to                            = m_nextExp20;
				m_exp                           = m_nextExp20;
			} else if (m_exp < m_nextExp60) {
				m_injectExp                     -= m_exp - m_nextExp40;
				m_from                          = m_exp;
				m_to                            = m_nextExp40;
				m_exp                           = m_nextExp40;
			} else if (m_exp < m_nextExp80) {
				m_injectExp                     -= m_exp - m_nextExp60;
				m_from                          = m_exp;
				m_to                            = m_nextExp60;
				m_exp                           = m_nextExp60;
			} else if (m_exp < m_nextExp100) {
				m_injectExp                     -= m_exp - m_nextExp80;
				m_from                          = m_exp;
				m_to                            = m_nextExp80;
				m_exp                           = m_nextExp80;
			}

			var keptExp				= m_injectExp;
			var restExp				= m_charaExpDefault - keptExp;

			// As val runs from m_from down to m_to over 0.3 s, the remaining label grows, the pool
			// label counts back up to restExp (the pool after the refund), and the ring follows
			// val over the level's "100" mark.
			iTween.ValueTo(
				gameObject,
				iTween.Hash(
					"from",         	m_from,
					"to",           	m_to,
					"time",     		0.3f,
					"easetype", 		"easeInExpo",
					"onupdate",         (System.Action<float>)((float val) => {
						m_controller.EnhancementView.nextExp.text		= "" + (int)(m_nextExp - val);
						m_charaExp.text									= "" + (restExp - (int)(val - m_to));
						m_debugText.text								= (val / (int)m_charaExpMap.GetField ("" + m_lv).GetField ("100").n * 100).ToString();
						RefreshMeshCircle (val / (float)m_charaExpMap.GetField ("" + m_lv).GetField ("100").n);
					}),
					"oncomplete",       new System.Action(() => {
						m_controller.EnhancementView.DownCircle();
						touchState										= TouchState.NotTouch;
					})
				)
			);

			// The request is skipped when nothing was kept. m_injectExp is cleared before sending,
			// so the next press starts from zero unless the request fails.
			var param				= new Hashtable ();
			param.Add ("ucId", m_controller.selectUserCharaId);
			param.Add ("iExp", m_injectExp);
			if (m_injectExp == 0) {
				return;
			}
			m_injectExp				= 0;
			UiController.GetInstance().NativeSceneManager.ShowCommunicating ();
			HTTP.AjaxRequest (
				"chara/inject",
				param,
				(data) => {
					UiController.GetInstance().NativeSceneManager.HideLoading ();
					// Rebuilds the character list in its existing order, replacing each entry
					// whose id appears in the response; ids found only in the response are not
					// added.
					var userCharas		= data.GetField ("userCharas");
					var list			= new JSONObject();
					// 新規分があれば上書き
					foreach (JSONObject json in UserCharaModelManager.I.Json.list) {
						var	jModel			= json;
						var ienumerable	= userCharas.list.ToArray().Where (
							j => (int)((JSONObject)j).GetField ("id").n == (int)jModel.GetField ("id").n
						);
						var num			= ienumerable.Count ();
						if (num > 0) {
							JSONObject changeJson		= (JSONObject)ienumerable.ElementAt (0);
							list.Add (changeJson);
						} else {
							list.Add (jModel);
						}
					}
					UserCharaModelManager.I.Json		= list;
					m_controller.EnhancementView.OnShow ();
				},
				(requestError) => {
					m_injectExp			+= keptExp;
				},
				null,
				() => {
					UiController.GetInstance().NativeSceneManager.HideLoading ();
				}
			);
		}

		/// <summary>
		/// Clears the batch with no request and returns straight to NotTouch; m_lv and m_exp keep
		/// their values and only the marks are reread.
		/// </summary>
		public void InjectCancel ()
		{
			App.StopSound ();
			App.ResumeBgm ();
			touchState							= TouchState.NotTouch;
			touchTimer							= 0;
			m_injectExp							= 0;
			m_controller.EnhancementView.DownCircle();
			m_injectParticle1.SetActive (false);
			m_injectParticle2.SetActive (false);

			setNextExp ();
		}
	}
}
