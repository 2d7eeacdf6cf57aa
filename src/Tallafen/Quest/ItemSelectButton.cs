/*
 * Shows one owned item as a row in the item picker and records the chosen item in the current
 * quest context. Init must run before Show, because Show compares against the context Init caches.
 * Show fills icon, name, count, description and the new and selected markers from an ItemInfo.
 * ShowBlank draws a black silhouette with "???" for an item not held. OnSelect only starts the
 * press animation; CallBackAnimation then stores the item ids and closes the party pop-up of the
 * view matching the battle type.
 */
using System;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest
{
    public class ItemSelectButton : QuestObjectBase, IQuestButton
    {
        private const string ItemNoneText = "???";

        [SerializeField]
        private SpriteRenderer m_ItemImage;

        [SerializeField]
        private TextMesh m_ItemName;

        [SerializeField]
        private TextMesh m_ItemNum;

        [SerializeField]
        private AutoNewLineTextMesh m_ItemDesc;

        [SerializeField]
        private Sprite m_OnBoard;

        [SerializeField]
        private Sprite m_OffBoard;

        [SerializeField]
        private SpriteRenderer m_NewIcon;

        [SerializeField]
        private SpriteRenderer m_SelectedIcon;

        [SerializeField]
        private SpriteRenderer m_HatenaIcon;

        [SerializeField]
        private Transform m_ItemNumWrap;

        /// <summary>
        /// Copied from the last ItemInfo shown; OnSelect reads the count, and CallBackAnimation
        /// writes both ids to the context.
        /// </summary>
        private int m_ItemIdValue;
        private int m_UserItemIdValue;
        private int m_ItemNumValue;

        private QuestContext m_QuestContext;

        public void Init(ViewBase<QuestController> view)
        {
            base.Init(view);

            // Cached once here; Show reads SelectedItemId from this context to decide whether the
            // row is drawn as selected.
            m_QuestContext = QuestManager.I.GetContextByType();

            m_ItemDesc.Init(310.0f);
        }

        /// <summary>
        /// Show sets every element ShowBlank changes (count block, question mark, tint, board,
        /// selected icon), so a row can be switched between the two looks in either order.
        /// </summary>
        public void Show(ItemInfo info)
        {
            m_ItemIdValue = info.itemId;
            m_UserItemIdValue = info.userItemId;
            m_ItemNumValue = info.itemNum;

            // アイコンを設定
            m_ItemImage.sprite = ItemImageUtil.I.GetSprite(info.itemId);
            // アイテム名を表示
            m_ItemName.text = info.itemName;
            // 所持数を表示
            m_ItemNum.text = Convert.ToString(info.itemNum);
            // アイテム説明を表示
            m_ItemDesc.SetText(info.itemDesc);

            // 新着表示
            m_NewIcon.gameObject.SetActive(info.isNew);

            // Only the row whose item id equals the context's selected id gets the lit board and
            // the check icon; every other row is reset to the off board, so re-showing a row
            // clears an earlier mark.
            if (m_QuestContext.SelectedItemId == info.itemId)
            {
                GetComponent<SpriteRenderer>().sprite = m_OnBoard;
                m_SelectedIcon.gameObject.SetActive(true);
            }
            else
            {
                GetComponent<SpriteRenderer>().sprite = m_OffBoard;
                m_SelectedIcon.gameObject.SetActive(false);
            }

            // 個数部分を表示
            m_ItemNumWrap.gameObject.SetActive(true);

            // ？アイコンを非表示
            m_HatenaIcon.gameObject.SetActive(false);

            // 色を設定
            m_ItemImage.color = Color.white;
        }

        /// <summary>
        /// The id is still used to fetch the real icon, but the black tint leaves only its
        /// silhouette visible.
        /// </summary>
        public void ShowBlank(int id)
        {
            // アイコンを設定
            m_ItemImage.sprite = ItemImageUtil.I.GetSprite(id);
            // アイテム名を表示
            m_ItemName.text = ItemNoneText;
            // 所持数を表示
            m_ItemNum.text = string.Empty;
            // アイテム説明を表示
            m_ItemDesc.SetText(string.Empty);

            // 個数部分を非表示
            m_ItemNumWrap.gameObject.SetActive(false);

            // 新着表示
            m_NewIcon.gameObject.SetActive(false);

            // A blank row is never drawn as selected.
            GetComponent<SpriteRenderer>().sprite = m_OffBoard;
            m_SelectedIcon.gameObject.SetActive(false);

            // ？アイコンを表示
            m_HatenaIcon.gameObject.SetActive(true);

            // 黒色に設定
            m_ItemImage.color = Color.black;

            //  後ろよりも手前になるように設定する。
            TransformWrapper.SetPositionZ(transform, 10.0f);
        }

        protected override void OnSelect()
        {
            // アイテムが無い場合は何もしない
            if (m_ItemNumValue == 0)
            {
                return;
            }

            // A tap while the Default press animation is still playing is ignored, so repeated
            // taps neither restart it nor play the sound twice.
            if (!animation.IsPlaying(ButtonAnimationName.Default.ToString()))
            {
                App.PlaySound("SELECT");
                animation.Play(ButtonAnimationName.Default.ToString());
            }
        }

        public void CallBackAnimation()
        {
            // アイテムを使用状態にする
            var questContext = QuestManager.I.GetContextByType();
            // Both ids are written together; ItemSelectNoneButton writes 0 to the same two fields
            // to clear the choice.
            questContext.SelectedItemId = m_ItemIdValue;
            questContext.SelectedUserItemId = m_UserItemIdValue;

            // The view hosting the picker is found by battle type. For SINGLE, the guerrilla view
            // is used whenever the guerrilla list is in any state other than NONE, otherwise the
            // quest list. EVENT uses the event list; cooperation, PvP and any other type close
            // nothing.
            switch (questContext.SelectedBattleType)
            {
                case BattleType.SINGLE:
                    if (dex.Controller.GuerrillaListView.CurrentState() != GuerrillaListView.State.NONE)
                    {
                        ((GuerrillaListView)dex).GetPartyController().ClosePopup();
                    }
                    else
                    {
                        ((QuestListView)dex).GetPartyController().ClosePopup();
                    }
                    break;

                case BattleType.EVENT:
                    ((EventListView)dex).GetPartyController().ClosePopup();
                    break;

                case BattleType.COOPERATION:
                    break;

                case BattleType.PVP:
                    break;
                
                default:
                    break;
            }
        }

        /// <summary>
        /// Data for one row, filled by the caller and read by Show; an itemNum of 0 makes the row
        /// ignore taps.
        /// </summary>
        public class ItemInfo
        {
            public int userItemId;
            public int itemId;
            public string itemName;
            public string itemDesc;
            public int itemNum;
            public bool isNew;
        }
    }
}
