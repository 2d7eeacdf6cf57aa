// Stand-in for UnityEngine's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, LineRenderer):
// they keep the values set on them; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_shared = new Material[0];
		int m_owner;
		bool m_enabled = true;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public int sortingOrder;
		public int lightmapIndex = -1;
		public Vector4 lightmapTilingOffset = new Vector4(1f, 1f, 0f, 0f);

		// World-space box of the local bounds (scaled, rotation ignored).
		public Bounds bounds
		{
			get
			{
				Bounds b = LocalBounds();
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(b.center), new Vector3(Mathf.Abs(b.size.x * s.x), Mathf.Abs(b.size.y * s.y), Mathf.Abs(b.size.z * s.z)));
			}
		}
		internal virtual Bounds LocalBounds() { return new Bounds(); }

		public Material sharedMaterial
		{
			get { return m_shared.Length > 0 ? m_shared[0] : null; }
			set { sharedMaterials = new[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_shared.Clone(); }
			set { m_shared = value != null ? (Material[])value.Clone() : new Material[0]; m_owner = 0; }
		}

		// As in Unity, the first read of material(s) gives this renderer (not a copy of it) its own copies of the
		// shared materials.
		public Material[] materials
		{
			get
			{
				if (m_owner != GetInstanceID())
				{
					if (m_shared.Length == 0) m_shared = new[] { new Material() };
					for (int i = 0; i < m_shared.Length; i++)
						m_shared[i] = m_shared[i] != null ? new Material(m_shared[i]) { name = m_shared[i].name + " (Instance)" } : new Material();
					m_owner = GetInstanceID();
				}
				return (Material[])m_shared.Clone();
			}
			set { sharedMaterials = value; m_owner = GetInstanceID(); }
		}

		public Material material
		{
			get { return materials[0]; }
			set { materials = new[] { value }; }
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Bounds LocalBounds()
		{
			MeshFilter f = (MeshFilter)gameObject.FindComponent(typeof(MeshFilter));
			return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds();
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
		internal override Bounds LocalBounds() { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); }
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		internal override Bounds LocalBounds() { return sprite != null ? sprite.bounds : new Bounds(); }
	}

	public sealed class LineRenderer : Renderer
	{
		readonly Vector3[] m_positions = new Vector3[2];
		Color m_startColor = Color.white, m_endColor = Color.white;

		public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
		public void SetColors(Color start, Color end) { m_startColor = start; m_endColor = end; }
	}
}
