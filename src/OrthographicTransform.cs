/*
 * Places this object inside an orthographic camera's view using view-relative units and sizes any
 * attached sprite, border, font or plane component to the same rectangle. One unit (rem) is a
 * hundredth of the visible width. The camera-derived sizes are computed on first read and then
 * kept. Because of ExecuteInEditMode, Refresh runs on Start and on every OnRenderObject, in the
 * editor as well as at runtime.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OrthographicTransform : MonoBehaviour
{
	public enum OriginX { Left, Center, Right }
	public enum OriginY { Top, Center, Bottom }
	
	public Camera m_camera;
	
	public OriginX originX;
	public float posX;
	public OriginY originY;
	public float posY;
	public float poxZ;
	
	public float width = 10f;
	public float height = 10f;
	
	[SerializeField]
	private Rect m_rect = new Rect(0f, 0f, 0f, 0f);

	private Vector3 m_pos;

	[SerializeField]
	private bool useLocal;

	[SerializeField]
	private bool m_ignoreExSpriteScale;
	
	public Rect rect { get { return m_rect;} }
	
	private void Awake()
	{
		Init();
	}

	protected void Init()
	{
		m_pos = transform.position;
	}
	
	private void Start()
	{
		Refresh();
	}

	private void OnRenderObject()
	{
		Refresh();
	}
	
	private float m_rem = 0;
	private float m_screenX2 = 0;
	private float m_screenY2 = 0;
	
	/// <summary>
	/// One hundredth of the full visible width. For example, orthographicSize 5 on a 1920x1080 view
	/// gives screenX2 ≈ 8.889 and rem ≈ 0.1778, so width 10 gives a rectangle about 1.778 wide.
	/// </summary>
	private float rem
	{
		get
		{
			// Zero means the value has not been computed yet, so it is calculated once and then
			// reused.
			if (m_rem == 0f)
			{
				m_rem = screenX2 * 2f / 100f;
			}
			
			return m_rem;
		}
	}
	
	/// <summary>
	/// Half the visible width: half the height (orthographicSize) scaled by the pixel aspect ratio.
	/// </summary>
	private float screenX2
	{
		get
		{
			if (m_screenX2 == 0f)
			{
				m_screenX2 = screenY2 * m_camera.pixelWidth / m_camera.pixelHeight;
			}
			
			return m_screenX2;
		}
	}
	
	private float screenY2
	{
		get
		{
			if (m_screenY2 == 0f)
			{
				m_screenY2 = m_camera.orthographicSize;
			}
			
			return m_screenY2;
		}
	}
	
	public void Refresh()
	{
		m_rect.width = rem * width;
		m_rect.height = rem * height;
		
		switch (originX)
		{
		case OriginX.Left:
			// posX counts inward from the left edge, and half the width is added so the
			// rectangle's left side sits there. With the numbers above and posX 0, x = 0 - 8.889 +
			// 0.889 = -8.0.
			m_rect.x = (rem*posX) - screenX2 + ( m_rect.width / 2f);
			break;
		case OriginX.Center:
			m_rect.x = rem * posX;
			break;
		case OriginX.Right:
			m_rect.x = (rem*-posX) + screenX2 - ( m_rect.width / 2f);
			break;
		}
		
		switch (originY)
		{
		case OriginY.Top:
			// Y is negated so that positive posY moves down from the top edge. This matches the
			// Center case below.
			m_rect.y = (rem*-posY) + screenY2 - (m_rect.height / 2f);
			break;
		case OriginY.Center:
			m_rect.y = rem * -posY;
			break;
		case OriginY.Bottom:
			m_rect.y = (rem*posY) - screenY2 + (m_rect.height / 2f);
			break;
		}
		
		m_pos.x = m_rect.x;
		m_pos.y = m_rect.y;
		m_pos.z = poxZ;
		
		if (useLocal)
		{
			transform.localPosition = m_pos;
		}
		else
		{
			transform.position = m_pos;
		}

		// Sprite scale divides the target size by the sprite's own size, so the sprite covers the
		// rectangle exactly.
		if (!m_ignoreExSpriteScale) {
			var sprite = GetComponent<exSprite>();
			if (sprite != null)
			{
				sprite.scale = new Vector2(m_rect.width / sprite.width, m_rect.height / sprite.height);
			}
		}
		
		var border = GetComponent<exSpriteBorder>();
		if (border != null)
		{
			border.width = m_rect.width;
			border.height = m_rect.height;
		}

		var font = GetComponent<exSpriteFont>();
		if (font != null && font.fontInfo != null)
		{
			font.scale = new Vector2(m_rect.width / font.fontInfo.size, m_rect.width / font.fontInfo.size);
		}
		
		var parametricPlane = GetComponent<ParametricPlane>();
		if (parametricPlane != null)
		{
			parametricPlane._width = m_rect.width;
			parametricPlane._height = m_rect.height;
		}

		var simplePlane = GetComponent<SimplePlane>();
		if (simplePlane != null)
		{
			simplePlane.width = m_rect.width;
			simplePlane.height = m_rect.height;
		}
	}
}
