/*
 * Drives one battle thumbnail for a Unit. Init binds the unit, loads its portrait into the main
 * and copy sprites, and picks the own or helper HP gauge. It also sets frames, mask, skill icons
 * and rarity stars from the unit's state. SetImageWidth, UpdateHpGaugeValue, Appear, Die and
 * ChangeAtContinue later restyle the same child objects, so Init must run first because they read
 * m_unit and the gauge widths it captures. Update polls the unit each frame to pulse the selection
 * square, toggle the low-HP alert and flip the skill icons, while status icons are spawned and
 * destroyed through a map keyed by status type.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    /// <summary>
    /// サムネイルUI管理クラス
    /// </summary>
    public class CharaThumb : MonoBehaviour
    {
        /// <summary>
        /// Local Y given to the thumbnail by Init and by both branches of ChangeAtContinue, whether
        /// or not the unit is in the field.
        /// </summary>
        private const float UnitInFieldCharaPos = -9.0f;
        /// <summary>
        /// Reference width: SetImageWidth divides by it to get the portrait scale, and the
        /// selection square starts at this width and height.
        /// </summary>
        public const float DefaultThumbImageWidth = 110f;
        public const float ShutsugekiThumbImageWidth = 100f;
        public const float HikaeThumbImageWidth = 80f;
        public const float RidatsuThumbImageWidth = 80f;


        /// <summary>
        /// Pairs a unit type with its frame sprite in the inspector; combinedFrameMap turns the
        /// list into a lookup.
        /// </summary>
        [System.Serializable]
        public class CombinedFrameInfo
        {
            public Unit.Type type;
            public exSpriteBorder border;
        }
        [SerializeField]
        List<CombinedFrameInfo> m_infos = new List<CombinedFrameInfo>();
        Dictionary<Unit.Type, exSpriteBorder> m_combinedFrameMap;
        public Dictionary<Unit.Type, exSpriteBorder> combinedFrameMap
        {
            get
            {
                // Built lazily on first read from m_infos, so later edits to m_infos are not
                // picked up. Two entries with the same type make Dictionary.Add throw
                // ArgumentException.
                if (m_combinedFrameMap == null) {
                    m_combinedFrameMap = new Dictionary<Unit.Type, exSpriteBorder>();
                    foreach (CombinedFrameInfo info in m_infos) {
                        m_combinedFrameMap.Add(info.type, info.border);
                    }
                }
                return m_combinedFrameMap;
            }
        }
        [SerializeField]
        protected GameObject m_unitCharaImage;
        [SerializeField]
        protected GameObject m_combineWakuImage;
        [SerializeField]
        protected SpriteRenderer m_iconType;
        [SerializeField]
        protected GameObject m_unitGauge;
        [SerializeField]
        protected exSpriteBorder m_unitGaugeValueOwn;
        [SerializeField]
        protected exSpriteBorder m_unitGaugeValueHelpUser;
        /// <summary>
        /// Set in Init to either m_unitGaugeValueOwn or m_unitGaugeValueHelpUser, depending on
        /// whether the unit is a friend's; it is null until Init runs.
        /// </summary>
        protected exSpriteBorder m_unitGaugeValue;
        [SerializeField]
        protected exSpriteBorder m_unitGaugeBg;
        [SerializeField]
        protected GameObject m_unitCopyImage;
        [SerializeField]
        protected GameObject m_unitMask;
        [SerializeField]
        protected GameObject m_unitAlert;
        [SerializeField]
        protected GameObject m_friendIcon;
        [SerializeField]
        protected GameObject m_skillIconWrap;
        [SerializeField]
        protected GameObject m_skillIconOn;
        [SerializeField]
        protected GameObject m_skillIconOff;
        // 選択時の四角表示
        [SerializeField]
        protected exSpriteBorder m_SelectedImg;
        [SerializeField]
        protected List<SpriteRenderer> m_charaRarityStars;
        [SerializeField]
        protected Sprite m_rarityStar;
        [SerializeField]
        protected Transform m_UpStatusIconFiled;
        [SerializeField]
        protected Transform m_DownStatusIconFiled;

        protected exSpriteBorder m_combinedFrame;

        /// <summary>
        /// 実体を持つもの＋相手に渡して付与しているもの
        /// </summary>
        protected Unit m_unit;
        public Unit unit
        {
            get { return m_unit; }
        }

        /// <summary>
        /// 合体した数
        /// 表示のみに使う
        /// elementに対しての処理のユースケースは1でok
        /// </summary>
        protected int m_unitNum = 1;
        public int unitNum
        {
            get { return m_unitNum; }
        }

        [SerializeField]
        private float m_imageWidth = 0f;
        public float imageWidth
        {
            get { return m_imageWidth; }
        }
        /// <summary>
        /// 選択時の画像の幅と高さ
        /// </summary>
        private float m_SelectImgWidth = DefaultThumbImageWidth;
        private float m_SelectImgHeight = DefaultThumbImageWidth;
        /// <summary>
        /// UIバーの幅
        /// </summary>
        private float m_unitGaugeValueScaleX;
        /// <summary>
        /// UIバー背景の幅
        /// </summary>
        private float m_unitGaugeBgScaleX;
        /// <summary>
        /// ステータスアイコンMap
        /// </summary>
        private Dictionary<UnitStatus.StatusType, GameObject> m_StatusIconMap = new Dictionary<UnitStatus.StatusType, GameObject>();

        /// <summary>
        /// キャラサムネイル、ステータスアイコンを破棄
        /// </summary>
        /// <param name="type"></param>
        public void RemoveStatusIconMap(UnitStatus.StatusType type)
        {
            // A type with no icon returns without doing anything.
            if (!m_StatusIconMap.ContainsKey(type)) return;

            // The object is destroyed and its key removed together, so the map never keeps an
            // entry for an icon that was destroyed here.
            Destroy(m_StatusIconMap[type]);
            m_StatusIconMap.Remove(type);
        }

        private bool isCombinedChara
        {
            get
            {
                // A unit counts as combined when it has at least one relation unit; a null list
                // counts as none.
                return (unit.relationUnits != null && unit.relationUnits.Count > 0);
            }
        }

        public Sprite rarityStar
        {
            get { return m_rarityStar; }
        }
        public GameObject unitCharaImage
        {
            get { return m_unitCharaImage; }
        }
        public GameObject unitCopyImage
        {
            get { return m_unitCopyImage; }
        }

        public float windowRate
        {
            get
            {
                // Traced: with Screen.height / Screen.width equal to 1.775 and an orthographicSize
                // of 480, scale is 1 and the ratio is 1. A larger height-to-width ratio lowers
                // scale, and the result drops in proportion.
                float targetAspect = 1.775f;
                float currentAspect = (float)Screen.height / (float)Screen.width;
                float scale = (targetAspect / currentAspect);
                float ratio = (Singleton<BattleCameraUI>.I.camera.orthographicSize * scale) / 480f;

                return ratio;
            }
        }


        public void Init(Unit unit)
        {
            // Must be set first, since isCombinedChara and every later step read m_unit.
            m_unit = unit;

            Singleton<BattlePackTextureManager>.I.SetSprite("t:" + unit.charaImageId, unitCharaImage);
            Singleton<BattlePackTextureManager>.I.SetSprite("t:" + unit.charaImageId, unitCopyImage);

            // The copy image gets the same portrait but is tinted to half alpha and hidden until
            // other code shows it.
            SpriteRenderer srCopy = m_unitCopyImage.GetComponent<SpriteRenderer>();
            srCopy.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
            m_unitCopyImage.SetActive(false);

            var unitType = Tallafen.Common.UnitType.GetInstance();
            // The type icon is picked from both the unit type and its rarity.
            m_iconType.sprite = unitType.GetSprite((int)unit.type, (int)unit.rarity);

            m_SelectedImg.gameObject.SetActive(false);

            m_unitAlert.gameObject.SetActive(false);

            // 他人
            if (m_unit.isFriend == 1)
            {
                // Friend units use the helper gauge and hide the own gauge; other units do the
                // reverse. Only one bar stays visible, and m_unitGaugeValue points at it.
                m_friendIcon.gameObject.SetActive(true);
                m_unitGaugeValue = m_unitGaugeValueHelpUser;
                m_unitGaugeValueOwn.gameObject.SetActive(false);
            }
            // 自分
            else
            {
                m_friendIcon.gameObject.SetActive(false);
                m_unitGaugeValue = m_unitGaugeValueOwn;
                m_unitGaugeValueHelpUser.gameObject.SetActive(false);
            }
            // The on icon shows when SkillCount is above zero and the off icon when it is zero.
            m_skillIconOn.gameObject.SetActive(m_unit.SkillCount > 0);
            m_skillIconOff.gameObject.SetActive(m_unit.SkillCount == 0);
            // In-field units show the gauge and skill icons, and they get the selection square if
            // they are in Unit.currentFollowUnits. Other units hide the gauge and combine frame
            // and are masked only when their hp is 0.
            if (unit.inField)
            {
                m_unitGauge.SetActive(true);
                m_unitMask.SetActive(false);
                m_SelectedImg.gameObject.SetActive(Unit.currentFollowUnits.IndexOf(m_unit) != -1);
                m_skillIconWrap.SetActive(true);
            }
            else
            {
                m_unitGauge.SetActive(false);
                m_combineWakuImage.SetActive(false);


                m_unitMask.SetActive(unit.hp == 0);
                m_skillIconWrap.SetActive(false);
            }

            Tallafen.Common.TransformWrapper.SetLocalPositionY(this.transform, UnitInFieldCharaPos);

            // m_unitNum starts at 1, so on a first Init a unit with two relation units shows 3.
            // Non-combined units are set back to 1.
            if (isCombinedChara)
            {
                m_combineWakuImage.SetActive(true);
                m_unitNum += unit.relationUnits.Count;
            }
            else
            {
                m_combineWakuImage.SetActive(false);
                m_unitNum = 1;
            }

            m_SelectImgWidth = DefaultThumbImageWidth;
            m_SelectImgHeight = DefaultThumbImageWidth;

            // These full widths, captured after the gauge is chosen, are what UpdateHpGaugeValue
            // scales from.
            m_unitGaugeValueScaleX = m_unitGaugeValue.width;
            m_unitGaugeBgScaleX = m_unitGaugeBg.width;

            // All stars are cleared first, so a thumbnail that showed more stars before does not
            // keep the extras.
            m_charaRarityStars.ForEach((SpriteRenderer sr) =>
            {
                sr.sprite = null;
            });
            // One star per 10 rarity points, by integer division: rarity 35 gives 3 stars.
            // m_charaRarityStars needs at least that many entries, or the indexer throws
            // ArgumentOutOfRangeException.
            int rarityStarNum = (int)unit.rarity / 10;
            for (int i = 0; i < rarityStarNum; ++i)
            {
                m_charaRarityStars[i].sprite = m_rarityStar;
            }

            // The debug overlay is created only when the scouter flag is on.
            if (BattleController.useScouter)
            {
                CharaThumbScouter.CreateInstance(this);
            }
        }

        public void SetImageWidth()
        {
            // In-field units get width 100; every other unit gets 80, whatever its hp.
            if (unit.inField)
            {
                m_imageWidth = CharaThumb.ShutsugekiThumbImageWidth;
            }
            else
            {
                if (!unit.inField && unit.hp > 0)
                {
                    m_imageWidth = HikaeThumbImageWidth;
                }
                else
                {
                    m_imageWidth = HikaeThumbImageWidth;
                }
            }

            // Scale is relative to 110, so 100 gives about 0.909 and 80 about 0.727. Z scale stays
            // 1.
            float localScale = m_imageWidth / DefaultThumbImageWidth;
            Tallafen.Common.TransformWrapper.SetLocalScale(m_unitCharaImage.transform, localScale, localScale, 1f);

        }

        public void UpdateHpGaugeValue()
        {
            // The background shrinks when max HP is below its base. The rate is clamped to 1, so a
            // raised max HP never widens the bar past the width captured in Init. Example:
            // captured background 100, maxHp 800, maxHpBase 1000 and hp 400 give a rate of 0.8, a
            // background of 80 and a bar of 80 * 400 / 800 - 5 = 35.
            float maxHpRate = Mathf.Clamp((float)unit.maxHp / (float)unit.maxHpBase, 0f, 1f);

            float bgWidth = m_unitGaugeBgScaleX * maxHpRate;
            m_unitGaugeValue.width = bgWidth * unit.hp / unit.maxHp - 5f;

            m_unitGaugeBg.width = bgWidth;
        }

        public void UpdateSortieTimeText(int time)
        {
        }

        /// <summary>
        /// Restores the thumbnail after a continue. The mask is cleared even for units outside the
        /// field.
        /// </summary>
        public void ChangeAtContinue()
        {
            m_unitMask.SetActive(false);
            if (unit.inField)
            {
                m_unitGauge.SetActive(true);
                // The combine frame comes back only for combined units.
                m_combineWakuImage.SetActive(isCombinedChara);
                m_SelectedImg.gameObject.SetActive(Unit.currentFollowUnits.IndexOf(m_unit) != -1);
                m_skillIconWrap.SetActive(true);
                Tallafen.Common.TransformWrapper.SetLocalPositionY(this.transform, UnitInFieldCharaPos);
            }
            else
            {
                m_unitGauge.SetActive(false);
                m_combineWakuImage.SetActive(false);

                m_SelectedImg.gameObject.SetActive(false);
                m_skillIconWrap.SetActive(false);
                Tallafen.Common.TransformWrapper.SetLocalPositionY(this.transform, UnitInFieldCharaPos);
            }
        }

        /// <summary>
        /// Unmasks the thumbnail and shows the gauge and skill icons; Die below does the reverse
        /// and also hides the combine frame.
        /// </summary>
        public void Appear()
        {
            m_unitMask.SetActive(false);
            m_unitGauge.SetActive(true);
            m_skillIconWrap.SetActive(true);
        }

        public void Die()
        {
            m_unitMask.SetActive(true);
            m_unitGauge.SetActive(false);
            m_combineWakuImage.SetActive(false);
            m_skillIconWrap.SetActive(false);
        }

        /// <summary>
        /// アイコンのインスタンスを生成
        /// </summary>
        /// <param name="statusInfo"></param>
        public void SetStatusIcon(UnitStatusIcon.SettingIconInfo statusInfo)
        {
            // A null info is ignored, and types other than Up and Down add nothing.
            if (statusInfo == null)
            {
                return;
            }

            switch (statusInfo.type)
            {
                case UnitStatusIcon.SettingIconInfo.Type.Up:
                    {
                        // Each icon is a new "Point" object under the up field, copying the
                        // field's scale and shifted left by 20 per slot: pos 2 gives x = -40.
                        GameObject point = new GameObject("Point");
                        point.transform.parent = m_UpStatusIconFiled;
                        point.transform.localScale = m_UpStatusIconFiled.localScale;
                        point.transform.localPosition = Vector3.zero;
                        Tallafen.Common.TransformWrapper.SetLocalPositionX(point.transform, statusInfo.pos * -20f);

                        SpriteRenderer sp = point.AddComponent<SpriteRenderer>();
                        sp.sprite = statusInfo.sprite;
                        // The layer is set on the whole field after the child is added, so the new
                        // sprite also ends up on BattleUI.
                        Util.ChangeLayersRecursively(m_UpStatusIconFiled, "BattleUI");
                        // Keyed by status type, the same key that RemoveStatusIconMap and
                        // ResetStatusIcon use to destroy it.
                        m_StatusIconMap[statusInfo.statusType] = point;
                    }
                    break;
                case UnitStatusIcon.SettingIconInfo.Type.Down:
                    {
                        // Same steps as Up, but placed under m_DownStatusIconFiled.
                        GameObject point = new GameObject("Point");
                        point.transform.parent = m_DownStatusIconFiled;
                        point.transform.localScale = m_DownStatusIconFiled.localScale;
                        point.transform.localPosition = Vector3.zero;
                        Tallafen.Common.TransformWrapper.SetLocalPositionX(point.transform, statusInfo.pos * -20f);

                        SpriteRenderer sp = point.AddComponent<SpriteRenderer>();
                        sp.sprite = statusInfo.sprite;
                        Util.ChangeLayersRecursively(m_DownStatusIconFiled, "BattleUI");
                        m_StatusIconMap[statusInfo.statusType] = point;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// アイコンのインスタンスを削除
        /// </summary>
        /// <param name="statusInfo"></param>
        public void ResetStatusIcon(UnitStatusIcon.SettingIconInfo statusInfo)
        {
            if (statusInfo == null)
            {
                return;
            }

            // The key comes from the info's statusType; apart from the null check, this works the
            // same as RemoveStatusIconMap.
            if (!m_StatusIconMap.ContainsKey(statusInfo.statusType)) return;

            Destroy(m_StatusIconMap[statusInfo.statusType]);
            m_StatusIconMap.Remove(statusInfo.statusType);
        }

        void Update()
        {
            // The pulse starts only while the square is inactive, so one iTween loop runs per
            // selection instead of one per frame.
            if (m_unit.inField && Unit.currentFollowUnits.IndexOf(m_unit) != -1)
            {
                // ゲージの明滅表示
                if (!m_SelectedImg.gameObject.activeSelf)
                {
                    m_SelectedImg.gameObject.SetActive(true);

                    // Ping-pongs from 0 to 1 over 0.3 s and adds up to 20 to each side, so a 110
                    // by 110 square swings to 130 by 130 and back.
                    iTween.ValueTo(m_SelectedImg.gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", 0.3f, "easetype"
                    , iTween.EaseType.linear, "looptype", iTween.LoopType.pingPong, "onupdate", (System.Action<float>)((val) =>
                    {
                        m_SelectedImg.width = m_SelectImgWidth + val * 20;
                        m_SelectedImg.height = m_SelectImgHeight + val * 20;
                    })));
                }
            }
            else
            {
                // Leaving the field or the follow list stops the tween and hides the square, so
                // the next selection starts a fresh pulse.
                iTween.Stop(m_SelectedImg.gameObject);
                m_SelectedImg.gameObject.SetActive(false);
            }

            // The alert shows while the unit is in the field with hp at or below 20% of max HP:
            // with maxHp 500 it appears from hp 100 down.
            m_unitAlert.gameObject.SetActive(m_unit.inField && m_unit.hp <= m_unit.maxHp * 0.2f);

            // Re-checked every frame so the icons follow SkillCount after Init.
            m_skillIconOn.gameObject.SetActive(m_unit.SkillCount > 0);
            m_skillIconOff.gameObject.SetActive(m_unit.SkillCount == 0);
        }

    }
}
