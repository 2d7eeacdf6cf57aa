/*
 * Adds or refreshes a unit's marker on the mini map. A new point gets a side-specific marker, a
 * face thumbnail when the unit has a character image, and a hidden combine label. Every call then
 * repositions the marker.
 */
using UnityEngine;

public partial class MiniMap : MonoBehaviour
{
	/// <summary>
	/// ユニットの印をミニマップに足す. 既にあれば場所を直すだけ. 味方と敵で印が違い, キャラ画像のある駒は顔も出す.
	/// </summary>
	public void AddUnit(Unit u)
	{
		// Points are matched by reference to the unit, so calling again for the same unit only
		// moves its marker.
		var point = m_points.Find(p => p.battleObject == u);
		if (point == null)
		{
			point = new Point();
			point.battleObject = u;
			var prefab = BattleSideHelper.IsSameSideWith(u.battleSide, BattleSide.Own) ? m_prefabPointOwn : m_prefabPointEnemy;
			if (prefab != null)
			{
				// With no prefab for that side, point.obj stays null and the position step below
				// is skipped.
				point.obj = (SpriteRenderer)Instantiate(prefab, Vector3.zero, Quaternion.identity);
				point.obj.transform.parent = transform;
			}
			// A charaImageId of 0 means no thumbnail.
			if (m_prefabCharaThumb != null && u.charaImageId != 0)
			{
				point.charaThumb = (Tallafen.Battle.MiniMap_CharaThumb)Instantiate(m_prefabCharaThumb, Vector3.zero, Quaternion.identity);
				point.charaThumb.transform.parent = transform;
				point.charaThumb.Init(u);
			}
			if (m_prefabCombineText != null)
			{
				point.combineText = (SpriteRenderer)Instantiate(m_prefabCombineText, Vector3.zero, Quaternion.identity);
				point.combineText.transform.parent = transform;
				// Created hidden; other code decides when it shows.
				point.combineText.gameObject.SetActive(false);
			}
			m_points.Add(point);
		}
		if (point.obj != null)
		{
			// 駒の印は水晶 (-5) より手前.
			point.obj.transform.localPosition = WorldPosToMiniMapPoint(u.pos, -10);
			// The marker's visibility follows inField on every call.
			point.obj.gameObject.SetActive(u.inField);
		}
	}
}
