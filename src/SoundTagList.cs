/*
 * Maps serialized tags to their bgmId values through a dictionary built once, on first read of
 * map; Dictionary.Add throws on a repeated tag.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundTagList : DataClassBase
{
	[SerializeField]
	List<SoundMap> m_list = new List<SoundMap>();
	
	[System.Serializable]
	public class SoundMap
	{
		public string tag;
		public int bgmId;
	}
	
	Dictionary<string,int> m_map;
	public Dictionary<string,int> map
	{
		get
		{
			if(m_map == null) {
				m_map = new Dictionary<string, int>();
				foreach(var one in m_list) {
					m_map.Add(one.tag, one.bgmId);
				}
			}
			return m_map;
		}
	}
}
