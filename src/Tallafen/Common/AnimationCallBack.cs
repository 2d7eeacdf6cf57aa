/*
 * Holds one optional callback and runs it when OnCompleteAnim is called.
 */
using UnityEngine;
using System;

namespace Tallafen.Common
{
    public class AnimationCallBack : MonoBehaviour
    {
        private Action m_CallBack;

        public void SetCallBack(Action callback) {

            // This replaces any earlier callback. It is not cleared after running, so each later
            // call runs it again.
            m_CallBack = callback;
        }

        public void OnCompleteAnim() {

            if (m_CallBack != null) {
                m_CallBack();
            }
        }
    }
}
