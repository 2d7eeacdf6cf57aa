/*
 * Shows a pair of arrows that mark a unit's special skill range. SetPosition moves and rotates the
 * object onto the unit, places both arrows according to the skill's range figure, and hides the
 * object for any figure not listed. When the arrows are shown, ArrowAnimation bobs both sprites up
 * and down in a loop.
 */
using UnityEngine;
using Tallafen.Common;

/// <summary>
/// 必殺スキル範囲の矢印
/// </summary>
public class SkillRangeArrow : MonoBehaviour
{
	/// <summary>
	/// 左矢印
	/// </summary>
	[SerializeField]
	private GameObject m_leftArrow;
	[SerializeField]
	private SpriteRenderer m_leftArrowSprite;

	/// <summary>
	/// 右矢印
	/// </summary>
	[SerializeField]
	private GameObject m_rightArrow;
	[SerializeField]
	private SpriteRenderer m_rightArrowSprite;

	/// <summary>
	/// 矢印のアニメ
	/// </summary>
	private void ArrowAnimation() {
		// Stopping existing tweens first keeps repeated SetPosition calls from stacking several
		// loops on the same object.
		iTween.Stop(this.gameObject);
		// The tweened value runs from 0 to 0.35 over 0.4 s and back (pingPong); each update sets
		// it as the local Y of both sprites, so they move together.
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", 0f,
			"to", 0.35f,
			"time", 0.4f,
			"looptype", iTween.LoopType.pingPong,
			"easetype", iTween.EaseType.easeInOutQuad,
			"onupdate", (System.Action<float>)(val => {
				TransformWrapper.SetLocalPositionY(m_leftArrowSprite.transform, val);
				TransformWrapper.SetLocalPositionY(m_rightArrowSprite.transform, val);
			}),
			"oncomplete", (System.Action)(() => {
			})
		));
	}
	
	/// <summary>
	/// 位置設定
	/// </summary>
	/// <param name="unit">
	/// A <see cref="Unit"/>
	/// </param>
	public void SetPosition(Unit unit) {
		// The unit position is 2D: pos.x maps to world X and pos.y to world Z, while the arrows
		// keep their own height.
		this.transform.position = new Vector3(unit.pos.x, this.transform.position.y, unit.pos.y);
		this.transform.rotation = unit.directionLookRotation;
		bool isShow = false;
		switch (unit.skill.range.figure) {
		// Every case mirrors the pair: left at +X, right at the same -X, equal Z, and Y rotations
		// that sum to 360, such as 120 and 240.
		case BattleSkill.RangeFigure.Circle_Far_Forward:			// 範囲魔法攻撃（中距離）
			isShow = true;
			TransformWrapper.SetLocalPositionX(m_rightArrow.transform , -2.2f);
			TransformWrapper.SetLocalPositionX(m_leftArrow.transform , 2.2f);
			TransformWrapper.SetLocalPositionZ(m_rightArrow.transform , 3.2f);
			TransformWrapper.SetLocalPositionZ(m_leftArrow.transform , 3.2f);
			SetLocalRotationY(m_leftArrow.transform , 120);
			SetLocalRotationY(m_rightArrow.transform , 240);
			break;
		case BattleSkill.RangeFigure.Circle_Close:				// 範囲近接物理攻撃
			isShow = true;
			TransformWrapper.SetLocalPositionX(m_rightArrow.transform , -2.3f);
			TransformWrapper.SetLocalPositionX(m_leftArrow.transform , 2.3f);
			TransformWrapper.SetLocalPositionZ(m_leftArrow.transform , 1.5f);
			TransformWrapper.SetLocalPositionZ(m_rightArrow.transform , 1.5f);
			SetLocalRotationY(m_leftArrow.transform , 105);
			SetLocalRotationY(m_rightArrow.transform , 255);
			break;
		case BattleSkill.RangeFigure.Fan_Close:					// 扇範囲近接物理攻撃
			isShow = true;
			TransformWrapper.SetLocalPositionX(m_rightArrow.transform , -2f);
			TransformWrapper.SetLocalPositionX(m_leftArrow.transform , 2f);
			TransformWrapper.SetLocalPositionZ(m_leftArrow.transform , 2.2f);
			TransformWrapper.SetLocalPositionZ(m_rightArrow.transform , 2.2f);
			SetLocalRotationY(m_leftArrow.transform , 120);
			SetLocalRotationY(m_rightArrow.transform , 240);
			break;
		case BattleSkill.RangeFigure.Straight_Line:             // 直線状物理攻撃
		// Both line figures share one placement.
		case BattleSkill.RangeFigure.Straight_Long_Line:		// 直線物理攻撃（長距離）
			isShow = true;
			TransformWrapper.SetLocalPositionX(m_rightArrow.transform , -1f);
			TransformWrapper.SetLocalPositionX(m_leftArrow.transform , 1f);
			TransformWrapper.SetLocalPositionZ(m_leftArrow.transform , 2f);
			TransformWrapper.SetLocalPositionZ(m_rightArrow.transform , 2f);
			SetLocalRotationY(m_leftArrow.transform , 90);
			SetLocalRotationY(m_rightArrow.transform , 270);
			break;
		}
		// Any other figure leaves isShow false, which deactivates the object and starts no
		// animation.
		this.gameObject.SetActive(isShow);
		if(isShow)ArrowAnimation();
	}

	/// <summary>
	/// Replaces only the Y euler angle and keeps the current X and Z.
	/// </summary>
	private void SetLocalRotationY(Transform tran , float angle)
	{
		tran.localRotation = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(tran.localRotation.eulerAngles.x , angle , tran.localRotation.eulerAngles.z));
	}
}
