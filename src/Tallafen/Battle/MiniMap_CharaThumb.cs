/*
 * Portrait thumbnail for one unit on the mini map. Init binds the unit and loads its character
 * texture, leaving the object inactive until Show. Show refreshes the HP ring from hp over maxHp,
 * using the helper ring when isFriend is 1, then activates the object. Hide deactivates it, and
 * SetBase and SetIdle fire animator triggers.
 */
using System;
using UnityEngine;

namespace Tallafen.Battle
{
    public class MiniMap_CharaThumb : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_CharaImage;
        [SerializeField]
        private HpRing m_HpRing;
        [SerializeField]
        private HpRing m_HpRing_HelpUser;

        public event Action<MiniMap_CharaThumb> OnMove;
        

        private Unit m_Unit;
        public Vector2 Pos{
            get
            {
                return new Vector2(transform.localPosition.x, transform.localPosition.y);
            }
        }
        /// <summary>
        /// Must run before Show, which reads m_Unit. The unit name is appended to the object name
        /// after an underscore.
        /// </summary>
        public void Init(Unit u)
        {
            m_Unit = u;
            gameObject.name += string.Format("_{0}", u.unitName);
            Singleton<BattlePackTextureManager>.I.SetTexture("t:" + u.charaImageId, m_CharaImage, true);
            gameObject.SetActive(false);
        }

        public void Show()
        {
            if (m_Unit.isFriend == 1)
            {
                // Casting maxHp makes this a float division; for example, hp 30 of 120 gives 0.25.
                m_HpRing_HelpUser.SetValue(m_Unit.hp / (float)m_Unit.maxHp);
                m_HpRing.gameObject.SetActive(false);
                m_HpRing_HelpUser.gameObject.SetActive(true);
            }
            else
            {
                m_HpRing.SetValue(m_Unit.hp / (float)m_Unit.maxHp);
                m_HpRing.gameObject.SetActive(true);
                m_HpRing_HelpUser.gameObject.SetActive(false);
            }
           
            // The rigidbody is woken before the object is reactivated.
            rigidbody.WakeUp();
            gameObject.SetActive(true);
        }
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SetBase()
        {
            gameObject.GetComponent<Animator>().SetTrigger("base");
        }
        public void SetIdle()
        {
            gameObject.GetComponent<Animator>().SetTrigger("idle");
        }

        
    }
}
