/*
 * Shows one character slot in the player's deck. Init stores the slot id and state, initialises
 * the draggable copy child and hides the slot; Show builds a character thumbnail once, fills it
 * from the given CoopUserChara or hides it when that is null, and hands the thumbnail's sprite to
 * the copy. Touch events are not stored here but forwarded to the copy, and the copy reports swaps
 * back through OnUpdatedCharacter, which raises OnUpdateRecieved for the owning deck.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest
{
    namespace Coop
    {
        public class CoopCharaReadyView_Character : MonoBehaviour
        {
            [SerializeField] private CharaThumbCommon m_CharaThumbPrefab;
            [SerializeField] private CoopCharaReadyView_Character_Copy m_Copy;
            [SerializeField] private int m_Id;
            [SerializeField] private State m_State;

            private CharaThumbCommon m_CharaThumb;
            private CoopUserChara m_CoopUserChara;

            /// <summary>
            /// Subscriptions go straight to the copy's events; with no copy assigned they are
            /// dropped silently.
            /// </summary>
            public event System.Action<ActionEventHandler> OnTouchStartEvent
            {
                add
                {
                    if (m_Copy != null)
                    {
                        m_Copy.OnTouchStartEvent += value;
                    }
                }

                remove
                {
                    if (m_Copy != null)
                    {
                        m_Copy.OnTouchStartEvent -= value;
                    }
                }
            }

            public event System.Action<ActionEventHandler> OnTouchEndEvent
            {
                add
                {
                    if (m_Copy != null)
                    {
                        m_Copy.OnTouchEndEvent += value;
                    }
                }

                remove
                {
                    if (m_Copy != null)
                    {
                        m_Copy.OnTouchEndEvent -= value;
                    }
                }
            }

            /// <summary>
            /// Raised by OnUpdatedCharacter with the ids of the two slots whose characters were
            /// swapped.
            /// </summary>
            public event System.Action<int, int> OnUpdateRecieved;

            public int Id
            {
                get { return m_Id; }
            }

            public State CurrentState
            {
                get { return m_State; }
            }

            public CoopUserChara CoopUserChara
            {
                get { return m_CoopUserChara; }
            }

            public enum State
            {
                REGULAR = 1, // 常駐のMAIN
                SUB = 2, // キャラ数が少ない時に出現するMAIN
                NONE = 3, // 存在しないMAIN
            }

            public void Init(int id, State state, bool isMirror = false)
            {
                m_Id = id;
                m_State = state;
                // Init must run before Show or Hide, since the copy gets its sprite renderer and
                // touch handler here.
                m_Copy.Init(this, isMirror);
                gameObject.SetActive(false);
            }

            /// <summary>
            /// Call again to change the character; the thumbnail is reused and only its contents
            /// change.
            /// </summary>
            public void Show(CoopUserChara userChara)
            {
                m_CoopUserChara = userChara;

                // The thumbnail is created once per slot and parented at local origin with unit
                // scale.
                if(m_CharaThumb == null)
                {
                    // キャラの表示
                    m_CharaThumb = Instantiate(m_CharaThumbPrefab) as CharaThumbCommon;
                    m_CharaThumb.transform.parent = gameObject.transform;
                    m_CharaThumb.transform.localPosition = Vector3.zero;
                    m_CharaThumb.transform.localScale = Vector3.one;
                }

                // A null character leaves the slot visible but empty.
                if (userChara == null)
                {
                    // 空の場合
                    m_CharaThumb.gameObject.SetActive(false);
                }
                else
                {
                    m_CharaThumb.ShowChara(m_CoopUserChara.chara.cIId, m_CoopUserChara.chara.type, m_CoopUserChara.chara.r);
                    m_CharaThumb.gameObject.SetActive(true);
                }

                // The copy gets the thumbnail's sprite, or null for an empty slot; a null sprite
                // keeps the copy from reacting to touches.
                m_Copy.Show((userChara != null) ? m_CharaThumb.GetComponent<SpriteRenderer>().sprite : null);
                gameObject.SetActive(true);
            }

            public void Hide()
            {
                gameObject.SetActive(false);
                if (m_CharaThumb != null)
                {
                    m_CharaThumb.gameObject.SetActive(false);
                }
                m_Copy.Hide();
            }

            /// <summary>
            /// Only raises the event; it does not change which character this slot shows.
            /// </summary>
            public void OnUpdatedCharacter(int fromId, int toId)
            {
                if(OnUpdateRecieved != null)
                {
                    OnUpdateRecieved(fromId, toId);
                }
            }

            /// <summary>
            /// Switches the copy's collider, so disabled slots can neither be dragged nor be hit as
            /// a drop target.
            /// </summary>
            public void SetEnabled(bool on)
            {
                m_Copy.SetEnabled(on);
            }
        }
    }
}
