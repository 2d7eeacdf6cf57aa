/*
 * Holds the deck's liquid-screen reference and, on Start, stretches the deck horizontally from
 * that screen's unit value. Assigning a different screen through the property stores it and marks
 * it in a flag mask, but does not rescale here.
 */
using System;
using UnityEngine;

namespace Tallafen.Battle
{
    /// <summary>
    /// 甲板。
    /// </summary>
    public class Deck : MonoBehaviour
    {
        /// <summary>
        /// 要素の更新。
        /// </summary>
        [Flags]
        private enum UpdateFlags
        {
            /// <summary>
            /// Bit flags, one per element, combined with |= so several pending changes can be
            /// recorded at once.
            /// </summary>
            None                    = 0,
            LiquidScreen            = 1 << 0,                // 液晶画面。

            Position                = 1 << 1,                // 座標。
            Rotation                = 1 << 2,                // 回転。
            Scale                   = 1 << 3,                // 拡大。
            OriginX                 = 1 << 4,                // 原点X。
            OriginY                 = 1 << 5,                // 原点Y。
        }

        /// <summary>
        /// Pending changes. The liquidScreen setter adds the LiquidScreen bit, and nothing here
        /// clears it.
        /// </summary>
        private UpdateFlags         m_update;

        [SerializeField]
        private                 LiquidScreen    m_liquidScreen;
        private                 LiquidScreen    c_liquidScreen;

        /// <summary>
        /// 液晶画面。
        /// </summary>
        public LiquidScreen liquidScreen
        {
            get {
                return m_liquidScreen;
            }

            set {
                // Only a different reference counts as a change, so reassigning the same screen
                // sets no flag.
                if( m_liquidScreen != value ) {
                    m_liquidScreen = c_liquidScreen = value;

                    m_update |= UpdateFlags.LiquidScreen;
                }
            }
        }

        private void Start()
        {
            RefreshScale();
        }

        private void RefreshScale()
        {
            var scale = transform.localScale;
            // X scale is 25 times the screen's unit, e.g. a unit of 2 gives 50. Y and z keep their
            // values.
            scale.x = 25f * m_liquidScreen.unit;
            transform.localScale = scale;
        }
    }
}
