/*
 * Shows a unit's HP and attack, first at the values before golem effects in white. If the effected
 * values differ, iTween counts linearly from the base values to the effected values after the
 * given delay, then turns both yellow. When nothing differs, the base numbers stay on screen and
 * no animation runs.
 */
using UnityEngine;

namespace Tallafen.Battle
{
    public class ReadyCharaStatus : MonoBehaviour
    {
        // Hp
        [SerializeField]
        private TextMesh m_HpValue;
        private int m_HpBaseValue;
        private int m_HpEffectedValue;

        // Atk
        [SerializeField]
        private TextMesh m_AtkValue;
        private int m_AtkBaseValue;
        private int m_AtkEffectedValue;

        public void Init(Unit unit, float effectedTimer, float animationTime)
        {
            // The NotInGolem base values and the effected values are truncated to int before any
            // comparison or display.
            m_HpBaseValue = (int)unit.maxHpBaseNotInGolem;
            m_AtkBaseValue = (int)unit.attackBaseNotInGolem;
            m_HpEffectedValue = (int)unit.maxHp;
            m_AtkEffectedValue = (int)unit.attack;

            m_HpValue.text = m_HpBaseValue.ToString();
            m_AtkValue.text = m_AtkBaseValue.ToString();
            m_HpValue.color = Color.white;
            m_AtkValue.color = Color.white;

            gameObject.SetActive(true);

            //ステータスの反映がない場合
            if (m_HpBaseValue == m_HpEffectedValue && m_AtkBaseValue == m_AtkEffectedValue)
            {
                return;
            }

            // Stopping tweens on this object first keeps an earlier run's callbacks from
            // overwriting the new numbers.
            iTween.Stop(gameObject); //前の演出を無理やり終了
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", 0f,
                "to", 1f,
                "time", animationTime,
                "delay", effectedTimer,
                "easetype", iTween.EaseType.linear,
                "onupdate", new System.Action<float>(val =>
                {
                    // 演出中の値(演出前の値 + 演出後の値-演出前の値/割合)
                    m_HpValue.text = CalcEffectingValue(m_HpBaseValue, m_HpEffectedValue, val).ToString();
                    m_AtkValue.text = CalcEffectingValue(m_AtkBaseValue, m_AtkEffectedValue, val).ToString();
                }),
                "oncomplete", new System.Action(() =>
                {
                    // 演出後の値
                    m_HpValue.text = m_HpEffectedValue.ToString();
                    m_AtkValue.text = m_AtkEffectedValue.ToString();
                    m_HpValue.color = Color.yellow;
                    m_AtkValue.color = Color.yellow;
                })
            ));
        }

        private int CalcEffectingValue(int baseValue, int effectedValue, float effectRate)
        {
            // Rounded linear interpolation: base 1000, effected 1200 at rate 0.25 gives 1000 + 200
            // × 0.25 = 1050.
            return Mathf.RoundToInt(baseValue + (effectedValue - baseValue) * effectRate);
        }
    }
}
