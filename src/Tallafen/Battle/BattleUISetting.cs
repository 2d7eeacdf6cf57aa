/*
 * Battle settings popup with a sound panel and a frame-rate panel, each created from a prefab
 * under its own field transform the first time it is read. Show brings the popup forward and gives
 * both panels and the scroll-speed icon the camera named PopupCamera. It then shows them and
 * activates the object; Hide reverses this.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Battle
{
    public class BattleUISetting : BattleUI
    {
        [System.Serializable]
        class Prefab
        {
            public SettingSound settingSound;
            public SettingFrameRateItem settingFrameRate;
        }

        [SerializeField]
        Prefab m_Prefab;

        [SerializeField]
        Transform m_SoundField;

        [SerializeField]
        Transform m_FrameRateField;

        [SerializeField]
        SettingScrollSpeed m_ScrollIcon;

        SettingSound m_SettingSound;
        SettingFrameRateItem m_settingFrameRate;

        /// <summary>
        /// Created on the first read and reused afterwards, so calling Hide before any Show also
        /// creates the panels.
        /// </summary>
        SettingSound SettingSound
        {
            get
            {
                if( m_SettingSound == null )
                {
                    m_SettingSound = ( SettingSound )Instantiate( m_Prefab.settingSound, Vector3.zero, Quaternion.Euler( 0, 0, 0 ) );
                    m_SettingSound.transform.parent = m_SoundField;
                    m_SettingSound.transform.localPosition = Vector3.zero;
                }
                return m_SettingSound;
            }
        }
        SettingFrameRateItem SettingFrameRate
        {
            get
            {
                if( m_settingFrameRate == null )
                {
                    m_settingFrameRate = ( SettingFrameRateItem )Instantiate( m_Prefab.settingFrameRate, Vector3.zero, Quaternion.Euler( 0, 0, 0 ) );
                    m_settingFrameRate.transform.parent = m_FrameRateField;
                    m_settingFrameRate.transform.localPosition = Vector3.zero;
                }
                return m_settingFrameRate;
            }
        }

        public void Show()
        {
            transform.SetLocalPositionZ( -50 );
            // Each Show looks PopupCamera up by name again and gives the same camera to the panel
            // and to the scroll icon.
            SettingSound.CurrentCamera = m_ScrollIcon.CurrentCamera = GameObject.Find( "PopupCamera" ).camera;
            SettingSound.Show();
            SettingFrameRate.CurrentCamera = m_ScrollIcon.CurrentCamera = GameObject.Find( "PopupCamera" ).camera;
            SettingFrameRate.Show();
            // The scroll icon is shown with a reference to the sound panel.
            m_ScrollIcon.Show(SettingSound);
            gameObject.SetActive( true );
        }

        /// <summary>
        /// Reports open state from the object's own active flag, which Show and Hide toggle.
        /// </summary>
        public bool IsOpen()
        {
            return gameObject.activeSelf;
        }

        public void Hide()
        {
            SettingSound.Hide();
            SettingFrameRate.Hide();
            m_ScrollIcon.Hide();
            gameObject.SetActive( false );
        }

        public void OnClose()
        {
            Hide();
        }
    }
} // Tallafen.Battle
