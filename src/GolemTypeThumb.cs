/*
 * Shows one atlas sprite on a GameObject: the prefixed unit type name picks the atlas element, and
 * that element's coords set the material's texture offset and scale.
 */
using UnityEngine;

/// <summary>
/// サムネイルのタイプを元に通常のサムネイルを制御.
/// </summary>
public class GolemTypeThumb : MonoBehaviour
{
	private const string AtlasTypePrefix = "Thumb_";

	[SerializeField]
	exAtlas m_atlasThumbnail;
	
	/// <summary>
	/// 通常の対応するサムネイルを設定.
	/// </summary>
	public void SetNormalThumbnail(Unit.Type unitType, ref GameObject go)
	{
		// The atlas must hold an element named for every unit type passed in.
		exAtlas.Element element = m_atlasThumbnail.elements[m_atlasThumbnail.GetIndexByName(AtlasTypePrefix + unitType.ToString())];
		
		go.renderer.material.mainTexture = m_atlasThumbnail.texture;
		go.renderer.material.mainTextureOffset = new Vector2(element.coords.x, element.coords.y);
		go.renderer.material.mainTextureScale = new Vector2(element.coords.width, element.coords.height);
	}
}
