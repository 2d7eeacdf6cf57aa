/*
 * Shows the account's mail address for a Google-linked account and sends a password-change tap
 * back to the parent AdvancedView. Init keeps the parent and starts hidden, and Show fills the
 * text from the parent's shared registData before making the panel visible.
 */
using UnityEngine;


using Tallafen.Common;

namespace Tallafen.Status
{
    public class AdvancedGoogleAlreadyView : MonoBehaviour
    {
        private AdvancedView m_advancedView;

        [SerializeField] private TextMesh m_mailAddress;

        #region Function

        public void Init(AdvancedView advancedView)
        {
            this.m_advancedView = advancedView;
            gameObject.SetActive(false);
        }

        public void Show()
        {
            // When the address is null, the text keeps whatever it last showed.
            if (m_advancedView.registData.mailAddress != null)
            {
                // Long addresses are cut so they fit the label: a 40-character address becomes its
                // first 36 characters plus "...", 39 characters in all.
                if (m_advancedView.registData.mailAddress.Length > 36)
                {
                    m_mailAddress.text = m_advancedView.registData.mailAddress.Substring(0, 36) + "...";
                }
                else
                {
                    m_mailAddress.text = m_advancedView.registData.mailAddress;
                }
            }

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        #endregion

        #region UI Event

        public void OnTouchChangePasswordButton()
        {
            m_advancedView.ChangeState(AdvancedView.AdvancedState.GOOGLE_PASS_CHANGE);
        }

        #endregion
    }
}
