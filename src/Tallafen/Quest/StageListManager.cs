using UnityEngine;
using System;
using System.Collections.Generic;

namespace Tallafen.Quest
{
    /// <summary>
    /// The stage map of one story: the map sprite of the story with a point (StageSelectButton) per
    /// stage of the selected level at the stage's position. A point opens the helper-player popup,
    /// and the helper chosen there leads to the party.
    /// </summary>
    public class StageListManager : MonoBehaviour
    {
        private const float POINT_APPEAR_INTERVAL = 0.15f;
        private const float BANNER_TARGET_Y = 120.0f;
        private const float BANNER_HEIGHT = 110.0f;

        [SerializeField] private SpriteRenderer m_Map;
        [SerializeField] private Transform m_PointField;
        [SerializeField] private Transform m_BannerField;
        [SerializeField] Prefabs prefabs;

        private ViewBase<QuestController> m_View;
        private List<StageSelectButton> m_Points = new List<StageSelectButton>();
        private List<StageBanner> m_Banners = new List<StageBanner>();

        /// <summary>
        /// Non-null only while the helper popup is open.
        /// </summary>
        private HelpUserListPopup m_HelpUserListPopup;

        // マップ画像
        public Sprite SelectedMap { get; set; }
        // ストーリータイトル（ヘッダに出す）
        public string TitleName { get; set; }
        // ストーリークリア時、最後のステージまでスクロールする
        public bool ForceScrollMove { get; set; }
        // ストーリークリア演出の後に開かれた
        public bool StoryClearInit { get; set; }

        /// <summary>
        /// Lays out the stages' points on the map. isAnim makes the points appear one after
        /// another; isPointAnim plays the clear and unlock effects of the points that carry them.
        /// When the quest list waits on the list (its CallBack), it is called once the points are
        /// laid out.
        /// </summary>
        public void Init(List<QuestController.StageInfo> stages, ViewBase<QuestController> view, bool isAnim, bool isPointAnim)
        {
            m_View = view;
            m_Map.sprite = SelectedMap;
            m_View.Controller.UiController.SetTitle(TitleName);

            CreatePoints(stages, isAnim, isPointAnim);

            var questListView = m_View as QuestListView;
            if (questListView != null && questListView.CallBack != null)
            {
                Action callback = questListView.CallBack;
                questListView.CallBack = null;
                callback();
            }
        }

        /// <summary>
        /// 難易度変更: the points are rebuilt for the stages of the new level.
        /// </summary>
        public void ChangeLevel(List<QuestController.StageInfo> stages, bool isAnim, bool isPointAnim)
        {
            m_Map.sprite = SelectedMap;
            CreatePoints(stages, isAnim, isPointAnim);
        }

        private void CreatePoints(List<QuestController.StageInfo> stages, bool isAnim, bool isPointAnim)
        {
            DestroyQuestList();

            // NORMAL stages are numbered in map order, STORY stages are not.
            int stageNumber = 0;
            for (int i = 0; i < stages.Count; i++)
            {
                var stage = stages[i];
                if (stage.type == QuestController.StageInfo.TYPE.NORMAL)
                {
                    stageNumber++;
                }
                GameObject obj = Instantiate(prefabs.m_StageSelectButton, Vector3.zero, Quaternion.Euler(0, 0, 0)) as GameObject;
                obj.transform.parent = m_PointField;
                obj.transform.localPosition = new Vector3(stage.pos.x, stage.pos.y, 0);
                var point = obj.GetComponent<StageSelectButton>();
                point.Init(stage, m_View, stageNumber);
                m_Points.Add(point);
            }

            // ロックされていない地点だけを出す
            int appear = 0;
            for (int i = 0; i < m_Points.Count; i++)
            {
                var point = m_Points[i];
                if (point.m_StageInfo.isLock && !point.m_StageInfo.isEffect)
                {
                    continue;
                }
                if (isAnim && !(isPointAnim && point.m_StageInfo.isEffect))
                {
                    point.Appear(appear * POINT_APPEAR_INTERVAL, true);
                    appear++;
                }
                else
                {
                    point.Show(isPointAnim);
                }
            }
            SetPointColliderOnOff(true);
        }

        /// <summary>
        /// A tapped point: the stage was selected, so the helper list opens for it.
        /// </summary>
        public void Show(QuestController.StageInfo stageInfo)
        {
            ShowPopup(stageInfo);
        }

        /// <summary>
        /// Opens the helper-player popup of the stage in front of the map; the points take no
        /// taps while it is open.
        /// </summary>
        public void ShowPopup(QuestController.StageInfo stageInfo)
        {
            ClosePopup();
            m_HelpUserListPopup = Instantiate(prefabs.helpUserListPopup, Vector3.zero, Quaternion.Euler(0, 0, 0)) as HelpUserListPopup;
            m_HelpUserListPopup.transform.parent = transform;
            m_HelpUserListPopup.transform.localPosition = Vector3.zero;
            Common.TransformWrapper.SetLocalPositionZ(m_HelpUserListPopup.transform, -350);

            m_HelpUserListPopup.Init(m_View);
            m_HelpUserListPopup.Show(() => {
                ClosePopup();
            }, stageInfo, QuestManager.I.GetContext().SelectedCategoryId);

            SetPointColliderOnOff(false);
            m_View.Controller.UiController.SetTitle(Util.Translate("QUEST_HEADER_FRIEND_SELECT"));
        }

        public void ClosePopup()
        {
            if (m_HelpUserListPopup != null)
            {
                m_HelpUserListPopup.OnDestory();
                Destroy(m_HelpUserListPopup.gameObject);
                m_HelpUserListPopup = null;
                if (m_View != null)
                {
                    m_View.Controller.UiController.SetTitle(TitleName);
                }
            }
            SetPointColliderOnOff(true);
        }

        /// <summary>
        /// Returns true when no popup is open, letting the back action go on; otherwise it closes
        /// the popup and returns false.
        /// </summary>
        public bool OnTouchBackButton()
        {
            if (m_HelpUserListPopup == null)
            {
                return true;
            }
            ClosePopup();
            return false;
        }

        public void Hide()
        {
            ClosePopup();
            for (int i = 0; i < m_Banners.Count; i++)
            {
                if (m_Banners[i] != null) Destroy(m_Banners[i].gameObject);
            }
            m_Banners.Clear();
            // 次のストーリーではタイトルを取り直す
            TitleName = string.Empty;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// One banner per entry of "stageBannerImage", stacked from the top.
        /// </summary>
        public void ShowStageEventBanner(JSONObject banners)
        {
            for (int i = 0; i < m_Banners.Count; i++)
            {
                if (m_Banners[i] != null) Destroy(m_Banners[i].gameObject);
            }
            m_Banners.Clear();

            List<JSONObject> list = banners.IsArray ? banners.list : new List<JSONObject> { banners };
            for (int i = 0; i < list.Count; i++)
            {
                StageBanner banner = Instantiate(prefabs.stageBanner, Vector3.zero, Quaternion.Euler(0, 0, 0)) as StageBanner;
                banner.transform.parent = m_BannerField;
                banner.transform.localPosition = Vector3.zero;
                banner.TargetPos = new Vector3(0, BANNER_TARGET_Y - BANNER_HEIGHT * i, 0);
                banner.Set(list[i]);
                m_Banners.Add(banner);
            }
        }

        /// <summary>
        /// After the story clear window: the cleared points play their effects, then the player
        /// goes back to the story list, where the next story appears.
        /// </summary>
        public void StartStoryClearEvent()
        {
            StoryClearInit = false;
            for (int i = 0; i < m_Points.Count; i++)
            {
                if (m_Points[i].m_StageInfo.isEffect)
                {
                    m_Points[i].Show(true);
                }
            }
            var questListView = m_View as QuestListView;
            if (questListView == null)
            {
                return;
            }
            Util.SetTimeout(1.5f, () => {
                if (questListView.CurrentState() != QuestListView.State.STAGE_LIST)
                {
                    return;
                }
                questListView.GetStoryListController().isFromPrev = false;
                Hide();
                questListView.ChangeStateToStoryList(QuestManager.I.GetContext().SelectedChapterId, true);
            });
        }

        public void DestroyQuestList()
        {
            for (int i = 0; i < m_Points.Count; i++)
            {
                if (m_Points[i] != null)
                {
                    Destroy(m_Points[i].gameObject);
                }
            }
            m_Points.Clear();
        }

        /// <summary>
        /// Switches the points' colliders, so no second point can be tapped while one animates.
        /// </summary>
        public void SetPointColliderOnOff(bool isOn)
        {
            for (int i = 0; i < m_Points.Count; i++)
            {
                if (m_Points[i] == null) continue;
                Collider col = m_Points[i].GetComponent<Collider>();
                if (col != null)
                {
                    col.enabled = isOn;
                }
            }
        }

        [Serializable]
        class Prefabs
        {
            public GameObject m_StageSelectButton;
            public HelpUserListPopup helpUserListPopup;
            public StageBanner stageBanner;
        }
    }
}
