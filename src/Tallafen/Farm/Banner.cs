/*
 * Controls a farm banner board. Set or SetTutorial stores the image path, target menu and news id,
 * and DrawBanner loads the image onto the cloth and drops the board into view 0.8 s after loading.
 * UpBoard raises the board, and Update lowers it once 3.5 s pass without another raise or mole
 * hit. A tap opens the beginner guide, a menu or the news page.
 */
using UnityEngine;
using System;
using Tallafen.Common;

namespace Tallafen.Farm
{
	public class Banner : SlideListEventListener
	{
		const float HEAD_HEIGHT = 55;

		[SerializeField] private GameObject m_Banner;
		[SerializeField] private GameObject m_ClothBanner;
		[SerializeField] private SpriteRenderer m_Board;
		[SerializeField] private Animator m_BannerAnimator;
		UiController m_UiController;
		private FarmView m_FarmView;

		private int m_NewsId;
		private string m_BannerPath;
		private int m_TransMenu;
		private UiController.MenuType m_TransitionMenu;
		private UiController.MenuType DEFAULT_TRANS_MENU;
		float m_LastGolemGetSec = 0;
		bool m_IsUpBanner = false;
		private Material m_ClothMaterial;

		public FarmView FarmView {
			get {
				return m_FarmView;
			}
		}

		public void Init(FarmView farmView) 
		{
			m_UiController = UiController.GetInstance ();
			m_FarmView = farmView;
			DEFAULT_TRANS_MENU = UiController.MenuType.Gacha;
			m_NewsId = 0;
			m_BannerPath = null;
			m_TransMenu = 0;
			m_ClothMaterial = m_ClothBanner.renderer.material;
			base.gameObject.SetActive(false);
		}

		public void Set(JSONObject data)
		{
			m_BannerPath = data.GetField("path").str;
			// A failed parse leaves 0, which OnTouchBanner treats as no menu or no news id.
			int.TryParse( data.GetField("menu").ToString() , out m_TransMenu);
			int.TryParse( data.GetField("newsId").ToString() , out m_NewsId);
			DrawBanner();
		}

		// チュートリアル用
		public void SetTutorial()
		{
			m_BannerPath = "news/show/tutorial/banner.png";
			m_TransMenu = -1;
			m_NewsId = -1;
			DrawBanner();
		}
		
		/// <summary>
		/// m_LastGolemGetSec counts seconds since the last raise or mole hit; each of those resets
		/// it, keeping a raised board up longer.
		/// </summary>
		void Update(){
			m_LastGolemGetSec += Time.deltaTime;
			if(m_LastGolemGetSec >= 3.5f && m_IsUpBanner)
			{
				m_IsUpBanner = false;
				DownBoard();
			}
		}

		public void DrawBanner()
		{
			// 先に隠した状態にしておく
			// バナーが読み込まれたら表示、表示にGOTOも出てしまう
			base.gameObject.SetActive(false);

			int newsId = m_NewsId;
			string path = m_BannerPath;
			if (string.IsNullOrEmpty(path))
			{
				return;
			}
			new TextureManager().Load(
				m_ClothBanner,
				path,
				() => {
					Util.SetTimeout(
						() => {
							base.gameObject.SetActive(true);
							App.PlaySound("FARM_BANNER_DROP");
							m_BannerAnimator.SetTrigger("isDown");
						},
						0.8f
					);
					return 1;
				}
				);
		}

		/// <summary>
		/// While the board is raised, calls only reset the timer; otherwise the isUp trigger fires
		/// 0.7 s later.
		/// </summary>
		public void UpBoard()
		{
			if(m_IsUpBanner == false)
			{
				m_IsUpBanner = true;
				Util.SetTimeout(
					() => {
						m_BannerAnimator.SetTrigger("isUp");
					},
					0.7f
				);
			}
			m_LastGolemGetSec = 0;
		}

		void DownBoard()
		{
			iTween.Stop(m_ClothBanner);
			m_LastGolemGetSec = 0;
			m_BannerAnimator.SetTrigger("isDown");
		}
		
		public void MoleAttackBoard(float molePosX)
		{
			if(!m_IsUpBanner)
			{
				if(molePosX <= 240 && molePosX >= -70 && UnityEngine.Random.Range(0f, 100f) < 0f)		//0％にする
				{
					Util.SetTimeout(
						() => {
							m_Banner.animation.Play("TouchButton");
							//もりもりサウンド
							App.PlaySound("FARM_MOLE_ATTACK_BOARD");
						},
						1.4f
						);
				}
				else
				{
					UpBoard();

				}
			}
			m_LastGolemGetSec = 0;
		}

		/// <summary>
		/// The tutorial pair is checked first, because -1 would otherwise be taken as a menu. A
		/// nonzero menu is cast to MenuType, and otherwise the news page opens, e.g. news id 12
		/// opens /news-unity/show/id/12.
		/// </summary>
		public void OnTouchBanner()
		{
			m_Banner.animation.Play("TouchButton");
			string url = "/news-unity/show";
			if (m_NewsId != 0)
			{
				url += "/id/" + m_NewsId;
			}
			if (m_TransMenu == -1 && m_NewsId == -1)		//チェックは最初に
			{
				m_FarmView.FarmController.CreateBeginnerGuideController();

			}
			else if (m_TransMenu != 0)
			{
				// ガチャなどの遷移
				m_TransitionMenu = (UiController.MenuType)m_TransMenu;
				m_UiController.OnChangeMenu(m_TransitionMenu, true);
			}
			else
			{
				// 外部リンク＆デュエル
				m_UiController.WebViewManager.SetTitle(Util.Translate("WEB_TITLE_NEWS"));
				m_UiController.WebViewManager.Open(url, null, true, null);
			}
		}
	}
}
