/*
 * Draws up to six enhancement and six weakening status icons on sprite slots in a ring around the
 * unit. Init must run first to create the twelve slot renderers. ShowIcon and HideIcon then give
 * each StatusType the lowest free slot on its side, or free that slot, and clear the opposite side
 * when an effect flips direction. Stage maps record which slot each status holds, and icon maps
 * turn a StatusType into its sprite. Each change is returned as a SettingIconInfo.
 */
using System.Collections.Generic;
using Tallafen.Battle;
using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// ステータスのエフェクトを計算するクラス.
	/// </summary>
	public class UnitStatusIcon : MonoBehaviour
	{
		/// <summary>
		/// UnitStatusIconの情報.
		/// </summary>
		[System.Serializable]
		private class UnitStatusIconInfo
		{
			/// <summary>
			/// 種類.
			/// </summary>
			public UnitStatus.StatusType type;

			/// <summary>
			/// UnitStatusIcon用スプライト.
			/// </summary>
			public Sprite sprite;
		}
		
		/// <summary>
		/// 通常技効果Type パラメータ.
		/// </summary>
		public class SettingIconInfo
		{
			/// <summary>上昇下降のType.</summary>
			public enum Type
			{
				/// <summary>上昇.</summary>
				Up,
				/// <summary>下降.</summary>
				Down
			}
			
			/// <summary>スプライト.</summary>
			public Sprite sprite;
			/// <summary>上昇下降のType.</summary>
			public Type type;
			/// <summary>
			/// Slot index 0 to 5 within its own side's list, not within all twelve.
			/// </summary>
			public int pos;
			/// <summary>ステータスの種類.</summary>
			public UnitStatus.StatusType statusType;
			/// <summary>
			/// True for entries that describe a freed slot. Those carry no sprite and keep type at
			/// its default Up, even for weaken slots.
			/// </summary>
			public bool isRemove = false;
		}

		/// <summary>
		/// 上昇系のステータスアイコン.
		/// </summary>
		[SerializeField] private List<UnitStatusIconInfo> m_EnhanceIconList;

		/// <summary>
		/// 下降系のステータスアイコン.
		/// </summary>
		[SerializeField] private List<UnitStatusIconInfo> m_WeakenIconList;

		/// <summary>
		/// 上昇系の表示するステータスのエフェクトのポジション情報.
		/// </summary>
		private List<SpriteRenderer> m_EnhanceEffectPos = new List<SpriteRenderer>();

		/// <summary>
		/// 下降系の表示するステータスのエフェクトのポジション情報.
		/// </summary>
		private List<SpriteRenderer> m_WeakenEffectPos = new List<SpriteRenderer>();

		/// <summary>
		/// 上昇系の表示しているステータスのステートマップ.
		/// </summary>
		private Dictionary<UnitStatus.StatusType, int> m_EnhanceStageMap = new Dictionary<UnitStatus.StatusType, int>();

		/// <summary>
		/// 下降系の表示しているステータスのステートマップ.
		/// </summary>
		private Dictionary<UnitStatus.StatusType, int> m_WeakenStageMap = new Dictionary<UnitStatus.StatusType, int>();

		/// <summary>
		/// ステータスのエフェクトを表示するマップ.
		/// </summary>
		private Dictionary<UnitStatus.StatusType, Sprite> m_EnhanceIconMap;

		/// <summary>
		/// ステータスのエフェクトを表示するマップ.
		/// </summary>
		private Dictionary<UnitStatus.StatusType, Sprite> EnhanceIconMap
		{
			get
			{
				// Built once, on first use, from the serialized list. A repeated type in that list
				// makes Add throw, and a type missing from it makes later lookups throw.
				if (m_EnhanceIconMap == null)
				{
					m_EnhanceIconMap = new Dictionary<UnitStatus.StatusType, Sprite>();

					foreach (UnitStatusIconInfo item in m_EnhanceIconList)
					{
						m_EnhanceIconMap.Add(item.type, item.sprite);
					}
				}

				return m_EnhanceIconMap;
			}
		}
		
		/// <summary>
		/// ステータスのエフェクトを表示するマップ.
		/// </summary>
		private Dictionary<UnitStatus.StatusType, Sprite> m_WeakenIconMap;

		/// <summary>
		/// ステータスのエフェクトを表示するマップ.
		/// </summary>
		private Dictionary<UnitStatus.StatusType, Sprite> WeakenIconMap
		{
			get
			{
				// Same lazy build as EnhanceIconMap, from the weaken list.
				if (m_WeakenIconMap == null)
				{
					m_WeakenIconMap = new Dictionary<UnitStatus.StatusType, Sprite>();
					
					foreach (UnitStatusIconInfo item in m_WeakenIconList)
					{
						m_WeakenIconMap.Add(item.type, item.sprite);
					}
				}
				
				return m_WeakenIconMap;
			}
		}
		
		public void ClearStatusIcon(Unit unit)
		{
			// Only own-side units have their thumbnail's status icons removed, one call per
			// StatusType value, including IconNone and DefenseToCrystal. Icons on this object are
			// hidden for every side.
			if (unit.battleSide == BattleSide.Own)
			{
				foreach (UnitStatus.StatusType t in System.Enum.GetValues(typeof(UnitStatus.StatusType))) unit.CharaThumb.RemoveStatusIconMap(t);				
			}

			HideUnitStatusIcon();
		}

		/// <summary>
		/// ステータスアンドエフェクトを非表示.
		/// </summary>
		private void HideUnitStatusIcon()
		{
			// Loops over every slot, since slots are handed out from 0 and any slot
			// below 6 can be in use.
			for (int i = 0; i < m_EnhanceEffectPos.Count; i++)
			{
				if (m_EnhanceEffectPos[i].gameObject != null)
				{
					m_EnhanceEffectPos[i].sprite = null;
				}
			}

			for (int i = 0; i < m_WeakenEffectPos.Count; i++)
			{
				if (m_WeakenEffectPos[i].gameObject != null)
				{
					m_WeakenEffectPos[i].sprite = null;
				}
			}

			// Emptying both stage maps frees all slots, so the next status shown takes slot 0
			// again.
			m_EnhanceStageMap.Clear();
			m_WeakenStageMap.Clear();
		}
		
		/// <summary>
		/// ユニットが持っているステータスエフェクト用の座標を設定.
		/// </summary>
		public void Init()  
		{                   
			for (int i = 0; i < 6 * 2; i++)
			{
				// Twelve points 30 degrees apart on a radius of 40: slot i sits at 120 - 30i
				// degrees, so i = 1 is straight up at (0, 40). Slots 0 to 5 run from 120 down to
				// -30 degrees for enhancements, and slots 6 to 11 run from -60 round to 150 for
				// weakenings.
				float x = 40 * Mathf.Cos(Mathf.Deg2Rad * (-30 * i + 120));
				float y = 40 * Mathf.Sin(Mathf.Deg2Rad * (-30 * i + 120));

				GameObject go = new GameObject("StateIcon_" + i);
				go.transform.parent = transform;
				go.transform.localPosition = new Vector3(x, y, -1);


				SpriteRenderer emptySprite = go.AddComponent<SpriteRenderer>();

				if (i < 6)
				{
					m_EnhanceEffectPos.Add(emptySprite);
				}
				else
				{
					m_WeakenEffectPos.Add(emptySprite);
				}
			}

			// view のレイヤーを ui に変更
			Util.ChangeLayersRecursively(transform, "BattleUI");
		}
		
		/// <summary>
		/// ステータスアンドエフェクトを表示.
		/// </summary>
		/// <param name="item">ステータスアイテム.</param>
		/// <returns>表示・非表示にしたアイコンの情報.</returns>
		public List<SettingIconInfo> ShowIcon(UnitStatus.Item item)
		{
			// Holds zero to two changes: a removal from the opposite side, then a new slot on this
			// side. For example, with Attack shown weakened in slot 2, an UP Attack item yields a
			// removal at pos 2 followed by an Up entry at the lowest free enhancement slot.
			List<SettingIconInfo> pahList = new List<SettingIconInfo>();
			SettingIconInfo setParam = null;

			switch (item.Effect)
			{
				case UnitStatus.EffectType.UP:
					// 下降系表示されていたら、非表示に
					setParam = HideWeaken(item.Status);
					if (setParam != null) pahList.Add(setParam);
					// 表示
					setParam = ShowEnhance(item.Status);
					if (setParam != null) pahList.Add(setParam);

					break;
				case UnitStatus.EffectType.DOWN:
					// 上昇系表示されていたら、非表示に
					setParam = HideEnhance(item.Status);
					if (setParam != null) pahList.Add(setParam);
					// 表示
					setParam = ShowWeaken(item.Status);
					if (setParam != null) pahList.Add(setParam);

					break;
				default:
					break;
			}

			return pahList;
		}
		
		/// <summary>
		/// ステータスアンドエフェクトを非表示.
		/// </summary>
		/// <param name="item">ステータスアイテム.</param>
		public SettingIconInfo HideIcon(UnitStatus.Item item)
		{
			// Returns null when the status is not shown on the side named by the item's effect.
			SettingIconInfo setParam = null;

			switch (item.Effect)
			{
				case UnitStatus.EffectType.UP:
					setParam = HideEnhance(item.Status);
					break;
				case UnitStatus.EffectType.DOWN:
					setParam = HideWeaken(item.Status);
					break;
				default:
					break;
			}

			return setParam;
		}
		
		/// <summary>
		/// ステータスアンドエフェクトを表示.
		/// </summary>
		/// <param name="type">ステータスの種類.</param>
		private SettingIconInfo ShowEnhance(UnitStatus.StatusType type)
		{
			// A status already shown returns null and keeps its slot; so does a new status when
			// all six slots are taken.
			if (!m_EnhanceStageMap.ContainsKey(type))
			{
				for (int i = 0; i < 6; i++)
				{
					// Takes the lowest free slot: with slots 0 and 2 in use, the status gets slot
					// 1.
					if (!m_EnhanceStageMap.ContainsValue(i))
					{
						m_EnhanceStageMap.Add(type, i);

						SpriteRenderer emptySprite = m_EnhanceEffectPos[i];
						emptySprite.sprite = EnhanceIconMap[type];

						// For enhancement entries, type is left at Up, its default.
						return new SettingIconInfo() { sprite = emptySprite.sprite, pos = i, statusType = type };
					}
				}
			}

			return null;
		}
		
		/// <summary>
		/// ステータスアンドエフェクトを非表示.
		/// </summary>
		/// <param name="type">ステータスの種類.</param>
		private SettingIconInfo HideEnhance(UnitStatus.StatusType type)
		{
			if (m_EnhanceStageMap.ContainsKey(type))
			{
				int num = m_EnhanceStageMap[type];

				// Only the sprite is cleared; the slot's renderer stays for reuse.
				m_EnhanceEffectPos[num].sprite = null;
				m_EnhanceStageMap.Remove(type);

				return new SettingIconInfo() { pos = num, statusType = type, isRemove = true };
			}

			return null;
		}
		
		/// <summary>
		/// ステータスアンドエフェクトを表示.
		/// </summary>
		/// <param name="type">ステータスの種類.</param>
		private SettingIconInfo ShowWeaken(UnitStatus.StatusType type)
		{
			if (!m_WeakenStageMap.ContainsKey(type))
			{
				// Same slot search as ShowEnhance, over the weaken slots.
				for (int i = 0; i < 6; i++)
				{
					if (!m_WeakenStageMap.ContainsValue(i))
					{
						m_WeakenStageMap.Add(type, i);
						
						SpriteRenderer emptySprite = m_WeakenEffectPos[i];
						emptySprite.sprite = WeakenIconMap[type];
						
						return new SettingIconInfo() { sprite = emptySprite.sprite, type = SettingIconInfo.Type.Down, pos = i, statusType = type };
					}
				}
			}
			
			return null;
		}

		/// <summary>
		/// ステータスアンドエフェクトを非表示.
		/// </summary>
		/// <param name="type">ステータスの種類.</param>
		private SettingIconInfo HideWeaken(UnitStatus.StatusType type)
		{
			if (m_WeakenStageMap.ContainsKey(type))
			{
				int num = m_WeakenStageMap[type];

				m_WeakenEffectPos[num].sprite = null;
				
				m_WeakenStageMap.Remove(type);

				return new SettingIconInfo() { pos = num, statusType = type, isRemove = true };
			}
			
			return null;
		}
	}
}
