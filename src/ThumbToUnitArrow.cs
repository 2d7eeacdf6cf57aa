/*
 * Tints a LineRenderer arrow by battle side, fading alpha from the start setting to the end
 * setting along the line. The object is switched off in Awake and again every LateUpdate, so it
 * stays hidden.
 */
using UnityEngine;

/// <summary>
/// CombineMenu用下部表示しているユニットとGolemの間に表示する矢印.
/// </summary>
public class ThumbToUnitArrow : MonoBehaviour
{
	[SerializeField]
	private Transform m_thumbnailAnchor;			//anchored to thumbnail.
	
	[SerializeField]
	private Transform m_modelAnchor;				//anchored to 3d chara.
	
	[SerializeField]
	private Color m_side1Color;
	
	[SerializeField]
	private Color m_side2Color;
	
	[SerializeField]
	private float m_widthStart = 0f;
	
	[SerializeField]
	[Range(0f, 1f)]
	private float m_alphaStart = 1f;
	
	[SerializeField]
	private float m_widthEnd = 0f;
	
	[SerializeField]
	[Range(0f, 1f)]
	private float m_alphaEnd = 0f;
	
	[Range(0f, 1f)]
	[SerializeField]
	private float m_lengthMultiplier = 1f;

	LineRenderer m_renderer;

	/// <summary>
	/// 表示設定.
	/// </summary>
	public void SetSide(int side)
	{
		// Side 1 picks the first color and any other value picks the second. Awake must have run
		// so that m_renderer is set.
		Color color = (side == 1) ? m_side1Color : m_side2Color;

		m_renderer.SetColors(
			new Color(color.r, color.g, color.b, m_alphaStart), 
			new Color(color.r, color.g, color.b, m_alphaEnd));
	}

	void Awake()
	{
		gameObject.SetActive(false); // ゴーレム交換をしない場合はこの矢印は表示するとバグるので非表示.
		m_renderer = GetComponent<LineRenderer>();
	}

	void LateUpdate()
	{
		gameObject.SetActive(false); // ゴーレム交換をしない場合はこの矢印は表示するとバグるので非表示.
	}
}
