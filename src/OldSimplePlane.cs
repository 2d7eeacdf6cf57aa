/*
 * Builds one textured, coloured quad mesh sized by width and height, and rebuilds it at runtime
 * when those sizes change. Awake takes the MeshFilter's mesh and fills it once. Update compares
 * the public fields with private copies, rebuilds through UpdateMesh, then refreshes the copies.
 * scale, offset and color and their m_ counterparts return fixed values and discard assignments,
 * so only width and height can trigger a rebuild.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class OldSimplePlane : MonoBehaviour {
#region プロパティ
	/// <summary>
	/// Width at the last rebuild; Update compares width against it to detect a change.
	/// </summary>
	private float	m_width	= 1.0f;
	public float	width 	= 1.0f;
	private float	m_height	= 1.0f;
	public float	height	= 1.0f;
	public Vector2	m_scale {
		get { return Vector2.one; }
		set {}
	}
	public Vector2	m_offset {
		get { return Vector2.one; }
		set {}
	}
	public Color	m_color {
		get { return Color.white; }
		set {}
	}
	public Vector2	scale {
		get { return Vector2.one; }
		set {}
	}
	public Vector2	offset {
		get { return Vector2.one; }
		set {}
	}
	public Color	color {
		get { return Color.white; }
		set {}
	}
	private Mesh m_mesh { get; set; }
#endregion
#region フレームワーク
	/// <summary>
	/// Both lifecycle methods are guarded by isPlaying, so nothing is built in edit mode despite
	/// ExecuteInEditMode.
	/// </summary>
	void Awake()
	{
		if(Application.isPlaying == true)
		{
			// m_mesh must be set before UpdateMesh, which clears and refills it in place.
			m_mesh = this.GetComponent<MeshFilter>().mesh;
			UpdateMesh();
			m_width 	= this.width;
			m_height = this.height;
		}
	}
	
	void Update()
	{
		if(Application.isPlaying == true)
		{
			if(this.width != m_width ||
				this.height != m_height ||
					this.scale != m_scale ||
					this.offset != m_offset ||
					this.color != m_color)
			{
				UpdateMesh();
				m_width 	= this.width;
				m_height = this.height;
				m_scale 	= this.scale;
				m_color	= this.color;
			}
		}
	}
#endregion
#region メッシュ
	private void UpdateMesh()
	{
		var mesh			= m_mesh;
		// Two triangles, 0-1-2 and 3-2-1, share the diagonal between vertices 1 and 2.
		var triangles	= new int[] { 0, 1, 2, 3, 2, 1 };   // ３D物体を形成するための、三角形の配列
		var vertices		= new List<Vector3>();                   // ３D物体を作成するための、頂点配列
		var uvs			= new List<Vector2>();                   // ３D物体に張り付けるテクスチャの貼り付ける位置指定

		// Corners in order top-left, top-right, bottom-left, bottom-right. With width 2, height 1
		// and the fixed (1,1) scale and offset, they land at (0,1.5), (2,1.5), (0,0.5) and
		// (2,0.5).
		vertices.Add(new Vector3(-this.width * scale.x/2,  this.height * scale.y/2, 0) + (Vector3)offset);
		vertices.Add(new Vector3( this.width * scale.x/2,  this.height * scale.y/2, 0) + (Vector3)offset);
		vertices.Add(new Vector3(-this.width * scale.x/2, -this.height * scale.y/2, 0) + (Vector3)offset);
		vertices.Add(new Vector3( this.width * scale.x/2, -this.height * scale.y/2, 0) + (Vector3)offset);

		uvs.Add(new Vector2(0,1));
		uvs.Add(new Vector2(1,1));
		uvs.Add(new Vector2(0,0));
		uvs.Add(new Vector2(1,0));
 
		// Clearing first drops the old triangle indices before new vertex data is assigned.
		mesh.Clear();
		mesh.vertices = vertices.ToArray();
		mesh.colors = new Color[] { color, color, color, color };
		mesh.uv = uvs.ToArray();
		mesh.triangles = triangles;
 
		// for draw call batching
		mesh.name = "OldSimplePlane";
 
		gameObject.GetComponent<MeshFilter>().sharedMesh = mesh;
	}
#endregion
}
