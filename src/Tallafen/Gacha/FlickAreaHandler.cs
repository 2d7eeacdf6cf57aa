/*
 * Turns a horizontal swipe into a flick notification for every registered listener. Touch start
 * resets a timer, each move event adds the frame time, and touch end fires only when more than 0.1
 * s has accumulated and the horizontal vector exceeds 200.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Tallafen.Common;
using Tallafen.Gacha.Data;

namespace Tallafen.Gacha
{
    public class FlickAreaHandler : EventListener
    {
        #region フィールド
        private float m_Timer;
        #endregion

        /// <summary>
        /// Listeners run in registration order, and a listener added twice is called twice.
        /// </summary>
        private List<Action<bool>> m_ListenerList = new List<Action<bool>>();

        public void AddOnFlickEventListener(Action<bool> listener)
        {
            m_ListenerList.Add(listener);
        }

        private void OnFlickEvent(bool isRight)
        {
            foreach (Action<bool> a in m_ListenerList)
            {
                a(isRight);
            }
        }

        public override void OnTouchStart(EventDispatcher.MousePosition mPos)
        {
            m_Timer = 0;
        }

        public override void OnTouchMove(EventDispatcher.MousePosition mPos)
        {
            // Time accrues only while move events arrive, so a touch held still adds nothing
            // toward the 0.1 s threshold.
            m_Timer += Time.deltaTime;
        }

        public override void OnTouchEnd(EventDispatcher.MousePosition mPos)
        {
            if (m_Timer > 0.1f) //フリックしたと判定
            {
                if (Mathf.Abs(mPos.vector.x) > 200)
                {
                    // Listeners receive true for a leftward vector: x = -250 passes the 200 check
                    // and sends true, while x = 250 sends false.
                    OnFlickEvent((mPos.vector.x < 0));
                }
            }
        }


        public override void OnTouch(EventDispatcher.MousePosition mPos)
        {
        }
    }
}
