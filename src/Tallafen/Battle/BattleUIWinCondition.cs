/*
 * Sets or clears the text of one TextMesh that shows the battle's win-condition string.
 */
using UnityEngine;

namespace Tallafen.Battle
{
    public class BattleUIWinCondition : BattleUI
    {
        [SerializeField]
        TextMesh m_TextMesh;

        public void Show( string text )
        {
            m_TextMesh.text = text;
        }

		public void ShowBlank(){
			m_TextMesh.text = string.Empty;
		}
    }
} // Tallafen.Battle
