/*
 * Provides the draggable copy of one character slot. Show puts the sprite on the copy at a slight
 * transparency and subscribes to its touch handler; dragging moves the copy to the touch point,
 * while trigger enter and exit keep a list of other copies it overlaps. On release the copy snaps
 * back, swaps characters with the overlapped copy nearest its own slot, and reports the swap to
 * the slot, which passes it on to the deck.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest
{
    namespace Coop
    {
        public class CoopCharaReadyView_Character_Copy : MonoBehaviour
        {
            private bool m_IsMirror;
            private SpriteRenderer m_CopyCharaSprite;
            private ActionEventHandler m_CopyCharaHandler;

            private CoopCharaReadyView_Character m_CurrentCharacter;
            /// <summary>
            /// Copies overlapped during the current drag; filled by trigger callbacks and emptied
            /// at every touch end.
            /// </summary>
            private List<CoopCharaReadyView_Character_Copy> m_OtherCharacters = new List<CoopCharaReadyView_Character_Copy>();

            /// <summary>
            /// These events use the same touch handler as the drag logic, so outside listeners see
            /// the same start and end touches; before Init sets the handler, subscriptions are
            /// dropped.
            /// </summary>
            public event System.Action<ActionEventHandler> OnTouchStartEvent
            {
                add
                {
                    if (m_CopyCharaHandler != null)
                    {
                        m_CopyCharaHandler.OnTouchStartEvent += value;
                    }
                }

                remove
                {
                    if (m_CopyCharaHandler != null)
                    {
                        m_CopyCharaHandler.OnTouchStartEvent -= value;
                    }
                }
            }

            public event System.Action<ActionEventHandler> OnTouchEndEvent
            {
                add
                {
                    if (m_CopyCharaHandler != null)
                    {
                        m_CopyCharaHandler.OnTouchEndEvent += value;
                    }
                }

                remove
                {
                    if (m_CopyCharaHandler != null)
                    {
                        m_CopyCharaHandler.OnTouchEndEvent -= value;
                    }
                }
            }

            private bool IsActive
            {
                // An empty slot is shown with a null sprite, so every touch handler below returns
                // early for it.
                get { return (m_CopyCharaSprite.sprite != null); }
            }

            public CoopCharaReadyView_Character CurrentCharacter
            {
                get { return m_CurrentCharacter; }
            }

            public void Init(CoopCharaReadyView_Character character, bool isMirror)
            {
                m_CurrentCharacter = character;
                m_IsMirror = isMirror;
                m_CopyCharaSprite = GetComponent<SpriteRenderer>();
                m_CopyCharaHandler = GetComponent<ActionEventHandler>();
            }

            public void Show(Sprite sprite)
            {
                // Show runs again after each swap, with the new character's sprite.
                m_CopyCharaSprite.sprite = sprite;

                var color = m_CopyCharaSprite.color;
                // Copies are drawn at 0.8 alpha.
                color.a = 0.8f;
                m_CopyCharaSprite.color = color;

                transform.localPosition = Vector3.zero;
                // Resting depth is local z 5; a touch moves it to -20 and release puts it back to
                // 5.
                TransformWrapper.SetLocalPositionZ(transform, 5f);

                m_CopyCharaHandler.OnTouchStartEvent += OnTouchStart;
                m_CopyCharaHandler.OnTouchMoveEvent += OnTouchMove;
                m_CopyCharaHandler.OnTouchEndEvent += OnTouchEnd;

                // Mirror copies never get an enabled collider here, so they take no touches and
                // raise no trigger callbacks of their own.
                GetComponent<Collider>().enabled = !m_IsMirror;
            }

            public void Hide()
            {
                // Disabling the collider also stops further trigger enter and exit calls while
                // hidden.
                GetComponent<Collider>().enabled = false;

                m_CopyCharaHandler.OnTouchStartEvent -= OnTouchStart;
                m_CopyCharaHandler.OnTouchMoveEvent -= OnTouchMove;
                m_CopyCharaHandler.OnTouchEndEvent -= OnTouchEnd;
            }

            public void SetEnabled(bool on)
            {
                GetComponent<Collider>().enabled = on;
            }

            private void OnTouchStart(ActionEventHandler e)
            {
                if (!IsActive)
                {
                    return;
                }

                TransformWrapper.SetLocalPositionZ(transform, -20f);
            }

            private void OnTouchMove(ActionEventHandler e)
            {
                if (!IsActive)
                {
                    return;
                }

                // Only world x and y follow the touch; z keeps the -20 set at touch start.
                TransformWrapper.SetPositionX(transform, e.mousePosition.current.x);
                TransformWrapper.SetPositionY(transform, e.mousePosition.current.y);
            }

            private void OnTouchEnd(ActionEventHandler e)
            {
                if (!IsActive)
                {
                    return;
                }

                // The copy snaps back to its slot before the swap target is chosen.
                transform.localPosition = Vector3.zero;
                TransformWrapper.SetLocalPositionZ(transform, 5f);

                // Nearest overlapped copy to this slot wins: with candidates at squared distances
                // 4 and 9, the one at 4 is swapped with.
                var sorted = m_OtherCharacters.OrderBy(o => (o.transform.position - m_CurrentCharacter.transform.position).sqrMagnitude);
                if (sorted.Count() > 0)
                {
                    var item = sorted.First();
                    var fromUserChara = m_CurrentCharacter.CoopUserChara;
                    var toUserChara = item.CurrentCharacter.CoopUserChara;
                    // Characters are exchanged between the two slots; a null character simply
                    // moves, leaving one slot empty.
                    m_CurrentCharacter.Show(toUserChara);
                    item.CurrentCharacter.Show(fromUserChara);

                    // 入れ替えリクエスト送信
                    m_CurrentCharacter.OnUpdatedCharacter(m_CurrentCharacter.Id, item.CurrentCharacter.Id);
                }

                // Emptied whether or not a swap happened, so the next drag starts with no
                // candidates.
                m_OtherCharacters.Clear();
            }

            private void OnTriggerEnter(Collider other)
            {
                var copy = other.gameObject.GetComponent<CoopCharaReadyView_Character_Copy>();
                // Each overlapping copy is listed at most once.
                if (copy != null && copy != m_CurrentCharacter && !m_OtherCharacters.Contains(copy))
                {
                    m_OtherCharacters.Add(copy);
                }
            }

            private void OnTriggerExit(Collider other)
            {
                var copy = other.gameObject.GetComponent<CoopCharaReadyView_Character_Copy>();
                if (copy != null && copy != m_CurrentCharacter && m_OtherCharacters.Contains(copy))
                {
                    m_OtherCharacters.Remove(copy);
                }
            }
        }
    }
}
