/*
 * Manages the lab's 3D previews. It caches one model per unit type together with the level it was
 * built for. ShowModel reuses or rebuilds that model, hides the previous type, and places the
 * camera from per-type tables. An upgrade is a two-step flow: VerUpModel builds a hidden
 * replacement and spawns an effect, and OnCompleteUpgrade swaps the replacement in. For golems,
 * OnCompleteUpgrade then holds the Animator's IsUpgrade flag for half a second, which Update
 * counts down before returning to Idle. Sticks come from a serialized level-to-prefab list, and
 * golems come from UnitModelGenerator.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Battle;

namespace Tallafen.Farm
{
    /// <summary>
	/// 研究所の3Dを管理するクラス
	/// </summary>
	public class Lab3DManager : MonoBehaviour
    {
		#region Field

		/// <summary>
		/// バージョンアップ時のエフェクトプレハブ
		/// </summary>
		[SerializeField]
		private GameObject m_VerUpEffectPrefab;

		/// <summary>
		/// ユニット生成機
		/// </summary>
		[SerializeField]
		private UnitModelGenerator m_UnitGenerator;

		/// <summary>
		/// バトルスティックの情報リスト
		/// </summary>
		[SerializeField]
		private List<BattleStickInfo> m_BattleStickInfos = new List<BattleStickInfo>();
		/// <summary>
		/// バトルスティックの情報ディクショナリ
		/// </summary>
		private Dictionary<int, BattleStickInfo> m_BattleStickInfoDict;
		/// <summary>
		/// The dictionary is built from the serialized list on first access and is not rebuilt
		/// afterwards. Two entries with the same level make Dictionary.Add throw.
		/// </summary>
		public Dictionary<int, BattleStickInfo> BattleStickInfoDict
		{
			get 
			{
				if(m_BattleStickInfoDict == null) {
					// バトルスティック情報リストが空の時は作る
					m_BattleStickInfoDict = new Dictionary<int, BattleStickInfo>();
					foreach(BattleStickInfo info in m_BattleStickInfos) {
						m_BattleStickInfoDict.Add(info.m_Level, info);
					}
				}
				return m_BattleStickInfoDict;
			}
		}

		/// <summary>
		/// モデルをラップするトランスフォーム
		/// </summary>
		[SerializeField]
		private Transform m_ModelWrapperTrans;

		/// <summary>
		/// Moved and turned from the per-type tables below whenever a model is shown or an upgrade
		/// completes. The Stick entry sits higher and tilts 38 degrees down; the other entries look
		/// straight ahead.
		/// </summary>
		[SerializeField]
		private Transform m_CameraTrans;

		/// <summary>
		/// カメラポジションのディクショナリ
		/// </summary>
		private Dictionary<LabView.UnitType, Vector3> m_CameraPosDict = new Dictionary<LabView.UnitType, Vector3>()
		{
			{ LabView.UnitType.Stick,	new Vector3(0.0f, 3.2f, -4.1f) },
			{ LabView.UnitType.Fencer,	new Vector3(0.0f, -0.1f, -6.5f) },
			{ LabView.UnitType.Magician,new Vector3(0.0f, 0.0f, -6.5f) },
			{ LabView.UnitType.Angel,	new Vector3(0.0f, 0.15f, -6.5f) },
			{ LabView.UnitType.Devil,	new Vector3(0.0f, -0.1f, -6.5f)	},
			{ LabView.UnitType.Dragon,	new Vector3(0.0f, -0.1f, -6.5f) }
		};

		/// <summary>
		/// カメラ角度のディクショナリ
		/// </summary>
		private Dictionary<LabView.UnitType, Quaternion> m_CameraQuaDict = new Dictionary<LabView.UnitType, Quaternion>()
		{
			{ LabView.UnitType.Stick,	Quaternion.Euler(new Vector3(38.0f, 0.0f, 0.0f)) },
			{ LabView.UnitType.Fencer,	Quaternion.Euler(Vector3.zero) },
			{ LabView.UnitType.Magician,Quaternion.Euler(Vector3.zero) },
			{ LabView.UnitType.Angel,	Quaternion.Euler(Vector3.zero) },
			{ LabView.UnitType.Devil,	Quaternion.Euler(Vector3.zero) },
			{ LabView.UnitType.Dragon,	Quaternion.Euler(Vector3.zero) }
		};

		/// <summary>
		/// モデル情報
		/// </summary>
		private Dictionary<LabView.UnitType, ModelInfo> m_ModelInfoDict = new Dictionary<LabView.UnitType, ModelInfo>();

		/// <summary>
		/// バージョンアップ後のモデル
		/// </summary>
		private ModelInfo m_VerUpTempModel;

		/// <summary>
		/// 現在表示しているモデルのタイプ
		/// </summary>
		private LabView.UnitType m_CurrentModelType = LabView.UnitType.Stick;

		/// <summary>
		/// True while the post-upgrade animation plays. Update clears it when m_Timer runs out, and
		/// ChangeMotion ignores taps in the meantime.
		/// </summary>
		private bool m_IsUpgrade;

		private float m_Timer;
		/// <summary>
		/// Seconds that IsUpgrade stays on after OnCompleteUpgrade. At 60 frames per second that is
		/// about 30 Update calls.
		/// </summary>
		private readonly float TIMER_INTERBAL = 0.5f;

		/// <summary>
		/// モーション区分
		/// </summary>
		private enum MotionState
		{
			/// <summary>
			/// These values are sent as the Animator's State integer. ChangeMotion cycles through 1
			/// to 5 and never selects Dead.
			/// </summary>
			Idle = 1,
			Walk = 2,
			Attack = 3,
			Wish = 4,
			Victory = 5,
			Dead = 6,
		};

		/// <summary>
		/// ChangeMotion で最後に再生したモーション
		/// </summary>
		private MotionState m_MotionState = MotionState.Idle;

		#endregion

		/// <summary>
		/// 指定したタイプのモデルを表示する
		/// </summary>
		public void ShowModel(LabView.UnitType type, int level)
		{
			// A cached model is reused only when its level matches. A different level destroys it
			// and builds a new one, because CreateModel's Add would throw on an existing key.
			if(m_ModelInfoDict.ContainsKey(type)) {
				if(m_ModelInfoDict[type].Level != level) {
					// 現在の表示している物とレベルが違ったので、モデルを作り直す
					Destroy(m_ModelInfoDict[type].Obj);
					m_ModelInfoDict.Remove(type);
					CreateModel(type, level);
				}
			}
			else {
				CreateModel(type, level);
			}

			// 前に表示しているモデルを隠す
			if(m_ModelInfoDict.ContainsKey(m_CurrentModelType) && type != m_CurrentModelType) {
				m_ModelInfoDict[m_CurrentModelType].Obj.SetActive(false);
				m_ModelInfoDict[m_CurrentModelType].Obj.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
			}

			// Indexing the tables throws for any type without an entry, so every UnitType shown
			// must appear in both.
			m_CameraTrans.localPosition = m_CameraPosDict[type];
			m_CameraTrans.localRotation = m_CameraQuaDict[type];
			// 指定したモデルを表示する
			m_ModelInfoDict[type].Obj.SetActive(true);
			// 現在表示しているモデルを記憶
			m_CurrentModelType = type;
		}

		/// <summary>
		/// The replacement is built hidden, and the current type is switched so that
		/// OnCompleteUpgrade later swaps the right entry. The effect is instantiated at the
		/// prefab's own position with no parent.
		/// </summary>
		public void VerUpModel(LabView.UnitType type, int level)
		{
			// まだ作られていないのならいじったらダメー
			if(!m_ModelInfoDict.ContainsKey(type)) return;

			CreateVerUpModel(type, level);

			m_CurrentModelType = type;

			Instantiate(m_VerUpEffectPrefab);
		}

		/// <summary>
		/// 研究モデルを隠す
		/// </summary>
		public void HideModel()
		{
			// There is nothing to hide if no model exists yet for the current type, for example
			// before the first ShowModel.
			if(!m_ModelInfoDict.ContainsKey(m_CurrentModelType)) return;

			m_ModelInfoDict[m_CurrentModelType].Obj.SetActive(false);
			// 強化が完了しても、回転させておいた状態(180°から少しずれた状態)がいやだから、180°に戻しておく
			m_ModelInfoDict[m_CurrentModelType].Obj.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
		}

		/// <summary>
		/// バージョンアップ用のモデルを作る
		/// </summary>
		/// <param name="type">タイプ</param>
		/// <param name="level">レベル</param>
		private void CreateVerUpModel(LabView.UnitType type, int level)
		{
			// 以前のバージョンアップモデルは消しておく
			if(m_VerUpTempModel != null) {
				// Only one pending replacement exists at a time, so a second VerUpModel discards
				// the first.
				Destroy(m_VerUpTempModel.Obj);
				m_VerUpTempModel = null;
			}

			// スティック
			if(type == LabView.UnitType.Stick) {
				m_VerUpTempModel = CreateModelStick(level);
			}
			// ゴーレム
			else {
				// The cast converts by underlying value, so the golem members of LabView.UnitType
				// must share their numbers with Unit.Type.
				m_VerUpTempModel = CreateModelGolem((Unit.Type)type, level);
			}

			// The replacement stays hidden until OnCompleteUpgrade activates it.
			m_VerUpTempModel.Obj.SetActive(false);
		}

		/// <summary>
		/// 指定したタイプのレベルのモデルを作る
		/// </summary>
		/// <param name="type">タイプ</param>
		/// <param name="level">レベル</param>
		private void CreateModel(LabView.UnitType type, int level)
		{
			// スティック
			if(type == LabView.UnitType.Stick) {
				// Callers must remove an existing entry first, because Add throws on a duplicate
				// type.
				m_ModelInfoDict.Add(type, CreateModelStick(level));
			}
			// ゴーレム
			else {
				m_ModelInfoDict.Add(type, CreateModelGolem((Unit.Type)type, level));
			}
		}

		/// <remarks>
		/// ゴーレムプレハブはシーンにはないので。
		/// </remarks>
		public ModelInfo CreateModelGolem(Unit.Type type, int level)
		{
			// The model is generated as an own-side unit of the given type and level.
			UnitModelParameter param = new UnitModelParameter() {
				side = BattleSide.Own,
				baseType = type,
				level = level,
			};
			
			GameObject golemModel = m_UnitGenerator.Generate(param);
			// ChangeLayersRecursively visits only children, so the root layer is set here first to
			// cover the whole hierarchy.
			golemModel.layer = gameObject.layer; // 自分の親と同じレイヤーに
			ChangeLayersRecursively(golemModel.transform, gameObject.layer);
			golemModel.transform.parent = m_ModelWrapperTrans;
			golemModel.transform.localPosition = Vector3.zero;
			// The 180-degree turn around Y is the same facing that ShowModel and HideModel
			// restore.
			golemModel.transform.Rotate(new Vector3(0.0f, 180.0f, 0.0f));
			golemModel.name = type.ToString();

			Animator anim = golemModel.GetComponent<Animator>();
       		// The generated model must carry an Animator, because its controller is replaced with
       		// the golem's "Farm" animation.
       		anim.runtimeAnimatorController = AstHelper.LoadGolemAnimation(Ast.GolemAnimation, "Farm", UnitModelBoneType.None, type) as RuntimeAnimatorController;
			return new ModelInfo(level, golemModel);
		}

		/// <summary>
		/// レベルを指定してスティックを作る
		/// </summary>
		/// <remarks>
		/// ゴーレムプレハブはシーンにはないので。
		/// </remarks>
		public ModelInfo CreateModelStick(int level)
		{
			// Throws if no BattleStickInfo exists for this level.
			GameObject stickObj = Instantiate(BattleStickInfoDict[level].m_StickPrefab) as GameObject;
			stickObj.layer = gameObject.layer; // 自分の親と同じレイヤーに
			ChangeLayersRecursively(stickObj.transform, gameObject.layer);
			stickObj.transform.parent = m_ModelWrapperTrans;
			stickObj.transform.localPosition = Vector3.zero;
			stickObj.transform.Rotate(new Vector3(0.0f, 180.0f, 0.0f));
			stickObj.name = LabView.UnitType.Stick.ToString();	// nameが"Clone"になっているので、名前を変えてあげる
			return new ModelInfo(level, stickObj);
		}

		/// <summary>
		/// Recurses through every descendant but does not change trans itself.
		/// </summary>
		private void ChangeLayersRecursively(Transform trans, int layer)
		{
			foreach(Transform item in trans) {
				item.gameObject.layer = layer;
				ChangeLayersRecursively(item, layer);
			}
		}

		/// <summary>
		/// 指定したモデルを回す
		/// </summary>
		/// <param name="r">回す量</param>
		public void Rotate(Vector3 r)
		{
			// Rotation applies only to a current model that exists and is active. Transform.Rotate
			// with a Vector3 turns in local space.
			if(!m_ModelInfoDict.ContainsKey(m_CurrentModelType)) return;
			if(!m_ModelInfoDict[m_CurrentModelType].Obj.activeSelf) return;

			m_ModelInfoDict[m_CurrentModelType].Obj.transform.Rotate(r);
		}

		/// <summary>
		/// タップされたときモーションを切り替える
		/// Each tap plays the next motion of Idle, Walk, Attack, Wish and Victory, then starts
		/// over. Sticks have no Animator, and the upgrade motion is not interrupted.
		/// </summary>
		public void ChangeMotion()
		{
			if(m_CurrentModelType == LabView.UnitType.Stick || m_IsUpgrade || !m_ModelInfoDict.ContainsKey(m_CurrentModelType)) {
				return;
			}
			// Values of Victory or above, including Dead, wrap to Idle. m_MotionState is not reset
			// when the model changes or after an upgrade, so the next tap continues from the last
			// state.
			m_MotionState = (m_MotionState >= MotionState.Victory) ? MotionState.Idle : m_MotionState + 1;
			m_ModelInfoDict[m_CurrentModelType].Animator.SetInteger("State", (int)m_MotionState);
		}

		/// <summary>
		/// レベルアップ、バージョンアップが完了したとき呼ばれる
		/// </summary>
		public void OnCompleteUpgrade()
		{
			// The current type's old model is destroyed and the pending replacement takes its
			// slot. VerUpModel must have run first, or the slot receives null and the following
			// .Obj access throws.
			if(m_ModelInfoDict.ContainsKey(m_CurrentModelType)) {
				Destroy(m_ModelInfoDict[m_CurrentModelType].Obj);
				m_ModelInfoDict.Remove(m_CurrentModelType);
			}

			m_ModelInfoDict.Add(m_CurrentModelType, m_VerUpTempModel);
			m_VerUpTempModel = null;

			m_CameraTrans.localPosition = m_CameraPosDict[m_CurrentModelType];
			m_CameraTrans.localRotation = m_CameraQuaDict[m_CurrentModelType];
			m_ModelInfoDict[m_CurrentModelType].Obj.SetActive(true);

			// Only golems get the upgrade animation, because sticks have no Animator to drive.
			if(m_CurrentModelType != LabView.UnitType.Stick) {
				m_Timer = TIMER_INTERBAL;
				m_IsUpgrade = true;
				m_ModelInfoDict[m_CurrentModelType].Animator.SetBool("IsUpgrade", true);
			}
		}

		private void Update()
		{
			// Once the timer reaches zero, the flag is cleared and State is reset to Idle in the
			// same frame.
			if(m_IsUpgrade) {
				if(m_Timer > 0.0f) {
					m_Timer -= Time.deltaTime;
				}
				else {
					m_IsUpgrade = false;
					m_ModelInfoDict[m_CurrentModelType].Animator.SetBool("IsUpgrade", false);
					m_ModelInfoDict[m_CurrentModelType].Animator.SetInteger("State", (int)MotionState.Idle);
				}
			}
		}

		/// <summary>
		/// バトルスティックの情報クラス
		/// どこのレベルに何のプレハブを置くかの情報を持ってる
		/// インスペクタに表示する用なので、Serializableナブル。
		/// </summary>
		[System.Serializable()]
		public class BattleStickInfo
		{
			/// <summary>
			/// Sticks are looked up by level, so each level must appear only once in the serialized
			/// list.
			/// </summary>
			public int m_Level;
			public GameObject m_StickPrefab;
		}

		/// <summary>
		/// モデル情報クラス
		/// 作った各モデルのレベルを記憶しておくクラス
		/// </summary>
		public class ModelInfo
		{
			/// <summary>
			/// ゲームオブジェクト
			/// </summary>
			private GameObject m_Obj;

			/// <summary>
			/// アニメータ
			/// </summary>
			private Animator m_Animator;

			/// <summary>
			/// レベル
			/// </summary>
			private int m_Level;

			/// <summary>
			/// ShowModel compares this level with the requested one to decide whether to rebuild.
			/// </summary>
			public int Level {
				get {
					return m_Level;
				}
			}

			public GameObject Obj {
				get {
					return m_Obj;
				}
			}

			public Animator Animator {
				get {
					return m_Animator;
				}
			}

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="level">作ったモデルのレベル</param>
			/// <param name="Obj">作ったモデル</param>
			public ModelInfo(int level, GameObject Obj)
			{
				m_Level = level;
				m_Obj = Obj;
				// Looked up once at construction. GetComponent returns null when there is none, as
				// with sticks that have no Animator.
				m_Animator = m_Obj.GetComponent<Animator>();
			}
		}
	}
}
