/*
 * Holds one storage item parsed from a JSON object by SetData, plus two costs assigned from
 * outside. A user item ID of -1 means not in use; the constructor, a null "ugsi" field and Expired
 * all reset to it, with a default expiration date.
 */
using System;
using UnityEngine;


namespace Tallafen.Farm
{
	public class StorageItemData
	{
		public int ItemId { get { return m_ItemId; } }
		public string Desc { get { return m_Desc; } }
		public int Count { get { return m_Count; } }
		public int EffectiveTime { get { return m_EffectiveTime; } }
		/// <summary>
		/// Whole days from seconds, truncated: 172800 gives 2, and 200000 also gives 2.
		/// </summary>
		public int EffectiveDays { get { return m_EffectiveTime / 86400; } }
		public int ManaCost { get { return m_ManaCost; } }
		public int CookieCost { get { return m_CookieCost; } }
		public int UserItemId { get { return m_UserItemId; } }
		public bool IsInUse { get { if (m_UserItemId == DEFAULT_USER_ITEM_ID) return false; else return true; } }
		public DateTime ExpirationDate { get { return m_ExpirationDate; } }
		/// <summary>
		/// SetData never sets these two; they keep whatever the caller assigns.
		/// </summary>
		public int FullCost { get { return m_FullCost; } set { m_FullCost = value; } }
		public int GrowCost { get { return m_GrowCost; } set { m_GrowCost = value; } }
		private int m_ItemId;
		private string m_Desc;
		private int m_Count;
		private int m_EffectiveTime;
		private int m_ManaCost;
		private int m_CookieCost;
		private int m_UserItemId;
		private DateTime m_ExpirationDate;
		private int m_FullCost;
		private int m_GrowCost;

		private readonly int DEFAULT_USER_ITEM_ID = -1;

		public StorageItemData()
		{
			m_UserItemId = DEFAULT_USER_ITEM_ID;
		}

		public void SetData(JSONObject data)
		{
			m_ItemId = (int)data.GetField("id").n;
			m_Desc = data.GetField("desc").str;
			m_Count = (int)data.GetField("count").n;
			m_EffectiveTime = (int)data.GetField("time").n;
			m_ManaCost = (int)data.GetField("money").n;
			m_CookieCost = (int)data.GetField("gold").n;

			// When "ugsi" is present its id and "eAt" date are read; DateTime.Parse throws on a
			// string it cannot parse.
			JSONObject ugsi = data.GetField("ugsi");
			if (ugsi.type == JSONObject.Type.NULL) {
				m_UserItemId = DEFAULT_USER_ITEM_ID;
				m_ExpirationDate = default(DateTime);
			} else {
				m_UserItemId = (int)ugsi.GetField("id").n;
				m_ExpirationDate = DateTime.Parse(ugsi.GetField("eAt").str);
			}
		}

		public void Expired()
		{
			m_UserItemId = DEFAULT_USER_ITEM_ID;
			m_ExpirationDate = default(DateTime);
		}
	}
}
