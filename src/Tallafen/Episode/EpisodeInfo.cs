using System.Collections.Generic;

namespace Tallafen.Episode
{
	/// <summary>
	/// エピソード情報.
	/// </summary>
	public class EpisodeInfo
	{

		/// <summary>
		/// エンディング未取得の場合に設定する値.
		/// </summary>
		public static int ENDING_NONE_ID = -1;

		/// <summary>
		/// トレーラー未取得の場合に設定する値.
		/// </summary>
		public static int TRAILER_NONE_ID = -1;

		/// <summary>
		/// ストーリーガチャ未取得の場合に設定する値.
		/// </summary>
		public static int STORY_GACHA_NONE_ID = -1;


		/// <summary>
		/// エピソード情報.
		/// </summary>
		private Episode m_episode; 

		/// <summary>
		/// Gets or sets the episode.
		/// </summary>
		/// <value>The episode.</value>
		public Episode episode {
			// Null until assigned, since the constructor sets nothing.
			get { return this.m_episode; }
			set { this.m_episode = value; }
		}

		/// <summary>
		/// ユーザ名.
		/// </summary>
		private string m_username;

		/// <summary>
		/// Gets or sets the username.
		/// </summary>
		/// <value>The username.</value>
		public string username {
			get { return this.m_username; }
			set { this.m_username = value; }
		}

		/// <summary>
		/// キャラクター名.
		/// </summary>
		private Dictionary<string,string> m_charanames;

		/// <summary>
		/// Gets or sets the charanames.
		/// </summary>
		/// <value>The charanames.</value>
		public Dictionary<string,string> charanames {
			// The dictionary reference itself is stored, so changes made through it after
			// assignment are visible to every holder of this record; it is null until set.
			get { return this.m_charanames; }
			set { this.m_charanames = value; }
		}

		/// <summary>
		/// エンディングID.
		/// </summary>
		private int m_endingId;

		/// <summary>
		/// Gets or sets the ending identifier.
		/// </summary>
		/// <value>The ending identifier.</value>
		public int endingId {
			// Holds ENDING_NONE_ID (-1) when no ending has been obtained, so callers should test
			// for -1 before treating the value as a real ending.
			get { return this.m_endingId; }
			set { this.m_endingId = value; }
		}

		/// <summary>
		/// トレーラーID.
		/// </summary>
		private int m_trailerId;

		/// <summary>
		/// Gets or sets the trailer identifier.
		/// </summary>
		/// <value>The trailer identifier.</value>
		public int trailerId {
			// Holds TRAILER_NONE_ID (-1) when no trailer has been obtained; any id lookup must
			// exclude -1 first.
			get { return this.m_trailerId; }
			set { this.m_trailerId = value; }
		}

		/// <summary>
		/// ストーリーガチャID.
		/// </summary>
		private int m_storyGachaId;

		/// <summary>
		/// Gets or sets the story gacha identifier.
		/// </summary>
		/// <value>The story gacha identifier.</value>
		public int storyGachaId {
			// Holds STORY_GACHA_NONE_ID (-1) when no story gacha has been obtained; compare
			// against that constant rather than against zero.
			get { return this.m_storyGachaId; }
			set { this.m_storyGachaId = value; }
		}

		/// <summary>
		/// ストーリーガチャで選択可能な数.
		/// </summary>
		private int m_numberOfStoryGashaCharacters;

		/// <summary>
		/// Gets or sets the number of story gasha characters.
		/// </summary>
		/// <value>The number of story gasha characters.</value>
		public int numberOfStoryGashaCharacters {
			// Stored as given with no range check, so zero or a negative count reaches callers
			// unchanged.
			get { return this.m_numberOfStoryGashaCharacters; }
			set { this.m_numberOfStoryGashaCharacters = value; }
		}

		/// <summary>
		/// エンディングキャラ一覧.
		/// </summary>
		private List<EndingMeta> m_endingMetaList;

		/// <summary>
		/// Gets or sets the ending meta list.
		/// </summary>
		/// <value>The ending meta list.</value>
		public List<EndingMeta> endingMetaList {
			// Null until assigned; an empty list and a missing list are different states for
			// callers.
			get { return this.m_endingMetaList; }
			set { this.m_endingMetaList = value; }
		}

		/// <summary>
		/// 選択式エンディングキャラ一覧.
		/// </summary>
		private List<EndingCharaMeta> m_endingCharaMetaList;

		/// <summary>
		/// Gets or sets the ending chara meta list.
		/// </summary>
		/// <value>The ending chara meta list.</value>
		public List<EndingCharaMeta> endingCharaMetaList {
			get { return this.m_endingCharaMetaList; }
			set { this.m_endingCharaMetaList = value; }
		}

	}
}
