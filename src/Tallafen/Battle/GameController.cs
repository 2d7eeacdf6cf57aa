/*
 * Global holder of character master data, created on the first GetInstance call, with lookups by
 * ID that make a fallback entry on demand.
 */
using System.Collections.Generic;

namespace Tallafen.Battle
{
	/// <summary>
	/// ゲーム全体で使うマスターデータを持つ.
	/// </summary>
	public class GameController
	{
		/// <summary>
		/// キャラクターのマスターデータ. 無い ID は ID をそのまま画像 ID とするデータを作る.
		/// </summary>
		public class PlayerCharaMasterDataManager_
		{
			private Dictionary<int, PlayerCharaMasterData> m_datas = new Dictionary<int, PlayerCharaMasterData>();

			public void Add(PlayerCharaMasterData data)
			{
				// A later Add with the same Id replaces the earlier entry.
				m_datas[data.Id] = data;
			}

			public PlayerCharaMasterData GetPlayerCharaMasterData(int id)
			{
				PlayerCharaMasterData data;
				if (!m_datas.TryGetValue(id, out data))
				{
					// The fallback uses the ID as Ai and as body bundle name with ArtId 1, so ID
					// 42 gives bundle "42"; it is cached, so later calls return this same object.
					data = new PlayerCharaMasterData() { Id = id, Ai = id, ArtId = 1, BodyBundleName = id.ToString() };
					m_datas[id] = data;
				}
				return data;
			}
		}

		private static GameController s_instance;

		public static GameController GetInstance()
		{
			if (s_instance == null)
			{
				s_instance = new GameController();
			}
			return s_instance;
		}

		private PlayerCharaMasterDataManager_ m_PlayerCharaMasterDataManager = new PlayerCharaMasterDataManager_();

		public PlayerCharaMasterDataManager_ PlayerCharaMasterDataManager
		{
			get { return m_PlayerCharaMasterDataManager; }
		}
	}
}
