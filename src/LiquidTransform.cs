/*
 * Maps layout values expressed in a LiquidScreen's units (position, rotation, scale and horizontal
 * and vertical origin) onto this GameObject's Transform and onto whichever supported rendering
 * component sits beside it. Property setters and a per-frame comparison against the cached c_
 * copies both raise bits in m_update. Update then reapplies position, rotation or scale only for
 * the raised bits, and clears them. Start detects the attached component once so that RefleshScale
 * knows what to resize, and an object carrying a LiquidScreen disables this component instead. A
 * scale change also makes child LiquidTransforms recompute their position, since a child's anchor
 * depends on its parent's scale.
 */
using UnityEngine;

/// <summary>
/// スクリーン用トランスフォーム コンポーネント
/// </summary>
[ExecuteInEditMode]
public class LiquidTransform : MonoBehaviour
{
    /// <summary>
    /// Each value is a distinct bit, so several changes can pile up in m_update during one frame.
    /// </summary>
    [System.Flags]
    private enum UpdateFlags : int
    {
        None = 0,
        LiquidScreen = 1,
        Position = 2,
        Rotation = 4,
        Scale = 8,
        OriginX = 16,
        OriginY = 32,
    }
    
    /// <summary>
    /// The integer value is used as a sign in RefleshPosition. Left (-1) moves the centre right by
    /// half the object's own width, so its left edge sits on the anchor.
    /// </summary>
    public enum OriginX : int
    {
        Left = -1,
        Center = 0,
        Right = 1,
    }
    
    /// <summary>
    /// Top (-1) moves the centre down by half the object's height, so its top edge sits on the
    /// anchor, and position.y is then measured downward from the parent's top.
    /// </summary>
    public enum OriginY : int
    {
        Top = -1,
        Center = 0,
        Bottom = 1,
    }
    
    /// <summary>
    /// Read only for SimplePlane. FixX keeps scale.x and derives the height from the texture's
    /// aspect, and FixY does the reverse.
    /// </summary>
    public enum ScaleAspectRatio : int
    {
        Free = 0,
        FixX = 1,
        FixY = 2,
    }
    
    /// <summary>
    /// The numbering has gaps. Gameobject (0) is the default that remains when RefleshType finds
    /// none of the checked components.
    /// </summary>
    private enum Type : int
    {
        Gameobject      = 0,
        
        ExSprite        = 10,
        ExSpriteBorder  = 11,
        ExSpriteFont    = 12,
        
        SimplePlane     = 20,
        
        SysFontText     = 30,
        TextMesh        = 31,
        
        LiquidScreen    = 99,
    }
    
    /// <summary>
    /// Dirty bits collected by the setters and AnimationHelper, and consumed and reset at the end
    /// of Update.
    /// </summary>
    private UpdateFlags m_update = UpdateFlags.None;
    
    [SerializeField]
    private LiquidScreen m_liquidScreen;
    /// <summary>
    /// The c_ copies let AnimationHelper notice writes that bypass the setters, such as direct
    /// edits to the serialized fields.
    /// </summary>
    private LiquidScreen c_liquidScreen;
    public LiquidScreen liquidScreen
    {
        get{ return m_liquidScreen; }
        set
        {
            if(m_liquidScreen != value)
            {
                // Updating the cache together with the field keeps AnimationHelper from flagging
                // the same change a second time.
                m_liquidScreen = c_liquidScreen = value;
                m_update       |= UpdateFlags.LiquidScreen;
            }
        }
    }
    
    [SerializeField]
    private Vector3 m_position;
    private Vector3 c_position;
    public Vector3 position
    {
        get{ return m_position; }
        set
        {
            if(m_position != value)
            {
                m_position = c_position = value;
                m_update   |= UpdateFlags.Position;
            }
        }
    }
    
    [SerializeField]
    private Vector3 m_rotation;
    private Vector3 c_rotation;
    public Vector3 rotation
    {
        get{ return m_rotation; }
        set
        {
            if(m_rotation != value)
            {
                m_rotation = c_rotation = value;
                m_update   |= UpdateFlags.Rotation;
            }
        }
    }
    
    [SerializeField]
    private Vector3 m_scale = Vector3.one;
    private Vector3 c_scale = Vector3.one;
    public Vector3 scale
    {
        get{ return m_scale; }
        set
        {
            if(m_scale != value)
            {
                m_scale  = c_scale = value;
                m_update |= UpdateFlags.Scale;
            }
        }
    }
    
    [SerializeField]
    private OriginX m_originX;
    private OriginX c_originX;
    public OriginX originX
    {
        get{ return m_originX; }
        set
        {
            if(m_originX != value)
            {
                m_originX = c_originX = value;
                m_update    |= UpdateFlags.OriginX;
            }
        }
    }
    
    [SerializeField]
    private OriginY m_originY;
    private OriginY c_originY;
    public OriginY originY
    {
        get{ return m_originY; }
        set
        {
            if(m_originY != value)
            {
                m_originY = c_originY = value;
                m_update    |= UpdateFlags.OriginY;
            }
        }
    }
    
    [SerializeField]
    private ScaleAspectRatio m_scaleAspectRatio;
    /// <summary>
    /// Has no cache or flag, so changing it triggers no refresh by itself. It only takes effect the
    /// next time RefleshScale runs.
    /// </summary>
    public ScaleAspectRatio scaleAspectRatio
    {
        get{ return m_scaleAspectRatio; }
        set
        {
            if(m_scaleAspectRatio != value)
            {
                m_scaleAspectRatio = value;
            }
        }
    }
    
    private Type m_type;
    /// <summary>
    /// Set by RefleshType and cast back in RefleshScale according to m_type. It stays null for
    /// Gameobject and LiquidScreen.
    /// </summary>
    private object m_comp;
    
    void Start()
    {
    	// Must run first, because RefleshScale switches on the m_type it sets.
    	RefleshType();
    	if(m_type == Type.LiquidScreen)
    	{
    		return;
    	}
    	RefleshPosition();
    	RefleshRotation();
    	RefleshScale();
    }
    
    void Update()
    {
    	// Runs first so that field changes made outside the setters are reapplied in this same
    	// frame.
    	AnimationHelper();
    	
    	// Position depends on the object's own scale and origin (the half-size shift) and on the
    	// screen unit, not only on m_position.
    	if(((m_update & UpdateFlags.LiquidScreen) != 0) ||
    	   ((m_update & UpdateFlags.Position)     != 0) || ((m_update & UpdateFlags.Scale) != 0) ||
    	   ((m_update & UpdateFlags.OriginX)      != 0) || ((m_update & UpdateFlags.OriginY) != 0))
    	{
    		RefleshPosition();
    	}
    	
    	if(((m_update & UpdateFlags.LiquidScreen) != 0) ||
    	   ((m_update & UpdateFlags.Rotation)     != 0))
    	{
    		RefleshRotation();
    	}
    	
    	if(((m_update & UpdateFlags.LiquidScreen) != 0) ||
    	   ((m_update & UpdateFlags.Scale)        != 0))
    	{
    		RefleshScale();
    		
    		// 子要素が個別スケールを持つ場合、位置更新が必要
	    	foreach(Transform child in transform)
	    	{
	    		LiquidTransform liquid = child.GetComponent<LiquidTransform>();
	    		if(liquid != null)
	    		{
	    			liquid.ParentRefresh();
	    		}
	    	}
    	}
    	
    	// Setter changes made after this point in the frame wait until the next Update.
    	m_update = UpdateFlags.None;
    }
    
    /// <summary>
    /// Called by a parent whose scale changed. Only position is recomputed, because a child's
    /// anchor offset uses parent.scale.
    /// </summary>
    public void ParentRefresh()
    {
    	// 位置を再計算
    	RefleshPosition();
    }
    
    /// <summary>
    /// Passing a null curve to SetCurve removes that curve. This strips position, scale and
    /// exSprite size curves from the clip, for each child that has a LiquidTransform and for this
    /// object, so the clip no longer writes the values this component sets.
    /// </summary>
    private void EditorHelper()
    {
    	if(animation != null && animation.clip != null)
    	{
	    	foreach(Transform child in transform)
	    	{
	    		LiquidTransform liquid = child.GetComponent<LiquidTransform>();
	    		if(liquid != null)
	    		{
	    			animation.clip.SetCurve(child.name, typeof(Transform), "localPosition",        null);
					animation.clip.SetCurve(child.name, typeof(Transform), "localScale",           null);
					animation.clip.SetCurve(child.name, typeof(exSprite),  "scale_.x",             null);
					animation.clip.SetCurve(child.name, typeof(exSprite),  "scale_.y",             null);
					animation.clip.SetCurve(child.name, typeof(exSprite),  "boundingRect_.x",      null);
					animation.clip.SetCurve(child.name, typeof(exSprite),  "boundingRect_.y",      null);
					animation.clip.SetCurve(child.name, typeof(exSprite),  "boundingRect_.width",  null);
					animation.clip.SetCurve(child.name, typeof(exSprite),  "boundingRect_.height", null);
	    		}
	    	}
			
			// An empty relative path addresses the object that holds the Animation itself.
			animation.clip.SetCurve(string.Empty, typeof(Transform), "localPosition",        null);
			animation.clip.SetCurve(string.Empty, typeof(Transform), "localScale",           null);
			animation.clip.SetCurve(string.Empty, typeof(exSprite),  "scale_.x",             null);
			animation.clip.SetCurve(string.Empty, typeof(exSprite),  "scale_.y",             null);
			animation.clip.SetCurve(string.Empty, typeof(exSprite),  "boundingRect_.x",      null);
			animation.clip.SetCurve(string.Empty, typeof(exSprite),  "boundingRect_.y",      null);
			animation.clip.SetCurve(string.Empty, typeof(exSprite),  "boundingRect_.width",  null);
			animation.clip.SetCurve(string.Empty, typeof(exSprite),  "boundingRect_.height", null);
    	}
    }
    
    /// <summary>
    /// Compares each tracked serialized value with its cached copy, raising the matching flag and
    /// resyncing the cache on any difference. scaleAspectRatio is not tracked.
    /// </summary>
    private void AnimationHelper()
    {
    	if(c_liquidScreen != m_liquidScreen)
    	{
    		c_liquidScreen = m_liquidScreen;
    		m_update       |= UpdateFlags.LiquidScreen;
    	}
    	
    	if(c_position != m_position)
    	{
    		c_position  = m_position;
    		m_update   |= UpdateFlags.Position;
    	}
    	if(c_rotation != m_rotation)
    	{
    		c_rotation  = m_rotation;
    		m_update   |= UpdateFlags.Rotation;
    	}
    	if(c_scale != m_scale)
    	{
    		c_scale    = m_scale;
    		m_update  |= UpdateFlags.Scale;
    	}
    	
    	if(c_originX != m_originX)
    	{
    		c_originX = m_originX;
    		m_update |= UpdateFlags.OriginX;
    	}
    	if(c_originY != m_originY)
    	{
    		c_originY = m_originY;
    		m_update |= UpdateFlags.OriginY;
    	}
    }
    
    /// <summary>
    /// Checks components in a fixed priority order, and the first match wins. An exSpriteFont
    /// counts only when its fontInfo is set, since RefleshScale divides by fontInfo.size.
    /// </summary>
    private void RefleshType()
    {
    	exSprite exsprite = GetComponent<exSprite>();
    	if(exsprite != null)
    	{
    		m_type = Type.ExSprite;
    		m_comp = exsprite;
    		return;
    	}
    	
    	exSpriteBorder exsprite_border = GetComponent<exSpriteBorder>();
    	if(exsprite_border != null)
    	{
    		m_type = Type.ExSpriteBorder;
    		m_comp = exsprite_border;
    		return;
    	}
    	
    	exSpriteFont exsprite_font = GetComponent<exSpriteFont>();
    	if(exsprite_font != null && exsprite_font.fontInfo != null)
    	{
    		m_type = Type.ExSpriteFont;
    		m_comp = exsprite_font;
    		return;
    	}
    	
    	SimplePlane simple_plane = GetComponent<SimplePlane>();
    	if(simple_plane != null)
    	{
    		m_type = Type.SimplePlane;
    		m_comp = simple_plane;
    		return;
    	}
    	
    	{
    		SysFontText sys_font_plane = GetComponent<SysFontText>();
    		if(sys_font_plane != null)
    		{
    			m_type = Type.SysFontText;
    			m_comp = sys_font_plane;
    			return;
    		}

    		TextMesh text_mesh = GetComponent<TextMesh>();
    		if(text_mesh != null)
    		{
    			m_type = Type.TextMesh;
    			m_comp = text_mesh;
    			return;
    		}
    	}
    	
    	LiquidScreen liquid = GetComponent<LiquidScreen>();
    	if(liquid != null)
    	{
    		m_type = Type.LiquidScreen;
    		// Disabling stops Update, so this component never rewrites the screen object's
    		// transform. Its scale remains readable by children measuring against it.
    		this.enabled = false;
    		return;
    	}
    }
    
    private void RefleshPosition()
    {
    	// Null if this object has no parent transform.
    	LiquidTransform parent = (transform.parent != null) ? transform.parent.GetComponent<LiquidTransform>() : null;
    	
    	// ルートスプライトの場合、親がないので、リキッドスクリーンに置き換える
		if(parent == null)
		{
			// Requires m_liquidScreen to be assigned and to carry its own LiquidTransform;
			// otherwise this throws.
			parent = m_liquidScreen.GetComponent<LiquidTransform>();
		}
    	
    	// Example: parent.scale.x 10, Left, m_position.x 1 and m_scale.x 2 give pos.x = -5 + 1 =
    	// -4, then -4 + 1 = -3. The left edge sits at -4, one unit inside the parent's left edge.
    	Vector3 pos = Vector3.zero;
    	
    	// 親の中での座標を設定
    	// 原点に応じて親の半分のスケールを足す
        switch(m_originX)
        {
        case OriginX.Left  : pos.x = -parent.scale.x / 2f + m_position.x; break;
        case OriginX.Center: pos.x = m_position.x;                        break;
        // With Right, m_position.x is measured inward from the parent's right edge, hence the
        // subtraction.
        case OriginX.Right : pos.x =  parent.scale.x / 2f - m_position.x; break;
        }
        switch(m_originY)
        {
        case OriginY.Top   : pos.y =  parent.scale.y / 2f - m_position.y; break;
        case OriginY.Center: pos.y = m_position.y;                        break;
        case OriginY.Bottom: pos.y = -parent.scale.y / 2f + m_position.y; break;
        }
        
        pos.x -= (int)m_originX * m_scale.x / 2f;
        pos.y += (int)m_originY * m_scale.y / 2f;
        
    	// Converts from screen units, and z is assigned afterwards so depth is not scaled by unit.
    	pos *= m_liquidScreen.unit;
    	
    	pos.z  = m_position.z;
    	
    	transform.localPosition = pos;
    }
    
    private void RefleshRotation()
    {
    	// Sets world rotation, not local, so any parent rotation is overridden.
    	transform.rotation = Quaternion.Euler(m_rotation);
    }
    
    private void RefleshScale()
    {
    	switch(m_type)
    	{
    	case Type.Gameobject:
    		{
    			// With no recognised component, the scale goes straight onto the Transform.
    			transform.localScale = m_scale * m_liquidScreen.unit;
    		}
    		break;
    		
    	case Type.ExSprite:
    		{
    			exSprite exsprite = (exSprite)m_comp;
    			// Divides the target size by the sprite's width and height. For example, scale.x 2
    			// with unit 50 gives 100, and with a sprite width of 200 the scale becomes 0.5.
    			exsprite.scale    = new Vector2(m_scale.x * m_liquidScreen.unit / exsprite.width, m_scale.y * m_liquidScreen.unit / exsprite.height);
    		}
    		break;
    		
    	case Type.ExSpriteBorder:
    		{
    			exSpriteBorder exsprite_border = (exSpriteBorder)m_comp;
    			exsprite_border.width          = m_scale.x * m_liquidScreen.unit;
    			exsprite_border.height         = m_scale.y * m_liquidScreen.unit;
    		}
    		break;
    		
    	case Type.ExSpriteFont:
    		{
    			exSpriteFont exsprite_font = (exSpriteFont)m_comp;
    			// m_scale.z acts as a size factor on both axes, taken relative to the font's own
    			// size.
    			exsprite_font.scale        = new Vector2(m_scale.z * m_scale.x * m_liquidScreen.unit / exsprite_font.fontInfo.size, m_scale.z * m_scale.y * m_liquidScreen.unit / exsprite_font.fontInfo.size);
    		}
    		break;
    		
    	case Type.SimplePlane:
    		{
    			SimplePlane simple_plane = (SimplePlane)m_comp;
				
				// スケール補正付き
				float width  = 0f;
				float height = 0f;
				switch(m_scaleAspectRatio)
				{
				case ScaleAspectRatio.Free:
					width  = m_scale.x * m_liquidScreen.unit;
					height = m_scale.y * m_liquidScreen.unit;
					break;
				case ScaleAspectRatio.FixX:
					width  = m_scale.x * m_liquidScreen.unit;
					// Keeps the aspect of the visible texture region: height = width × (scaleY ×
					// texH) / (scaleX × texW). With width 100, a 256×128 texture and unit scales,
					// the height is 50.
					height = width * renderer.material.mainTextureScale.y * renderer.material.mainTexture.height / renderer.material.mainTextureScale.x / renderer.material.mainTexture.width;
					break;
				case ScaleAspectRatio.FixY:
					height = m_scale.y * m_liquidScreen.unit;
					width  = height * renderer.material.mainTextureScale.x * renderer.material.mainTexture.width / renderer.material.mainTextureScale.y / renderer.material.mainTexture.height;
					break;
				}
				
    			simple_plane.width  = width;
    			simple_plane.height = height;
    		}
    		break;
    		
    	case Type.SysFontText:
    		{
    			SysFontText sys_font_plane  = (SysFontText)m_comp;
    			// The int casts truncate toward zero, so fractional sizes are dropped.
    			sys_font_plane.MaxWidthPixels  = (int)(m_scale.x * m_liquidScreen.unit);
    			sys_font_plane.MaxHeightPixels = (int)(m_scale.y * m_liquidScreen.unit);
    			sys_font_plane.FontSize        = (int)(m_scale.z * m_liquidScreen.unit);
    		}
    		break;
    		
    	case Type.TextMesh:
    		{
    			TextMesh text_mesh = (TextMesh)m_comp;
    			// The character size is pinned at 10, and only the font size follows m_scale.z
    			// times the unit.
    			text_mesh.characterSize = 10;
    			text_mesh.fontSize      = (int)(m_scale.z * m_liquidScreen.unit);
    		}
    		break;
    	}
    }
}
