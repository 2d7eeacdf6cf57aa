/*
 * Draws an edge-of-screen indicator, with an arrow, for a crystal that lies outside the battle
 * camera's rect. All instances share the static lists and isFirst, so priorities are assigned once
 * across every registered symbol. Those priorities then stack indicators that sit off the same
 * screen edge. Init must run first to register the symbol and set its sprite. Show enables
 * placement, and UpdatePos is then called with the crystal's UI position to place or hide the
 * indicator.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Tallafen.Common;
using Tallafen.Battle;

namespace Tallafen.Battle
{
    public class CrystalSymbol : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer m_ArrowLeft;
        [SerializeField]
        private SpriteRenderer m_ArrowRight;
        [SerializeField]
        private SpriteRenderer m_Crystal;
        [SerializeField]
        private SpriteRenderer m_CrystalAttacked;
        [SerializeField]
        private Sprite m_CrystalSprite;
        [SerializeField]
        private Sprite m_CrystalSpriteEnemy;
        BattleSide m_CurrentSide;
        bool m_Showing = false;
        public int priority = 0;
        public Vector3 UiPos;

        /// <summary>
        /// Shared by every symbol: Init adds to it, and any instance's OnDestroy empties it.
        /// </summary>
        public static List<CrystalSymbol> lists = new List<CrystalSymbol>();
        public static float maxPosX
        {
            // Edges are inset from innerRect by 50 on each side, 230 from the top and 200 from the
            // bottom.
            get { return Singleton<BattleCameraUI>.I.innerRect.xMax - 50; }
        }
        public static float minPosX
        {
            get { return Singleton<BattleCameraUI>.I.innerRect.xMin + 50; }
        }
        public static float maxPosY
        {
            get { return Singleton<BattleCameraUI>.I.innerRect.yMax - 230; }
        }
        public static float minPosY
        {
            get { return Singleton<BattleCameraUI>.I.innerRect.yMin + 200; }
        }
        public static bool isFirst = true;

        public void Init(BattleSide side)
        {
            ChangeSide(side);

            lists.Add(this);

            m_CrystalAttacked.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        public void ChangeSide(BattleSide side)
        {
            m_CurrentSide = side;
            // Sides other than Own and Enemy leave the current sprite unchanged.
            switch (side)
            {
                case BattleSide.Own:
                    m_Crystal.sprite = m_CrystalSprite;
                    break;
                case BattleSide.Enemy:
                    m_Crystal.sprite = m_CrystalSpriteEnemy;
                    break;
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
            m_Showing = true;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            m_Showing = false;
        }

        public void ShowEffectByAttacked(BattleSide side)
        {
        }

        public void HideEffect()
        {
            m_CrystalAttacked.gameObject.SetActive(false);
        }

        public void UpdatePos(Vector3 uiPos)
        {
            // Stored even while hidden, so the priority sort sees this symbol's latest position.
            UiPos = uiPos;
            if (!m_Showing)
            {
                return;
            }
            if (isFirst)
            {
                isFirst = false;
                // Priority 0 goes to the symbol highest on screen. Others are sorted by the UiPos
                // they last stored, which is zero if they have not been updated yet.
                int count = 0;
                foreach (var ele in lists.OrderByDescending(c => c.UiPos.y))
                {
                    ele.priority = count;
                    count++;
                }
            }
            var bUi = Singleton<BattleCameraUI>.I;
            if (bUi.rect.Contains(uiPos))
            {
                gameObject.SetActive(false);
            }
            else
            {
                // Positive x snaps to the right edge with the right arrow; zero or negative x
                // snaps to the left edge.
                if (uiPos.x > 0f)
                {
                    transform.SetPositionX(maxPosX);
                    m_ArrowRight.gameObject.SetActive(true);
                    m_ArrowLeft.gameObject.SetActive(false);
                }
                else
                {
                    transform.SetPositionX(minPosX);
                    m_ArrowRight.gameObject.SetActive(false);
                    m_ArrowLeft.gameObject.SetActive(true);
                }
                if (uiPos.y > maxPosY)
                {
                    transform.SetPositionY(maxPosY - (10 * priority));
                }
                else if (uiPos.y < minPosY)
                {
                    // With three symbols, priority 1 sits at maxPosY - 10 above or minPosY + 20
                    // below, so each stack fans inward from its edge.
                    transform.SetPositionY(minPosY + (10 * (lists.Count - priority)));
                }
                else
                {
                    transform.SetLocalPositionY(0f);
                }
                if (uiPos.y > 0)
                {
                    // Z follows the same ordering so overlapping indicators layer by priority;
                    // priority 1 of three gives 13 above and 11 below.
                    transform.SetPositionZ(15 - (2 * priority));
                }
                else
                {
                    transform.SetPositionZ(15 - (2 * (lists.Count - priority)));
                }
                gameObject.SetActive(true);
            }
        }

        void OnApplicationQuit()
        {
            if (lists.Count > 0)
            {
                lists.Clear();
            }
        }

        void OnDestroy()
        {
            // This clears every symbol's entry, not just this one, and resetting isFirst makes
            // priorities get recomputed.
            if (lists.Count > 0)
            {
                lists.Clear();
            }
            isFirst = true;
        }
    }
}
