/*
 * Builds and updates a square-bounded fan mesh used as a radial fill. Vertex 0 is the centre, and
 * vertex k (k ≥ 1) points toward angle (k−1)·360/n degrees on a square of half-width 1, scaled by
 * vals[k−1]. Run makes the whole mesh once; CalcurateVertices is reused on its own to move the
 * vertices, since the triangles and UVs do not depend on vals.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Units
{
	public class CreateExpMesh
	{
		public static Mesh Run (List<float> vals)
		{
			// Triangles
			var triNum = vals.Count;
			var triangles = new int[triNum * 3];
			var uv = new Vector2[triNum + 1];
			// Triangle i is (0, i+1, i+2), and an index past n wraps to 1, so for n = 360 the last
			// triangle is (0, 360, 1) and closes the fan. A wedge has area only when both of its
			// outer values are non-zero.
			for (var i = 0; i < triNum; i++) {
				if (i == 0) {
					triangles [0 + i * 3] = 0;
					triangles [1 + i * 3] = i + 1;
					triangles [2 + i * 3] = i + 2;
				} else {
					triangles [0 + i * 3] = 0;
					triangles [1 + i * 3] = triangles [1 + (i - 1) * 3] + 1;
					triangles [2 + i * 3] = triangles [2 + (i - 1) * 3] + 1;
					if (triangles [1 + i * 3] > triNum) {
						triangles [1 + i * 3] = 1;
					}
					if (triangles [2 + i * 3] > triNum) {
						triangles [2 + i * 3] = 1;
					}
				}
			}

			// UV
			var uvOffset							= new Vector2 (0.5f, 0.525f);
			var uvDefaultOffset						= new Vector2 (0, 0);
			uv [0]									= uvOffset + uvDefaultOffset;
			// UVs use the same square directions, halved, turned by −90° (x, y becomes y, −x),
			// stretched by 1.05 and 1.06 and centred on (0.5, 0.525); the 0° direction (1, 0) ends
			// near (0.5, −0.005).
			for (var i = 1; i < uv.Length; i++) {
				var radian							= (i - 1) * (360f / vals.Count) * Mathf.Deg2Rad;
				var uvMoveOffset					= new Vector2 ();
				if (radian < (45 * Mathf.Deg2Rad)) {
					uvMoveOffset					= new Vector3 (1, Mathf.Tan(radian), 0);
				} else if (radian < (135 * Mathf.Deg2Rad)) {
					uvMoveOffset					= new Vector3 (-Mathf.Tan(radian + 90 * Mathf.Deg2Rad), 1, 0);
				} else if (radian < (225 * Mathf.Deg2Rad)) {
					uvMoveOffset					= new Vector3 (-1, -Mathf.Tan(radian), 0);
				} else if (radian < (315 * Mathf.Deg2Rad)) {
					uvMoveOffset					= new Vector3 (Mathf.Tan(radian + 90 * Mathf.Deg2Rad), -1, 0);
				} else {
					uvMoveOffset					= new Vector3 (1, Mathf.Tan(radian), 0);
				}
				uvMoveOffset						/= 2;
				var mv								= 1.05f;
				var my								= 1.06f;
				uv[i].x								= uvMoveOffset.x * Mathf.Cos (-90 * Mathf.Deg2Rad) - uvMoveOffset.y * Mathf.Sin (-90 * Mathf.Deg2Rad);
				uv[i].y								= uvMoveOffset.x * Mathf.Sin (-90 * Mathf.Deg2Rad) + uvMoveOffset.y * Mathf.Cos (-90 * Mathf.Deg2Rad);
				uv[i].x								*= mv;
				uv[i].y								*= my;
				uv[i]								+= uvOffset;
			}

			Mesh m 									= new Mesh ();
			m.Clear ();
			m.vertices								= CalcurateVertices (vals);
			m.triangles								= triangles;
			m.uv									= uv;
			m.RecalculateNormals ();
			m.RecalculateBounds ();

			return m;
		}

		/// <summary>
		/// Projects each direction onto the square: within 45° of +x it uses (1, tan θ), near +y it
		/// uses (cot θ, 1), and so on round the four sides, so 30° gives (1, 0.577) and 60° gives
		/// (0.577, 1). A value of 0 pulls that vertex to the centre, and 1 puts it on the square's
		/// edge.
		/// </summary>
		public static Vector3[] CalcurateVertices (List<float> vals)
		{
			var num									= vals.Count;
			var vertices							= new Vector3[num + 1];
			vertices [0]							= Vector3.zero;

			for (var i = 1; i < vertices.Length; i++) {
				var radian							= (i - 1) * (360f / vals.Count) * Mathf.Deg2Rad;
				if (radian < (45 * Mathf.Deg2Rad)) {
					vertices [i]					= vals[i - 1] * new Vector3 (1, Mathf.Tan (radian), 0);
				} else if (radian < (135 * Mathf.Deg2Rad)) {
					vertices [i]					= vals[i - 1] * new Vector3 (-Mathf.Tan (radian + 90 * Mathf.Deg2Rad), 1, 0);
				} else if (radian < (225 * Mathf.Deg2Rad)) {
					vertices [i]					= vals[i - 1] * new Vector3 (-1, -Mathf.Tan (radian), 0);
				} else if (radian < (315 * Mathf.Deg2Rad)) {
					vertices [i]					= vals[i - 1] * new Vector3 (Mathf.Tan (radian + 90 * Mathf.Deg2Rad), -1, 0);
				} else {
					vertices [i]					= vals[i - 1] * new Vector3 (1, Mathf.Tan (radian), 0);
				}
			}

			return vertices;
		}
	}
}
