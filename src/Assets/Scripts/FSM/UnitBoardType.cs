/*
 * Shows a unit's icon, a glow effect on that icon and the unit's title, picking each sprite from
 * its atlas by the unit type's name. The effect is switched on and off by activation, while the
 * icon and the title are faded by alpha.
 */
using UnityEngine;

namespace Tallafen.Farm {
    /// <summary>
    /// ボード上のユニットタイプ管理
    /// </summary>
    public class UnitBoardType : MonoBehaviour {
        // ユニットアイコン
        private exSprite m_Icon = null;
        // ユニットアイコンにつけるエフェクト
        private exSprite m_Effect = null;
        // ユニット名
        private exSprite m_Title = null;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="type">ユニットタイプ</param>
        /// <param name="camera">仮想カメラ</param>
        public void Init(LabView.UnitType type, Camera camera) {
            m_Icon = transform.FindChild("Icon").GetComponent<exSprite>();
            m_Icon.renderCamera = camera;
            // The effect is a child of the icon and uses the same Icon_ sprite name as the icon.
            m_Effect = m_Icon.transform.FindChild("Effect").GetComponent<exSprite>();
            m_Effect.renderCamera = camera;
            m_Title = transform.FindChild("Title").GetComponent<exSprite>();
            m_Title.renderCamera = camera;
            m_Icon.SetSprite(m_Icon.atlas, m_Icon.atlas.GetIndexByName("Icon_" + type.ToString()), false);
            m_Effect.SetSprite(m_Effect.atlas, m_Effect.atlas.GetIndexByName("Icon_" + type.ToString()), false);
            m_Title.SetSprite(m_Title.atlas, m_Title.atlas.GetIndexByName("Title_" + type.ToString()), false);
            // Init leaves the effect off; UnitBoard turns it on only when both costs are met.
            SetEnableEffect(false);
        }

        /// <summary>
        /// 透明度のセット
        /// </summary>
        /// <param name="alpha">透明度</param>
        public void SetAlphaColor(float alpha) {
            // The effect's alpha is not touched here, so its visibility depends only on
            // SetEnableEffect.
            m_Icon.color  = new Color(m_Icon.color.r,  m_Icon.color.g,  m_Icon.color.b,  alpha);
            m_Title.color = new Color(m_Title.color.r, m_Title.color.g, m_Title.color.b, alpha);
        }

        /// <summary>
        /// エフェクト表示ON/OFF
        /// </summary>
        /// <param name="enable">TRUE:表示 FALSE:非表示</param>
        public void SetEnableEffect(bool enable)
        {
            m_Effect.gameObject.SetActive(enable);
        }
    }
}
