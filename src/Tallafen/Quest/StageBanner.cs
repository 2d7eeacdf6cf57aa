/*
 * Shows a place-name banner that appears only after its texture loads, slides into place, and
 * opens a news web page when touched. Set reads a JSON record, stores its path and ids, then draws
 * the banner. The slide ends at TargetPos's Y, so TargetPos should be set before Set or DrawBanner
 * runs.
 */
using System;
using UnityEngine;

namespace Tallafen.Quest
{
    /// <summary>
    /// 地名バナーの起動クラス.
    /// </summary>
    public class StageBanner : MonoBehaviour
    {
        //WebViewController用.
        /// <summary>
        /// The ui controller.
        /// </summary>
        private Common.UiController m_UiController;

        /// <summary>
        /// Clothバナーを張るゲームオブジェクトを入れます.
        /// </summary>
        [SerializeField]
        private GameObject m_ClothBanner;

        /// <summary>
        /// Clothバナーのマテリアルを入れます.
        /// </summary>
        private Material m_ClothMaterial;

        /// <summary>
        /// 角付近のボードを張るゲームオブジェクトを入れます.
        /// </summary>
        [SerializeField]
        private SpriteRenderer m_Board;

        private int m_NewsId;

        private string m_BannerPath;

        private int m_TransMenu;

        private Vector3 m_TargetPos = new Vector3(1, 1, 1);

        public Vector3 TargetPos
        {
            get { return m_TargetPos; }
            set { m_TargetPos = value; }
        }

        /// <summary>
        /// If "menu" or "newsId" does not parse as an integer, TryParse leaves that field at 0.
        /// </summary>
        public void Set(JSONObject data)
        {
            this.m_BannerPath = data.GetField("path").str;
            int.TryParse(data.GetField("menu").ToString(), out m_TransMenu);
            int.TryParse(data.GetField("newsId").ToString(), out m_NewsId);
            this.DrawBanner();
        }

        /// <summary>
        /// バナーを描画します.
        /// </summary>
        public void DrawBanner()
        {
            // The banner stays hidden when the path is empty, and otherwise until the texture
            // finishes loading.
            this.gameObject.SetActive(false);
            var tempId = this.m_NewsId;
            var bannerPath = this.m_BannerPath;
            if (string.IsNullOrEmpty(bannerPath))
            {
                return;
            }
            new TextureManager().Load(m_ClothBanner, bannerPath, ()=>
            {
                this.gameObject.SetActive(true);

                // The slide starts 50 units above the target Y and eases down to it over 0.5
                // seconds. For example, a target Y of 100 starts the slide at 150.
                var fromY = m_TargetPos.y + 50;
                var toY = m_TargetPos.y;
                iTween.ValueTo(this.gameObject, iTween.Hash(
                    "from", fromY, "to", toY, "time", 0.5f, "easetype", iTween.EaseType.easeOutQuad,
                    "onupdate", (Action<float>)((val) =>
                    {
                        Common.TransformWrapper.SetLocalPositionY(transform, val);
                    }),
                    "oncomplete", (Action)(() =>
                    {
                        // Sets the exact target Y once the tween finishes, so the banner rests
                        // there.
                        Common.TransformWrapper.SetLocalPositionY(transform, toY);
                    })
                    ));

                return 1;
            });
        }

        /// <summary>
        /// Raises the touch banner event.
        /// </summary>
        public void OnTouchBanner()
        {
            this.animation.Play("TouchButton");

            //WebViewControllerの生成、および読み込み.
            this.m_UiController = Common.UiController.GetInstance();
            var query = "/news-unity/show";

            // A news id of 0 opens the page without an id. An id of 12 gives
            // "/news-unity/show/id/12".
            if (this.m_NewsId != 0)
            {
                query = query + "/id/" + this.m_NewsId;
            }
            // The title is set before Open is called.
            this.m_UiController.WebViewManager.SetTitle(Util.Translate("WEB_TITLE_NEWS"));
            this.m_UiController.WebViewManager.Open(query, null, true, null);    
        }
    }
}
