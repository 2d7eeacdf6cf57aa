/*
 * Shows a battle-start button that does nothing when selected. Init runs the base initialisation
 * and hides the object, and Show and Hide toggle its active state.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest
{
	public class GoBattleButton : QuestObjectBase
	{
#region functions

        /// <summary>
        /// Left empty, so selecting this button does nothing.
        /// </summary>
        protected override void OnSelect()
        {
        }

        /// <summary>
        /// カスタムの初期化をする
        /// </summary>
        public void Init( ViewBase<QuestController> view )
        {
            base.Init( view );

            gameObject.SetActive( false );
        }

        /// <summary>
        /// 表示する
        /// </summary>
        public void Show()
        {
            gameObject.SetActive( true );
        }

        /// <summary>
        /// 非表示にする
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive( false );
        }
        #endregion
	}
}
