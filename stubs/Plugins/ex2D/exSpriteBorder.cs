// Stands in for ex2D's exSpriteBorder: a nine-slice sprite (a border description plus an atlas
// element) stretched to its width and height.
using UnityEngine;

public class exSpriteBorder : exSpriteBase
{
	public exGUIBorder guiBorder;
	public exAtlas atlas;
	public int index = -1;

	public void SetBorder(exGUIBorder _guiBorder, exAtlas _atlas, int _index)
	{
		guiBorder = _guiBorder;
		atlas = _atlas;
		index = _index;
	}
}
