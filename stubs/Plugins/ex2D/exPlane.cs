// Stands in for ex2D's exPlane / exSpriteBase: the base component of every ex2D sprite, keeping
// its anchor, offset, size, scale, colour and render camera (there is no mesh to rebuild here).
using UnityEngine;

public class exPlane : MonoBehaviour
{
	public enum Anchor { TopLeft, TopCenter, TopRight, MidLeft, MidCenter, MidRight, BotLeft, BotCenter, BotRight }

	public Anchor anchor = Anchor.MidCenter;
	public Vector2 offset = Vector2.zero;
	[SerializeField] protected float width_;
	[SerializeField] protected float height_;
	Camera renderCamera_;

	public virtual float width { get { return width_; } set { width_ = value; } }
	public virtual float height { get { return height_; } set { height_ = value; } }
	public Camera renderCamera { get { return renderCamera_ != null ? renderCamera_ : Camera.main; } set { renderCamera_ = value; } }

	public virtual void Commit() { }
}

public class exSpriteBase : exPlane
{
	public Vector2 scale = Vector2.one;
	public Color color = Color.white;
}
