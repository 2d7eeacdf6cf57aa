/*
 * Sets a quest title's sprite and text color from the selected quest level, falling back to level
 * 1 when there is no quest context.
 */
using UnityEngine;
using Tallafen.Quest;

/// <summary>
/// Quest title manager.
/// </summary>
public class QuestTitleManager : MonoBehaviour {

    /// <summary>
    ///  タイトル背景設定.
    /// </summary>
    private exAtlas atlas;
    private exSpriteBorder m_TitleBorder;

    /// <summary>
    /// Reset UI depend on QuestContext.
    /// </summary>
    public void ChangeLevel()
    {
        var context = QuestManager.I.GetContext();
        // With no context the level is 1.
        var index = context == null ? 1 : context.SelectedLevel;
        m_TitleBorder = this.gameObject.GetComponent<exSpriteBorder>();
        var text = this.gameObject.transform.FindChild("Text").GetComponent<TextMesh>();
        // Levels 1 and 3 get the (255, 255, 255) color and every other level gets black.
        if (index == 1 || index == 3) {
            text.color = new Color(255, 255, 255);
        } else {
            text.color = new Color(0, 0, 0);
        }
        atlas = m_TitleBorder.atlas;
        // Picks the atlas sprite named "QuestTitle" plus the level, so level 2 uses "QuestTitle2".
        m_TitleBorder.SetBorder (m_TitleBorder.guiBorder, atlas, atlas.GetIndexByName ("QuestTitle" + index));
    }
}
