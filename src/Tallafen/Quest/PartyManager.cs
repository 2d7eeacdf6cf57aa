using UnityEngine;
using System;
using Tallafen.Common;

namespace Tallafen.Quest
{
    /// <summary>
    /// パーティ編成: the last screen before a single battle. It shows the deck, the chosen helper,
    /// the item and charm buttons, and the sortie button, which sends the player into battle
    /// through QuestManager.StartBattle. The header's clear-time button opens the clear-time
    /// popup of the stage.
    /// </summary>
    public class PartyManager : MonoBehaviour, IClearTimeEventReceiver
    {
        [SerializeField] private Party m_Party;
        [SerializeField] private HelpUser m_HelpUser;
        [SerializeField] private ItemShowButton m_ItemShowButton;
        [SerializeField] private CharmShowButton m_CharmShowButton;
        [SerializeField] private GeneralButton m_SortieButton;
        [SerializeField] Prefabs prefabs;

        private ViewBase<QuestController> m_View;
        private ItemListPopup m_ItemListPopup;
        private ClearTimePopup m_ClearTimePopup;

        public void Init(ViewBase<QuestController> view)
        {
            m_View = view;
            m_Party.Init(view);
            m_HelpUser.Init();
            m_ItemShowButton.Init(view);
            m_CharmShowButton.Init(view);

            // 出撃ボタンのタッチをこちらに送る
            var handler = m_SortieButton.GetComponent<Common.EventHandler>();
            if (handler == null)
            {
                handler = m_SortieButton.gameObject.AddComponent<Common.EventHandler>();
            }
            handler.controller = gameObject;
            handler.fn = "OnTouchSortieButton";
        }

        public void Show()
        {
            var context = QuestManager.I.GetContextByType();
            m_Party.SetArrowActive(true);
            m_Party.Show();
            m_HelpUser.Show();
            m_ItemShowButton.Show();
            m_ItemShowButton.UpdateImage();

            // お札はモードごとに開放される
            var controller = m_View.Controller;
            bool isOpenCharm = context.SelectedBattleType == BattleType.EVENT ? controller.IsOpenCharmInEvent
                : controller.CurrentState() == QuestController.State.GUERRILLA_LIST ? controller.IsOpenCharmInGuerrilla
                : controller.IsOpenCharm;
            if (isOpenCharm)
            {
                m_CharmShowButton.Show();
            }
            else
            {
                m_CharmShowButton.Hide();
            }

            m_SortieButton.SetEnable(true);

            // クリアタイムはヘッダのボタンから
            controller.UiController.NativeSceneManager.SetClearTimePopupReceiver(this);
            controller.UiController.UiHeader.SetClearTimeButtonVisiBle(context.IsShowClearTimePopup);
        }

        /// <summary>
        /// 出撃: the button stays disabled while the battle is being asked for, and comes back if
        /// the server refuses.
        /// </summary>
        private void OnTouchSortieButton()
        {
            App.PlaySound("SELECT", 1.0f, false);
            m_SortieButton.SetEnable(false);
            QuestManager.I.StartBattle(null, () => {
                m_SortieButton.SetEnable(true);
            });
        }

        /// <summary>
        /// アイテム選択: opens the item list in front of the party.
        /// </summary>
        public void ShowPopup()
        {
            ClosePopup();
            m_ItemListPopup = Instantiate(prefabs.itemListPopup, Vector3.zero, Quaternion.Euler(0, 0, 0)) as ItemListPopup;
            m_ItemListPopup.transform.parent = transform;
            m_ItemListPopup.transform.localPosition = Vector3.zero;
            TransformWrapper.SetLocalPositionZ(m_ItemListPopup.transform, -350);
            m_ItemListPopup.Init(m_View);
        }

        /// <summary>
        /// Closes the item list and shows the item now chosen.
        /// </summary>
        public void ClosePopup()
        {
            if (m_ItemListPopup != null)
            {
                m_ItemListPopup.OnDestory();
                Destroy(m_ItemListPopup.gameObject);
                m_ItemListPopup = null;
            }
            if (m_View != null)
            {
                m_ItemShowButton.UpdateImage();
            }
        }

        public bool IsOpenItemListPopuop()
        {
            return m_ItemListPopup != null;
        }

        public bool IsOpenClearTimePopuop()
        {
            // The popup destroys itself with its close button.
            return m_ClearTimePopup != null;
        }

        public void CloseClearTimePopup()
        {
            if (m_ClearTimePopup != null)
            {
                m_ClearTimePopup.OnTouchCloseButton();
                m_ClearTimePopup = null;
            }
        }

        #region IClearTimeEventReceiver
        public void OnTouchClearTimePopupButton()
        {
            if (IsOpenClearTimePopuop())
            {
                return;
            }
            m_ClearTimePopup = Instantiate(prefabs.clearTimePopup, Vector3.zero, Quaternion.Euler(0, 0, 0)) as ClearTimePopup;
            m_ClearTimePopup.transform.parent = m_View.Controller.UiController.PopupViewTrans;
            m_ClearTimePopup.transform.localPosition = Vector3.zero;
            m_ClearTimePopup.Init(m_View, QuestManager.I.GetContextByType());
        }
        #endregion

        void OnDisable()
        {
            ClosePopup();
            CloseClearTimePopup();
        }

        [Serializable]
        class Prefabs
        {
            public ItemListPopup itemListPopup;
            public ClearTimePopup clearTimePopup;
        }
    }
}
