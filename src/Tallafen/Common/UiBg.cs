/*
 * Each frame, reapplies the serialized tiling and offset to the renderer's material texture scale
 * and offset, so inspector edits show while running.
 */
using UnityEngine;

namespace Tallafen.Common
{
public class UiBg : MonoBehaviour
{
	[SerializeField]
	private Vector2 m_tiling;
	[SerializeField]
	private Vector2 m_offset;

	public Vector2 tiling
	{
		set
		{
			m_tiling = value;
			renderer.material.mainTextureScale = value;
		}
	}

	public Vector2 offset
	{
		set
		{
			m_offset = value;
			renderer.material.mainTextureOffset = value;
		}
	}

	void Update ()
	{
		tiling = m_tiling;
		offset = m_offset;
	}
}
}
