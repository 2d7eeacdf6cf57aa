/*
 * Shows an item board's refresh button with its mana price. It tracks whether the button is usable
 * and swaps between the normal and grey sprite when that changes. Init must run first to collect
 * the parts. SetManaCount stores the price that SetEnable later compares with the player's mana.
 */
namespace Tallafen.Farm
{
    using UnityEngine;

    public class RefreshButton : MonoBehaviour
    {
        private exSprite m_RefreshButton;
        private exAtlas m_RefreshButtonAtlas;
        private exSprite m_ManaIcon;
        private exSpriteBorder m_ManaBackFrame;
        private TextMesh m_ManaCount;
        private Collider m_Collider;

        private bool m_IsEnable;
        public bool IsEnable
        {
            get { return m_IsEnable; }
        }
        /// <summary>
        /// Price last given to SetManaCount. It is 0 until then, so the mana check passes for any
        /// non-negative mana.
        /// </summary>
        private int m_Count;

        public void Init(Camera camera)
        {
            m_RefreshButton = GetComponent<exSprite>();
            m_RefreshButton.renderCamera = camera;
            m_RefreshButtonAtlas = m_RefreshButton.atlas;
            m_Collider = GetComponent<Collider>();
            m_ManaIcon = transform.FindChild("ManaIcon").GetComponent<exSprite>();
            m_ManaIcon.renderCamera = camera;
            m_ManaBackFrame = transform.FindChild("CountFrame").GetComponent<exSpriteBorder>();
            m_ManaBackFrame.renderCamera = camera;
            m_ManaCount = m_ManaBackFrame.transform.FindChild("Count").GetComponent<TextMesh>();
            // Counts as enabled from the start while keeping the prefab's sprite. Only a later
            // change of state swaps the sprite.
            m_IsEnable = true;
        }

        public void SetManaCount(int count)
        {
            m_Count = count;
            m_ManaCount.text = count.ToString();
        }

        public void SetAlphaColor(float alpha)
        {
            m_RefreshButton.color = new Color(m_RefreshButton.color.r, m_RefreshButton.color.g, m_RefreshButton.color.b, alpha);
            m_ManaIcon.color = new Color(m_ManaIcon.color.r, m_ManaIcon.color.g, m_ManaIcon.color.b, alpha);
            m_ManaBackFrame.color = new Color(m_ManaBackFrame.color.r, m_ManaBackFrame.color.g, m_ManaBackFrame.color.b, alpha);
            m_ManaCount.color = new Color(m_ManaCount.color.r, m_ManaCount.color.g, m_ManaCount.color.b, alpha);
        }

        /// <summary>
        /// Only the collider changes here. The enabled state and the sprite are left alone.
        /// </summary>
        public void SetColiderEnable(bool isEnable)
        {
            m_Collider.enabled = isEnable;
        }

        /// <summary>
        /// A request to enable becomes a disable when the player's mana, read from the model JSON,
        /// is below the price. With 30 mana and a price of 50, the button goes grey. The early
        /// return when the state is unchanged skips re-setting the same sprite.
        /// </summary>
        public void SetEnable(bool isEnable)
        {
            if (isEnable == true)
            {
                int myMana = Tallafen.Common.MyModelManager.I.Json.GetField("m").i;
                if (myMana < m_Count)
                {
                    isEnable = false;
                }
            }

            if (m_IsEnable == isEnable) { return; }
            m_IsEnable = isEnable;

            string imageName = m_IsEnable ? "BtnKaihuku" : "BtnKaihukuGrey";
            m_RefreshButton.SetSprite(m_RefreshButtonAtlas, m_RefreshButtonAtlas.GetIndexByName(imageName));
        }
    }
}
