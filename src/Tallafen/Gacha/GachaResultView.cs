/*
 * Shows the result of a single draw on one detail page and lets the player draw again. Open
 * instantiates the detail prefab under m_topOrigin, hands it the character from the controller's
 * DrawSingleData, enables the header colliders and loads the more-button texture. Close destroys
 * that detail object. The back button first closes an open gattai info popup, and only otherwise
 * returns to the gacha top.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Tallafen.Gacha.Data;
using Tallafen.Common;

namespace Tallafen.Gacha
{
    public class GachaResultView : GachaViewAbstract
    {
        [SerializeField]
        private GameObject m_ResultCharaPrefab;
        private ResultChara m_ResultChara;

        [SerializeField]
        private GameObject m_topOrigin;

        [SerializeField]
        private GameObject m_MoreButton;

        [SerializeField]
        private GameObject m_MoreLoadButton;

        public override void Open()
        {
            base.Open();
            DrawSingleData drawSingleData = m_GachaController.DrawSingleData;
            // Without single-draw data, the view returns to the gacha top and builds nothing.
            if (drawSingleData == null)
            {
                m_GachaController.ChangeState(GachaController.GachaState.TOP);
                return;
            }

            //成長画面
            GameObject o = Instantiate(m_ResultCharaPrefab) as GameObject;
            o.transform.parent = m_topOrigin.transform;
            o.transform.localPosition = Vector3.zero;
            m_ResultChara = o.GetComponent<ResultChara>();
            // The UI controller is set before SetCharas because drawing sets the title through it.
            // The one-element list makes the detail page treat this as a single result, so a
            // high-rarity character gets the plain voice button.
            m_ResultChara.SetUiController(m_GachaController.UiController);
            m_ResultChara.SetCharas(new List<UserChara>(){drawSingleData.UserChara});

            m_GachaController.UiController.UiHeader.SetBackButtonCollider(true);
            m_GachaController.UiController.UiHeader.SetLeaderCharaCollider(true);
            m_GachaController.UiController.UiHeader.SetCookieCollider(true);

            //もっとみるを押せるように
            if (m_GachaController.MoreButtonPath != string.Empty) {
                //全部隠す
                m_MoreButton.gameObject.SetActive(false);
                m_MoreLoadButton.gameObject.SetActive(false);
                // Both buttons stay hidden until the texture loads. The callback then reveals only
                // the textured button and gives it an alpha-blended shader.
                TextureManager tm = new TextureManager();
                tm.Load(m_MoreLoadButton, m_GachaController.MoreButtonPath, () => {
                    m_MoreLoadButton.gameObject.SetActive(true);
                    m_MoreLoadButton.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
                    return 1;
                });
            }

            // プレゼントアイテムの説明 (ガチャを引くシリアル画面から来たユーザー用)
            if (!string.IsNullOrEmpty(drawSingleData.ReceivePresentMessage))
            {
                PopupDialog.I.Open(drawSingleData.ReceivePresentMessage);
            }

            m_GachaController.SetEnableGachaButton(true);

            //昇格ポップアップ召喚
            ShowAdvancedPopup(() => {});
        }

        public override void Close()
        {
            base.Close();
            // The reference itself is left set here, and the next Open replaces it with a new
            // instance.
            if (m_ResultChara != null)
            {
                Destroy(m_ResultChara.gameObject);
            }
        }

        public override void OnTouchBackButton()
        {
            // While ResultChara reports a gattai popup, a back press goes to that popup's Hide;
            // otherwise it returns to the top.
            if (m_ResultChara != null && m_ResultChara.IsGattaiInfoPopup())
            {
                m_ResultChara.HideGattaiInfoPopup();
            }
            else
            {
                m_GachaController.ChangeState(GachaController.GachaState.TOP);
            }
        }

        public void OnMoreButton()
        {
            // With no draw data there is nothing to repeat, so it falls back to the top.
            if (m_GachaController.DrawSingleData == null) {
            m_GachaController.ChangeState (GachaController.GachaState.TOP);
            } else {
            m_GachaController.DrawSingleGacha(m_GachaController.DrawSingleData);
            }
        }

        public void SetEnabledMoreButton(bool enabled)
        {
            // The plain more button is expected to carry a 3D BoxCollider, and the loaded one a
            // BoxCollider2D.
            BoxCollider collider = m_MoreButton.GetComponent<BoxCollider>();
            collider.enabled = enabled;

            BoxCollider2D collid = m_MoreLoadButton.GetComponent<BoxCollider2D>();
            collid.enabled = enabled;
        }
        
        private void ShowAdvancedPopup(Action cancelCallback)
        {
            // With the promote flag off, the callback runs immediately; otherwise AdvancedPromote
            // receives it.
            bool isShowPopup = m_GachaController.DrawSingleData.IsShowAdvancedPromotePopup;
            if (!isShowPopup)
            {
                cancelCallback();
                return;
            }

            AdvancedPromote.ShowAdvancedPopup(cancelCallback);
        }
    }
}
