/*
 * Each LateUpdate during battle or tutorial, rebuilds a list of circles for field units and pushes
 * overlapping circles apart in one pass over all pairs. It writes the results to the
 * UnitThumbAnimator transforms while keeping their z, then hides every unit's chara image.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// サムネイルの重なりを制御するクラス.
/// </summary>
public class UnitThumbManager : MonoBehaviour
{
	/// <summary>
	/// サムネイルのコリジョン情報.
	/// </summary>
	public class ThumbCollision
	{
		public Vector3 pos;
		public float r { get; private set; }
		public float m { get; private set; }
		public MonoBehaviour mono { get; private set; }
		public Vector3 vec;

		public ThumbCollision(Vector3 pos, float r, float m, Vector3 vec, MonoBehaviour mono)
		{
			Reset( pos, r, m, vec, mono);
		}

		public void Reset(Vector3 pos, float r, float m, Vector3 vec, MonoBehaviour mono)
		{
			// Positions are kept flat in z, so overlap is measured in the screen plane.
			this.pos = Vector3.Scale(pos, new Vector3(1, 1, 0));
			this.r = r;
			this.m = m;
			this.vec = vec;
			this.mono = mono;
		}

		public void UpdatePos()
		{
			if(mono is UnitThumbAnimator){
				float zdepth = mono.transform.position.z;
				mono.transform.position = this.pos + new Vector3(0, 0, zdepth);
			}
		}

		
	}

	/// <summary>サムネイルというか、UnityのmonoBehaviorを継承しているものを管理している.</summary>
	List<ThumbCollision> thumbCollisions = new List<ThumbCollision>();

	void LateUpdate()
	{
		//必要なもろもろがなかったら抜ける
		if(Singleton<BattleController>.I.state != BattleController.State.InBattle && Singleton<BattleController>.I.state!=BattleController.State.InTutorial) return;

		// With no units, the previous frame's list is not rebuilt and is resolved again.
		if(Singleton<BattleController>.I.units.Count > 0){
			SetThumbCollitions();
		}

		if (Time.frameCount % 1 == 0)
		{
			for (int i = 0; i < thumbCollisions.Count; i++)
				for (int j = i + 1; j < thumbCollisions.Count; j++)
					CalcCollistionWith(thumbCollisions[i], thumbCollisions[j]);
			UpdateThumbsPositions();
		}

		foreach(Unit u in Singleton<BattleController>.I.units){
			u.ShowCharaImage(false);
		}

	}

	void UpdateThumbsPositions()
	{
		for (int i = 0; i < thumbCollisions.Count; i++) thumbCollisions[i].UpdatePos();
	}

	void CalcCollistionWith(ThumbCollision a, ThumbCollision b)
	{
		// Infinite mass marks an immovable circle; two such circles are never separated.
		if (float.IsInfinity(a.m) && float.IsInfinity(b.m)) return;

		float d = (b.pos - a.pos).sqrMagnitude;

		float R = Mathf.Pow(a.r + b.r, 2);

		// Overlap is pushed out along the line between the centres. Radii 1 and 1 at distance 1.5
		// move each circle by 0.25, so they end 2 apart; if one mass is infinite, the other takes
		// the full 0.5.
		if (d < R)
		{
			float length = (b.pos - a.pos).magnitude;
			float overlap = a.r + b.r;
			Vector3 pushDir = (b.pos - a.pos).normalized;
			float offset_a, offset_b;
			if (float.IsInfinity(a.m))
			{
				offset_a = 0; offset_b = overlap - length;
			}
			else if (float.IsInfinity(b.m))
			{
				offset_a = overlap - length; offset_b = 0;
			}
			else
			{
				offset_a = (overlap - length) / 2; offset_b = (overlap - length) / 2;
			}

			a.pos = a.pos - pushDir * (offset_a);
			b.pos = b.pos + pushDir * (offset_b);
			
			// The drift vector is applied only in frames where the pair overlaps.
			a.pos += a.vec;
			b.pos += b.vec;
		}
	}

	/// <summary>
	/// サムネイルのコリジョン情報をセットする.
	/// </summary>
	void SetThumbCollitions()
	{
		List<Unit> playerUnits = Singleton<BattleController>.I.units;
		thumbCollisions.Clear();

		foreach (Unit unit in playerUnits)
		{

			if (unit.inField == false) continue;

			var existing = unit.GetThumbCollider();
			if (existing != null) thumbCollisions.Add(existing);

			float unitRadius = unit.thumbAnimator.m_size;
			// No drift when the unit has no collider of its own.
			Vector3 unitVec = existing != null ? existing.pos - unit.thumbAnimator.transform.position : Vector3.zero;
			ThumbCollision data;

			float unitSize = 1.0f;
			// The relationUnits count plus one indexes the size table; without relation units the
			// scale stays 1.
			if(unit.relationUnits != null) unitSize = Const.BattleCharaSize[unit.relationUnits.Count + 1].scale;
			
			
			Vector3 unitPosition = Singleton<BattleCameraUI>.I.GetPositionFrom3DPos(unit.unitModel.GetRootPos() + 0.5f * unitSize * Vector3.up);
			
			// The radius is the animator's m_size and the mass is 1. The centre sits two radii
			// above the projected head, the same offset UnitThumbAnimator uses.
			data = new ThumbCollision(unitPosition + new Vector3(0, unitRadius * 2, 0), unitRadius, 1, unitVec * 1f / 100, unit.thumbAnimator);
			
			thumbCollisions.Add(data);
			
			
			
		}

	}
}
