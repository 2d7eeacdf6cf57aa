/*
 * Data shapes for a co-op user character and its character record. ToObj builds a CoopUserChara by
 * turning the JSON object into text and deserializing that text into the class.
 */
namespace Tallafen.Quest.Coop
{
    public class CoopUserChara
    {
        public int num;
        public int state;
        public int ucId;
        public CoopChara chara;

        public static CoopUserChara ToObj(JSONObject json)
        {
            CoopUserChara coopUserChara = JSONSerializer.Deserialize<CoopUserChara>(json.ToString());
            return coopUserChara;
        }

    }

    public class CoopChara
    {
        public int id;
        public int r;
        public int type;
         public int cIId;
    }
}
