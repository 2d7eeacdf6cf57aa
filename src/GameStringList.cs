/*
 * Exposes serialized key/value string pairs as a dictionary built lazily from the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameStringList : DataClassBase {

	[SerializeField] List<GameString> m_list = new List<GameString>();
	Dictionary<string, string> m_map;

	public Dictionary<string, string> map {
		get {
			// Built once on first read; later m_list changes are not reflected.
			if (m_map == null) {
				m_map = new Dictionary<string, string>();
				foreach (var item in m_list) {
					m_map.Add(item.key, item.val);
				}
			}
			return m_map;
		}
	}

	[System.Serializable]
	public class GameString {
		public string key;
		public string val;
	}
}
