/*
 * Lays out the co-op variant of the battle ready list, in which one instance holds one room
 * member's lineup. Init shows the first regularCount regular slots and picks the two- or
 * three-player sub-slot parent. CachedUnitFrames then numbers the regular slots followed by the
 * sub slots. Update pins the prepare view over its UI parent by projecting through the UI camera
 * into the overview camera. SetOverviewCamera therefore has to be called before the prepare view
 * is shown, and SetUserInfo supplies the UserId and the name label.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;
using Tallafen.Quest.Coop;

namespace Tallafen.Battle
{
    public class CoopReadyList : ReadyList
    {
        [SerializeField]
        private TextMesh m_PlayerName;
        [SerializeField]
        private UIGrid m_RegularParent;
        [SerializeField]
        private Transform m_SubRegularParent_2p;
        [SerializeField]
        private Transform m_SubRegularParent_3p;
        [SerializeField]
        protected CoopCharaReadyView_Prepare m_CoopCharaReadyView_Prepare;

        /// <summary>
        /// Target camera for the prepare-view projection in Update; it stays null until
        /// SetOverviewCamera is called.
        /// </summary>
        private Camera m_OverviewCamera;
        /// <summary>
        /// Whichever sub-slot parent Init enabled; CachedUnitFrames reads it, so Init must set it
        /// before the frames are cached.
        /// </summary>
        private Transform m_SubRegularParent;
        private RoomModel.UserInfo m_UserInfo = null;

        /// <summary>
        /// Returns 0 until SetUserInfo has stored a user.
        /// </summary>
        public int UserId { get { return m_UserInfo != null ? m_UserInfo.id : 0; } }

        private bool m_isUseSe;

        void Update()
        {
            if (m_CoopCharaReadyView_Prepare.CachedTrans != null && m_CoopCharaReadyView_Prepare.IsShowing)
            {
                var parent = m_CoopCharaReadyView_Prepare.transform.parent;
                // Maps the parent's world position to a screen point through the UI camera, then
                // back into the overview camera's world, keeping the parent's local z as depth.
                var screenPos = UIReady.UiCamera.WorldToScreenPoint(parent.position);
                var worldPos = m_OverviewCamera.ScreenToWorldPoint(screenPos);
                m_CoopCharaReadyView_Prepare.CachedTrans.position = new Vector3(worldPos.x, worldPos.y, parent.localPosition.z);
            }
        }

        public void SetOverviewCamera(Camera overviewCamera)
        {
            m_OverviewCamera = overviewCamera;
        }

        public override void Init(List<Unit> units, int regularCount, int readyCharaCount, int playerNum, bool useSe = true)
        {
            var regularChildren = ExtensionMethod.GetChildren(m_RegularParent.transform, true);
            for (int i = 0; i < regularChildren.Count; i++)
            {
                var regularChild = regularChildren[i];
                // Slots with index below regularCount stay active; e.g. with regularCount 2 and
                // four children, children 0 and 1 show and 2 and 3 hide.
                regularChild.gameObject.SetActive(i < regularCount);
            }
            m_RegularParent.Reposition();

            // Any playerNum other than 3 falls back to the two-player layout.
            if (playerNum == 3)
            {
                m_SubRegularParent_2p.gameObject.SetActive(false);
                m_SubRegularParent_3p.gameObject.SetActive(true);
                m_SubRegularParent = m_SubRegularParent_3p;
            }
            else
            {
                m_SubRegularParent_3p.gameObject.SetActive(false);
                m_SubRegularParent_2p.gameObject.SetActive(true);
                m_SubRegularParent = m_SubRegularParent_2p;
            }

            m_CoopCharaReadyView_Prepare.Init();

            // The base always receives true for the sound flag, and the caller's useSe is stored
            // locally afterwards.
            base.Init(units, regularCount, readyCharaCount, playerNum, true);
            m_isUseSe = useSe;
        }

        protected override void CachedUnitFrames()
        {
            m_CachedUnitWakus.Clear();
            var transforms = new List<Transform>();
            transforms.AddRange(m_RegularParent.transform.GetChildren(false));
            transforms.AddRange(m_SubRegularParent.GetChildren(true));
            for (int i = 0; i < transforms.Count; i++)
            {
                // Keys start at 1. If the regular parent yields three transforms and the sub
                // parent two, keys 1–3 map to regular slots and 4–5 to sub slots.
                var num = i + 1;
                m_CachedUnitWakus[num] = transforms[i];
            }
        }

        public void SetUserInfo(RoomModel.UserInfo userInfo)
        {
            m_UserInfo = userInfo;
            if (m_PlayerName != null)
            {
                // Reads userInfo directly whenever the name label exists, so userInfo must not be
                // null then.
                m_PlayerName.text = m_UserInfo.nm;
            }
        }

        public void ShowPrepare()
        {
            m_CoopCharaReadyView_Prepare.Show();
        }

        public void HidePrepare()
        {
            m_CoopCharaReadyView_Prepare.Hide();
        }
    }
}
