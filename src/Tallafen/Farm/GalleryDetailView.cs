/*
 * Detail popup for one golem from the user golem JSON, paged by swipes or arrow buttons. Init must
 * run first: it caches the child widgets, registers as a slide receiver with the UiController
 * (OnDestroy removes it), and ends hidden. Every paging path checks m_IsEnableSwipe. Swipe clears
 * the flag, slides the card out, loads the next or previous record through SetData, and slides the
 * new card in; only the slide-in completion sets the flag again. Every tween runs on this
 * GameObject, so the iTween.Stop calls cancel whatever animation is in flight. Paging treats golem
 * ids as 1 to the record count and wraps around.
 */
using System;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
    public class GalleryDetailView : MonoBehaviour, ISlideEventReceiver
    {
        private GalleryView      m_GalleryView;
        private exSpriteBorder    m_Frame;
        private GolemTag         m_Tag;
        private GolemRarity      m_Rarity;
        private GolemParam       m_HarvestCount;
        private GolemDesc        m_Desc;
        private GolemImg         m_GolemImg;
        private GameObject       m_RightArrow;
        private GameObject       m_LeftArrow;

        /// <summary>
        /// Local position captured in Init. Show tweens between this and 50 units lower and
        /// subtracts it again, so the frame's local position ends at zero.
        /// </summary>
        private Vector3          m_Origin;
        /// <summary>
        /// Gate for all paging input. It is false during every animation and true only after Show's
        /// or SlideInAnim's tween has completed.
        /// </summary>
        private bool             m_IsEnableSwipe;
        /// <summary>
        /// Id of the golem on screen; next and previous are computed from it.
        /// </summary>
        private int              m_GolemId;

        /// <summary>
        /// OnMove resets the timer to SWIPE_CHECK_INTERVAL. When Update has counted it down,
        /// m_MoveX is cleared, so drag distance builds up only while moves keep arriving less than
        /// 0.2 s apart.
        /// </summary>
        private float            m_Timer = 0.0f;
        private float            m_MoveX = 0.0f;
        
        /// <summary>
        /// One move past 30 units, or a built-up drag past 150, triggers a page. The card slides 50
        /// units out in 0.1 s.
        /// </summary>
        private readonly float   SWIPE_BOUNDARY        = 30f;
        private readonly float   SWIPE_TOLAL_BOUNDARY  = 150f;
        private readonly float   SWIPE_SLIDE_LENGTH    = 50f;
        private readonly float   SWIPE_CHECK_INTERVAL  = 0.2f;

        public void Init(GalleryView view)
        {
            this.m_GalleryView = view;

            //ポップアップ開閉移動量用
            m_Origin = transform.localPosition;

            // Registration is undone in OnDestroy. Without that, the UiController would keep
            // calling a destroyed receiver.
            m_GalleryView.FarmController.UiController.AddSlideEventReceiver(this);

            // Each FindChild path must exist; a missing child makes the following GetComponent
            // call throw.
            m_Frame = this.transform.FindChild("Frame").GetComponent<exSpriteBorder>();
            m_Frame.renderCamera = m_GalleryView.Camera;

            //表示オブジェクト
            m_Tag = m_Frame.transform.FindChild("Tag").GetComponent<GolemTag>();
            m_Tag.Init(m_GalleryView.Camera);

            m_Rarity = m_Frame.transform.FindChild("Rarity").GetComponent<GolemRarity>();
            m_Rarity.Init(m_GalleryView.Camera);

            m_HarvestCount = m_Frame.transform.FindChild("HarvestCount").GetComponent<GolemParam>();
            m_HarvestCount.Init();

            m_Desc = m_Frame.transform.FindChild("Desc").GetComponent<GolemDesc>();
            // 400 passes through GolemDesc as the width argument of the description text.
            m_Desc.Init(400, m_GalleryView.Camera);

            m_GolemImg = m_Frame.transform.FindChild("Image").GetComponent<GolemImg>();
            m_GolemImg.Init(m_GalleryView);

            //矢印
            m_RightArrow = this.transform.FindChild("Arrow/Right/Icon").gameObject;
            m_LeftArrow  = this.transform.FindChild("Arrow/Left/Icon").gameObject;

            m_IsEnableSwipe = false;

            // Init ends with the arrows off, paging disabled and every widget at alpha 0.
            Hide();
        }

        private void OnDestroy()
        {
            // Each link is checked because Unity's == null is also true for objects already
            // destroyed during teardown.
            if (m_GalleryView != null && m_GalleryView.FarmController != null && m_GalleryView.FarmController.UiController != null)
            {
                m_GalleryView.FarmController.UiController.RemoveSlideEventReceiver(this);
            }
        }

        private void Update()
        {
            // While paging is off, the timer and drag total are left untouched.
            if (!m_IsEnableSwipe) return;

            if (m_Timer > 0)
            {
                m_Timer -= Time.deltaTime;
            }
            else
            {
                m_MoveX = 0;
            }
        }

        public void Show()
        {
            // Paging stays off until the slide-in completes. Stop drops any earlier tween so that
            // its callbacks cannot overwrite the new animation.
            m_IsEnableSwipe = false;
            iTween.Stop(this.gameObject);

            SetAlphaColor(0);

            // Because onupdate subtracts m_Origin, the frame moves from local (0,-50,0) up to
            // (0,0,0) over 0.3 s.
            Vector3 displayStart = m_Origin-(new Vector3(0,50,0));

            App.PlaySound("PAGE", 1f, false);
            //ポップアップアニメーション
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", displayStart,
                "to", m_Origin,
                "time", 0.3f,
                "easetype", iTween.EaseType.easeOutQuad,
                "onupdate", (Action<Vector3>)((nowPos) =>
                {
                    m_Frame.transform.localPosition = nowPos - m_Origin;
                }),
                "oncomplete", (Action)(() =>
                {
                    // The arrows are only turned back on here, after Hide turned them off. Page
                    // changes do not toggle them.
                    m_IsEnableSwipe = true;

                    m_RightArrow.SetActive(true);
                    m_LeftArrow.SetActive(true);
                })
                ));

            //ポップアップアニメーション
            iTween.ValueTo(gameObject , iTween.Hash(
                "from", 0.0f,
                "to", 1.0f,
                "time", 0.3f,
                "easetype", iTween.EaseType.easeOutQuad,
                "onupdate", (Action<float>)((nowValue) =>
                {
                    // The fade from 0 to 1 runs alongside the position tween, with the same 0.3 s
                    // duration and easing.
                    SetAlphaColor(nowValue);
                })
                ));
        }

        public void Hide()
        {
            // Stop first, so a pending completion callback cannot re-enable paging or the arrows
            // after hiding.
            iTween.Stop(this.gameObject);
            m_RightArrow.SetActive(false);
            m_LeftArrow.SetActive(false);

            m_IsEnableSwipe = false;

            SetAlphaColor(0);
        }

        /// <summary>
        /// Linear search by "id". When no record matches, nothing changes and the previous golem
        /// stays displayed.
        /// </summary>
        public void SetGolemId(int golemId)
        {
            JSONObject userGolemJson = ModelManager<UserGolemModelManager, UserGolemModel>.I.Json;
            foreach (JSONObject golemData in userGolemJson.list)
            {
                int id = (int)golemData.GetField("id").n;
                if (id == golemId)
                {
                    SetData(golemData);
                    return;
                }
            }
        }

        private void SetData(JSONObject data)
        {
            m_GolemId = (int)data.GetField("id").n;
            int atlanId = (int)data.GetField("atlas").n;
            int count   = (int)data.GetField("count").n;

                        
            m_Tag.SetId(m_GolemId);
            m_Rarity.SetRarity((int)data.GetField("r").n);
            m_HarvestCount.SetParam(count.ToString());
            // Sprite name is "GOLEM_", the id padded to three digits, then "_05"; for example, id
            // 7 gives "GOLEM_007_05". The image is loaded even for unobtained golems;
            // SetVisible(false) then turns it into a silhouette.
            m_GolemImg.SetImage(atlanId, "GOLEM_" + m_GolemId.ToString("000") + "_05");

            // A count of 0 means the golem was never obtained, so the translated unknown text
            // replaces both the name and the description.
            if (count == 0)
            {
                m_GolemImg.SetVisible(false);
                m_Tag.SetName(Util.Translate("FARM_GALLERY_UNKNOWN"));
                m_Desc.SetText(Util.Translate("FARM_GALLERY_UNKNOWN"));
            }
            else
            {
                m_GolemImg.SetVisible(true);
                m_Tag.SetName(data.GetField("nm").str);
                m_Desc.SetText(data.GetField("desc1").str);
            }
        }

        private void SetNextData()
        {
            JSONObject userGolemJson = ModelManager<UserGolemModelManager, UserGolemModel>.I.Json;

            int totalGolemCount = userGolemJson.list.Count;

            // Wraps from the last id to 1. With 20 records, stepping from 20 gives 1. When no
            // record carries the computed id, m_GolemId and the display stay as they were.
            int nextGolemId = m_GolemId;
            nextGolemId++;
            if (nextGolemId > totalGolemCount)
            {
                nextGolemId = 1;
            }

            foreach (JSONObject golemData in userGolemJson.list)
            {
                int id = (int)golemData.GetField("id").n;
                if (id == nextGolemId)
                {
                    SetData(golemData);
                    return;
                }
            }
        }

        private void SetPreviousData()
        {
            JSONObject userGolemJson = ModelManager<UserGolemModelManager, UserGolemModel>.I.Json;
            int totalGolemCount = userGolemJson.list.Count;

            int previousGolemId = m_GolemId;
            previousGolemId--;
            // Wraps from 1 to the record count. With 20 records, stepping back from 1 gives 20.
            if (previousGolemId <= 0)
            {
                previousGolemId = totalGolemCount;
            }

            foreach (JSONObject golemData in userGolemJson.list)
            {
                int id = (int)golemData.GetField("id").n;
                if (id == previousGolemId)
                {
                    SetData(golemData);
                    return;
                }
            }
        }

        #region ISlideEventReceiver implimentation
        /// <summary>
        /// Two triggers act on the x axis: a single move past 30 units, or a built-up total past
        /// 150. A leftward drag (negative x) pages to the next golem, a rightward drag to the
        /// previous one. For example, eight moves of -20 within 0.2 s of each other reach -160 and
        /// page forward, although no single move passed 30.
        /// </summary>
        public void OnMove(Vector2 move)
        {
            if (!m_IsEnableSwipe) return;

            // Each move restarts the countdown that Update uses to discard a stale drag total.
            m_Timer = SWIPE_CHECK_INTERVAL;

            if (move.x < -SWIPE_BOUNDARY)
            {
                Swipe(SWIPE_SLIDE_LENGTH);
            }
            else if (move.x > SWIPE_BOUNDARY)
            {
                Swipe(-SWIPE_SLIDE_LENGTH);
            }

            // Swipe resets m_MoveX to 0, so a move that already triggered a page starts a fresh
            // total here.
            m_MoveX += move.x;
            if (m_MoveX < -SWIPE_TOLAL_BOUNDARY)
            {
                Swipe(SWIPE_SLIDE_LENGTH);
            }
            else if (m_MoveX > SWIPE_TOLAL_BOUNDARY)
            {
                Swipe(-SWIPE_SLIDE_LENGTH);
            }
        }

        public UnityEngine.Object GetObject()
        {
            // Returns this component as the object the slide-event interface hands back.
            return this;
        }
        #endregion

        public void OnTouchNextButton()
        {
            // Button presses follow the same gate as swipes, so a tap during an animation is
            // ignored.
            if (!m_IsEnableSwipe) return;

            m_RightArrow.animation.Play("TouchArrow");
            // A positive length means next, matching a leftward swipe.
            Swipe(SWIPE_SLIDE_LENGTH);
        }

        public void OnTouchPreviousButton()
        {
            if (!m_IsEnableSwipe) return;

            m_LeftArrow.animation.Play("TouchArrow_F");
            Swipe(-SWIPE_SLIDE_LENGTH);
        }

        /// <summary>
        /// The sign of `to` selects the direction. A positive value slides the card to +50 x and
        /// then loads the next golem; a negative value loads the previous one. The new card then
        /// slides in from -to, which is the opposite side. Paging is disabled first and the drag
        /// total cleared, so further input is ignored until SlideInAnim completes.
        /// </summary>
        private void Swipe(float to)
        {
            m_IsEnableSwipe = false;
            m_MoveX = 0;

            iTween.Stop(this.gameObject);
            iTween.ValueTo(gameObject , iTween.Hash(
                "from", 0.0f,
                "to", to,
                "time", 0.1f,
                "easetype", iTween.EaseType.easeOutQuad,
                "onupdate", (Action<float>)((nowValue) =>
                {
                    // Only x is animated; y and z keep their current values.
                    m_Frame.transform.localPosition = new Vector3(nowValue , m_Frame.transform.localPosition.y , m_Frame.transform.localPosition.z);
                }),
                "oncomplete", (Action)(() =>
                {
                    if (to > 0)
                    {
                        SetNextData();
                    }
                    else
                    {
                        SetPreviousData();
                    }

                    // The data has already changed at this point, so the incoming card shows the
                    // new golem.
                    SlideInAnim(-to);
                })
                ));

            // The fade to alpha 0 runs in parallel with the slide out, and both take 0.1 s.
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", 1.0f,
                "to", 0.0f,
                "time", 0.1f,
                "easetype", iTween.EaseType.easeOutQuad,
                "onupdate", (Action<float>)((nowValue) =>
                {
                    SetAlphaColor(nowValue);
                })
                ));

        }

        private void SlideInAnim(float from)
        {
            // Alpha is forced to 0 before the tween, so the newly loaded data does not appear at
            // full opacity for a frame.
            SetAlphaColor(0);

            // Stop clears any tween still attached to this object before the slide-in starts.
            iTween.Stop(this.gameObject);
            iTween.ValueTo(gameObject , iTween.Hash(
                "from", from,
                "to", 0.0f,
                "time", 0.2f,
                "easetype", iTween.EaseType.easeInQuad,
                "onupdate", (Action<float>)((nowValue) =>
                {
                    m_Frame.transform.localPosition = new Vector3(nowValue , m_Frame.transform.localPosition.y , m_Frame.transform.localPosition.z);
                }),
                "oncomplete", (Action)(() =>
                {
                    // Paging is re-enabled and the page sound played only once the new card is
                    // fully in place.
                    m_IsEnableSwipe = true;
                    App.PlaySound("PAGE", 1f, false);
                })
                ));

            iTween.ValueTo(gameObject, iTween.Hash(
                "from", 0.0f,
                "to", 1.0f,
                "time", 0.2f,
                "easetype", iTween.EaseType.easeInQuad,
                "onupdate", (Action<float>)((nowValue) =>
                {
                    SetAlphaColor(nowValue);
                })
                ));
        }

        /// <summary>
        /// Sets only the alpha on the frame and on every child widget, keeping each one's RGB. This
        /// keeps GolemImg's black silhouette tint through fades.
        /// </summary>
        private void SetAlphaColor(float alpha)
        {
            m_Frame.color = new Color(m_Frame.color.r , m_Frame.color.g , m_Frame.color.b , alpha);
            m_Tag.SetAlphaColor(alpha);
            m_Rarity.SetAlphaColor(alpha);
            m_HarvestCount.SetAlphaColor(alpha);
            m_Desc.SetAlphaColor(alpha);
            m_GolemImg.SetAlphaColor(alpha);
        }

    }
}
