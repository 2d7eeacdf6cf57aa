/*
 * Groups the serialized talk rows by talkId into lists, built on first read of map, with each
 * group's rows in serialized order.
 */
using UnityEngine;
using System.Collections.Generic;

public class TalkList : DataClassBase
{
	[SerializeField]
	List<TalkDataset> m_list = new List<TalkDataset>();
	
	[System.Serializable]
	public class TalkDataset
	{
		public int talkId;
		public int page;
		public int charaId;
		public string name;
		public string desc;
		public string effect;
	}
	
	Dictionary<int, List<TalkDataset>> m_map;
	public Dictionary<int, List<TalkDataset>> map
	{
		get
		{
			if(m_map == null) {
				m_map = new Dictionary<int, List<TalkDataset>>();
				foreach(var one in m_list) {
					if(!m_map.ContainsKey(one.talkId)) {
						m_map.Add(one.talkId, new List<TalkDataset>());
					}
					m_map[one.talkId].Add(one);
				}
			}
			return m_map;
		}
	}

	public List<TalkDataset> GetTalkList(int talkId)
	{
		// An unknown talkId makes the dictionary indexer throw KeyNotFoundException instead of
		// returning null or an empty list.
		return map[talkId];
	}
}
