using UnityEngine;

/// <summary>
/// A plane whose size OrthographicTransform sets from its rect.
/// </summary>
public class ParametricPlane : MonoBehaviour
{
	public float _width;
	public float _height;
}
