/*
 * Fades a SpriteRenderer's alpha with iTween over 0.2 seconds, linearly: In goes from transparent
 * to opaque and Out from opaque to transparent. Each call first stops any tween on this
 * GameObject, so a new fade replaces one still running. The optional callback runs from the
 * tween's completion handler.
 */
using System;
using UnityEngine;

namespace Tallafen.Gacha
{
    public class Fade : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer m_Renderer;


        public void In(Action callback)
        {
            // Starting from white means each update sets RGB to 1 and changes only alpha, which
            // replaces any tint on the renderer.
            var color = Color.white;

            iTween.Stop(gameObject);
            iTween.ValueTo(gameObject,
                iTween.Hash(
                    "from",0f,
                    "to",1f,
                    "time", 0.2f,
                    "easetype", iTween.EaseType.linear,
                    "onupdate", new Action<float>(
                        (nowValue) =>
                        {
                            // The lambda changes the captured local color and assigns it again,
                            // because Color is a struct.
                            color.a = nowValue;
                            m_Renderer.color = color;
                        }
                    ),
                    "oncomplete", new Action(
                        () =>
                        {
                            if (callback != null)
                            {
                                callback();
                            }
                        }
                    )
                )
            );
        }

        public void Out(Action callback)
        {
            var color = Color.white;

            iTween.Stop(gameObject);
            iTween.ValueTo(gameObject,
                iTween.Hash(
                    "from", 1f,
                    "to", 0f,
                    "time", 0.2f,
                    "easetype", iTween.EaseType.linear,
                    "onupdate", new Action<float>(
                        (nowValue) =>
                        {
                            color.a = nowValue;
                            m_Renderer.color = color;
                        }
                    ),
                    "oncomplete", new Action(
                        () =>
                        {
                            if (callback != null)
                            {
                                callback();
                            }
                        }
                    )
                )
            );
        }
    }
}
