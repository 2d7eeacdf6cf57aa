/*
 * Shows one user deck as character images and lets the arrows cycle through the decks. Show takes
 * the deck number from the current quest context, falls back to the first deck when that number is
 * not among UserDecks, and writes the choice back. ChangeDeck writes back the same way after each
 * arrow press. UpdateDeck then looks up each deck position's ucId in UserCharas to fill the
 * images.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Quest
{
    /// <summary>
    /// デッキ表示: the characters of one of the player's decks, with arrows that step through the
    /// decks. The deck shown is the one taken into battle (selectedDeckNum, also written to the
    /// context of the current battle type).
    /// </summary>
    public class Party : MonoBehaviour
    {
        [SerializeField] private CharaImage[] m_CharaImages;
        [SerializeField] private CharaImageArrowButton m_LeftArrow;
        [SerializeField] private CharaImageArrowButton m_RightArrow;

        /// <summary>
        /// Holds a deck "id" value, not an index into UserDecks.
        /// </summary>
        public int selectedDeckNum = 1;

        private ViewBase<QuestController> m_View;

        public void Init(ViewBase<QuestController> view)
        {
            m_View = view;
            m_LeftArrow.Init(view);
            m_RightArrow.Init(view);
            // The arrows only report presses; the direction each one moves through the deck list
            // is fixed here.
            m_LeftArrow.OnExecute = () => ChangeDeck(-1);
            m_RightArrow.OnExecute = () => ChangeDeck(1);
            gameObject.SetActive(false);
        }

        public void Show()
        {
            var context = QuestManager.I.GetContextByType();
            selectedDeckNum = context.SelectedDeckNum;
            // 選んでいたデッキがなければ先頭のデッキ
            if (FindDeck(selectedDeckNum) == null && context.UserDecks != null && context.UserDecks.list.Count > 0)
            {
                selectedDeckNum = ((JSONObject)context.UserDecks.list[0]).GetField("id").i;
            }
            // Written back so the context holds the deck that is actually shown.
            context.SelectedDeckNum = selectedDeckNum;
            gameObject.SetActive(true);
            UpdateDeck();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SetArrowActive(bool isActive)
        {
            m_LeftArrow.gameObject.SetActive(isActive);
            m_RightArrow.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Steps to the previous or next deck, wrapping around at the ends.
        /// </summary>
        private void ChangeDeck(int step)
        {
            var decks = QuestManager.I.GetContextByType().UserDecks;
            if (decks == null || decks.list.Count == 0)
            {
                return;
            }
            // A selected id missing from the list counts as index 0, so left goes to the last deck
            // and right to the second.
            int index = 0;
            for (int i = 0; i < decks.list.Count; i++)
            {
                if (((JSONObject)decks.list[i]).GetField("id").i == selectedDeckNum)
                {
                    index = i;
                    break;
                }
            }
            // Adding the count keeps the sum non-negative: with 3 decks, index 0 and step -1 give
            // (0 - 1 + 3) % 3 = 2.
            index = (index + step + decks.list.Count) % decks.list.Count;
            selectedDeckNum = ((JSONObject)decks.list[index]).GetField("id").i;
            QuestManager.I.GetContextByType().SelectedDeckNum = selectedDeckNum;
            UpdateDeck();
        }

        /// <summary>
        /// Searches UserDecks in order by "id"; returns null when the list is missing or no deck
        /// matches.
        /// </summary>
        private JSONObject FindDeck(int deckNum)
        {
            var decks = QuestManager.I.GetContextByType().UserDecks;
            if (decks == null) return null;
            foreach (JSONObject deck in decks.list)
            {
                if (deck.GetField("id").i == deckNum) return deck;
            }
            return null;
        }

        /// <summary>
        /// Each position shows the character of its ucId; an empty position (ucId 0) is blank.
        /// </summary>
        private void UpdateDeck()
        {
            var context = QuestManager.I.GetContextByType();
            var deck = FindDeck(selectedDeckNum);
            // An unknown deck shows as an all-blank party.
            List<JSONObject> units = deck != null ? deck.GetField("units").list : new List<JSONObject>();
            for (int i = 0; i < m_CharaImages.Length; i++)
            {
                // Image slots beyond the deck's units get ucId 0 and so show blank.
                int ucId = i < units.Count ? units[i].GetField("ucId").i : 0;
                JSONObject userChara = null;
                if (ucId > 0 && context.UserCharas != null)
                {
                    foreach (JSONObject uc in context.UserCharas.list)
                    {
                        // The first character with a matching id wins; an id missing from
                        // UserCharas also shows blank.
                        if (uc.GetField("id").i == ucId) { userChara = uc; break; }
                    }
                }
                if (userChara == null)
                {
                    m_CharaImages[i].ShowBlank();
                    continue;
                }
                JSONObject chara = userChara.GetField("chara");
                m_CharaImages[i].Show(new CharaImage.CharaImangeInfo() {
                    cIId = chara.GetField("cIId").i,
                    type = chara.GetField("type").i,
                    rarity = chara.GetField("r").i,
                });
            }
        }
    }
}
