/*
 * Keeps a reference to the unit its HUD thumbnail belongs to; Init stores it and Scaling does
 * nothing.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 戦闘HUDのサムネイルの素材のUIオブジェクトを保持し、サムネイルに表示する.
/// </summary>
public class UnitThumb : MonoBehaviour
{
	/// <summary>自身の保持するUnit.</summary>
	private Unit m_unit;
	
	/// <summary>画像.</summary>
	private List<GameObject> m_materialImages;
	
	/// <summary>初期化時の横幅.</summary>
	private float m_initWidth;
	
	/// <summary>初期化時のゲージの背景の横幅.</summary>
	private float m_initBgWidth;
	
	/// <summary>初期化時のゲージの横幅.</summary>
	private float m_initGaugeValue;
	
	/// <summary>サムネイルを開いているかどうか.</summary>
	private bool m_isOpen;
	
	public void Init(Unit u)
	{
		// Only the unit is stored; the width and open-state fields are not set here.
		m_unit = u;
	}

	/// <summary>
	/// 下位互換の処理.
	/// </summary>
	public void Scaling()
	{
	}
}
