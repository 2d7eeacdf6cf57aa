/*
 * Shows the golem-kill cost on a unit board: a label, a framed icon chosen by unit type and a cost
 * number. A flag records whether the current count covers the cost. UnitBoard reads IsEnough to
 * decide whether to light the icon effect, and it fades every part through SetAlphaColor.
 */
using UnityEngine;

namespace Tallafen.Farm {
    /// <summary>
    /// ボード上のゴーレムコスト管理
    /// </summary>
    public class UnitBoardGolemCost : MonoBehaviour {
        // ゴーレムコストのラベル
        private TextMesh m_Label = null;
        // ゴーレムコストのフレーム
        private exSpriteBorder m_Frame = null;
        // ゴーレムアイコン
        private exSprite m_Icon = null;
        // ゴーレムコスト
        private TextMesh m_Cost = null;
        // 購入可能な金額かどうか
        private bool m_IsEnough = false;
        /// <summary>ゴールドが足りているか</summary>
        public bool IsEnough { get { return m_IsEnough; } }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="type">ユニットタイプ</param>
        /// <param name="camera">仮想カメラ</param>
        public void Init(LabView.UnitType type, Camera camera) {
            m_Label = transform.FindChild("Label").GetComponent<TextMesh>();
            m_Frame = transform.FindChild("Frame").GetComponent<exSpriteBorder>();
            m_Frame.renderCamera = camera;
            m_Icon = m_Frame.transform.FindChild("Icon").GetComponent<exSprite>();
            m_Icon.renderCamera = camera;
            m_Cost = m_Frame.transform.FindChild("Cost").GetComponent<TextMesh>();
            // The icon sprite is looked up by name in the icon's own atlas, for example
            // IconGolem_Dragon for the Dragon type.
            m_Icon.SetSprite(m_Icon.atlas, m_Icon.atlas.GetIndexByName("IconGolem_" + type.ToString()), false);
            m_IsEnough = false;
        }

        /// <summary>
        /// 透明度のセット
        /// </summary>
        /// <param name="alpha">透明度</param>
        public void SetAlphaColor(float alpha) {
            m_Label.color = new Color(m_Label.color.r, m_Label.color.g, m_Label.color.b, alpha);
            m_Frame.color = new Color(m_Frame.color.r, m_Frame.color.g, m_Frame.color.b, alpha);
            m_Icon.color  = new Color(m_Icon.color.r,  m_Icon.color.g,  m_Icon.color.b,  alpha);
            m_Cost.color  = new Color(m_Cost.color.r,  m_Cost.color.g,  m_Cost.color.b,  alpha);
        }

        /// <summary>
        /// コストのセット
        /// </summary>
        /// <param name="cost">コスト</param>
        /// <param name="currentCount">現在持っている数</param>
        public void SetCost(int cost, int currentCount) {
            m_Cost.text = cost.ToString();
            // A cost of 5 with 3 kills turns the number red and clears the flag. A cost of 3 with
            // 3 kills shows white and sets the flag, since an equal count is enough. The existing
            // alpha is kept, so a running fade is not disturbed.
            if(cost > currentCount) {
                m_Cost.color = new Color(1.0f, 0.0f, 0.0f, m_Cost.color.a);
                m_IsEnough = false;
            } else {
                m_Cost.color = new Color(1.0f, 1.0f, 1.0f, m_Cost.color.a);
                m_IsEnough = true;
            }
        }

        /// <summary>
        /// コストを最大で表示
        /// </summary>
        public void SetMax() {
            // The max state shows "-" in white and always reports not enough, which keeps the icon
            // effect off.
            m_Cost.text = "-";
            m_Cost.color = new Color(1.0f, 1.0f, 1.0f, m_Cost.color.a);
            m_IsEnough = false;
        }
    }
}
