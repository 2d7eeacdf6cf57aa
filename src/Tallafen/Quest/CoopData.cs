/*
 * Plain data holders for co-op deck information, in which a deck list holds decks and each deck
 * holds user characters wrapping a character. Only CoopUserChara has a parser.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Quest
{
  public class CoopUserChara
  {
    public int num = 0;
    public int state = 0;
    public int ucId = 0;
    public CoopChara chara;

    /// <summary>
    /// Turns the JSONObject back into text and hands it to JSONSerializer, which builds the object.
    /// </summary>
    public static CoopUserChara ToObj(JSONObject json)
    {
      CoopUserChara coopUserChara = JSONSerializer.Deserialize<CoopUserChara>(json.ToString());
      return coopUserChara;
    }
  }

  public class CoopChara
  {
    public int id = 0;
    public int r = 0;
    public int type = 0;
    public int cIId = 0;
  }

  public class CoopDeckList
  {
    public List<CoopDeck> decks = new List<CoopDeck>();
  }

  public class CoopDeck
  {
    public int userId;
    public int deckNo;
    /// <summary>
    /// This list has no initializer, so it stays null unless deserialization or a caller sets it,
    /// unlike decks above, which starts out empty.
    /// </summary>
    public List<CoopUserChara> userCharas;
  }
}
