/*
 * Serializable per-unit battle record holding identity, side, type, counters, state, HP and attack
 * with their bases, speed, position, direction and combine data, each behind a plain get/set
 * property. The constructor zeroes the counters, HP, vectors and combine data. Side, type, bone
 * type, attack, speed and user chara id keep their field defaults for outside code to fill.
 * AddCombineMaterialId keeps the material list free of duplicates, and Out flattens the whole
 * record into a JSONObject for logging.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    [System.Serializable]
    public class UnitStats
    {
        [SerializeField]
        protected int m_id;//unitが管理
        [SerializeField]
        protected BattleSide m_battleSide;//unit生成時に外からもらう
        [SerializeField]
        protected Unit.Type m_unitType;//unit生成時に外からもらう
        [SerializeField]
        protected UnitModelBoneType m_boneType;//unit生成時に外からもらう
        /// <summary>
        /// Assigned from an int literal, which relies on XorInt converting implicitly from int; Out
        /// casts these fields back with (int).
        /// </summary>
        [SerializeField]
        protected XorInt m_appearCount = 0;
        [SerializeField]
        protected XorInt m_defeatCount = 0;
        [SerializeField]
        protected XorInt m_disAppearCount = 0;
        [SerializeField]
        protected XorInt m_skillCount = 0;
        [SerializeField]
        protected State m_state;//unit生成時にnone
        [SerializeField]
        protected XorInt m_hp = 0;
        [SerializeField]
        protected XorInt m_maxHp = 0;
        [SerializeField]
        protected XorInt m_baseMaxHp = 0;
        [SerializeField]
        protected XorInt m_atk = 0;
        [SerializeField]
        protected XorInt m_baseAtk = 0;
        [SerializeField]
        protected float m_speed;//移動速度
        [SerializeField]
        protected float m_baseSpeed;
        [SerializeField]
        protected int m_userCharaId = 0;
        [SerializeField]
        protected Vector2 m_pos;
        [SerializeField]
        protected Vector2 m_dir;
        [SerializeField]
        protected Vector2 m_nextDir;
        [SerializeField]
        protected float m_appearRemainTime;
        /// <summary>
        /// A combineBaseId above 0 is what makes Out write the combine block.
        /// </summary>
        [SerializeField]
        protected int m_combineBaseId;
        /// <summary>
        /// Created inline, so the constructor's Clear and AddCombineMaterialId have a list to work
        /// on unless the setter replaces it.
        /// </summary>
        [SerializeField]
        protected List<int> m_combineMaterialIds = new List<int>();
        [SerializeField]
        protected int m_combineSkillId = 0;
        [SerializeField]
        protected int m_combineMaterialNum = 0;

        public UnitStats(int id)
        {
            this.id = id;
            this.appearCount = 0;
            this.defeatCount = 0;
            this.disAppearCount = 0;
            this.skillCount = 0;
            this.state = State.None;
            this.hp = 0;
            this.maxHp = 0;
            this.baseMaxHp = 0;
            this.pos = Vector2.zero;
            this.dir = Vector2.zero;
            this.nextDir = Vector2.zero;
            this.appearRemainTime = 0f;
            this.combineBaseId = 0;
            this.combineMaterialIds.Clear();
            this.combineSkillId = 0;
            this.combineMaterialNum = 0;
        }

        public int id {
            set { m_id = value; }
            get { return m_id; }
        }
        public BattleSide battleSide {
            set { m_battleSide = value; }
            get { return m_battleSide; }
        }
        public Unit.Type unitType {
            set { m_unitType = value; }
            get { return m_unitType; }
        }
        public UnitModelBoneType boneType {
            set { m_boneType = value; }
            get { return m_boneType; }
        }
        public XorInt appearCount {
            set { m_appearCount = value; }
            get { return m_appearCount; }
        }
        public XorInt defeatCount {
            set { m_defeatCount = value; }
            get { return m_defeatCount; }
        }
        public XorInt disAppearCount {
            set { m_disAppearCount = value; }
            get { return m_disAppearCount; }
        }

        public XorInt skillCount {
            set { m_skillCount = value; }
            get { return m_skillCount; }
        }
        public State state {
            set { m_state = value; }
            get { return m_state; }
        }
        public XorInt hp {
            set { m_hp = value; }
            get { return m_hp; }
        }
        public XorInt maxHp {
            set { m_maxHp = value; }
            get { return m_maxHp; }
        }
        public XorInt baseMaxHp {
            set { m_baseMaxHp = value; }
            get { return m_baseMaxHp; }
        }
        public XorInt atk {
            set { m_atk = value; }
            get { return m_atk; }
        }
        public XorInt baseAtk {
            set { m_baseAtk = value; }
            get { return m_baseAtk; }
        }
        public float speed {
            set { m_speed = value; }
            get { return m_speed; }
        }
        public float baseSpeed {
            set { m_baseSpeed = value; }
            get { return m_baseSpeed; }
        }
        public int userCharaId {
            set { m_userCharaId = value; }
            get { return m_userCharaId; }
        }
        public Vector2 pos {
            set { m_pos = value; }
            get { return m_pos; }
        }
        public Vector2 dir {
            set { m_dir = value; }
            get { return m_dir; }
        }
        public Vector2 nextDir {
            set { m_nextDir = value; }
            get { return m_nextDir; }
        }
        public float appearRemainTime {
            set { m_appearRemainTime = value; }
            get { return m_appearRemainTime; }
        }
        public int combineBaseId {
            set { m_combineBaseId = value; }
            get { return m_combineBaseId; }
        }
        public List<int> combineMaterialIds {
            set { m_combineMaterialIds = value; }
            get { return m_combineMaterialIds; }
        }
        public int combineSkillId {
            set { m_combineSkillId = value; }
            get { return m_combineSkillId; }
        }
        public int combineMaterialNum {
            set { m_combineMaterialNum = value; }
            get { return m_combineMaterialNum; }
        }

        /// <summary>
        /// Duplicate ids are ignored: adding 7 twice leaves one 7, so combineNum in Out counts it
        /// once.
        /// </summary>
        public void AddCombineMaterialId(int combineMaterialId)
        {
            if (!m_combineMaterialIds.Contains(combineMaterialId)) {
                combineMaterialIds.Add(combineMaterialId);
            }
        }

        public enum State : int
        {
            None = 0,   //生成していない、または死んでGC待ち,あるいは戦闘終了した。
            In = 1,     //お城から出てきて戦場に入る途中
            Wait = 2,
            Combine = 3 //合体されてGC待ち
        }

        /// <summary>
        /// Log出力用。
        /// </summary>
        public JSONObject Out()
        {
            // Enum and XorInt values are written as ints, and speeds and remaining time as floats.
            var json = new JSONObject();

            json.AddField("id", this.id);
            json.AddField("userCharaId", this.userCharaId);
            json.AddField("side", (int)battleSide);
            json.AddField("type", (int)unitType);
            json.AddField("bone", (int)boneType);
            json.AddField("appearCount", (int)appearCount);
            json.AddField("defeatCount", (int)defeatCount);
            json.AddField("disAppearCount", (int)disAppearCount);
            json.AddField("skillCount", (int)skillCount);
            json.AddField("state", (int)state);
            json.AddField("hp", (int)hp);
            json.AddField("maxHp", (int)maxHp);
            json.AddField("baseMaxHp", (int)baseMaxHp);
            json.AddField("atk", (int)atk);
            json.AddField("baseAtk", (int)baseAtk);
            json.AddField("speed", (float)speed);
            json.AddField("baseSpeed", (float)baseSpeed);
            // Vectors become "x,y" strings through string.Format, so (1.5, -2) gives "1.5,-2"
            // under a culture that uses a dot for decimals.
            json.AddField("pos", string.Format("{0},{1}", pos.x, pos.y));
            json.AddField("dir", string.Format("{0},{1}", dir.x, dir.y));
            json.AddField("nextDir", string.Format("{0},{1}", nextDir.x, nextDir.y));
            json.AddField("appearRemainTime", (float)appearRemainTime);
            // combineNum counts the base plus its materials, so two material ids give 3.
            if (combineBaseId > 0) {
                json.AddField("combineNum", combineMaterialIds.Count + 1);
                json.AddField("combineBaseId", combineBaseId);
                // The skill id is written only when positive, and the array only when there are
                // materials, so an empty list adds no key.
                if (combineSkillId > 0) {
                    json.AddField("combineSkillId", combineSkillId);
                }
                if (combineMaterialIds.Count > 0) {
                    JSONObject jsonCombine = new JSONObject(JSONObject.Type.ARRAY);
                    foreach (int i in combineMaterialIds) {
                        jsonCombine.AddField(i);
                    }
                    json.SetField("combineMaterialIds", jsonCombine);
                }
            }
            // Written for every unit, combined or not, and independent of the material list's
            // count.
            json.AddField("combineMaterialNum", combineMaterialNum);

            return json;
        }
    }
}
