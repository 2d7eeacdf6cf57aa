/*
 * Sets a battle button's label and reskins its bordered sprite by button type. SetText stores the
 * type, then looks the sprite name up in the sprite's current atlas and keeps its current border.
 */
using UnityEngine;
using Tallafen.Common;

public class CoopBattleButton : BattleUIButton
{
    [SerializeField]
    TextMesh m_Text;

    [SerializeField]
    exSpriteBorder m_Sprite;

    GeneralButton.ButtonType m_ButtonType = GeneralButton.ButtonType.Positive;
    public GeneralButton.ButtonType ButtonType
    {
        get { return this.m_ButtonType; }
    }

    public void SetText( string text, GeneralButton.ButtonType buttonType = GeneralButton.ButtonType.Positive )
    {
        this.m_Text.text = text;
        this.m_ButtonType = buttonType;

        var atlas = this.m_Sprite.atlas;
        var border = this.m_Sprite.guiBorder;
        this.m_Sprite.SetBorder( border, atlas, atlas.GetIndexByName( GetSpriteName() ) );
    }

    string GetSpriteName()
    {
        // Positive selects the green sprite; every other type falls through to the red one.
        switch( this.m_ButtonType )
        {
            case GeneralButton.ButtonType.Positive:
                return "ButtonLGreen";
        }
        return "ButtonLRed";
    }
}
