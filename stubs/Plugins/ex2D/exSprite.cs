// Stands in for ex2D's exSprite: a sprite component showing one element of an atlas.
using UnityEngine;

public class exSprite : exSpriteBase
{
	public exAtlas atlas;
	public int index = -1;
	public bool useTextureOffset = true;

	public void SetSprite(exAtlas _atlas, int _index, bool _useTextureOffset = true)
	{
		atlas = _atlas;
		index = _index;
		useTextureOffset = _useTextureOffset;
	}
}
