/*
 * Plays the single-draw animation. Open spawns the animation prefab under this view and moves to
 * the RESULT state when it finishes, the skip button jumps there early, and Close destroys the
 * spawned object.
 */
using UnityEngine;

namespace Tallafen.Gacha
{
    public class GachaSingleView : GachaViewAbstract
    {
        [SerializeField]
        private GameObject m_SingleGachaPrefab;

        private SingleGacha m_SingleGacha;

        public override void Open()
        {
            base.Open();
            GameObject gameObject = Instantiate(m_SingleGachaPrefab) as GameObject;
            gameObject.transform.parent = this.transform;
            m_SingleGacha = gameObject.GetComponent<SingleGacha>();
            m_SingleGacha.Draw(
                m_GachaController.DrawSingleData, 
                () => {
                    m_GachaController.ChangeState(GachaController.GachaState.RESULT);
                },
                false
            );
        }

        public override void Close()
        {
            base.Close();
            // Open must have run first, since this destroys the instance Open created.
            Destroy(m_SingleGacha.gameObject);
        }

        public void OnSkipButton()
        {
            m_GachaController.ChangeState(GachaController.GachaState.RESULT);
        }
    }
}
