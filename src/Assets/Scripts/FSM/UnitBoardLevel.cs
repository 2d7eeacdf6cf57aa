/*
 * Shows a unit's level as a sprite-font number, with a separate max label that appears only when
 * the unit has reached its maximum level. All three sprites fade together.
 */
using UnityEngine;

namespace Tallafen.Farm {
    /// <summary>
    /// ユニットボードのレベル管理
    /// </summary>
    public class UnitBoardLevel : MonoBehaviour {
        // レベルのラベル
        private exSprite m_Label = null;
        // レベルのラベル(最大表示)
        private exSprite m_MaxLabel = null;
        // ユニットレベル
        private exSpriteFont m_Level = null;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="camera">仮想カメラ</param>
        public void Init(Camera camera) {
            m_Label = transform.FindChild("Label").GetComponent<exSprite>();
            m_Label.renderCamera = camera;
            m_MaxLabel = transform.FindChild("MaxLabel").GetComponent<exSprite>();
            m_MaxLabel.renderCamera = camera;
            m_Level = transform.FindChild("Level").GetComponent<exSpriteFont>();
            m_Level.renderCamera = camera;
            // Until SetLevel is called, the board shows level 1 without the max label.
            m_Level.text = "1";
            m_MaxLabel.gameObject.SetActive(false);
        }

        /// <summary>
        /// 透明度のセット
        /// </summary>
        /// <param name="alpha">透明度</param>
        public void SetAlphaColor(float alpha) {
            m_Label.color    = new Color(m_Label.color.r,    m_Label.color.g,    m_Label.color.b,    alpha);
            // The max label is faded even while it is inactive, so its alpha already matches when
            // SetLevel activates it.
            m_MaxLabel.color = new Color(m_MaxLabel.color.r, m_MaxLabel.color.g, m_MaxLabel.color.b, alpha);
            // The font uses a gradient, so both its top colour and its bottom colour get the new
            // alpha.
            m_Level.topColor = new Color(m_Level.topColor.r, m_Level.topColor.g, m_Level.topColor.b, alpha);
            m_Level.botColor = new Color(m_Level.botColor.r, m_Level.botColor.g, m_Level.botColor.b, alpha);
        }

        /// <summary>
        /// レベルのセット
        /// </summary>
        /// <param name="data">ユニットデータ</param>
        public void SetLevel(UnitData data)
        {
            m_Level.text = data.Level.ToString();
            // The max label follows data.IsMaxLevel on every call, so a level that drops back
            // below max hides it again.
            if(data.IsMaxLevel) {
                m_MaxLabel.gameObject.SetActive(true);
            } else {
                m_MaxLabel.gameObject.SetActive(false);
            }
        }
    }
}
