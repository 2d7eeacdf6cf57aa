using UnityEngine;

/// <summary>
/// A quad of width x height centred on the object, for a texture on a MeshRenderer. The mesh is
/// rebuilt when the size changes, or on UpdateMesh (after the texture is swapped).
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class SimplePlane : MonoBehaviour {
	public float	width	= 1.0f;
	public float	height	= 1.0f;
	private float	m_width;
	private float	m_height;
	private Mesh	m_mesh;

	void Start()
	{
		UpdateMesh();
	}

	void Update()
	{
		if(this.width != m_width || this.height != m_height)
		{
			UpdateMesh();
		}
	}

	public void UpdateMesh()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		if(m_mesh == null)
		{
			m_mesh = new Mesh();
		}
		// 左上、右上、左下、右下
		m_mesh.Clear();
		m_mesh.vertices = new Vector3[] {
			new Vector3(-this.width/2,  this.height/2, 0),
			new Vector3( this.width/2,  this.height/2, 0),
			new Vector3(-this.width/2, -this.height/2, 0),
			new Vector3( this.width/2, -this.height/2, 0),
		};
		m_mesh.uv = new Vector2[] { new Vector2(0,1), new Vector2(1,1), new Vector2(0,0), new Vector2(1,0) };
		m_mesh.triangles = new int[] { 0, 1, 2, 3, 2, 1 };
		m_mesh.name = "SimplePlane";
		filter.sharedMesh = m_mesh;
		m_width = this.width;
		m_height = this.height;
	}
}
