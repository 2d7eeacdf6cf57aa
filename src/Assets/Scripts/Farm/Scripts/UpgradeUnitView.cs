/*
 * Controls the lab's upgrade view. It shows and hides the panel and the 3D model, sends unit data
 * to GolemInfo, and turns horizontal drags into model rotation. A tap with little movement changes
 * the model's motion instead.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	public class UpgradeUnitView : MonoBehaviour
	{
		LabView m_View;
		GolemInfo m_GolemInfo;
		Vector2 m_TouchMove = Vector2.zero;
		float m_ConvertValue;

		public GolemInfo GolemInfo { get { return m_GolemInfo; } }

        UnitData m_UpgrageData;
		public void Init(LabView view)
		{
			m_View = view;
			m_GolemInfo = transform.FindChild("GolemInfo").GetComponent<GolemInfo>();
			m_GolemInfo.Init(m_View);
			// Scales screen movement by 540 over the camera's visible world width. With
			// orthographicSize 5 and aspect 1.5, the width is 15 and the factor is 36.
			m_ConvertValue = 540 / (m_View.Camera.orthographicSize * 2 * m_View.Camera.aspect);
			Hide();
		}

		public void Show()
		{
			// パネルを出してから、ゴーレムも出すと見た目が綺麗
            m_View.CenterFrame.Show(delegate () {
                m_View.ShowModel();
            });
            Util.SetTimeout(() => {
                m_GolemInfo.Show();
            }, 0.1f);
		}

		public void Hide()
		{
			m_View.HideModel();
			m_GolemInfo.Hide();
		}

		public void UpgradeData()
		{
			m_GolemInfo.SetData(m_UpgrageData);
		}

		public void SetData(UnitData data, bool isUpgrade)
		{
            // During an upgrade the data is held back and the model upgrade starts. UpgradeData
            // applies the held data to the panel later.
            if ( isUpgrade ) {
                m_UpgrageData = data;
                m_View.UpgradeModel();
            } else {
                m_GolemInfo.SetData(data);
            }
		}

		public void OnMove(Vector2 move)
		{
			// 横移動のみ回転
			var angle = move.x * m_ConvertValue;
			m_View.Lab3DManager.Rotate(Vector3.up * angle);
			m_TouchMove += new Vector2(Mathf.Abs(move.x), Mathf.Abs(move.y));
		}

		public void OnTouchGolemStart()
		{
			m_TouchMove = Vector2.zero;
		}

		public void OnTouchGolemEnd()
		{
			// モーションは動いた場合はしない
			if(m_TouchMove.x + m_TouchMove.y > 50)
			{
				m_TouchMove = Vector2.zero;
				return;
			}

			m_View.Lab3DManager.ChangeMotion();
			m_TouchMove = Vector2.zero;
		}
	}
}
