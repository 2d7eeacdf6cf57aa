/*
 * Plays a single-draw gacha effect for one result. Draw sets the sprites, textures, stars,
 * butterfly scales, camera particle and animator flags from the result's rarity and unit type,
 * then starts in room 1. Update watches the first animator's normalized time, advances to the next
 * colored room once per loop, and in the final states calls the end callback once. ChangeRoom
 * swaps the fire and cloud objects, the directional light color and the scene lightmaps. Update
 * does nothing until Draw has been called.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Tallafen.Gacha.Data;

namespace Tallafen.Gacha
{
    public class SingleGacha: MonoBehaviour
    {
        /// <summary>
        /// Needs at least one animator. The first one drives room timing, and every animator
        /// receives the rarity flags.
        /// </summary>
        [SerializeField]
        private List<Animator> m_Animators;

        /// <summary>
        /// Taken from m_Animators[0] in Awake; only its layer 0 is read in Update.
        /// </summary>
        private Animator m_GachaAnimator; //!< ガチャアニメーター

        [SerializeField]
        private SpriteRenderer m_CharaBackgroundCircle; //!< キャラ背後の円

        /// <summary>
        /// Indexed by UnitType - 1, so UnitType 1 picks element 0. The list needs one sprite per
        /// unit type.
        /// </summary>
        [SerializeField]
        private List<Sprite> m_CharaBackgroundCircleSprites; //!< キャラ背後の円のスプライト

        [SerializeField]
        private GameObject m_RippleEffect; //!< 波紋演出

        /// <summary>
        /// Indexed by UnitType - 1 in the same way as the circle sprites.
        /// </summary>
        [SerializeField]
        private List<Texture2D> m_RippleEffectTextures; //!< 波紋のテクスチャ

        [SerializeField]
        private GameObject m_NormalParticle; //!< ノーマル演出時のキャラパーティクル

        [SerializeField]
        private GameObject m_RareParticle; //!< レア演出時のキャラパーティクル

        [SerializeField]
        private GameObject m_SuperRareParticle; //!< スーパーレア演出時のキャラパーティクル

        [SerializeField]
        private GameObject m_NormalStar; //!< ノーマル演出時の星

        [SerializeField]
        private GameObject m_RareStar; //!< レア演出時の星

        [SerializeField]
        private GameObject m_SuperRareStar; //!< スーパーレア演出時の星

        [SerializeField]
        private SpriteRenderer m_Chara; //!< キャラ(ベース)

        [SerializeField]
        private SpriteRenderer m_CharaFx; //!< キャラ(エフェクト)

        [SerializeField]
        private GameObject m_ButterflyLeftWing; //!< 蝶々左羽

        [SerializeField]
        private GameObject m_ButterflyRightWing; //!< 蝶々右羽

        [SerializeField]
        private Texture2D m_ButterflyWingBlueTexture; //!< 蝶々青羽のテクスチャ

        [SerializeField]
        private GameObject m_ButterflyRainbowScales; //!< 蝶々レインボー鱗粉

        [SerializeField]
        private GameObject m_ButterflyBlueScales; //!< 蝶々青鱗粉

        [SerializeField]
        private List<Texture2D> m_BlueLightMapsTextures; //!< ガチャ演出青ルームLightMapsテクスチャ

        [SerializeField]
        private List<Texture2D> m_RedLightMapsTextures; //!< ガチャ演出赤ルームLightMapsテクスチャ

        [SerializeField]
        private List<Texture2D> m_YellowLightMapsTextures; //!< ガチャ演出黄色ルームLightMapsテクスチャ

        [SerializeField]
        private Light m_DirectionalLight; //!< ディレクショナルライト

        [SerializeField]
        private GameObject m_BlueFireWrapper; //!< ガチャ演出青ルーム炎演出

        [SerializeField]
        private GameObject m_RedFireWrapper; //!< ガチャ演出赤ルーム炎演出

        [SerializeField]
        private GameObject m_YellowFireWrapper; //!< ガチャ演出黄色ルーム炎演出

        [SerializeField]
        private GameObject m_BlueCloudWrapper; //!< ガチャ演出青ルーム雲演出

        [SerializeField]
        private GameObject m_RedCloudWrapper; //!< ガチャ演出赤ルーム雲演出

        [SerializeField]
        private GameObject m_YellowCloudWrapper; //!< ガチャ演出黄色ルーム雲演出

        [SerializeField]
        private SingleGachaCameraAnimation m_SingleCamearAnimation; //!< 単発ガチャカメラアニメーション演出

        private DrawSingleData m_GachaData; //!< ガチャ結果データ

        private Action m_EndCallback; //!< 終了コールバック

        /// <summary>
        /// Starts at -1 so that the first loop past the 0.8 mark counts as new.
        /// </summary>
        private int m_LastTime = -1; //!< ガチャ画面遷移時刻(秒切り捨て)

        /// <summary>
        /// Starts at 0 and is incremented before each ChangeRoom call in Update. Draw shows room 1
        /// without changing this value.
        /// </summary>
        private int m_RoomNumber;  //!< 現在のルーム番号

        /// <summary>
        /// Once set, Update skips all room and end checks until the next Draw clears it.
        /// </summary>
        private bool m_EndGachaEffect; //!< ガチャ演出終了フラグ

        void Awake()
        {
            m_GachaAnimator = m_Animators[0];
        }

        void Update()
        {
            if (m_GachaData == null || m_EndGachaEffect)
            {
                return;
            }

            bool isLastRoom = m_GachaAnimator.GetCurrentAnimatorStateInfo(0).IsName("LastRoom"); // 最終ルーム演出中か
            bool isNoScarf = m_GachaAnimator.GetCurrentAnimatorStateInfo(0).IsName("Ngacha_camara_animation_NoAori");

            float t = m_GachaAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            // Rounding down gives one stable key for the late part of each loop.
            // For example, t = 1.85 gives floor(1.85) = 1, so the room changes only once per loop.
            int newTime = Mathf.FloorToInt(t);
            // Advances the room when past 80% of a loop, at most once per loop and never in
            // LastRoom. At t = 1.85, newTime 1 differs from the stored 0 and 0.85 > 0.8, so the
            // room advances; at t = 1.9, newTime is still 1 and nothing happens.
            if (!isLastRoom && m_LastTime != newTime && (t % 1f > 0.8f))
            {
                m_LastTime = newTime;
                ++m_RoomNumber;
                ChangeRoom(m_RoomNumber);
            }

            // Normalized-time threshold for ending in the final states: 0.76 for normal results,
            // 0.96 otherwise.
            float endEffectTime = 0.96f;
            if (m_GachaData.Chara.IsNormal) {
                endEffectTime = 0.76f;  // ノーマルだったらマフラー回避
            }

            // カメラが最終演出に移っていない場合(最終演出に移ると白くなって次のガチャ画面と背景近くなるので)、スキップ
            if (isLastRoom || isNoScarf) {
                // 終了判定
                if (t > endEffectTime)
                {
                    m_EndGachaEffect = true;
                    // The callback is cleared after its single call, and the flag already stops
                    // later frames from reaching this point.
                    if (m_EndCallback != null)
                    {
                        m_EndCallback();
                        m_EndCallback = null;
                    }
                }
            }
        }

        /// <summary>
        ///ガチャ演出を開始する.
        /// </summary>
        /// <param name="gacha">ガチャ結果.</param>
        /// <param name="endCallback">演出終了時コールバック.</param>
        /// <param name="isTutorial">チュートリアルか</param>
        public void Draw(DrawSingleData gacha, Action endCallback, bool isTutorial = false)
        {
            m_GachaData = gacha;
            m_EndCallback = endCallback;

            // Cleared so that Update runs again for this draw.
            m_EndGachaEffect = false;

            // 背後円スプライト切り替え
            m_CharaBackgroundCircle.sprite = m_CharaBackgroundCircleSprites[gacha.Chara.UnitType - 1];

            // 波紋テクスチャ切り替え
            m_RippleEffect.renderer.material.SetTexture("_MainTex", m_RippleEffectTextures[gacha.Chara.UnitType - 1]);

            // 星
            m_NormalStar.SetActive(gacha.Chara.IsNormal);
            m_RareStar.SetActive(gacha.Chara.IsRare);
            m_SuperRareStar.SetActive(gacha.Chara.IsSuperRare);

            // キャラスプライト切り替え
            try
            {
                // Both renderers load the same full image by ImageId. If loading throws, the rest
                // of the block, including the scaling, is skipped and Draw carries on.
                m_CharaFx.sprite = AstHelper.LoadFromCharaAsSprite(Ast.Characters, gacha.Chara.ImageId, AstHelper.CharactersType.Full);
                m_Chara.sprite = AstHelper.LoadFromCharaAsSprite(Ast.Characters, gacha.Chara.ImageId, AstHelper.CharactersType.Full);

                // Shrinks both renderers to one hundredth of their current scale.
                m_Chara.gameObject.transform.localScale *= 0.01f;
                m_CharaFx.gameObject.transform.localScale *= 0.01f;
            }
            catch
            {
            }
                
            // 蝶々の羽のテクスチャを切り替え
            bool isDrawBlueScales = false;
            // Tutorial and normal results always get blue scales. Rare and super rare get blue
            // half the time, because Range(0, 100) < 50 holds for 50 of its 100 integer results.
            // Any other case keeps the rainbow scales.
            if (isTutorial)
            {
                isDrawBlueScales = true;
            }
            else if (gacha.Chara.IsNormal)
            {
                isDrawBlueScales = true;
            }
            else if (gacha.Chara.IsRare)
            {
                isDrawBlueScales = (UnityEngine.Random.Range(0, 100) < 50);
            }
            else if (gacha.Chara.IsSuperRare)
            {
                isDrawBlueScales = (UnityEngine.Random.Range(0, 100) < 50);
            }

            if (isDrawBlueScales)
            {
                m_ButterflyLeftWing.renderer.material.SetTexture("_MainTex", m_ButterflyWingBlueTexture);
                m_ButterflyRightWing.renderer.material.SetTexture("_MainTex", m_ButterflyWingBlueTexture);
            }
            // Exactly one of the two scale effects ends up active.
            m_ButterflyRainbowScales.SetActive(!isDrawBlueScales);
            m_ButterflyBlueScales.SetActive(isDrawBlueScales);

            // Every draw starts in room 1, whatever value m_RoomNumber holds.
            ChangeRoom(1);

            // 単発ガチャカメラアニメーションのキャラパーティクル指定
            if (gacha.Chara.IsNormal)
            {
                // The camera animation keeps this particle and activates it when FireCharaParticle
                // is called.
                m_SingleCamearAnimation.SetCharaParticle(m_NormalParticle);
            }
            else if (gacha.Chara.IsRare)
            {
                m_SingleCamearAnimation.SetCharaParticle(m_RareParticle);
            }
            else if (gacha.Chara.IsSuperRare)
            {
                m_SingleCamearAnimation.SetCharaParticle(m_SuperRareParticle);
            }

            // 演出アニメーション設定
            foreach(Animator animator in m_Animators)
            {
                // Every animator gets all three flags, so they all follow the same rarity branch.
                animator.SetBool("isNormal", gacha.Chara.IsNormal);
                animator.SetBool("isRare", gacha.Chara.IsRare);
                animator.SetBool("isSuperRare", gacha.Chara.IsSuperRare);
            }
        }

        /// <summary>
        ///指定したガチャルームに切り替える.
        /// </summary>
        /// <param name="roomNumber">ルーム番号.</param>
        private void ChangeRoom(int roomNumber)
        {
            // Turns all six effects off first, so exactly one room's fire and cloud are on
            // afterwards. A number outside 1 to 3 leaves them all off, keeps the blue lightmaps
            // and leaves the light color unchanged.
            m_BlueFireWrapper.SetActive(false);
            m_RedFireWrapper.SetActive(false);
            m_YellowFireWrapper.SetActive(false);
            m_BlueCloudWrapper.SetActive(false);
            m_RedCloudWrapper.SetActive(false);
            m_YellowCloudWrapper.SetActive(false);

            // Blue is the default, used by room 1 and by any unmatched number.
            List<Texture2D> textures = m_BlueLightMapsTextures;
            switch (roomNumber)
            {
                case 1:
                    m_BlueFireWrapper.SetActive(true);
                    m_BlueCloudWrapper.SetActive(true);

                    m_DirectionalLight.color = new Color(144f / 255f, 226f / 255f, 1f, 1f);
                    break;
                case 2:
                    textures = m_RedLightMapsTextures;
                    m_RedFireWrapper.SetActive(true);
                    m_RedCloudWrapper.SetActive(true);

                    m_DirectionalLight.color = new Color(1f, 114f / 255f, 114f / 255f, 1f);
                    break;
                case 3:
                    textures = m_YellowLightMapsTextures;
                    m_YellowFireWrapper.SetActive(true);
                    m_YellowCloudWrapper.SetActive(true);

                    m_DirectionalLight.color = new Color(1f, 245f / 255f, 114f / 255f, 1f);
                    break;
            }

            // Builds one LightmapData per texture with only lightmapFar set, then replaces the
            // scene's whole lightmap array at once.
            LightmapData[] lightmaps = new LightmapData[textures.Count];
            for (int i = 0; i < textures.Count; i++)
            {
                Texture2D texture = textures[i];
                LightmapData data = new LightmapData();
                data.lightmapFar = texture;
                lightmaps[i] = data;
            }
            LightmapSettings.lightmaps = lightmaps;
        }
    }
}
