/*
 * Shows the outcome of a pack draw: a grid of character thumbnails, a detail page for one tapped
 * character, and an optional more button that draws the same pack again. Open builds the grid from
 * the controller's DrawPackData, and each thumbnail routes taps back to OnTouchChara by index.
 * OnTouchChara switches m_PageState to the detail page and fills the lazily created ResultChara.
 * The back button leaves the detail page for the grid, or the grid for the gacha top, and Close
 * destroys every thumbnail and the detail object so the next Open starts fresh.
 */
using System;
using System.Collections.Generic;

using System.Collections.Generic;
using UnityEngine;

using Tallafen.Gacha.Data;
using Tallafen.Common;

namespace Tallafen.Gacha
{
    public class GachaResultPackView : GachaViewAbstract
    {
        public enum PageState
        {
            ResultList,
            ResultChara 
        }
        
        protected enum ThumbnailType
        {
            Bust,
            Vertical,
            Small,
        }

        /// <summary>
        /// Chooses what the back button does; Open sets it to ResultList and OnTouchChara sets it
        /// to ResultChara.
        /// </summary>
        private PageState m_PageState;

        [SerializeField]
        private GameObject m_ResultListWrapper;

        [SerializeField]
        private GameObject m_SuperRareCharaPrefab;

        [SerializeField]
        private GameObject m_RareCharaPrefab;

        [SerializeField]
        private GameObject m_NormalCharaPrefab;

        [SerializeField]
        private GameObject m_ResultCharaList;

        [SerializeField]
        private GameObject m_ResultCharaPrefab;
        /// <summary>
        /// Created on first access through the ResultChara property, and destroyed again in Close
        /// or by the back button.
        /// </summary>
        private ResultChara m_ResultChara;

        [SerializeField]
        private GameObject m_BackgroundCameraWrapper;

        [SerializeField]
        private Transform m_topOrigin;

        [SerializeField]
        private GameObject m_PackButton;

        [SerializeField]
        private GameObject m_PackLoadButton;


        /// <summary>
        /// Instantiates the detail prefab under m_topOrigin the first time it is read. Unity's ==
        /// treats a destroyed object as null, so reading this after the back button destroyed the
        /// object builds a fresh one.
        /// </summary>
        public ResultChara ResultChara
        {
            get {
                if (m_ResultChara == null) {
                    GameObject gameObject = Instantiate(m_ResultCharaPrefab) as GameObject;
                    gameObject.transform.parent = m_topOrigin;
                    gameObject.transform.localPosition = Vector3.zero;
                    m_ResultChara = gameObject.GetComponent<ResultChara>();
                }
                return m_ResultChara;
            }
        }

        /// <summary>
        /// Every thumbnail instantiated by DrawChara, kept so Close can destroy them.
        /// </summary>
        List<GameObject> m_ThumbnailList = new List<GameObject>();

        void LateUpdate()
        {
            // Spins the background camera wrapper around Y at 10 degrees per second, wrapped to
            // 0–360, so a full turn takes 36 seconds at any frame rate.
            Vector3 euler = m_BackgroundCameraWrapper.transform.localEulerAngles;
            euler.y = (euler.y + Time.deltaTime * 10) % 360;
            m_BackgroundCameraWrapper.transform.localEulerAngles = euler;
        }

        public override void Open()
        {
            base.Open();
            // Without pack data there is nothing to lay out, so the view returns to the gacha top
            // at once.
            if (m_GachaController.DrawPackData == null)
            {
                m_GachaController.ChangeState(GachaController.GachaState.TOP);
                return;
            }
            m_ResultListWrapper.SetActive(true);
            m_PageState = PageState.ResultList;

            DrawCharas();

            m_GachaController.SetEnableGachaButton(true);

            //「もっとみる」
            if (m_GachaController.MorePackButtonPath != string.Empty) {
                //全部隠す
                m_PackButton.gameObject.SetActive(false);
                m_PackLoadButton.gameObject.SetActive(false);
                // Both buttons stay hidden until the texture arrives. The load callback then shows
                // only the textured button and gives it an alpha-blended shader. With an empty
                // path, neither button is touched here.
                TextureManager tm = new TextureManager();
                tm.Load(m_PackLoadButton, m_GachaController.MorePackButtonPath, () => {
                    m_PackLoadButton.gameObject.SetActive(true);
                    m_PackLoadButton.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
                    return 1;
                });
            }
            
            // プレゼントアイテムの説明 (ガチャを引くシリアル画面から来たユーザー用)
            if (!string.IsNullOrEmpty(m_GachaController.DrawPackData.ReceivePresentMessage))
            {
                // Shown only when the draw carries a non-empty present message.
                PopupDialog.I.Open(m_GachaController.DrawPackData.ReceivePresentMessage);
            }

            //昇格ポップアップ召喚
            ShowAdvancedPopup(() => {});
        }

        //キャラの絵を１０枚描画していく
        void DrawCharas()
        {
            // Lays the characters out three per row, with x at -200, 0 and 200 and y falling by
            // 190 per row from 240. The fourth row (indices 9 to 11) is shifted right by 100, so
            // index 9 lands at (-100, -330) and index 10 at (100, -330). Every entry is built from
            // m_RareCharaPrefab.
            int line = 0;
            float y = 0;
            float x = 0;
            for (int i = 0; i < m_GachaController.DrawPackData.CharaList.Count; i++)
            {
                switch (i % 3)
                {
                    case 0:
                        x = -200;
                        break;
                    case 1:
                        x = 0;
                        break;
                    case 2:
                        x = 200;
                        break;
                }
                y = 240 - (i / 3) * 190;
                if (i / 3 == 3)
                {
                    x += 100;
                }
                Vector3 v = new Vector3(x, y, 0);
                DrawChara(i, m_RareCharaPrefab, m_GachaController.DrawPackData.CharaList[i], m_ResultCharaList, v);
            }
        }

        protected void DrawChara(int index, GameObject prefab, Chara chara, GameObject parent, Vector3 position)
        {
            // Builds one thumbnail with a unit-type badge, a bust-up image, rarity stars, a tap
            // handler carrying the index and hidden name and voice children, then tracks it for
            // Close.
            GameObject gameObject = Instantiate(prefab) as GameObject;

            //UnitType
            SpriteRenderer renderer = gameObject.transform.FindChild("UnitType").GetComponent<SpriteRenderer>();
            renderer.sprite = Tallafen.Common.UnitType.GetInstance().GetSprite(chara.UnitType, chara.Rarity);

            gameObject.transform.parent = parent.transform;
            gameObject.transform.localPosition = position;

            //Thumnail
            GameObject thumbnail = gameObject.transform.FindChild("Thumbnail").gameObject;
            try{
                // A failed image load is swallowed and the sprite stays as the prefab had it, so
                // one bad asset does not stop the remaining thumbnails.
                thumbnail.GetComponent<SpriteRenderer>().sprite = AstHelper.LoadFromCharaAsSprite(Ast.Characters, chara.ImageId, AstHelper.CharactersType.BustUP);
            }
            catch{}

            //Rarity
            GameObject rarityObj = gameObject.transform.FindChild("Rarities").gameObject;
            // Activates one star child per ten rarity points: Rarity 30 turns on children 0 to 2.
            for (int i = 0; i < Mathf.FloorToInt(chara.Rarity / 10); i++)
            {
                rarityObj.gameObject.transform.GetChild(i).gameObject.SetActive(true);
            }

            //EventHandler
            Tallafen.Common.EventHandler eventHandler = gameObject.GetComponent<Tallafen.Common.EventHandler>();
            // Taps are dispatched by method name: the handler calls OnTouchChara on this object
            // and passes the index as a string.
            eventHandler.controller = this.gameObject;
            eventHandler.fn = "OnTouchChara";
            eventHandler.param = index.ToString();

            //必要のない表示は消す
            Transform transformName = gameObject.transform.FindChild("Name");
            // The Name and Voice children are optional in the prefab, and each is hidden only if
            // present.
            if (transformName != null)
            {
                transformName.gameObject.SetActive(false);   
            }

            Transform transformVoice = gameObject.transform.FindChild("Voice");
            if (transformVoice != null)
            {
                transformVoice.gameObject.gameObject.SetActive(false);   
            }

            m_ThumbnailList.Add(gameObject);
        }

        //キャラ名と声を再生するためのEventHandlerから呼ばれるメソッド
        public void OnTouchChara(Tallafen.Common.EventHandler eventHandler)
        {
            // A param that fails to parse leaves index at 0, and out-of-range indices are ignored.
            // Bounds come from CharaList, while the detail page reads UserCharaList at the same
            // index, so the two lists must line up.
            int index = 0;
            int.TryParse(eventHandler.param, out index);
            if (index < 0 || m_GachaController.DrawPackData.CharaList.Count - 1 < index) {
                return;
            }

            m_PageState = PageState.ResultChara;
            m_ResultListWrapper.SetActive(false);

            //成長画面
            ResultChara.SetUiController(m_GachaController.UiController);
            // Called after SetUiController because SetCharas draws immediately and sets the title
            // through that controller.
            ResultChara.SetCharas(m_GachaController.DrawPackData.UserCharaList, index);
            ResultChara.gameObject.SetActive(true);
            // Both more buttons are moved to x = 0 while the detail page is open.
            TransformWrapper.SetLocalPositionX(m_PackButton.transform, 0);
            TransformWrapper.SetLocalPositionX(m_PackLoadButton.transform, 0);
        }
        
        public override void Close()
        {
            base.Close();
            foreach (GameObject thumbnail in m_ThumbnailList)
            {
                Destroy(thumbnail);
            }
            m_ThumbnailList.Clear();

            // Clearing the reference lets the ResultChara property build a new detail object on
            // the next Open.
            if (m_ResultChara != null) {
                Destroy(m_ResultChara.gameObject);
                m_ResultChara = null;
            }
        }

        public override void OnTouchBackButton()
        {
            switch (m_PageState)
            {
                case PageState.ResultList:
                // Any state other than ResultChara returns to the gacha top.
                default:
                    m_GachaController.ChangeState(GachaController.GachaState.TOP);
                    break;
                case PageState.ResultChara:
                    m_ResultListWrapper.SetActive(true);
                    // The ResultChara property rebuilds the destroyed detail object on the next
                    // tap, and the title is reset to the list heading.
                    Destroy(ResultChara.gameObject);
                    m_GachaController.UiController.SetTitle("以下のキャラをゲットしました");
                    m_PageState = PageState.ResultList;
                    break;
            }
            
        }

        public void SetEnabledMoreButton(bool enabled)
        {
            // Turns tapping on or off for both more buttons, each of which must carry a
            // BoxCollider2D.
            BoxCollider2D collider = m_PackButton.GetComponent<BoxCollider2D>();
            collider.enabled = enabled;

            BoxCollider2D collid = m_PackLoadButton.GetComponent<BoxCollider2D>();
            collid.enabled = enabled;
        }

        public void OnMoreSingleButton()
        {
        }

        public void OnMorePackButton()
        {
          // Draws the same pack again with the current pack data.
          m_GachaController.DrawPackGacha(m_GachaController.DrawPackData);
        }
        
        private void ShowAdvancedPopup(Action cancelCallback)
        {
            // With the promote flag off, the callback runs at once; otherwise it is handed to
            // AdvancedPromote.ShowAdvancedPopup.
            bool isShowPopup = m_GachaController.DrawPackData.IsShowAdvancedPromotePopup;
            if (!isShowPopup)
            {
                cancelCallback();
                return;
            }

            AdvancedPromote.ShowAdvancedPopup(cancelCallback);
        }
    }
}
