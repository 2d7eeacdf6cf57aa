using UnityEngine;

/// <summary>
/// 2D UI を映すカメラ. 戦場 (BattleCameraMain) の位置を UI の座標に写す.
/// </summary>
public class BattleCameraUI : Singleton<BattleCameraUI>
{
	/// <summary>
	/// UI を置ける範囲 (画面の縁の余白を除いたワールド座標).
	/// </summary>
	private const float MARGIN = 0.05f;

	public Rect rect
	{
		get
		{
			var min = camera.ViewportToWorldPoint(Vector3.zero);
			var max = camera.ViewportToWorldPoint(Vector3.one);
			return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
		}
	}

	public Rect innerRect
	{
		get
		{
			var min = camera.ViewportToWorldPoint(new Vector3(MARGIN, MARGIN, 0f));
			var max = camera.ViewportToWorldPoint(new Vector3(1f - MARGIN, 1f - MARGIN, 0f));
			return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
		}
	}

	/// <summary>
	/// 戦場の3D座標を, それが映る UI 上の位置にする.
	/// </summary>
	public Vector3 GetPositionFrom3DPos(Vector3 pos)
	{
		var main = Singleton<BattleCameraMain>.I;
		if (main == null)
		{
			return pos;
		}
		var viewport = main.camera.WorldToViewportPoint(pos);
		var p = camera.ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, 0f));
		p.z = 0f;
		return p;
	}

	/// <summary>
	/// フィールド上の位置 (x, z) と高さ y を UI 上の位置にする.
	/// </summary>
	public Vector3 GetPositioinFromFieldPos(Vector2 fieldPos, float y)
	{
		return GetPositionFrom3DPos(new Vector3(fieldPos.x, y, fieldPos.y));
	}
}
