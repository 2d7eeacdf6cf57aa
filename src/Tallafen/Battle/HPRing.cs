/*
 * Animates an HP ring shader by lowering its ratio toward a target over time and firing
 * OnFinishAnimation when it arrives. SetValueAndAnimation sets the target, and Update moves
 * current down by speed per second.
 */
using UnityEngine;

namespace Tallafen.Battle
{
    public class HpRing : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_Ring;
        private Material m_RingMaterial;
        public System.Action OnFinishAnimation;
        float target = 1;
        float current = 1;
        float speed = 0.5f;

        public float GetValue()
        {
            return m_Ring.renderer.material.GetFloat("_HPRatio");
        }
        public void SetValue(float value)
        {
            m_Ring.renderer.material.SetFloat("_HPRatio", value);
        }

        public void SetValueAndAnimation(BattleSide side, float value)
        {
            target = value;
            float f = Mathf.Min(current, 1);
            // Writes directly only when the target already equals the current value; otherwise
            // Update animates toward it.
            if (f == target)
            {
                m_Ring.renderer.material.SetFloat("_HPRatio", value);
            }
        }

        void Update()
        {
            if (current == target) { return; }
            current -= speed * Time.deltaTime;
            // A target above current is reached at once, since current only decreases. Going from
            // 1 to 0.6 at 0.5 per second takes 0.8 s.
            if (current <= target)
            {
                current = target;
                if (OnFinishAnimation != null)
                {
                    OnFinishAnimation();
                }
            }
            m_Ring.renderer.material.SetFloat("_HPRatio", current);
        }
    }
}
