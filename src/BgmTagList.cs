/*
 * Exposes serialized tag/BGM-id pairs as a dictionary from tag to id, built lazily from the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class BgmTagList : DataClassBase {
	[SerializeField] List<BgmMap> m_list = new List<BgmMap>();
	Dictionary<string, int> m_map;

	public Dictionary<string, int> map {
		get {
			if (m_map == null) {
				m_map = new Dictionary<string, int>();
				foreach (var item in m_list) {
					// A repeated tag makes Add throw.
					m_map.Add(item.tag, item.bgmId);
				}
			}
			return m_map;
		}
	}

	[System.Serializable]
	public class BgmMap {
		public string tag;
		public int bgmId;
	}
}
