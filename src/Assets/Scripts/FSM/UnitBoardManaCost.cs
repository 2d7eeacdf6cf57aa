/*
 * Shows the mana cost on a unit board as a label, a framed mana icon and a cost number, and
 * records whether the player's current mana covers it. It works like the golem cost widget, except
 * that the icon sprite is left as set up in the scene rather than chosen by unit type.
 */
using UnityEngine;

namespace Tallafen.Farm {
    /// <summary>
    /// ボード上のマナコスト管理
    /// </summary>
    public class UnitBoardManaCost : MonoBehaviour {
        // マナコストのラベル
        private TextMesh m_Label = null;
        // マナコストのフレーム
        private exSpriteBorder m_Frame = null;
        // マナアイコン
        private exSprite m_Icon = null;
        // マナコスト
        private TextMesh m_Cost = null;
        // 購入可能な金額かどうか
        private bool m_IsEnough = false;
        /// <summary>ゴールドが足りているか</summary>
        public bool IsEnough { get { return m_IsEnough; } }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="camera">仮想カメラ</param>
        public void Init(Camera camera) {
            m_Label = transform.FindChild("Label").GetComponent<TextMesh>();
            m_Frame = transform.FindChild("Frame").GetComponent<exSpriteBorder>();
            m_Frame.renderCamera = camera;
            m_Icon = m_Frame.transform.FindChild("Icon").GetComponent<exSprite>();
            m_Icon.renderCamera = camera;
            m_Cost = m_Frame.transform.FindChild("Cost").GetComponent<TextMesh>();
            // The flag starts false, so a board counts as unaffordable until SetCost is called.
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
            // A cost of 120 with 100 mana shows red and clears IsEnough, while 100 with 100 shows
            // white and sets it. Only the RGB changes; the alpha is carried over from the current
            // colour.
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
            // In this state the cost reads "-" and IsEnough is false, so UnitBoard does not light
            // the effect.
            m_Cost.text = "-";
            m_Cost.color = new Color(1.0f, 1.0f, 1.0f, m_Cost.color.a);
            m_IsEnough = false;
        }
    }
}
