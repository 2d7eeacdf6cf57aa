/*
 * Builds and manages the player's own deck in the co-op ready screen. Init reads the user id from
 * the user model and resets state; Show loads the selected deck's characters from the quest
 * context, creates one slot view per configured field on first use, fills slots in order, and
 * records how many regular slots hold a character. After each drag swap it recounts those regular
 * slots, raises an alert when the count drops to zero or a notice when it rises from zero, then
 * forwards the swapped slot ids. PrepareOk and PrepareCancel show or hide the prepared marker and
 * lock or unlock every slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest
{
    namespace Coop
    {
        public class CoopCharaReadyView_MyDeck : MonoBehaviour
        {
            [SerializeField]
            private Prefab m_prefab;

            [SerializeField]
            private List<CharacterInfo> m_CharacterInfos;

            [SerializeField]
            private CoopCharaReadyView_Prepare m_PreparationSprite;

            [Serializable]
            private class Prefab
            {
                /// <summary>
                /// Slot view cloned once for each entry in m_CharacterInfos.
                /// </summary>
                public CoopCharaReadyView_Character character;
            }

            [Serializable]
            private class CharacterInfo
            {
                /// <summary>
                /// Parent for the slot view; its list position sets the slot id, starting at 1.
                /// </summary>
                public Transform charaField;
                public CoopCharaReadyView_Character.State state;
            }

            /// <summary>
            /// Characters of the selected deck in unit order, skipping units whose ucId is 0 or
            /// less.
            /// </summary>
            private List<CoopUserChara> m_Characters;
            [SerializeField]
            private int m_UserId;
            private int m_DeckNo;
            private List<CoopCharaReadyView_Character> m_CharacterViews = new List<CoopCharaReadyView_Character>();
            /// <summary>
            /// Count of REGULAR-state slots that currently hold a character.
            /// </summary>
            private int m_RegularCount; // 常設メインキャラ人数
            public event System.Action OnAddedRegular;
            public event System.Action OnAlertNothingRegular;
            /// <summary>
            /// Raised after every swap with the two slot ids, whatever the regular count did.
            /// </summary>
            public event System.Action<int, int> OnSendUpdateCharacter;

            #region プロパティ

            public int UserId
            {
                get { return m_UserId; }
            }

            public int DeckNo
            {
                get { return m_DeckNo; }
            }

            public List<CoopCharaReadyView_Character> CharacterViews
            {
                get { return m_CharacterViews; }
            }

            public bool Prepared
            {
                // Reads the marker's visibility, so the deck counts as prepared exactly while
                // PrepareOk's marker is showing.
                get { return m_PreparationSprite.IsShowing; }
            }

            #endregion

            // Use this for initialization
            public void Init()
            {
                // The id is set only when the model JSON has an "id" field; otherwise the
                // serialized value stays.
                MyModelManager.I.GetModel(json =>
                {
                    if (json.HasField("id"))
                    {
                        m_UserId = int.Parse(json.GetField("id").ToString());
                    }
                }, null, false);

                m_PreparationSprite.Init();

                gameObject.SetActive(false);
                if (m_Characters != null)
                {
                    m_Characters.Clear();
                }
            }

            /// <summary>
            /// Show rebuilds m_Characters every time, so the slots reflect the deck selected now.
            /// </summary>
            public void Show()
            {
                var quest = QuestManager.I.GetContext();
                m_DeckNo = quest.SelectedDeckNum;
                // First throws if no deck has the selected number, so SelectedDeckNum must match a
                // deck id in UserDecks.
                var deck = (JSONObject)quest.UserDecks.list.ToArray()
                    .Where(j => ((JSONObject)j).GetField("id").n == m_DeckNo)
                    .First();

                var units = deck.GetField("units").list;
                // プレイヤーが選択したデッキを取得
                m_Characters = new List<CoopUserChara>();
                foreach (JSONObject unit in units)
                {
                    var userCharaId = (int)unit.GetField("ucId").n;
                    if (userCharaId > 0)
                    {
                        // ElementAt(0) throws if the unit's ucId has no entry in UserCharas.
                        var userChara = (JSONObject)quest.UserCharas.list.ToArray().Where(js => ((JSONObject)js).GetField("id").n == userCharaId).ElementAt(0);
                        var charaFromObj = CoopUserChara.ToObj(userChara);
                        charaFromObj.ucId = userCharaId;
                        m_Characters.Add(charaFromObj);
                    }
                }

                // Slot views are created only on the first Show and reused afterwards, so later
                // changes to m_CharacterInfos have no effect.
                if (m_CharacterViews.Count == 0)
                {
                    for (var i = 0; i < m_CharacterInfos.Count; i++)
                    {
                        var character = Instantiate(m_prefab.character) as CoopCharaReadyView_Character;
                        character.name = string.Format("Chara_{0}", i + 1);
                        character.transform.parent = m_CharacterInfos[i].charaField;
                        character.transform.localPosition = Vector3.zero;
                        TransformWrapper.SetLocalPositionZ(character.transform, -10f);
                        character.transform.localScale = Vector3.one;
                        // Views are built with isMirror false, so their copies take touches.
                        character.Init(i + 1, m_CharacterInfos[i].state, false);
                        character.OnUpdateRecieved += OnUpdateRecieved;
                        m_CharacterViews.Add(character);
                    }
                }

                var characterIdx = 0;
                foreach (var characterView in m_CharacterViews)
                {
                    var characterViewCopy = m_CharacterViews[characterIdx];
                    // Removing before adding leaves one subscription per view even though creation
                    // above already subscribed; Hide removes it and the next Show puts it back.
                    characterViewCopy.OnUpdateRecieved -= OnUpdateRecieved;
                    characterViewCopy.OnUpdateRecieved += OnUpdateRecieved;
                    // Characters fill slots in order; with 3 characters and 5 slots, slots 4 and 5
                    // are shown empty.
                    characterViewCopy.Show((m_Characters.Count > characterIdx) ? m_Characters[characterIdx] : null);
                    characterIdx++;
                }

                // 定常キャラ人数を記録しておく
                m_RegularCount = m_CharacterViews.Where(c => c.CurrentState == CoopCharaReadyView_Character.State.REGULAR).Where(c => c.CoopUserChara != null).Count();

                gameObject.SetActive(true);
            }

            public void PrepareOk()
            {
                m_PreparationSprite.Show();
                // Locks every slot so no swap can happen while prepared.
                m_CharacterViews.ForEach(view =>
                {
                    view.SetEnabled(false);
                });
            }

            public void PrepareCancel()
            {
                m_PreparationSprite.Hide();
                m_CharacterViews.ForEach(view =>
                {
                    view.SetEnabled(true);
                });
            }

            public void Hide()
            {
                gameObject.SetActive(false);
                m_CharacterViews.ForEach(character =>
                {
                    character.Hide();
                    // Unsubscribes while hidden; Show subscribes again.
                    character.OnUpdateRecieved -= OnUpdateRecieved;
                });
                m_PreparationSprite.Hide();
            }

            private void OnUpdateRecieved(int fromId, int toId)
            {
                var beforeCount = m_RegularCount;
                m_RegularCount = m_CharacterViews.Where(c => c.CurrentState == CoopCharaReadyView_Character.State.REGULAR).Where(c => c.CoopUserChara != null).Count();

                // Only the change across zero counts: 1 to 0 raises the alert, 0 to 2 raises the
                // added event, and 2 to 1 raises neither.
                if (m_RegularCount == 0 && m_RegularCount < beforeCount)
                {
                    if (OnAlertNothingRegular != null)
                    {
                        OnAlertNothingRegular();
                    }
                }
                else if (beforeCount == 0 && beforeCount < m_RegularCount)
                {
                    if (OnAddedRegular != null)
                    {
                        OnAddedRegular();
                    }
                }

                if (OnSendUpdateCharacter != null)
                {
                    OnSendUpdateCharacter(fromId, toId);
                }
            }

            #region イベント登録

            /// <summary>
            /// Reaches only slot views that already exist, so it needs a prior Show; views are
            /// never rebuilt, so a subscription lasts until the matching Remove call.
            /// </summary>
            public void AddOnTouchStartEvent(System.Action<ActionEventHandler> action)
            {
                m_CharacterViews.ForEach(x => { x.OnTouchStartEvent += action; });
            }

            public void RemoveOnTouchStartEvent(System.Action<ActionEventHandler> action)
            {
                m_CharacterViews.ForEach(x => { x.OnTouchStartEvent -= action; });
            }

            public void AddOnTouchEndEvent(System.Action<ActionEventHandler> action)
            {
                m_CharacterViews.ForEach(x => { x.OnTouchEndEvent += action; });
            }

            public void RemoveOnTouchEndEvent(System.Action<ActionEventHandler> action)
            {
                m_CharacterViews.ForEach(x => { x.OnTouchEndEvent -= action; });
            }

            #endregion イベント登録
        }
    }
}
