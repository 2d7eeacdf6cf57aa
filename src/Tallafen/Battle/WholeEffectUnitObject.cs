/*
 * Fills a whole-screen effect with a character's textures and an optional speech line. The Unit
 * overload forwards the unit's image id with empty text, so the line stays hidden. Each image
 * receives the same texture key, built from the configured character type string, a colon and the
 * id.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Tallafen.Battle
{
    public class WholeEffectUnitObject : WholeEffectObject
    {
        [SerializeField]
        private List<GameObject> m_CharaImages;
        [SerializeField]
        private AstHelper.CharactersType charactersType;
        [SerializeField]
        private TextMesh serif;

        public override void OnInit(Unit u)
        {
            OnInit(u.charaImageId, String.Empty); //アニメ差し替え用テクスチャ
        }

        public override void OnInit(int cIId, string text) //アニメ差し替え用テクスチャ
        {
            foreach (var obj in m_CharaImages)
            {
                string characterTypeString = AstHelper.ToStringCharactersType(charactersType);
                BattlePackTextureManager.I.SetTexture(characterTypeString + ":" + cIId, obj, false);
            }

            if (this.serif != null)
            {
                var component = this.serif.transform.parent.GetComponent<SpriteRenderer>();
                // A null text is not equal to String.Empty, so it takes the shown branch as well.
                if (text != String.Empty)
                {
                    // The balloon is toggled by its parent object and by its SpriteRenderer's
                    // alpha, 1 when shown and 0 when hidden, so both change together.
                    this.serif.transform.parent.gameObject.SetActive(true);
                    if (component != null)
                        component.color = new Color(1, 1, 1, 1);
                    this.serif.text = text;
                }
                else
                {
                    this.serif.transform.parent.gameObject.SetActive(false);
                    if (component != null)
                        component.color = new Color(1, 1, 1, 0);
                    this.serif.text = String.Empty;
                }
            }
        }
    }
}
