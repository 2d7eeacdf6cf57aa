using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Battle
{
	/// <summary>
	/// 戦闘フィールド. 大きさ (-fieldX..fieldX, -fieldY..fieldY), 壁と水場, 経路ノードを持つ.
	/// </summary>
	public class BattleField : MonoBehaviour
	{
		public float fieldX;
		public float fieldY;

		private List<Wall> m_walls = new List<Wall>();
		private List<Node> m_nodes = new List<Node>();

		/// <summary>
		/// 矢印でユニットを動かせる範囲. フィールド全体.
		/// </summary>
		public Rect arrowMoveRect
		{
			get { return new Rect(-fieldX, -fieldY, fieldX * 2, fieldY * 2); }
		}

		/// <summary>
		/// フィールド配下の壁とノードを集める. FieldManager がノードと壁を作った後に呼ぶ.
		/// </summary>
		public void Init()
		{
			m_walls = GetComponentsInChildren<Wall>(true).ToList();
			m_nodes = FindObjectsOfType<Node>().ToList();
		}

		/// <summary>
		/// 地点 (半径 radius) が通常の壁にかかるか.
		/// </summary>
		public bool WallTest(Vector3 point, float radius)
		{
			return Test(point, radius, Wall.Type.normal) != null;
		}

		/// <summary>
		/// 地点 (半径 radius) が通常の壁にかかるか. かかった時は hit にその壁の当たり (collider) が入る.
		/// </summary>
		public bool WallTest(Vector3 point, out RaycastHit hit, float radius)
		{
			return Test(point, radius, Wall.Type.normal, out hit);
		}

		/// <summary>
		/// from から to への線分 (半径 radius) が通常の壁を横切るか.
		/// </summary>
		public bool WallTest(Vector3 from, Vector3 to, float radius)
		{
			// 線分を壁の大きさより細かく刻んで調べる.
			var d = new Vector2(to.x - from.x, to.z - from.z);
			int steps = Mathf.Max(1, Mathf.CeilToInt(d.magnitude / 0.25f));
			for (int i = 0; i <= steps; i++)
			{
				if (WallTest(Vector3.Lerp(from, to, (float)i / steps), radius))
				{
					return true;
				}
			}
			return false;
		}

		public bool WaterTest(Vector3 point, float radius)
		{
			return Test(point, radius, Wall.Type.water) != null;
		}

		/// <summary>
		/// from から to への線分 (半径 radius) が水場を横切るか.
		/// </summary>
		public bool WaterTest(Vector3 from, Vector3 to, float radius)
		{
			var d = new Vector2(to.x - from.x, to.z - from.z);
			int steps = Mathf.Max(1, Mathf.CeilToInt(d.magnitude / 0.25f));
			for (int i = 0; i <= steps; i++)
			{
				if (WaterTest(Vector3.Lerp(from, to, (float)i / steps), radius))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// WallTest(Vector3, out RaycastHit, float) の水場版.
		/// </summary>
		public bool WaterTest(Vector3 point, out RaycastHit hit, float radius)
		{
			return Test(point, radius, Wall.Type.water, out hit);
		}

		/// <summary>
		/// 壁に埋まった地点から抜け出すためのノード. 壁を挟まずに行ける一番近いノード, 無ければ一番近いノード.
		/// </summary>
		public Node GetNodeForPoint(Vector3 point, RaycastHit hit)
		{
			Node nearest = null;
			Node nearestOpen = null;
			float d1 = float.MaxValue, d2 = float.MaxValue;
			foreach (var n in m_nodes)
			{
				if (n == null) continue;
				var d = (n.transform.position - point).sqrMagnitude;
				if (d < d1) { d1 = d; nearest = n; }
				if (d < d2 && !WallTest(point, n.transform.position, 0f)) { d2 = d; nearestOpen = n; }
			}
			return nearestOpen ?? nearest;
		}

		/// <summary>
		/// かかった壁を, その真上から真下への Collider.Raycast で当てて hit を作る.
		/// </summary>
		private bool Test(Vector3 point, float radius, Wall.Type type, out RaycastHit hit)
		{
			hit = new RaycastHit();
			var w = Test(point, radius, type);
			if (w == null)
			{
				return false;
			}
			var c = w.GetComponent<Collider>();
			var b = c.bounds;
			var top = new Vector3(Mathf.Clamp(point.x, b.min.x, b.max.x), b.max.y + 1f, Mathf.Clamp(point.z, b.min.z, b.max.z));
			c.Raycast(new Ray(top, Vector3.down), out hit, Mathf.Infinity);
			return true;
		}

		private Wall Test(Vector3 point, float radius, Wall.Type type)
		{
			foreach (var w in m_walls)
			{
				if (w == null || w.type != type) continue;
				var c = w.GetComponent<Collider>();
				if (c == null) continue;
				var b = c.bounds;
				// 高さは見ない. 平面上で壁の箱を radius だけ広げて含むか.
				if (point.x >= b.min.x - radius && point.x <= b.max.x + radius &&
				    point.z >= b.min.z - radius && point.z <= b.max.z + radius)
				{
					return w;
				}
			}
			return null;
		}
	}
}
