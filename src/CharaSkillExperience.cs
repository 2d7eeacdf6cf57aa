/*
 * Turns the serialized level and exp rows into a dictionary on first read of map and reuses it
 * after that; Dictionary.Add throws if a level appears twice.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharaSkillExperience : DataClassBase
{
	[SerializeField]
	List<SkillExpMap> m_list = new List<SkillExpMap>();

	[System.Serializable]
	public class SkillExpMap
	{
		public int level;
		public int exp;
	}
	
	Dictionary<int,int> m_map;
	public Dictionary<int,int> map
	{
		get
		{
			if(m_map == null) {
				m_map = new Dictionary<int, int>();
				foreach(var one in m_list) {
					m_map.Add(one.level, one.exp);
				}
			}
			return m_map;
		}
	}
}
