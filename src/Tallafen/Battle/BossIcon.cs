/*
 * Shows the one boss icon that matches a unit type: type value n activates index n-1 and hides the
 * rest.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    public class BossIcon : MonoBehaviour
    {
        public List<GameObject> m_icons;

        public void SetIcon(Unit.Type type)
        {
            for (int i = 0; i < m_icons.Count; i++)
            {
                m_icons[i].SetActive(i == ((int)type - 1));
            }
        }
    }
}
