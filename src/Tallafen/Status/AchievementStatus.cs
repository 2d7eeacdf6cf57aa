/*
 * Fetches user/status and shows the cleared and total achievement counts plus the cleared
 * percentage.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Status {
public class AchievementStatus : MonoBehaviour {
    [SerializeField] private TextMesh m_achieveClearCount;
    [SerializeField] private TextMesh m_achieveMaxCount;
    [SerializeField] private exSpriteFont m_percentage;

    public void getAchievementStatus() {
        HTTP.AjaxRequest("user/status", null, new WWWJsonResponse(json => {
            // ビューの更新
            m_achieveClearCount.text = json.GetField("userAchievementCount").n.ToString();
            m_achieveMaxCount.text = json.GetField("achievementCount").n.ToString();
            // The percentage is truncated, not rounded: 2 of 3 gives 66.67, shown as 66%.
            float rate = (float)json.GetField("userAchievementCount").n / (float)json.GetField("achievementCount").n;
            m_percentage.text = ((int)(rate * 100)).ToString() + "%";
        }));
    }
}}
