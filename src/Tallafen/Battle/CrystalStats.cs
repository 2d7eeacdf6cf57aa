/*
 * Serializable record of one crystal's id, owning side and HP. The constructor starts it neutral
 * with 0 HP. Out writes the three values to a JSONObject for logging, with the side and HP cast to
 * plain ints.
 */
using UnityEngine;

namespace Tallafen.Battle
{
    [System.Serializable]
    public class CrystalStats
    {
        [SerializeField]
        protected int m_id;
        [SerializeField]
        protected BattleSide m_battleSide;
        [SerializeField]
        protected XorInt m_hp = 0;

        public CrystalStats(int id)
        {
            this.id = id;
            this.battleSide = BattleSide.Neutral;
            this.hp = 0;
        }

        public int id {
            set { m_id = value; }
            get { return m_id; }
        }
        public BattleSide battleSide {
            set { m_battleSide = value; }
            get { return m_battleSide; }
        }
        public XorInt hp {
            set { m_hp = value; }
            get { return m_hp; }
        }
    
        /// <summary>
        /// Log出力用。
        /// </summary>
        public JSONObject Out()
        {
            var json = new JSONObject();

            json.AddField("id", this.id);
            json.AddField("side", (int)battleSide);
            json.AddField("hp", (int)hp);

            return json;
        }
    }
}
