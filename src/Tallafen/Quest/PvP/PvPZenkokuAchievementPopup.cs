/*
 * Record popup showing PvP battle, win and streak counts. Init writes the four numbers into text
 * meshes, Show and OnClose fire the Animator's open and close triggers, and onCloseAnimationEnd
 * destroys the popup one frame later.
 */
using UnityEngine;
using System.Collections;

namespace Tallafen.Quest.PvP
{
    public class PvPZenkokuAchievementPopup : MonoBehaviour
    {
        [SerializeField]
        private TextMesh m_BattleCount;
        [SerializeField]
        private TextMesh m_WinCount;
        [SerializeField]
        private TextMesh m_WinningCount;
        [SerializeField]
        private TextMesh m_MaxWinningCount;

        public void Init(int battleCount, int winCount, int winningCount, int maxWinningCount)
        {
            m_BattleCount.text = battleCount.ToString();
            m_WinCount.text = winCount.ToString();
            m_WinningCount.text = winningCount.ToString();
            m_MaxWinningCount.text = maxWinningCount.ToString();
        }

        public void Show()
        {
            gameObject.GetComponent<Animator>().SetTrigger("open");
        }

        public void OnClose()
        {
            gameObject.GetComponent<Animator>().SetTrigger("close");
        }

        public void onCloseAnimationEnd()
        {
            // The coroutine is started by name, so renaming _OnCloseAnimationEnd breaks this call
            // without a compile error.
            StartCoroutine("_OnCloseAnimationEnd");
        }

        private IEnumerator _OnCloseAnimationEnd()
        {
            yield return 0;
            Destroy(this.gameObject);
        }
    }
}
