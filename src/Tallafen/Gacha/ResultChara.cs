/*
 * Fills the character detail page for one entry of a list of drawn characters. It shows the image,
 * unit type, rarity stars, level, experience bar, stats, the skill with its range diagram, and the
 * gattai name with an info button. SetUiController must be called before SetCharas, because
 * SetCharas wraps the index and calls Draw, which sets the page title through that controller. The
 * voice button alternates between two voice lines. The gattai info button opens one popup, which
 * the owning view queries and hides through IsGattaiInfoPopup and HideGattaiInfoPopup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Tallafen.Common;

namespace Tallafen.Gacha
{
    public class ResultChara : MonoBehaviour
    {
        private List<Tallafen.Gacha.Data.UserChara> m_UserCharas;

        [SerializeField]
        private GameObject m_Thumbnails;

        [SerializeField]
        private SpriteRenderer m_CurrentThumbnail;

        [SerializeField]
        private List<GameObject> m_Rarites;

        [SerializeField]
        private SpriteRenderer m_UnitType;

        [SerializeField]
        private SpriteRenderer m_UnitTypeText;

        [SerializeField]
        private List<Sprite> m_UnitIcons;

        [SerializeField]
        private List<Sprite> m_UnitTextIcons;

        [SerializeField]
        private TextMesh m_LevelValue;

        [SerializeField]
        private exSpriteFont m_ExpValue;

        [SerializeField]
        private exSpriteBorder m_ExpBar;

        [SerializeField]
        private TextMesh m_HpValue;

        [SerializeField]
        private TextMesh m_AttackValue;

        [SerializeField]
        private TextMesh m_SkillName;

        [SerializeField]
        private AutoNewLineTextMesh m_SkillDescription;

        [SerializeField]
        private GameObject m_SkillRange;

        [SerializeField]
        private TextMesh m_SkillGattaiName;

        [SerializeField]
        private GameObject m_VoiceButton;

        [SerializeField]
        private GameObject m_VoicePackButton;

        /// <summary>
        /// Flips on each voice tap so the two voices alternate; Draw resets it, so a newly shown
        /// character starts with the gacha voice.
        /// </summary>
        private bool m_VoiceChangerFlag = false;

        [SerializeField]
        private GameObject m_GattaiInfoButton;

        [SerializeField]
        private PopupGattaiInfo m_GattaiInfoPopupPrefab;

        private PopupGattaiInfo m_GattaiInfoPopup;

        private int m_CharaIndex;

        /// <summary>
        /// Full bar width, read in Awake, that serves as the 100 % reference for the experience
        /// bar.
        /// </summary>
        private float m_MaxExpBarWidth;

        /// <summary>
        /// Gattai ID and description stored by Draw and handed to the info popup.
        /// </summary>
        private int m_CombineSkillID;
        private string m_CombineSkillDesc = string.Empty;

        private UiController m_UIController;

        void Awake()
        {
            // Skill description lines wrap at 90 % of the surrounding border's width.
            m_MaxExpBarWidth = m_ExpBar.width;
            m_SkillDescription.Init(m_SkillDescription.transform.parent.GetComponent<exSpriteBorder>().width * 0.9f);
        }


        public void SetCharas(List<Tallafen.Gacha.Data.UserChara> charas)
        {
            // Shows the first entry.
            SetCharas(charas, 0);
        }

        public void SetCharas(List<Tallafen.Gacha.Data.UserChara> userCharas, int index)
        {
            m_UserCharas = userCharas;
            m_CharaIndex = index;
            // Out-of-range indices wrap: with 5 entries, 5 becomes 0 and -1 becomes 4. With an
            // empty list the index becomes 0, and Draw then returns without drawing.
            if (m_CharaIndex > m_UserCharas.Count - 1)
            {
                m_CharaIndex = 0;
            }
            else if (m_CharaIndex < 0)
            {
                m_CharaIndex = m_UserCharas.Count - 1;
            }

            Draw();
        }

        public void SetUiController(UiController uiController)
        {
            m_UIController = uiController;
        }

        public void Draw()
        {
            // Nothing is drawn when there is no list or the index is past its end.
            if (m_UserCharas == null || m_UserCharas.Count <= m_CharaIndex)
            {
                return;
            }
            // Puts the thumbnail strip back at (0, -400), undoing any slide offset.
            m_Thumbnails.transform.localPosition = new Vector3(0, -400, 0);
            Tallafen.Gacha.Data.UserChara userChara = m_UserCharas[m_CharaIndex];
            Tallafen.Gacha.Data.Chara chara = userChara.Chara;

            m_UIController.SetTitle(chara.Name);

            //Thumbnails
            try{
                Sprite spr = AstHelper.LoadFromCharaAsSprite(Ast.Characters, chara.ImageId, AstHelper.CharactersType.Full);
                m_CurrentThumbnail.sprite = spr;
                // Raises the image by half its texture height above -240, so a 480-pixel-tall
                // texture sits at y = 0. A failed load leaves the previous sprite and position in
                // place.
                TransformWrapper.SetLocalPositionY(m_CurrentThumbnail.transform, -240 + spr.textureRect.height/2);
            }
            catch{}


            //UnitType
            m_UnitType.sprite = m_UnitIcons[chara.UnitType - 1];
            // UnitType is 1-based: type 1 uses element 0 of both icon lists.
            m_UnitTypeText.sprite = m_UnitTextIcons[chara.UnitType - 1];

            //Rarity
            int rarity = Mathf.FloorToInt(chara.Rarity / 10);
            // Stars below rarity / 10 are shown and the rest hidden: Rarity 30 shows stars 0 to 2.
            for (int i = 0; i < m_Rarites.Count; i++)
            {
                m_Rarites[i].SetActive(i < rarity);
            }

            //Level
            m_LevelValue.text = userChara.Level + "/<color=#fe8422>" + userChara.MaxLevel + "</color>";

            //Exp
            m_ExpValue.text = userChara.ExpPercent + "%";
            // Scales the bar to the percentage, so 25 % of a 200-wide bar gives 50. At 0 % the bar
            // is hidden instead.
            m_ExpBar.width = m_MaxExpBarWidth * userChara.ExpPercent / 100;
            m_ExpBar.gameObject.SetActive(userChara.ExpPercent > 0);

            //基礎攻撃力
            m_HpValue.text = userChara.Hp.ToString();
            m_AttackValue.text = userChara.Attack.ToString();


            //Skill
            m_SkillName.text = userChara.Skill.Name + " Lv." + userChara.Skill.Level;
            // Re-initialised at the same 90 % width before each text change.
            m_SkillDescription.Init(m_SkillDescription.transform.parent.GetComponent<exSpriteBorder>().width * 0.9f);
            m_SkillDescription.SetText(userChara.Skill.Description);

            //スキルの能力発動範囲
            foreach (Transform t in m_SkillRange.transform)
            {
                // Clears the previous range diagram. Destroy takes effect at the end of the frame,
                // so the loop still visits every child.
                Destroy(t.gameObject);
            }
            GameObject skillRange = SkillManager.I.GetSkillRangeGameObject(userChara.Skill.Range, userChara.Skill.EffectId, userChara.Skill.Level);
            skillRange.transform.parent = m_SkillRange.transform;
            skillRange.transform.localPosition = Vector3.zero;
            // The new diagram gets the container's layer so it is culled and rendered like its
            // container.
            skillRange.layer = m_SkillRange.layer;


            m_SkillGattaiName.text = chara.GattaiName;
            m_CombineSkillID = chara.GattaiID;
            m_CombineSkillDesc = chara.GattaiDesc;


            float width = 0;
            Vector3 bounds = m_SkillGattaiName.renderer.bounds.size;
            width = bounds.x;

            print(width);
            // Places the info button 50 units to the right of the rendered gattai name, so the
            // button follows the name's length.
            TransformWrapper.SetLocalPositionX(m_GattaiInfoButton.transform, m_SkillGattaiName.transform.localPosition.x + width + 50);


            //音声
            if (m_UserCharas.Count > 1)
            {
                // A character with Rarity 30 or more gets a voice button: the pack variant when
                // several characters were drawn, the plain one for a single result. Below 30, both
                // buttons stay hidden.
                if (chara.Rarity >= 30)
                {
                    m_VoiceButton.SetActive(false);
                    m_VoicePackButton.SetActive(true);
                }
                else
                {
                    m_VoiceButton.SetActive(false);
                    m_VoicePackButton.SetActive(false);
                }
            }
            else if (chara.Rarity >= 30)
            {
                m_VoiceButton.SetActive(true);
                m_VoicePackButton.SetActive(false);
            }
            else
            {
                m_VoiceButton.SetActive(false);
                m_VoicePackButton.SetActive(false);
            }

            m_VoiceChangerFlag = false;
        }

        private void SlideRight(Action callback)
        {
            // Stops any running tween on the strip first, then moves it to local x = 650 over 0.2
            // s and runs the callback, if one was given, when the move finishes.
            iTween.Stop(m_Thumbnails);
            iTween.MoveTo(
                m_Thumbnails,
                iTween.Hash(
                    "x", 650,
                    "time", 0.2f,
                    "islocal", true,
                    "oncomplete", (Action)(() => {
                        if (callback != null) {
                            callback();
                        }
                    })
                )
            );
        }

        private void SlideLeft(Action callback)
        {
            // Same as SlideRight, but toward local x = -650.
            iTween.Stop(m_Thumbnails);
            iTween.MoveTo(
                m_Thumbnails,
                iTween.Hash(
                    "x", -650,
                    "time", 0.2f,
                    "islocal", true,
                    "oncomplete", (Action)(() => {
                        if (callback != null) {
                            callback();
                        }
                    })
                )
            );
        }

        public void OnTouchVoiceButton()
        {
            // Restarts the touch animation on whichever voice button is visible.
            if (m_VoiceButton.activeInHierarchy)
            {
                //タッチ用
                m_VoiceButton.animation.Stop();
                m_VoiceButton.animation.Play("TouchButton");
            }

            if(m_VoicePackButton.activeInHierarchy)
            {
                //タッチ用
                m_VoicePackButton.animation.Stop();
                m_VoicePackButton.animation.Play("TouchButton");
            }
            
            // Reads the current entry directly, so SetCharas must have run with a non-empty list.
            Tallafen.Gacha.Data.UserChara userChara = m_UserCharas[m_CharaIndex];
            Tallafen.Gacha.Data.Chara chara = userChara.Chara;

            //タップするたびに交互に
            m_VoiceChangerFlag = !m_VoiceChangerFlag;
            // The first tap plays the gacha voice, the second the greeting, and so on.
            if (m_VoiceChangerFlag) {
                CharaManager.I.PlayCharaVoiceGacha(chara.ImageId);
            }
            else {
                CharaManager.I.PlayCharaVoiceGreeting(chara.ImageId);
            }
        }

        public void OnTouchGattaiInfoButton()
        {
            App.PlaySound("SELECT");

            m_GattaiInfoButton.animation.Stop();
            m_GattaiInfoButton.animation.Play("TouchButton");

            // Only one popup is created while the reference is held; later taps only replay the
            // sound and animation.
            if (m_GattaiInfoPopup == null)
            {
                m_GattaiInfoPopup = Instantiate(m_GattaiInfoPopupPrefab) as PopupGattaiInfo;

                // The popup camera is looked up through the UiController singleton, while the
                // popup itself is parented under the controller passed to SetUiController.
                Camera popupCamera = UiController.GetInstance().PopupViewTrans.FindChild("PopupCamera").GetComponent<Camera>();

                m_GattaiInfoPopup.Init(m_CombineSkillID, m_CombineSkillDesc, popupCamera);
                
                m_GattaiInfoPopup.gameObject.transform.parent = m_UIController.PopupViewTrans;
                m_GattaiInfoPopup.gameObject.transform.localPosition = Vector3.zero;
                m_GattaiInfoPopup.Show();
            }
        }

        public bool IsGattaiInfoPopup()
        {
            // Unity's == reports a destroyed popup as null, so this turns false once the popup
            // object is destroyed.
            return m_GattaiInfoPopup != null;
        }

        public void HideGattaiInfoPopup()
        {
            // The reference is left as it is, so IsGattaiInfoPopup turns false only if Hide
            // destroys the object.
            if (m_GattaiInfoPopup != null)
            {
                m_GattaiInfoPopup.Hide();
            }
        }
    }
}
