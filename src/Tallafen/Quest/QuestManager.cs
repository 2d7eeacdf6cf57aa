using System;
using System.Collections;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest
{
	/// <summary>
	/// Holds what the quest screens select (one context each for the quest list, events and
	/// guerrilla stages) across scene changes, and sends the player into battle.
	/// </summary>
	public class QuestManager
	{
		static QuestManager m_Instance;
		public static QuestManager I
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = new QuestManager();
				}
				return m_Instance;
			}
		}

		QuestContext m_Context = new QuestContext();
		QuestContext m_EventContext = new QuestContext();
		QuestContext m_GuerrillaContext = new QuestContext();

		BattleType m_CurrentBattleType = BattleType.SINGLE;

		int m_QuestMaxLevel = 3;
		int m_LastChapterId = 99;
		int m_SealChapterId = 0;
		int m_SealStoryId = 0;

		public QuestContext GetContext() { return m_Context; }
		public QuestContext GetEventContext() { return m_EventContext; }
		public QuestContext GetGuerrillaContext() { return m_GuerrillaContext; }

		/// <summary>
		/// The context of the battle type last set: events have their own, and a single battle
		/// uses the guerrilla context while the guerrilla mode is the one chosen on the top menu.
		/// </summary>
		public QuestContext GetContextByType()
		{
			switch (m_CurrentBattleType)
			{
			case BattleType.EVENT:
				return m_EventContext;
			case BattleType.SINGLE:
				if (UiController.GetInstance().PrevQuestType == (int)Tallafen.Battle.QuestType.GUERRILLA)
				{
					return m_GuerrillaContext;
				}
				return m_Context;
			default:
				return m_Context;
			}
		}

		public void SetCurrentBattyeType(BattleType type)
		{
			m_CurrentBattleType = type;
		}

		public void SetQuestMaxLevel(int level) { m_QuestMaxLevel = level; }
		public void SetLastChapterId(int chapterId) { m_LastChapterId = chapterId; }
		public int GetLastChapterId() { return m_LastChapterId; }
		public void SetSealChapterId(int chapterId) { m_SealChapterId = chapterId; }
		public int GetSealChapterId() { return m_SealChapterId; }
		public void SetSealStoryId(int storyId) { m_SealStoryId = storyId; }
		public int GetSealStoryId() { return m_SealStoryId; }

		/// <summary>
		/// 出撃: asks the server for the battle of the selected stage, keeps the reply as
		/// "UserBattleCurrent" for the battle scene and opens it. onStart runs once the reply is
		/// kept, onError when the server refuses (after its popup is closed) or cannot be reached.
		/// </summary>
		public void StartBattle(Action onStart, Action onError)
		{
			QuestContext context = GetContextByType();
			Hashtable param = new Hashtable();
			param.Add("chapterId", context.SelectedChapterId);
			param.Add("storyId", context.SelectedStoryId);
			param.Add("stageId", context.SelectedStageId);
			param.Add("level", context.SelectedLevel);
			param.Add("categoryId", context.SelectedCategoryId);
			param.Add("deckNum", context.SelectedDeckNum);
			param.Add("friendUserId", context.SelectedFriendUser != null ? context.SelectedFriendUser.id : 0);
			param.Add("userItemId", context.SelectedUserItemId);

			UiController uiController = UiController.GetInstance();
			uiController.NativeSceneManager.ShowCommunicating();
			HTTP.AjaxRequest("quest/start-battle", param, (WWW www, byte[] bytes) => {
				uiController.NativeSceneManager.HideLoading();
				string jsonString = System.Text.Encoding.UTF8.GetString(bytes);
				JSONObject data = new JSONObject(jsonString);
				string error = data.HasField("error") ? data.GetField("error").str : (data.HasField("message") ? data.GetField("message").str : null);
				if (error != null)
				{
					PopupDialog.I.OpenOk(error, (PopupDialog.ButtonType bType) => {
						if (onError != null)
						{
							onError();
						}
					});
					return;
				}
				BundleInfoUtil.AddFieldData(jsonString, (fixedJsonString) => {
					if (onStart != null)
					{
						onStart();
					}
					OpenBattle(fixedJsonString);
				});
			}, (RequestError requestError) => {
				uiController.NativeSceneManager.HideLoading();
				if (onError != null)
				{
					onError();
				}
			});
		}

		/// <summary>
		/// 協力・対戦: the battle json that CoopManager got from the room goes the same way.
		/// </summary>
		public void StartCoop(string json)
		{
			OpenBattle(json);
		}

		void OpenBattle(string battleJson)
		{
			NativeSceneManager sceneManager = UiController.GetInstance().NativeSceneManager;
			sceneManager.GameData.BattleData.Clear();
			sceneManager.GameData.BattleData.AddField("UserBattleCurrent", battleJson);
			AstBundles.Get(NativeSceneManager.Scene.TallafenBattle, (astKeyList) => {
				// マップ: the battle's field and its lightmaps, as the tutorial's battle loads them
				JSONObject battle = new JSONObject(battleJson).GetField("userBattleCurrent");
				int mmId = battle != null && battle.HasField("mmId") ? (int)battle.GetField("mmId").i : 0;
				astKeyList.Add(AstHelper.Create(Ast.BattleField, mmId));
				astKeyList.Add(AstHelper.Create(Ast.BattleLightmap, mmId));
				// ゴーレム: the golems' models and skeletons, as the tutorial's battle loads them
				astKeyList.Add(AstHelper.CreateFromStr(Ast.GolemModel, "All"));
				astKeyList.Add(AstHelper.CreateFromStr(Ast.GolemModel, "Parts/Devil/DevilSkeleton"));
				astKeyList.Add(AstHelper.CreateFromStr(Ast.GolemModel, "Parts/Dragon/DragonSkeleton"));
				astKeyList.Add(AstHelper.CreateFromStr(Ast.GolemModel, "Parts/Human/HumanSkeleton"));
				sceneManager.OpenScene(NativeSceneManager.Scene.TallafenBattle.ToString(), astKeyList);
			});
		}
	}
}
