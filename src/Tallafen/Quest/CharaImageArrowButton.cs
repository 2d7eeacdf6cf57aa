/*
 * Shows an arrow button: selecting it plays the default button animation with a sound, unless that
 * animation is already playing. CallBackAnimation invokes the OnExecute action when one is
 * assigned.
 */
using System;
using UnityEngine;

namespace Tallafen.Quest
{
	public class CharaImageArrowButton : QuestObjectBase
	{
#region publics
        /// <summary>
        /// Assigned by the owner; when it is null, CallBackAnimation does nothing.
        /// </summary>
        public Action OnExecute;
#endregion

#region callbacks

        /// <summary>
        /// ボタンを押したときの処理
        /// </summary>
        protected override void OnSelect()
        {
            if ( !animation.IsPlaying( ButtonAnimationName.Default.ToString() ) )
            {
                App.PlaySound("SELECT", 1f, false);
                animation.Play( ButtonAnimationName.Default.ToString() );
            }
        }
#endregion

        /// <summary>
        /// あるボタンを押したときに発動する
        /// </summary>
        public void CallBackAnimation()
        {
            if( OnExecute != null )
            {
                OnExecute();
            }
        }
	}
}
