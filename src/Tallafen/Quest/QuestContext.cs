/*
 * Holds one quest mode's selections and the user data loaded for it. Screens write their choices
 * into the Selected properties, and later screens read them back. SetStages turns the stage
 * entries into StageInfo lists grouped by level. GetCoopUserCharasFromSelectDeck joins the
 * selected deck with UserCharas for co-op play.
 */
using System.Linq;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Quest
{
	/// <summary>
	/// What the player has chosen on the quest screens and the user models they read: one
	/// instance per kind of quest, kept by QuestManager.
	/// </summary>
	public class QuestContext
	{
		// ユーザーモデル
		// (読み込まれたとき、パーティはメインデッキ「dN」から始める)
		public JSONObject My { get { return m_My; } set { m_My = value; if (value != null && value.GetField("dN") != null) SelectedDeckNum = value.GetField("dN").i; } }
		/// <summary>
		/// Backing field; assign it through My so that the main deck number is picked up.
		/// </summary>
		private JSONObject m_My;
		public JSONObject UserCharas { get; set; }
		public JSONObject UserDecks { get; set; }
		public JSONObject UserUnits { get; set; }
		public JSONObject UserItems { get; set; }

		// 選択状態
		public int SelectedChapterId { get; set; }
		public int SelectedStoryId { get; set; }
		public int SelectedStageId { get; set; }
		public int SelectedLevel { get; set; }
		public int SelectedCategoryId { get; set; }
		public BattleType SelectedBattleType { get; set; }
		public QuestController.FriendInfo SelectedFriendUser { get; set; }
		public int SelectedItemId { get; set; }
		public int SelectedUserItemId { get; set; }
		/// <summary>
		/// Matched against each deck's "id". It defaults to 1 and is overwritten by "dN" every time
		/// My is assigned a model that has that field.
		/// </summary>
		public int SelectedDeckNum { get; set; }

		public bool IsNextAutoPlay { get; set; }
		public bool IsLastStageInStory { get; set; }
		public bool IsShowClearTimePopup { get; set; }

		/// <summary>
		/// ステージ一覧: the stages of the selected story, by level number.
		/// </summary>
		public Dictionary<int, List<QuestController.StageInfo>> Stages { get; private set; }

		// 協力プレイ
		public CoopStageModel.CoopStage CoopStage { get; set; }
		public RoomModel.UserLobby CurrentLobby { get; set; }
		public CoopPlayerNum PlayerNum { get; set; }

		/// <summary>
		/// Stages is created here, so SetStages and readers never see it null.
		/// </summary>
		public QuestContext()
		{
			SelectedLevel = 1;
			SelectedDeckNum = 1;
			SelectedBattleType = BattleType.SINGLE;
			PlayerNum = CoopPlayerNum.TWO;
			Stages = new Dictionary<int, List<QuestController.StageInfo>>();
		}

		/// <summary>
		/// Fills Stages from the "stages" of quest/stage-list: every entry goes to the list of its
		/// "level", in the order given.
		/// </summary>
		public void SetStages(JSONObject stages)
		{
			// Stages from an earlier call are dropped, so the table only holds the latest list.
			Stages.Clear();
			foreach (JSONObject obj in stages.list)
			{
				var info = new QuestController.StageInfo();
				info.type = (QuestController.StageInfo.TYPE)obj.GetField("type").i;
				info.chapterId = obj.GetField("chapterId").i;
				info.storyId = obj.GetField("storyId").i;
				info.stageId = obj.GetField("id").i;
				info.level = obj.GetField("level").i;
				info.name = obj.GetField("title").str;
				// Optional fields default to 0, false or an empty string when absent; the other
				// fields are read unconditionally.
				info.episodeNo = obj.HasField("episodeNo") ? obj.GetField("episodeNo").i : 0;
				info.episodeCondition = obj.HasField("episodeCondition") ? obj.GetField("episodeCondition").i : 0;
				info.episodeParameter = obj.HasField("episodeParameter") ? obj.GetField("episodeParameter").i : 0;
				info.pos = new UnityEngine.Vector2(obj.GetField("x").n, obj.GetField("y").n);
				info.isNew = obj.GetField("newFlg").b;
				info.isClear = obj.GetField("clearFlg").b;
				info.isLock = obj.GetField("lockFlg").b;
				info.isEffect = obj.HasField("effectFlg") && obj.GetField("effectFlg").b;
				info.isNextAutoPlay = obj.HasField("nextAutoPlay") && obj.GetField("nextAutoPlay").b;
				info.isLastStageInStory = obj.HasField("lastStageInStory") && obj.GetField("lastStageInStory").b;
				info.stageTermText = obj.HasField("termText") ? obj.GetField("termText").str : string.Empty;
				info.isOpenStage = obj.HasField("openStage") && obj.GetField("openStage").b;
				info.isShowClearTimePopup = obj.HasField("showClearTimePopup") && obj.GetField("showClearTimePopup").b;
				info.imgPath = obj.GetField("imgPath");
				info.buttonInfo = obj.GetField("buttonInfo");
				// Entries keep their given order within each level: levels 1, 1, 2 give Stages[1]
				// two entries and Stages[2] one.
				if (!Stages.ContainsKey(info.level))
				{
					Stages.Add(info.level, new List<QuestController.StageInfo>());
				}
				Stages[info.level].Add(info);
			}
		}

		/// <summary>
		/// The characters of the selected deck, in deck order; empty positions (ucId 0) are
		/// skipped.
		/// </summary>
		public List<CoopUserChara> GetCoopUserCharasFromSelectDeck()
		{
			var result = new List<CoopUserChara>();
			// Ids are compared as numbers through the float "n" value.
			var deck = UserDecks.list.Cast<JSONObject>().FirstOrDefault(j => j.GetField("id").n == SelectedDeckNum);
			if (deck == null)
			{
				return result;
			}
			foreach (JSONObject unit in deck.GetField("units").list)
			{
				// Empty deck positions carry ucId 0 and are skipped, as are ids not found in
				// UserCharas, so the result can be shorter than the deck.
				int userCharaId = (int)unit.GetField("ucId").n;
				if (userCharaId <= 0)
				{
					continue;
				}
				var userChara = UserCharas.list.Cast<JSONObject>().FirstOrDefault(j => j.GetField("id").n == userCharaId);
				if (userChara == null)
				{
					continue;
				}
				var coopUserChara = CoopUserChara.ToObj(userChara);
				// The deck's ucId is stored on the converted character.
				coopUserChara.ucId = userCharaId;
				result.Add(coopUserChara);
			}
			return result;
		}
	}
}
