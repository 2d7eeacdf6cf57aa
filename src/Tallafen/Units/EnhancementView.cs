/*
 * Enhancement screen with two modes chosen before it is shown. In level-up mode, CharaInject
 * spends stored experience on the base character; in compo mode, a chosen material character is
 * consumed. OnShow reloads the My model for the stored experience, then ShowBaseUserChara reads
 * the base and material from the cached user-character list. A level gained while injecting is
 * only flagged by PlayLevelupEffect and is reported on the next ShowBaseUserChara run, compared
 * against the level recorded on the previous run. After a compo, the cached list is rewritten
 * locally and the result popups are chained before OnShow refreshes.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Units
{
	/// <summary>
	/// 強化画面：ベースキャラ（UnitController.selectUserCharaId）のレベルアップ（経験値注入、CharaInject）と
	/// 素材キャラ（materialUserId）との合成
	/// 合成は chara/compo { ucId, materialUcId } → { userCharas:[更新分], deleteUcId }。スキルレベル（sLv、skill の nm・maxLv）が
	/// 上がったときはレベルの結果の後にスキルの結果を出す
	/// </summary>
	public class EnhancementView : ViewBase<UnitController>
	{
		public enum FieldState
		{
			LEVELUP,
			COMPO,
		}

		[SerializeField] private GameObject m_LevelUpField;
		[SerializeField] private GameObject m_CompoField;
		[SerializeField] private TextMesh m_CharaName;
		[SerializeField] private TextMesh m_CharaLevel;
		[SerializeField] private TextMesh m_NextExp;
		[SerializeField] private TextMesh m_MyCharaExp;
		[SerializeField] private TextMesh m_MaterialName;
		[SerializeField] private GameObject m_ExpInjectButton;
		[SerializeField] private GameObject m_OtherUnitButton;
		[SerializeField] private GameObject m_CompoCircle;
		[SerializeField] private GameObject m_CompoStartButton;
		[SerializeField] private GameObject m_AddMaterial;
		[SerializeField] private GameObject m_LevelupEffect;
		[SerializeField] private LevelupResultPopup m_LevelupResultPopup;
		[SerializeField] private CompoResultLevelPopup m_CompoResultLevelPopup;
		[SerializeField] private CompoResultSkillPopup m_CompoResultSkillPopup;

		/// <summary>
		/// Selects which of the two fields OnShow activates and which branch ShowBaseUserChara
		/// fills.
		/// </summary>
		private FieldState m_CurrentFieldState = FieldState.LEVELUP;
		private JSONObject m_BaseUserChara;
		/// <summary>
		/// Base level recorded at the end of each ShowBaseUserChara run, used as the before level
		/// in the level-up result.
		/// </summary>
		private int m_LevelBeforeInject;
		/// <summary>
		/// Set by PlayLevelupEffect and cleared when the result popup opens, so one flagged session
		/// yields one popup however many levels were gained.
		/// </summary>
		private bool m_LevelUpPending;

		#region properties
		public FieldState currentFieldState { get { return m_CurrentFieldState; } }
		public GameObject ExpInjectButton { get { return m_ExpInjectButton; } }
		public GameObject OtherUnitButton { get { return m_OtherUnitButton; } }
		public GameObject compoCircle { get { return m_CompoCircle; } }
		public GameObject compoStartButton { get { return m_CompoStartButton; } }
		public TextMesh nextExp { get { return m_NextExp; } }
		public TextMesh myCharaExp { get { return m_MyCharaExp; } }
		/// <summary>合成の素材に選んだユーザキャラID</summary>
		public int materialUserId { get; set; }
		/// <summary>ベースキャラのレア度</summary>
		public int BaseCharaRarity { get; private set; }

		// チュートリアル用フラグ
		public bool TutorialLevelupFlag { get; private set; }
		public bool TutorialLevelupResultOK { get; private set; }
		public bool TutorialCompoStart { get; set; }
		public bool TutorialCompoFlag { get; private set; }
		public bool TutorialCompoResultOK { get; private set; }
		#endregion

		/// <summary>
		/// レベルアップの画面にする（ベースはこの後一覧で選ぶ）
		/// </summary>
		public void ShowLevelUpField()
		{
			m_CurrentFieldState = FieldState.LEVELUP;
			// Clearing the material means switching mode never carries a material over from the
			// other mode.
			materialUserId = 0;
		}

		/// <summary>
		/// 合成の画面にする（ベースはこの後一覧で選ぶ）
		/// </summary>
		public void ShowCompoField()
		{
			m_CurrentFieldState = FieldState.COMPO;
			materialUserId = 0;
		}

		public override void OnShow()
		{
			m_LevelUpField.SetActive(m_CurrentFieldState == FieldState.LEVELUP);
			m_CompoField.SetActive(m_CurrentFieldState == FieldState.COMPO);
			m_LevelupEffect.SetActive(false);

			// 貯めた経験値（ce）は注入で減るので、見せるたびにサーバーから読み直す（CharaInject.Init もここから数える）
			ModelManager<MyModelManager, MyModel>.I.GetModel((JSONObject my) => {
				if (my.GetField("ce") != null)
				{
					m_MyCharaExp.text = my.GetField("ce").i.ToString();
				}
				ShowBaseUserChara();
			}, ShowBaseUserChara, true);
		}

		private void ShowBaseUserChara()
		{
			ModelManager<UserCharaModelManager, UserCharaModel>.I.GetModel((JSONObject userCharas) => {
				m_BaseUserChara = FindUserChara(userCharas, Controller.selectUserCharaId);
				if (m_BaseUserChara == null)
				{
					// If the selected id is missing from the list, nothing is updated and a
					// pending level-up stays flagged.
					return;
				}
				JSONObject chara = m_BaseUserChara.GetField("chara");
				BaseCharaRarity = chara != null && chara.GetField("r") != null ? chara.GetField("r").i : 0;
				m_CharaName.text = chara != null && chara.GetField("nm") != null ? chara.GetField("nm").str : string.Empty;
				int lv = m_BaseUserChara.GetField("lv").i;
				SetCharaLevel(lv.ToString());

				// 注入でレベルが上がっていれば結果を出す
				if (m_LevelUpPending)
				{
					m_LevelUpPending = false;
					// The max level falls back to the current level when maxLv is missing.
					ShowLevelupResult(m_LevelBeforeInject, lv, m_BaseUserChara.GetField("maxLv") != null ? m_BaseUserChara.GetField("maxLv").i : lv);
				}
				// Recording the level after the check makes it the baseline for the next
				// injection.
				m_LevelBeforeInject = lv;

				if (m_CurrentFieldState == FieldState.LEVELUP)
				{
					// 次のレベルまでの経験値（CharaInject がここから数える）
					m_NextExp.text = (m_BaseUserChara.GetField("nExp").i - m_BaseUserChara.GetField("exp").i).ToString();
					m_ExpInjectButton.GetComponent<CharaInject>().Init(Controller, m_BaseUserChara);
				}
				else
				{
					JSONObject material = FindUserChara(userCharas, materialUserId);
					JSONObject materialChara = material != null ? material.GetField("chara") : null;
					m_MaterialName.text = materialChara != null && materialChara.GetField("nm") != null ? materialChara.GetField("nm").str : string.Empty;
					// The add-material prompt shows whenever no cached character has
					// materialUserId.
					m_AddMaterial.SetActive(material == null);
				}
			}, null, false);
		}

		public override void OnTouchBackButton()
		{
			// Leaving drops the material choice and returns to the list in SELECT state.
			materialUserId = 0;
			Controller.currentListState = UnitController.ListState.SELECT;
			Controller.ChangeState(UnitController.UnitState.LIST);
		}

		/// <summary>
		/// 素材を選ぶ一覧へ
		/// </summary>
		public void OnTouchAddMaterial()
		{
			Controller.currentListState = UnitController.ListState.MATERIAL;
			Controller.ChangeState(UnitController.UnitState.LIST);
		}

		/// <summary>
		/// 素材追加の表示を消す（アニメーションイベントから）
		/// </summary>
		public void HideAddMaterial()
		{
			m_AddMaterial.SetActive(false);
		}

		public void SetCharaLevel(string level)
		{
			m_CharaLevel.text = level;
		}

		/// <summary>
		/// 注入中にレベルが上がった
		/// </summary>
		public void PlayLevelupEffect(int level)
		{
			m_LevelupEffect.SetActive(true);
			// Only the flag is set here; the result popup waits for the next ShowBaseUserChara
			// run.
			m_LevelUpPending = true;
			TutorialLevelupFlag = true;
		}

		/// <summary>
		/// 注入開始：経験値の円を広げる
		/// </summary>
		public void UpCircle()
		{
			iTween.ScaleTo(m_ExpInjectButton, iTween.Hash("scale", Vector3.one * 1.2f, "time", 0.2f));
		}

		/// <summary>
		/// 注入終了：経験値の円を戻す
		/// </summary>
		public void DownCircle()
		{
			iTween.ScaleTo(m_ExpInjectButton, iTween.Hash("scale", Vector3.one, "time", 0.2f));
		}

		/// <summary>
		/// ベースキャラのスキルレベルが最大か
		/// </summary>
		public bool isMaxBaseCharaSkillLevel()
		{
			if (m_BaseUserChara == null || m_BaseUserChara.GetField("sLv") == null)
			{
				return false;
			}
			JSONObject skill = m_BaseUserChara.GetField("skill");
			// False when the base, its sLv, its skill or the skill's maxLv is missing, so missing
			// data never counts as maxed.
			return skill != null && skill.GetField("maxLv") != null && m_BaseUserChara.GetField("sLv").i >= skill.GetField("maxLv").i;
		}

		/// <summary>
		/// 合成チュートリアルで使うキャラか
		/// </summary>
		public bool IsTutorialCompoCharaID(int cId)
		{
			return cId == State_Tutorial_Compo.SELECT_CHARA_ID;
		}

		/// <summary>
		/// 合成開始
		/// </summary>
		public void OnTouchCompoStartButton()
		{
			// Nothing happens until a material has been chosen, since materialUserId is 0 after
			// every reset.
			if (materialUserId <= 0)
			{
				return;
			}
			// 合成チュートリアル中はチュートリアルが許すまで押せない
			if (Controller.UiController.NativeSceneManager.TutorialManager.CurrentTutorialId == 503 && !TutorialCompoStart)
			{
				return;
			}
			// Levels are captured before the request so the popups can compare them with the
			// values after the update.
			int beforeLv = m_BaseUserChara != null ? m_BaseUserChara.GetField("lv").i : 0;
			int beforeSkillLv = m_BaseUserChara != null && m_BaseUserChara.GetField("sLv") != null ? m_BaseUserChara.GetField("sLv").i : 0;
			Hashtable param = new Hashtable();
			param.Add("ucId", Controller.selectUserCharaId);
			param.Add("materialUcId", materialUserId);
			UiController.GetInstance().NativeSceneManager.ShowCommunicating();
			HTTP.AjaxRequest("chara/compo", param, (JSONObject data) => {
				UiController.GetInstance().NativeSceneManager.HideLoading();
				JSONObject error = data.GetField("error") ?? data.GetField("message");
				if (error != null)
				{
					PopupDialog.I.OpenOk(error.str, (bType) => { });
					return;
				}
				// The lambda reads materialUserId when the reply arrives, so it must be used here,
				// before the next line resets it to 0.
				UpdateUserCharas(data.GetField("userCharas"), materialUserId);
				materialUserId = 0;
				TutorialCompoFlag = true;

				// The base is read back from the rewritten cache. If it is missing, the before
				// values are reused and the popup shows no change.
				JSONObject baseChara = FindUserChara(UserCharaModelManager.I.Json, Controller.selectUserCharaId);
				int afterLv = baseChara != null ? baseChara.GetField("lv").i : beforeLv;
				int maxLv = baseChara != null && baseChara.GetField("maxLv") != null ? baseChara.GetField("maxLv").i : afterLv;
				int afterSkillLv = baseChara != null && baseChara.GetField("sLv") != null ? baseChara.GetField("sLv").i : beforeSkillLv;
				JSONObject skill = baseChara != null ? baseChara.GetField("skill") : null;
				m_CompoResultLevelPopup.Init(() => {
					m_CompoResultLevelPopup.Hide(true);
					// The skill popup opens only when the skill level rose and skill data exists.
					// Either path ends in OnShow, which refreshes the screen.
					if (afterSkillLv <= beforeSkillLv || skill == null)
					{
						TutorialCompoResultOK = true;
						OnShow();
						return;
					}
					m_CompoResultSkillPopup.Init(() => {
						m_CompoResultSkillPopup.Hide(true);
						TutorialCompoResultOK = true;
						OnShow();
					}, Camera);
					m_CompoResultSkillPopup.SetSkillName(skill.GetField("nm") != null ? skill.GetField("nm").str : string.Empty);
					// With no skill maxLv, the new skill level is used as the maximum.
					m_CompoResultSkillPopup.SetSkillLevelBeforeAfter(beforeSkillLv, afterSkillLv, 0, 0, skill.GetField("maxLv") != null ? skill.GetField("maxLv").i : afterSkillLv);
					m_CompoResultSkillPopup.Show();
				}, Camera);
				m_CompoResultLevelPopup.SetLevelBeforeAfter(beforeLv, afterLv, maxLv);
				m_CompoResultLevelPopup.Show();
			});
		}

		private void ShowLevelupResult(int beforeLv, int afterLv, int maxLv)
		{
			m_LevelupResultPopup.Init(() => {
				m_LevelupResultPopup.Hide();
				TutorialLevelupResultOK = true;
			}, Camera);
			m_LevelupResultPopup.SetLevelBeforeAfter(beforeLv, afterLv, maxLv);
			m_LevelupResultPopup.Show();
		}

		private static JSONObject FindUserChara(JSONObject userCharas, int userCharaId)
		{
			if (userCharas == null || userCharas.list == null)
			{
				return null;
			}
			// Returns the first entry whose id equals userCharaId, or null for a null list or no
			// match.
			return userCharas.list.Cast<JSONObject>().FirstOrDefault(j => j.GetField("id") != null && j.GetField("id").i == userCharaId);
		}

		/// <summary>
		/// 更新されたキャラを上書きし、素材にしたキャラを除く
		/// </summary>
		private static void UpdateUserCharas(JSONObject changed, int deletedUserCharaId)
		{
			// Builds a new array from the cached list. The material's id is dropped, entries found
			// in changed are replaced by their new version, and the rest are kept. Ids in changed
			// that are not already cached are not added. For example, cached 1, 2, 3 with material
			// 3 and changed holding 1 give the new 1 and the old 2.
			JSONObject list = new JSONObject(JSONObject.Type.ARRAY);
			foreach (JSONObject json in UserCharaModelManager.I.Json.list)
			{
				int id = json.GetField("id").i;
				if (id == deletedUserCharaId)
				{
					continue;
				}
				JSONObject replaced = FindUserChara(changed, id);
				list.Add(replaced ?? json);
			}
			UserCharaModelManager.I.Json = list;
		}
	}
}
