/*
 * Fills the chapter reward panel from one ChapterInfo: the two clear rates are written as text,
 * and each incentive's name becomes one line of the reward list.
 */
using UnityEngine;

namespace Tallafen.Quest
{
    /// <summary>
    /// チャプター報酬: the panel under the story list with the chapter's clear rates and the
    /// rewards given for them.
    /// </summary>
    public class ChapterIncentiveManager : MonoBehaviour
    {
        [SerializeField] private TextMesh m_StoryClearP;
        [SerializeField] private TextMesh m_StageClearP;
        [SerializeField] private TextMesh m_Incentives;

        public void Init(QuestController.ChapterInfo chapterInfo)
        {
            m_StoryClearP.text = chapterInfo.storyClearP.ToString();
            m_StageClearP.text = chapterInfo.stageClearP.ToString();

            // 報酬は1行に1つ
            var lines = new System.Text.StringBuilder();
            // With no incentives, or no list inside them, the reward text is set empty.
            if (chapterInfo.incentives != null && chapterInfo.incentives.list != null)
            {
                foreach (JSONObject incentive in chapterInfo.incentives.list)
                {
                    // Entries without a name are skipped rather than leaving a blank line.
                    if (incentive.HasField("name"))
                    {
                        lines.AppendLine(incentive.GetField("name").str);
                    }
                }
            }
            m_Incentives.text = lines.ToString();
        }
    }
}
