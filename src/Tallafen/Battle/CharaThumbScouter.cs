/*
 * Debug overlay that prints a unit's HP, max HP, attack and speed onto its thumbnail every frame.
 * CreateInstance loads the prefab, binds it to the thumbnail's unit and parents it under the
 * thumbnail. Init names the object after the unit id, so DestroyInstance can find it again by name
 * with GameObject.Find. UpdateText compares current HP and attack with the last values it saw and
 * shows the difference.
 */
using System;
using UnityEngine;

namespace Tallafen.Battle
{
    /// <summary>
    /// デバッグ用にキャラサムネイルへユニットのステータスを表示する。
    /// </summary>
    public class CharaThumbScouter : MonoBehaviour
    {
        /// <summary>
        /// The prefix plus the unit id forms the object name, and Init and DestroyInstance must
        /// build it the same way.
        /// </summary>
        private const string GAME_OBJECT_NAME_PREFIX = "CharaThumbScouter_";

        public Unit m_Unit = null;

        [SerializeField]
        private TextMesh m_Hp;
        [SerializeField]
        private TextMesh m_MaxHp;
        [SerializeField]
        private TextMesh m_MaxHpBase;
        [SerializeField]
        private TextMesh m_HpRate;
        [SerializeField]
        private TextMesh m_HpChange;

        [SerializeField]
        private TextMesh m_Attack;
        [SerializeField]
        private TextMesh m_AttackBase;
        [SerializeField]
        private TextMesh m_AttackRate;
        [SerializeField]
        private TextMesh m_AttackChange;

        [SerializeField]
        private TextMesh m_Speed;

        private int m_BeforeHp = 0;
        private int m_BeforeAttack = 0;

        private void Start()
        {
        }

        private void Update()
        {
            UpdateText();
        }


        public static void CreateInstance(CharaThumb thumb)
        {
            CharaThumbScouter script = UnityEngine.Object.Instantiate(Resources.Load<CharaThumbScouter>("Debug/CharaThumbScouter"), Vector3.zero, Quaternion.identity) as CharaThumbScouter;
            script.Init(thumb.unit);

            script.transform.parent = thumb.transform;
            script.transform.localPosition = new Vector3(0, 0, -400f);
        }

        public static void DestroyInstance(Unit unit)
        {
            GameObject obj = GameObject.Find(GAME_OBJECT_NAME_PREFIX + unit.id);
            if (obj != null) {
                CharaThumbScouter script = obj.GetComponent<CharaThumbScouter>();
                script.m_Unit = null;
                UnityEngine.Object.Destroy(obj);
                obj = null;
            }
        }

        public void Init(Unit unit)
        {
            m_Unit = unit;

            gameObject.name = GAME_OBJECT_NAME_PREFIX + m_Unit.id;
            // Baselines are taken at Init, so the first change shown is relative to the unit's
            // values when the overlay appeared.
            m_BeforeHp = m_Unit.hp.value;
            m_BeforeAttack = m_Unit.attack.value;

            m_HpChange.text = string.Empty;
            m_AttackChange.text = string.Empty;
        }

        private void UpdateText()
        {
            m_Hp.text = "H: " + m_Unit.hp.value;
            m_MaxHp.text = "M: " + m_Unit.maxHp.value;
            m_MaxHpBase.text = "B: " + m_Unit.maxHpBase.value;
            // Shows max HP as a percentage of its base, rounded to 2 decimals: maxHp 1200 and base
            // 1000 show "x 120%".
            double hpRate = Math.Round(((float)m_Unit.maxHp.value / (float)m_Unit.maxHpBase.value) * 100f, 2);
            m_HpRate.text = "x " + hpRate + "%";

            if (m_Unit.hp.value != m_BeforeHp) {
                int diff = m_Unit.hp.value - m_BeforeHp;

                // HP changes pile up on one line, which is cleared once it exceeds 6 characters.
                // For example, "-20" then "+5" gives "-20+5", the next change makes "-20+5-100",
                // and the change after that starts over.
                if (m_HpChange.text.Length > 6) {
                    m_HpChange.text = string.Empty;
                }

                // Zero or positive differences get an explicit plus; negative ones carry their own
                // minus from ToString.
                if (diff >= 0) {
                    m_HpChange.text += "+";
                }

                m_HpChange.text += diff.ToString();
                m_BeforeHp = m_Unit.hp.value;
            }



            m_Attack.text = "A: " + m_Unit.attack.value;
            m_AttackBase.text = "B: " + m_Unit.noncorrectAttack.value;
            // Attack as a percentage of its uncorrected value, rounded the same way as the HP
            // rate.
            double atkRate = Math.Round(((float)m_Unit.attack.value / (float)m_Unit.noncorrectAttack.value) * 100f, 2);
            m_AttackRate.text = "x " + atkRate + "%";

            if (m_Unit.attack.value != m_BeforeAttack) {
                int diff = m_Unit.attack.value - m_BeforeAttack;
                // Unlike HP, the attack line shows only the latest difference and replaces the
                // previous one.
                m_AttackChange.text = string.Empty;

                if (diff >= 0) {
                    m_AttackChange.text = "+";
                }

                m_AttackChange.text += diff.ToString();
                m_BeforeAttack = m_Unit.attack.value;
            }

            m_Speed.text = "SPD: " + m_Unit.speed;



        }



    }
}
