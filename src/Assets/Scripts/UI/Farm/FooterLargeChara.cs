/*
 * Drives a footer character's enlarged image and the shared balloon. Show plays the appear clip,
 * and that clip's event reaches OnShowBalloon through LargeCharaImg. OnShowBalloon fills and opens
 * the balloon only if Show was asked for one. GetExp plays the exp clip and spawns a select effect
 * on the image. It also spawns an exp or level-up effect above the image, shifted sideways to stay
 * inside the camera's view. The exp clip's event later restores the footer thumbnail through
 * OnCompleteGetExpAnim.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
    public class FooterLargeChara : MonoBehaviour
    {
        private LargeCharaImg m_CharaImg;
        private FooterChara m_FooterChara;

        [SerializeField]
        private GameObject m_SelectImageEffectPrefab;
        [SerializeField]
        private GameObject m_ExpUpEffectPrefab;
        [SerializeField]
        private GameObject m_LevelUpEffectPrefab;

        private CharaBalloon m_CharaBalloon;
        /// <summary>
        /// Set by Show and read when the appear clip's event arrives, so an appear started from
        /// CharaExpEffect (false) opens no balloon.
        /// </summary>
        private bool m_ShowBalloon;

        /// <summary>
        /// Characters with a rarity of 3 or more play a random voice line when the balloon opens.
        /// </summary>
        private readonly int MIN_RARITY_WITH_VOICE = 3;
        

        public void Init(FooterChara chara)
        {
            m_FooterChara = chara;
            m_CharaImg = transform.FindChild("Origin/Image").GetComponent<LargeCharaImg>();
            m_CharaImg.Init(this);

            m_CharaBalloon = m_FooterChara.CharaController.CharaBalloon;
        }

        public void SetSprite(int imgId)
        {
            m_CharaImg.SetSprite(imgId);
        }

        // FarmAnimEventから呼ばれる
        public void OnShowBalloon()
        {
            if (!m_ShowBalloon)
            {
                return;
            }

            // ボイスを再生
            if (m_FooterChara.Rarity >= MIN_RARITY_WITH_VOICE)
            {
                // The integer overload of Random.Range excludes the upper bound, so 0, 1 and 2 are
                // equally likely.
                var voice_ind = UnityEngine.Random.Range(0, 3);
                switch (voice_ind) {
                case 0:
                    CharaManager.I.PlayCharaVoiceGreeting (m_FooterChara.CharaImgId);
                    break;
                case 1:
                    CharaManager.I.PlayCharaVoiceGacha (m_FooterChara.CharaImgId);
                    break;
                case 2:
                    CharaManager.I.PlayCharaVoiceRetreat (m_FooterChara.CharaImgId);
                    break;
                }

            }

            // The balloon's arrow points at this image's x.
            m_CharaBalloon.SetArrowPosition(transform.position.x);
            m_CharaBalloon.SetCharaName(m_FooterChara.CharaName);
            m_CharaBalloon.SetGreets(m_FooterChara.CharaGreets);
            m_CharaBalloon.SetLevel(m_FooterChara.CharaLevel);
            m_CharaBalloon.SetHp(m_FooterChara.CharaHp);
            m_CharaBalloon.SetAtk(m_FooterChara.CharaAtk);
            m_CharaBalloon.SetRarity(m_FooterChara.Rarity);
            m_CharaBalloon.SetUnitType(m_FooterChara.UType);
            m_CharaBalloon.Show();
        }

        public void Show(bool showBalloon)
        {
            // The shared balloon closes before this character's appear clip starts.
            m_CharaBalloon.Hide(true);
            m_ShowBalloon = showBalloon;

            m_CharaImg.PlayAnim("FooterCharaAppear");
        }

        public void Hide(bool isAnim)
        {
            // The balloon closes in both modes; only the image switches between playing the hide
            // clip and clearing at once.
            m_CharaBalloon.Hide(true);
            if (isAnim)
            {
                m_CharaImg.PlayAnim("FooterCharaHide");
            }
            else
            {
                m_CharaImg.Hide();
            }
        }

        public void GetExp(bool isLevelUp)
        {
            App.PlaySound("FARM_EXP_ACQUISITION");
            if (isLevelUp)
            {
                App.PlaySound("FARM_CHARA_LEVEL_UP");
            }

            m_CharaImg.PlayAnim("FooterCharaGetExp");

            GameObject selectImgEffectObj = (GameObject)Instantiate(m_SelectImageEffectPrefab);
            selectImgEffectObj.transform.parent = m_CharaImg.transform;
            selectImgEffectObj.transform.localPosition = new Vector3(0f, 0f, 1f);
            SelectImageEffect selectImgEffect = selectImgEffectObj.GetComponent<SelectImageEffect>();

            // フッターキャラ画像がカメラからはみ出たら補正をかける
            // 補正の幅
            float exceedAdjust = ExpUpEffect.EFFECT_WIDTH * 0.5f;
            Camera camera = m_FooterChara.CharaController.FarmView.Camera;
            // For an orthographic camera this is half the visible width, so the view spans from
            // -screenLeft to +screenLeft.
            float screenLeft = camera.orthographicSize * camera.aspect;
            // transform.parent is the FooterChara, and its parent is the controller's slot
            // transform, whose local x is tested here.
            float selectImgPosX = transform.parent.parent.localPosition.x;
            float exceedAdjustPosX = 0f;
            // Example with a half-width of 320 and an exceedAdjust of 100: at x = -280 the
            // effect's left edge would be at -380, so the effect moves right by 100 - 40 = 60. At
            // x = 280 it moves left by 60.
            if (selectImgPosX - exceedAdjust < -screenLeft)
            {
                exceedAdjustPosX = exceedAdjust - (selectImgPosX + screenLeft);
            }
            else if (selectImgPosX + exceedAdjust > screenLeft)
            {
                exceedAdjustPosX = -exceedAdjust + (screenLeft - selectImgPosX);
            }

            GameObject expUpEffectObj;
            if (isLevelUp)
            {
                expUpEffectObj = (GameObject)Instantiate(m_LevelUpEffectPrefab);
                expUpEffectObj.transform.parent = transform;
                // The level-up effect sits lower than the plain exp effect, at 380 against 450.
                expUpEffectObj.transform.localPosition = new Vector3(exceedAdjustPosX, 380f, -1f);
            }
            else
            {
                expUpEffectObj = (GameObject)Instantiate(m_ExpUpEffectPrefab);
                expUpEffectObj.transform.parent = transform;
                expUpEffectObj.transform.localPosition = new Vector3(exceedAdjustPosX, 450f, -1f);
            }
            ExpUpEffect expUpEffect = expUpEffectObj.GetComponent<ExpUpEffect>();

            selectImgEffect.StartAnim(m_CharaImg.GetSprite());
            expUpEffect.StartAnim();
        }

        public void OnCompleteGetExpAnim()
        {
            // Reached from the exp clip's event; the thumbnail was cleared when the large image
            // was shown.
            m_FooterChara.SetColor(Color.white);
        }

    }
}
