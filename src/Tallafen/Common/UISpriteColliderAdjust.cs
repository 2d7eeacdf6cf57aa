/*
 * Resizes and re-centres a BoxCollider and/or BoxCollider2D on the same object so that it covers
 * the sprite drawn by its SpriteRenderer, offset to match the chosen pivot. Awake caches the three
 * components, Start runs Adjust once, and Adjust can be called again after the sprite or scale
 * changes. With no renderer, or neither collider, Adjust does nothing.
 */
using UnityEngine;

namespace Tallafen.Common
{
[RequireComponent(typeof(SpriteRenderer))]
[ExecuteInEditMode]
public class UISpriteColliderAdjust : MonoBehaviour
{
	private SpriteRenderer m_SpriteRenderer;
	private BoxCollider m_BoxCollider;
	private BoxCollider2D m_BoxCollider2D;

	[SerializeField]
	private SpriteAlignment m_Pivot;

	void Awake ()
	{
		m_SpriteRenderer = GetComponent<SpriteRenderer>();
		m_BoxCollider = GetComponent<BoxCollider>();
		m_BoxCollider2D = GetComponent<BoxCollider2D>();
	}

	// Use this for initialization
	void Start ()
	{
		Adjust();
	}

	public void Adjust()
	{
		if (m_SpriteRenderer == null || (m_BoxCollider == null && m_BoxCollider2D == null))
		{
			return;
		}

		float width = m_SpriteRenderer.bounds.size.x;
		float height = m_SpriteRenderer.bounds.size.y;
		// Renderer bounds are in world space and include the object's scale, so dividing by the
		// absolute local scale gives a collider-local size. Example: a sprite 2 units wide on
		// localScale.x = -0.5 gives 2 * (1 / 0.5) = 4.
		width *= 1.0f / Mathf.Abs(transform.localScale.x);
		height *= 1.0f / Mathf.Abs(transform.localScale.y);

		float x = 0.0f;
		float y = 0.0f;

		// The offset moves the collider centre from the pivot to the middle of the sprite. A
		// bottom pivot puts the centre half a height up, and a left pivot puts it half a width to
		// the right. Center and any other alignment keep it at the origin.
		switch (m_Pivot)
		{
		case SpriteAlignment.BottomCenter:
			x = 0.0f;
			y = height * 0.5f;
			break;
		case SpriteAlignment.BottomLeft:
			x = width * 0.5f;
			y = height * 0.5f;
			break;
		case SpriteAlignment.BottomRight:
			x = -width * 0.5f;
			y = height * 0.5f;
			break;
		case SpriteAlignment.Center:
			x = 0.0f;
			y = 0.0f;
			break;
		case SpriteAlignment.LeftCenter:
			x = width * 0.5f;
			y = 0.0f;
			break;
		case SpriteAlignment.RightCenter:
			x = -width * 0.5f;
			y = 0.0f;
			break;
		case SpriteAlignment.TopCenter:
			x = 0.0f;
			y = -height * 0.5f;
			break;
		case SpriteAlignment.TopLeft:
			x = width * 0.5f;
			y = -height * 0.5f;
			break;
		case SpriteAlignment.TopRight:
			x = -width * 0.5f;
			y = -height * 0.5f;
			break;
		default:
			x = 0.0f;
			y = 0.0f;
			break;
		}

		if (m_BoxCollider != null)
		{
			m_BoxCollider.size = new Vector3 (width, height, 1.0f);
			// Only x and y are replaced; the 3D collider keeps its existing centre z, while its
			// depth is fixed at 1.
			m_BoxCollider.center = new Vector3 (x, y, m_BoxCollider.center.z);
		}

		if (m_BoxCollider2D != null)
		{
			m_BoxCollider2D.size = new Vector2 (width, height);
			m_BoxCollider2D.center = new Vector2 (x, y);
		}
	}
}
}
