/*
 * Shows a popup describing one item. Init(ItemData) stores the item, loads its image through
 * ItemImageUtil and hides the popup. Show then writes the name, places the image and name by item
 * id, activates the popup and sets the wrapped description. Show reads the stored item, so
 * Init(ItemData) must run before it. The parameterless Init only hides the popup.
 */
using Tallafen.Common;
using UnityEngine;

namespace Tallafen.Battle
{
    public class BattleUIMenu_ItemPopup : MonoBehaviour
    {
        [SerializeField]
        SpriteRenderer m_ItemImage;
        [SerializeField]
        TextMesh m_ItemName;

        [SerializeField]
        AutoNewLineTextMesh m_ItemDesc;

        [SerializeField]
        exSpriteBorder m_Frame;

        /// <summary>
        /// Item stored by Init(ItemData) and read by every Show.
        /// </summary>
        ItemData m_ItemData;


        public void Init(ItemData itemData)
        {
            this.m_ItemData = itemData;
            this.m_ItemImage.sprite = ItemImageUtil.I.GetSprite(itemData.id);
            this.m_Frame.height = 400f;
            this.gameObject.SetActive(false);
        }
        /// <summary>
        /// Hides the popup only, leaving any stored item and image as they were.
        /// </summary>
        public void Init()
        {
            this.gameObject.SetActive(false);
        }
        public void Show()
        {
            this.m_ItemName.text = this.m_ItemData.name;
            this.m_Frame.height = 400f;
            // Horizontal layout is chosen by item id. KESSYOU_GROWTH_2 sits furthest left (image
            // -200, name -130), KESSYOU_UP_1/2 come next (-170, -100), and every other id uses
            // -120 and -40. The name stays 70 to 80 units right of the image in each case.
            switch (m_ItemData.id)
            {
                case eItemId.KESSYOU_GROWTH_2: //ステ結晶UP、ステ結晶DOWN は名前が長いので少し左に
                    this.m_ItemImage.transform.SetLocalPositionX(-200f);
                    this.m_ItemName.transform.SetLocalPositionX(-130f);
                    break;
                case eItemId.KESSYOU_UP_1:
                case eItemId.KESSYOU_UP_2:
                    this.m_ItemImage.transform.SetLocalPositionX(-170f);
                    this.m_ItemName.transform.SetLocalPositionX(-100f);
                    break;
                default:
                    this.m_ItemImage.transform.SetLocalPositionX(-120f);
                    this.m_ItemName.transform.SetLocalPositionX(-40f);
                    break;
            }
            this.gameObject.SetActive(true);
            // The description is reset to width 400 before its text is set.
            this.m_ItemDesc.Init(400f);
            this.m_ItemDesc.SetText(this.m_ItemData.desc);
        }

        public bool IsOpen()
        {
            return gameObject.activeSelf;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void OnClose()
        {
            this.Hide();
        }
    }

}
