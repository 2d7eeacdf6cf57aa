/*
 * Shows a popup describing a combine skill. Show copies the name and type sprites from a
 * BattleUIMenu_CombineSkill, centres them horizontally, then activates the popup and fills its
 * wrapped description. Init and Hide deactivate the object, and IsOpen reports whether it is
 * active.
 */
using Tallafen.Common;
using UnityEngine;

namespace Tallafen.Battle
{
    public class BattleUIMenu_CombineSkillPopup : MonoBehaviour
    {
        [SerializeField]
        SpriteRenderer m_CombineSkillName;
        [SerializeField]
        SpriteRenderer m_CombineSkillType;

        [SerializeField]
        AutoNewLineTextMesh m_CombineSkillDesc;

        [SerializeField]
        exSpriteBorder m_Frame;

        public void Init()
        {
            this.m_Frame.height = 400f;
            this.gameObject.SetActive(false);
        }
        public void Show(BattleUIMenu_CombineSkill combineSkill)
        {
            this.m_Frame.height = 400f;
            this.m_CombineSkillName.sprite = combineSkill.CombineSkillName.sprite;
            this.m_CombineSkillType.sprite = combineSkill.CombineSkillType.sprite;
            //とっくんのみの結晶合成であった場合の位置調整
            if (this.m_CombineSkillType.sprite == null)
            {
                // The name is moved left by half its texture width, so a 240-wide name lands at x
                // = -120.
                float width = m_CombineSkillName.sprite.textureRect.width;
                float halfWidth = width / 2;
                m_CombineSkillName.transform.SetLocalPositionX(-halfWidth);
            }
            else
            {
                // Name and type sit side by side, centred as a pair: with a name 200 wide and a
                // type 100 wide, whole is 150, the name goes to -150 and the type to -150 + 200 =
                // 50.
                float we = m_CombineSkillName.sprite.textureRect.width;
                float wy = m_CombineSkillType.sprite.textureRect.width;
                float whole = (we + wy) / 2;
                m_CombineSkillName.transform.SetLocalPositionX(-whole);
                m_CombineSkillType.transform.SetLocalPositionX(-whole + we);
            }
            // The popup is activated before the description is reset to width 400 and given its
            // text, so the text is set on an active object.
            this.gameObject.SetActive(true);
            this.m_CombineSkillDesc.Init(400f);
            this.m_CombineSkillDesc.SetText(combineSkill.CombineSkillDesc);
        }

        public bool IsOpen()
        {
            return gameObject.activeSelf;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void OnClose()
        {
            this.Hide();
        }
    }

}
