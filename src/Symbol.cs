/*
 * Places a unit's marker at its parent's position, pulled inside the UI camera's inner rectangle,
 * turned to face that position from the origin, and showing a framed thumbnail. Init picks the
 * frame by side and, for side 2 units with charaImageId 0, a thumbnail for the unit's type. Update
 * then repositions the marker every frame, and the UI camera's rect decides both its depth and
 * IsShowing.
 */
using UnityEngine;

public class Symbol : MonoBehaviour
{
	[SerializeField] exSprite m_frame;
	
	[SerializeField] GameObject m_thumb;		public GameObject thumb { get { return m_thumb; } }
	[SerializeField] exAtlas m_atlasThumbnail;

	Unit m_unit;		public Unit unit { get { return m_unit; } }
	const string AtlasTypePrefix = "Thumb_";
	public void Init(Unit unit)
	{
		this.m_unit = unit;

		switch (unit.side)
		{
			case 1: m_frame.SetSprite(m_frame.atlas, m_frame.atlas.GetIndexByName("wakuBlue"), false); break;
			case 2: m_frame.SetSprite(m_frame.atlas, m_frame.atlas.GetIndexByName("wakuRed"), false); 
					if (unit.charaImageId == 0) SetNormalThumbnail(unit.type);
					break;
		}

		m_frame.renderCamera = Singleton<BattleController>.I.cameraUI;
	}

	public void SetNormalThumbnail (Unit.Type unitType) { SetNormalThumbnail(unitType, ref m_thumb); }
	public void SetNormalThumbnail(Unit.Type unitType, ref GameObject go)
	{
		// The atlas element named "Thumb_" plus the type name supplies UV coords, which become the
		// material's texture offset and scale so the quad shows only that cell of the atlas
		// texture.
		exAtlas.Element e = m_atlasThumbnail.elements[m_atlasThumbnail.GetIndexByName(AtlasTypePrefix+unitType.ToString())];
		
		go.renderer.material.mainTexture = m_atlasThumbnail.texture;
		go.renderer.material.mainTextureOffset = new Vector2(e.coords.x, e.coords.y);
		go.renderer.material.mainTextureScale = new Vector2(e.coords.width, e.coords.height);
	}

	void Update()
	{
		UpdatePosition(transform.parent.position);
	}

	public void UpdatePosition(Vector3 posUnitUi)
	{
		BattleCameraUI cameraUI = Singleton<BattleCameraUI>.I;

		Vector3 posUi = posUnitUi;
		// Each clamp scales the whole vector, so its direction is kept: x = -500 with xMin = -300
		// multiplies x and y by 0.6. The y bounds come from the negated yMin and yMax.
		if (posUi.x < 0)
		{
			posUi *= Mathf.Max(cameraUI.innerRect.xMin, posUi.x) / posUi.x;
		}
		else if (posUi.x > 0)
		{
			posUi *= Mathf.Min(cameraUI.innerRect.xMax, posUi.x) / posUi.x;
		}

		if (posUi.y > 0)
		{
			posUi *= Mathf.Min(-cameraUI.innerRect.yMin, posUi.y) / posUi.y;
		}
		else if (posUi.y < 0)
		{
			posUi *= Mathf.Max(-cameraUI.innerRect.yMax, posUi.y) / posUi.y;
		}


		// Vector3.Angle gives 0..180. Negating it for positive x turns the marker clockwise toward
		// right-hand positions, so its up axis points at the parent's position.
		float angle = Vector3.Angle(Vector3.up, transform.parent.position.normalized);
		angle *= transform.parent.position.x > 0 ? -1 : 1;

		transform.rotation = Quaternion.Euler(0, 0, angle);



		m_thumb.transform.rotation = Quaternion.Euler(Vector3.right * 90);

		float zoom = 0.6f;
		m_frame.scale = Vector2.one * zoom;
		m_thumb.transform.localPosition = new Vector3(0f, -54f, 0f) * zoom;
		m_thumb.transform.localScale = new Vector3(70f, 0f, 70f) * zoom;

		if (cameraUI != null)
		{
			// Inside the rect z is -801. Otherwise it is 30 - zoom - (id % 100) * 3, so id 1234
			// gives 30 - 0.6 - 102 = -72.6 and markers of different ids get different depths.
			posUi.z = cameraUI.rect.Contains(transform.parent.position) ? -801f : 30f - zoom - unit.id % 100 * 3;
		}

		transform.position = posUi;
	}

	public bool IsShowing()
	{
		// True while the parent lies outside the UI camera rect, which is the same test
		// UpdatePosition uses to pick depth.
		return !Singleton<BattleCameraUI>.I.rect.Contains(transform.parent.position);
	}
}
