/*
 * Sets the camera viewport width to a fixed fraction of screen height over screen width, then
 * centers it horizontally.
 */
using UnityEngine;

/// <summary>
/// Battle camera mini map.
/// </summary>
public class BattleCameraMiniMap : Singleton<BattleCameraMiniMap> {

	protected override void Init()
	{
		Rect viewportRect = camera.rect;
		viewportRect.width = (float)Screen.height * 0.5633803f / (float)Screen.width;
		viewportRect.x = (1f - viewportRect.width) / 2f;
		camera.rect = viewportRect;
	}
}
