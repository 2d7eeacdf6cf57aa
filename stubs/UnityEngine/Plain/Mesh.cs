// Stand-in for UnityEngine.Mesh, MeshFilter, CombineInstance and BoneWeight: meshes keep their vertex data
// (bounds, normals and combining are computed for real); nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct BoneWeight
	{
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
		public float weight0, weight1, weight2, weight3;
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
	}

	public sealed class Mesh : Object
	{
		List<int[]> m_subMeshes = new List<int[]> { new int[0] };
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public Matrix4x4[] bindposes = new Matrix4x4[0];
		public BoneWeight[] boneWeights = new BoneWeight[0];
		public Bounds bounds;

		internal Mesh Copy()
		{
			return new Mesh
			{
				name = name, vertices = (Vector3[])vertices.Clone(), normals = (Vector3[])normals.Clone(),
				tangents = (Vector4[])tangents.Clone(), uv = (Vector2[])uv.Clone(), colors = (Color[])colors.Clone(),
				bindposes = (Matrix4x4[])bindposes.Clone(), boneWeights = (BoneWeight[])boneWeights.Clone(), bounds = bounds,
				m_subMeshes = m_subMeshes.Select(t => (int[])t.Clone()).ToList(),
			};
		}

		public int subMeshCount { get { return m_subMeshes.Count; } }
		/// <summary>
		/// Setting triangles here leaves bounds as they were and does no index check, unlike Unity,
		/// which recalculates bounds on this assignment and refuses indices past the vertex count.
		/// </summary>
		public int[] triangles { get { return m_subMeshes.SelectMany(t => t).ToArray(); } set { m_subMeshes = new List<int[]> { (int[])value.Clone() }; } }
		internal int[] GetTriangles(int submesh) { return (int[])m_subMeshes[submesh].Clone(); }

		public void Clear()
		{
			vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0]; uv = new Vector2[0];
			colors = new Color[0]; boneWeights = new BoneWeight[0]; m_subMeshes = new List<int[]> { new int[0] };
			bounds = new Bounds();
		}

		public void MarkDynamic() { }

		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = vertices[0], max = vertices[0];
			foreach (Vector3 v in vertices)
			{
				min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
				max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[vertices.Length];
			int[] t = triangles;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 a = vertices[t[i + 1]] - vertices[t[i]], b = vertices[t[i + 2]] - vertices[t[i]];
				Vector3 face = new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
				n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}

		// Combines in mesh space (the callers pass useMatrices false).
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
		{
			// useMatrices is ignored here and CombineInstance has no transform field, while Unity
			// applies each instance's transform when useMatrices is true.
			var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tans = new List<Vector4>();
			var uvs = new List<Vector2>(); var cols = new List<Color>(); var weights = new List<BoneWeight>();
			var poses = new List<Matrix4x4>(); var subs = new List<int[]>();
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null) continue;
				int offset = verts.Count;
				verts.AddRange(m.vertices); norms.AddRange(m.normals);
				tans.AddRange(m.tangents); uvs.AddRange(m.uv); cols.AddRange(m.colors);
				int boneOffset = poses.Count;
				poses.AddRange(m.bindposes);
				weights.AddRange(m.boneWeights.Select(w => new BoneWeight
				{
					boneIndex0 = w.boneIndex0 + boneOffset, boneIndex1 = w.boneIndex1 + boneOffset,
					boneIndex2 = w.boneIndex2 + boneOffset, boneIndex3 = w.boneIndex3 + boneOffset,
					weight0 = w.weight0, weight1 = w.weight1, weight2 = w.weight2, weight3 = w.weight3,
				}));
				int[] tris = ci.subMeshIndex < m.subMeshCount ? m.GetTriangles(ci.subMeshIndex) : new int[0];
				subs.Add(tris.Select(i => i + offset).ToArray());
			}
			vertices = verts.ToArray(); normals = norms.ToArray(); tangents = tans.ToArray(); uv = uvs.ToArray();
			colors = cols.ToArray(); bindposes = poses.ToArray(); boneWeights = weights.ToArray();
			m_subMeshes = mergeSubMeshes ? new List<int[]> { subs.SelectMany(t => t).ToArray() } : (subs.Count > 0 ? subs : new List<int[]> { new int[0] });
			RecalculateBounds();
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_shared;
		int m_owner;

		public Mesh sharedMesh { get { return m_shared; } set { m_shared = value; m_owner = 0; } }

		// As in Unity, the first read of mesh gives this filter (not a copy of it) its own copy of the shared mesh.
		public Mesh mesh
		{
			get
			{
				if (m_owner != GetInstanceID()) { m_shared = m_shared != null ? m_shared.Copy() : new Mesh(); m_owner = GetInstanceID(); }
				return m_shared;
			}
			set { m_shared = value; m_owner = GetInstanceID(); }
		}
	}
}
