/*
 * Builds and lays out the footer's character thumbnails in three frames: units in the field, units
 * out of the field with HP left, and units out of the field at zero HP. Init creates one thumb per
 * unit that has no base unit and no relation units, and the combine methods swap a thumb between a
 * unit and its base unit. Each of these ends in UpdateCharaThumbList, which re-parents and
 * positions the thumbs, sizes and places the frames, and sizes the slide frame's collider. The
 * slide content width and isPop are shared with PopSlideWaku. When the first frame plus the slide
 * content is wider than the footer, PopSlideWaku moves the slide frame left by the overflow and
 * animates a rotating arrow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Tallafen.Battle
{
    /// <summary>
    /// フッター内に生成するキャラ画像一覧
    /// </summary>
    public class CharaThumbList : MonoBehaviour
    {
        private const float NextThumbWakuStartX = 0f;

        private const float NextThumbWakuLeftMargin = -0f;

        /// <summary>
        /// Gap placed before the zero-HP frame. It is also counted in listWidth, and in the slide
        /// content width when both side frames show.
        /// </summary>
        private const float RidatsuThumbWakuLeftMargin = 4f;

        /// <summary>
        /// Extra width added to the slide content whenever either side frame is shown.
        /// </summary>
        private const float SlideThumbWakuMargin = 80f;

        private const float SlideThumbWakuDefaultX = 267f;

        /// <summary>
        /// Upper bound on viewWidth, so wide screens still lay out within 852 units.
        /// </summary>
        private const float FotterWidthMax = 852.0f;

        #region 公開パラメータ

        /// <summary>
        /// キャラチップのPrefab
        /// </summary>
        [SerializeField]
        CharaThumb m_prefabCharaThumb;

        [SerializeField]
        exSpriteBorder m_ShutsugekiWaku;

        [SerializeField]
        exSpriteBorder m_HikaeWaku;

        [SerializeField]
        exSpriteBorder m_RidatsuWaku;

        [SerializeField]
        exSpriteBorder m_SlideWaku;

        [SerializeField]
        BoxCollider m_SlideWakuCollider;

        [SerializeField]
        GameObject m_SlideArrow;

        [SerializeField]
        Transform leftArrow;

        [SerializeField]
        Transform rightArrow;

        #endregion

        /// <summary>
        /// True while the slide frame is shifted left by the overflow. Only PopSlideWaku(false)
        /// toggles it, and every relayout reads it.
        /// </summary>
        private bool isPop = false;

        /// <summary>
        /// キャラチップ
        /// </summary>
        private List<CharaThumb> m_charaThumbs = new List<CharaThumb>();
        private float m_charaThumbDefaultX;
        private bool isFirstSet = true;

        /// <summary>
        /// Slide content width computed by UpdateCharaThumbList and tested against the footer in
        /// PopSlideWaku. When neither side frame is shown it keeps its previous value.
        /// </summary>
        private float m_SlideThumbWakuWidth;

        private float listLeft;

        /// <summary>
        /// 初期化
        /// </summary>

        public void Init(List<Unit> units)
        {
            // リストをクリア
            foreach (var charaThumb in m_charaThumbs) Destroy(charaThumb.gameObject);
            // Destroy removes the objects only at the end of the frame, so the list is emptied
            // here to keep the layout below from touching the old thumbs.
            m_charaThumbs.Clear();

            // キャラチップ生成

            foreach (Unit unit in
                units
                .Where(u => u.baseUnit == null) // BaseがNullなら自身がベース
                .Where(u => u.relationUnits == null || u.relationUnits.Count() == 0) // 味方が誰ともくっついてない
                ) CreateCharaThumb(unit);

            // Layout must run before the width below, because listWidth reads the frame states and
            // widths set here. For example, frames totalling 500 on an 852 footer give listWidth
            // 516 and a default X of (516 - 852) / 2 = -168.
            UpdateCharaThumbList();

            // チップ横幅
            m_charaThumbDefaultX = (listWidth - viewWidth) / 2f;

            //矢印表示処理
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(false);
        }

        public void UpdateCharaThumbState(bool on)
        {
        }
        /// <summary>
        /// コンバインキャラサムネイルを更新
        /// </summary>
        public void UpdateCombinedCharaThumb(Unit unit)
        {
            // Matching thumbs are removed after the loop, because removing from m_charaThumbs
            // while the Where query enumerates it would throw.
            var removeList = new List<CharaThumb>();

            // Replaces the base unit's thumb with one for the combined unit. A thumb is added even
            // when none matches.
            foreach (CharaThumb charaThumb in m_charaThumbs.Where(c => c.unit == unit.baseUnit))
            {
                Destroy(charaThumb.gameObject);
                removeList.Add(charaThumb);
            }

            foreach (CharaThumb charaThumb in removeList) m_charaThumbs.Remove(charaThumb);

            CreateCharaThumb(unit);

            UpdateCharaThumbList();
        }

        /// <summary>
        /// コンテニュー後にアビリティを更新
        /// </summary>
        public void ChangeAtContinue()
        {
            foreach (CharaThumb charaThumb in m_charaThumbs)
            {
                charaThumb.ChangeAtContinue();
            }
        }

        /// <summary>
        /// コンバインを解除した際にサムネイルを初期化
        /// </summary>
        public void ResetCombineCharaThumb(Unit unit)
        {
            // This is the reverse of UpdateCombinedCharaThumb: the combined unit's thumb is
            // dropped and one for its base unit takes its place.
            var removeList = new List<CharaThumb>();

            foreach (CharaThumb charaThumb in m_charaThumbs.Where(c => c.unit == unit))
            {
                Destroy(charaThumb.gameObject);
                removeList.Add(charaThumb);
            }

            foreach (CharaThumb charaThumb in removeList) m_charaThumbs.Remove(charaThumb);

            // A null baseUnit would throw when CreateCharaThumb sets the back-reference.
            CreateCharaThumb(unit.baseUnit);

            UpdateCharaThumbList();
        }

        /// <summary>
        /// キャラクターチップを生成
        /// </summary>
        private void CreateCharaThumb(Unit unit)
        {
            /// キャラクターチップ生成
            var instance = (CharaThumb)Instantiate(m_prefabCharaThumb);

            // Parented under the list first; UpdateCharaThumbList then moves it into one of the
            // three frames.
            instance.transform.parent = this.transform;

            instance.Init(unit);
            // Back-reference from the unit to its thumb. A later thumb for the same unit
            // overwrites it.
            unit.CharaThumb = instance;

            m_charaThumbs.Add(instance);
        }

        /// <summary>
        /// キャラクター一覧のレイアウト更新
        /// </summary>
        public void UpdateCharaThumbList()
        {
            // The groups are: in field; out of field with HP above zero; out of field with HP
            // exactly zero. Each is ordered by startNum. The queries are lazy, so they run again
            // on each Count, First and foreach below.
            var threadSList = m_charaThumbs.Where(c => c.unit.inField).OrderBy(c => c.unit.startNum);
            var lightList = m_charaThumbs.Where(c => !c.unit.inField).Where(c => c.unit.hp > 0).OrderBy(c => c.unit.startNum);
            var shadowList = m_charaThumbs.Where(c => !c.unit.inField).Where(c => c.unit.hp == 0).OrderBy(c => c.unit.startNum);

            int num = 0;
            if (threadSList.Count() > 0)
            {
                m_ShutsugekiWaku.gameObject.SetActive(true);

                foreach (CharaThumb thumb in threadSList)
                {
                    thumb.transform.parent = m_ShutsugekiWaku.transform;
                    thumb.SetImageWidth();
                    // Center of the num-th thumb, passed as the first coordinate. With imageWidth
                    // 60 and margin 8, num 0 gives 8 + 30 = 38 and num 1 gives 60 + 16 + 30 = 106.
                    float height = thumb.imageWidth * num + margin * (num + 1) + thumb.imageWidth / 2f;
                    Tallafen.Common.TransformWrapper.SetLocalPosition(thumb.transform, height, 0, -1);
                    num++;
                }
                // The width is taken from the first thumb's width. Two 60-wide thumbs give 120 + 8
                // * 3 = 144.
                m_ShutsugekiWaku.width = threadSList.First().imageWidth * num + margin * (num + 1);
            }
            else
            {
                // A hidden frame's width is zeroed so that SlideWakuDefault and PopSlideWaku
                // measure nothing for it.
                m_ShutsugekiWaku.width = 0f;
                m_ShutsugekiWaku.gameObject.SetActive(false);
            }
            num = 0;
            if (lightList.Count() > 0)
            {
                m_HikaeWaku.gameObject.SetActive(true);

                foreach (CharaThumb thumb in lightList)
                {
                    thumb.transform.parent = m_HikaeWaku.transform;
                    thumb.SetImageWidth();
                    // Side frames space thumbs by half the margin, so 60-wide thumbs sit at 34 and
                    // 98.
                    float height = thumb.imageWidth * num + margin / 2f * (num + 1) + thumb.imageWidth / 2f;
                    Tallafen.Common.TransformWrapper.SetLocalPosition(thumb.transform, height, -14, -1);
                    num++;
                }
                // The width uses margin / 1.5 per gap, slightly more than the spacing. Two 60-wide
                // thumbs give 120 + 16 = 136.
                m_HikaeWaku.width = lightList.First().imageWidth * num + margin / 1.5f * (num + 1);
            }
            else
            {
                m_HikaeWaku.width = 0f;
                m_HikaeWaku.gameObject.SetActive(false);
            }
            num = 0;
            if (shadowList.Count() > 0)
            {
                m_RidatsuWaku.gameObject.SetActive(true);

                foreach (CharaThumb thumb in shadowList)
                {
                    thumb.transform.parent = m_RidatsuWaku.transform;
                    thumb.SetImageWidth();
                    // Same spacing and width rule as the frame for units with HP left.
                    float height = thumb.imageWidth * num + margin / 2f * (num + 1) + thumb.imageWidth / 2f;
                    Tallafen.Common.TransformWrapper.SetLocalPosition(thumb.transform, height, -14, -1);
                    num++;
                }
                m_RidatsuWaku.width = shadowList.First().imageWidth * num + margin / 1.5f * (num + 1);
            }
            else
            {
                m_RidatsuWaku.width = 0f;
                m_RidatsuWaku.gameObject.SetActive(false);
            }

            // 表示位置ズラす
            Tallafen.Common.TransformWrapper.SetLocalPositionX(m_ShutsugekiWaku.transform, viewWidth / 2 * -1 + margin);
            // SlideWakuDefault reads the first frame's position and width, so it must come after
            // both are set. With an 852 footer the frame sits at -418, and a width of 144 puts the
            // slide frame at -418 + 144 + 70 = -204.
            Tallafen.Common.TransformWrapper.SetLocalPositionX(m_SlideWaku.transform, SlideWakuDefault);

            float offsetWidth = 0f;
            // offsetWidth sums the side frames' widths. The 4-unit gap only shifts the second
            // frame here and is added to the total further down.
            if (m_HikaeWaku.gameObject.activeSelf)
            {
                Tallafen.Common.TransformWrapper.SetLocalPositionX(m_HikaeWaku.transform, offsetWidth);
                offsetWidth += m_HikaeWaku.width;
            }
            if (m_RidatsuWaku.gameObject.activeSelf)
            {
                Tallafen.Common.TransformWrapper.SetLocalPositionX(m_RidatsuWaku.transform, offsetWidth + RidatsuThumbWakuLeftMargin);
                offsetWidth += m_RidatsuWaku.width;
            }

            m_SlideWaku.width = viewWidth * 1.5f;
            if (m_RidatsuWaku.gameObject.activeSelf || m_HikaeWaku.gameObject.activeSelf)
            {
                // Content width is the side frames plus 80, plus 4 more when both show, e.g. 136 +
                // 136 + 80 + 4 = 356.
                offsetWidth += SlideThumbWakuMargin;
                if (m_RidatsuWaku.gameObject.activeSelf && m_HikaeWaku.gameObject.activeSelf)
                {
                    offsetWidth += RidatsuThumbWakuLeftMargin;
                }
                m_SlideThumbWakuWidth = offsetWidth;
                m_SlideWakuCollider.enabled = true;
                // The x center simplifies to width - 60 and the size to twice the width, so 356
                // gives center 296 and size 712.
                m_SlideWakuCollider.center = new Vector3((m_SlideThumbWakuWidth* 0.75f - m_SlideThumbWakuWidth / 4f) * 2f - 60f, m_SlideWakuCollider.center.y, m_SlideWakuCollider.center.z);
                m_SlideWakuCollider.size = new Vector3(m_SlideThumbWakuWidth * 2, m_SlideWakuCollider.size.y, m_SlideWakuCollider.size.z);
            }
            else
            {
                // With no side frames shown, the collider is disabled and the slide area takes no
                // hits.
                m_SlideWakuCollider.enabled = false;
            }

            // Re-applies the shifted position without animation if the slide frame was popped.
            PopSlideWaku(true);
          }

        /// <summary>
        /// キャラクターチップ間隔
        /// </summary>
        public float margin
        {
            get { return 8.0f; }
        }

        /// <summary>
        /// 画面左位置を取得
        /// </summary>
        public float left
        {
            get
            {
                var cam = Singleton<BattleCameraUI>.I.camera;
                // left is minus the orthographic half-height times the aspect ratio. Size 320 on
                // 1136x640 gives r ≈ 0.563 and left ≈ -568.
                var r = (float)cam.pixelHeight / (float)cam.pixelWidth;

                return -cam.orthographicSize / r;
            }
        }

        /// <summary>
        /// フッター横幅
        /// </summary>
        public float viewWidth
        {
            // Full view width, capped at FotterWidthMax, so the 1136 from the example above
            // becomes 852.
            get { return left * -2f > FotterWidthMax ? FotterWidthMax : left * -2f; }
        }

        /// <summary>
        /// キャラ一覧横幅を取得
        /// </summary>
        public float listWidth
        {
            get
            {
                // Sum of the shown frames, plus the 4-unit gap when the zero-HP frame shows, plus
                // one margin on each side.
                return 
                    (m_ShutsugekiWaku.gameObject.activeSelf ? m_ShutsugekiWaku.width : 0f) +
                    (m_HikaeWaku.gameObject.activeSelf ? m_HikaeWaku.width : 0f) +
                    (m_RidatsuWaku.gameObject.activeSelf ? m_RidatsuWaku.width + RidatsuThumbWakuLeftMargin : 0f) +
                    margin * 2;
            }
        }

        public float SlideWakuDefault
        {
            // 70 units right of the first frame's right edge.
            get { return m_ShutsugekiWaku.transform.localPosition.x + m_ShutsugekiWaku.width + 70f; }
        }

        #region フォットに入るかスライドする みたいな処理
        public void PopSlideWaku(bool isUpdate = true)
        {
            // Acts only when the first frame, a 10-unit gap and the slide content overflow the
            // footer. For example, 500 + 10 + 400 against 852 overflows by 58, so the popped
            // position is SlideWakuDefault - 58.
            if (m_ShutsugekiWaku.width + 10f + m_SlideThumbWakuWidth > viewWidth)
            {
                // With isUpdate true, an already popped frame is only kept at the shifted position
                // after relayout. With false, the frame toggles between the two positions with
                // animation.
                if (isUpdate)
                {
                    if (isPop)
                    {
                        Tallafen.Common.TransformWrapper.SetLocalPositionX(m_SlideWaku.transform, SlideWakuDefault - (m_ShutsugekiWaku.width + 10f + m_SlideThumbWakuWidth - viewWidth));
                    }
                }
                else
                {
                    // Running tweens are stopped so a quick second toggle starts from the current
                    // position instead of stacking.
                    iTween.Stop(m_SlideWaku.gameObject);
                    iTween.Stop(m_SlideArrow);
                    //SE
                    App.PlaySound( "BATTLE_FOOTER_SUB_SELECT", 1);
                    float toNumX;
                    float toNumVal;
                    // Opening targets the shifted position and turns the arrow from 0 to -180.
                    // Closing returns to SlideWakuDefault and turns it from -180 to -360.
                    if (!isPop)
                    {
                        toNumX = SlideWakuDefault - (m_ShutsugekiWaku.width + 10f + m_SlideThumbWakuWidth - viewWidth);
                        toNumVal = 0f;
                    }
                    else
                    {
                        toNumX = SlideWakuDefault;
                        toNumVal = -180f;
                    }

                    // Flipped before the tweens start, so isPop already holds the target state
                    // while they run.
                    isPop = !isPop;

                    ITweenMoveTo(toNumX);
                    ITweenValueTo(toNumVal, toNumVal - 180f);
                }
            }
        }


        private void ITweenMoveTo(float x)
        {
            var args = new Hashtable();
            args.Add("x", x);
            // Moves the local x over 0.5 s.
            args.Add("time", 0.5f);
            args.Add("islocal", true);
            args.Add("oncomplete", new Action(() =>
            {
            }));

            iTween.MoveTo(m_SlideWaku.gameObject, args);
        }

        private void ITweenValueTo(float start, float end)
        {
            var args = new Hashtable();
            args.Add("from", start);
            args.Add("to", end);
            args.Add("time", 0.5f);
            // easeInOutBack overshoots at both ends, so the arrow swings slightly past its target
            // before settling.
            args.Add("easetype", "easeInOutBack");
            args.Add("onupdate", new Action<float>((float val) =>
            {
                
                // Only the z angle is driven by the tweened value.
                m_SlideArrow.transform.rotation = Quaternion.Euler(
                    m_SlideArrow.transform.rotation.x, m_SlideArrow.transform.rotation.y, val);
                
            }));
            args.Add("oncomplete", new Action(() =>
            {
            }));

            iTween.ValueTo(m_SlideArrow, args);
        }
        #endregion
    }
}
