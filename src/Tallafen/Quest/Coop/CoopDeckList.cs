/*
 * Data shapes for a co-op deck list: numbered decks per user, each holding that user's characters.
 */
using System.Collections.Generic;

namespace Tallafen.Quest.Coop
{
    public class CoopDeckList
    {
        public List<CoopDeck> decks;
    }

    public class CoopDeck
    {
        public int userId;
        public int deckNo;
        public List<CoopUserChara> userCharas;
    }
}
