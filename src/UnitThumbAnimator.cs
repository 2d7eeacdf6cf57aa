/*
 * Creates a thumbnail anchor above a unit's model and repositions it each frame, projected into
 * the battle UI camera's space.
 */
using System.Xml.Schema;
using Tallafen.Battle;

using UnityEngine;

/// <summary>
/// 戦闘HUDの各サムネイルのポジションを制御するクラス.
/// <see cref="BattleController.Start"/>
/// <see cref="BattleController.StartRenewal"/>
/// </summary>
public class UnitThumbAnimator : MonoBehaviour
{
	/// <summary>自身の持つ Unit.</summary>
	private Unit m_unit;

    public float m_size
    {
        get
        {
            if (Singleton<BattleCameraUI>.I == null)
                return 0;
            // Scales with the UI camera's orthographic size, so size 10 gives 0.5. Returns 0 when
            // no BattleCameraUI exists.
            return Singleton<BattleCameraUI>.I.camera.orthographicSize / 20;
        }
    }

    public static UnitThumbAnimator Create(Unit unit, Component parent)
    {
        GameObject entity = new GameObject("thumb animator");
        UnitThumbAnimator animator = entity.AddComponent<UnitThumbAnimator>();
        
		animator.Setup(unit);
        animator.transform.parent = parent.transform;
		// LateUpdate overwrites this z on the next frame.
		animator.transform.localPosition = new Vector3(0, 0, -3 * unit.id);
        return animator;
    }
	
    private void Setup(Unit unit)
    {
		m_unit = unit;
    }
	
    void LateUpdate()
    {
		float unitSize = 1.0f;
		unitSize = Const.BattleCharaSize[m_unit.combineUnitNum].scale;

		//dying状態を、再取得して正しくする.

		if(m_unit.hp <= 0){
			m_unit.updateThumbnail(m_unit.pos);
		}

		Vector3 unitPosition = Singleton<BattleCameraUI>.I.GetPositionFrom3DPos(m_unit.unitModel.GetRootPos() + 0.5f * unitSize * Vector3.up);
		// Raised by twice m_size above the projected head point. A z of -(id % 100) * 3 separates
		// depths by id, so id 7 gives -21.
		transform.position = new Vector3(unitPosition.x, unitPosition.y + m_size * 2, -(m_unit.id % 100) * 3);


    }
	
	public delegate void ColliderCallback(Vector3 pos, float size, object tag);
}
