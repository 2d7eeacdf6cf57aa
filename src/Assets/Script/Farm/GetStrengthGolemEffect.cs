/*
 * Shows a strength-golem reward popup: Init sets the icon by unit type and the "+count" text, Show
 * plays the appear clip, and OnCompleteAnim destroys the object.
 */
using UnityEngine;

namespace Tallafen.Farm
{
public class GetStrengthGolemEffect : MonoBehaviour
{
	public void Init(LabView.UnitType type, int count, Camera camera)
	{
		
		var icon = transform.FindChild("Icon").GetComponent<exSprite>();
		icon.renderCamera = camera;
		icon.SetSprite(icon.atlas, icon.atlas.GetIndexByName("IconGolem_" + type), false);
		
		var valueText = transform.FindChild("Count").GetComponent<exSpriteFont>();
		valueText.text = "+" + count;
	}
	
	public void Show()
	{
		animation.Play("StrengthGolemEffectAppear");
	}
	
	public void OnCompleteAnim()
	{
		Destroy(this.gameObject);
	}
}
}
