/*
 * Sets up one banner button in the guerrilla quest list and turns a tap on it into a switch to
 * that guerrilla's level list. Init builds the caption from the info's own text or from the time
 * left until expiredAt. It then either loads a remote banner (blanking the title) or shows the
 * given title, and finally hands the view to the base Init. OnSelect first stops at the character
 * cap, then calls CallBackAnimation directly. IsClear and the auto-new animation hooks do nothing
 * here.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Tallafen.Quest
{
	public class GuerrillaSelectButton : QuestObjectBase, IQuestButton
	{
		/** GuerrillaInfo */
		public QuestController.GuerrillaInfo m_GuerrillaInfo;
		
		[SerializeField] private TextMesh		m_Title;
		[SerializeField] private TextMesh		m_text;
		[SerializeField] private List<Sprite>	m_BaseImages;
		
		private int		m_StageClearP;
		
		public int StageClearP	{ get { return m_StageClearP; } }
		
		
		public void Init( QuestController.GuerrillaInfo GuerrillaInfo, ViewBase<QuestController> view, string title )
		{
			m_GuerrillaInfo = GuerrillaInfo;
			
			string text = string.Empty;
			
			// A non-empty text in the guerrilla info replaces the countdown; only when it is empty
			// is the time left to expiredAt formatted, e.g. about 30 hours left gives "残り 1日".
			if( m_GuerrillaInfo.text != string.Empty )
			{
				text = m_GuerrillaInfo.text;
			}
			else
			{
				text = "残り " + ConvertElapsedTimeFormat( m_GuerrillaInfo.expiredAt );
			}
			
			//  表示文字画像をゲリラ期間に変更
			m_text.text = text;
			
			//  画像パスがゲリラリストのバナー設定にあったら
			if( m_GuerrillaInfo.imagePath != string.Empty )
			{
				m_Title.text = string.Empty;
				
				TextureManager TextureManager = new TextureManager();
				// The load callback swaps the renderer's shader once the banner texture has
				// arrived; the delegate has to return an int, hence the 1.
				TextureManager.Load( gameObject, m_GuerrillaInfo.imagePath, () =>
				{
					//  shaderを設定する
					gameObject.renderer.material.shader = Shader.Find( "Mobile/Particles/Alpha Blended" );
					
					return 1;
				});
			}
			else
			{
				//  タイトルをそのまま設定する
				m_Title.text = title;	
			}


			Init( view );
			
		}
		
		protected override void OnSelect()
		{
			// When the character cap is reached the cap pop-up replaces the selection and nothing
			// else runs.
			if (dex.Controller.UiController.NativeSceneManager.IsMaxChara())
			{
				dex.Controller.UiController.NativeSceneManager.MaxCharaPopUp();
				return;
			}
			
			//  アニメ中か、ゲリラ内を選択済みなら何もしない
			if( !animation.IsPlaying( ButtonAnimationName.Default.ToString() ) && dex.Controller.GuerrillaListView.GetGuerrillaListController().isVisible )
			{
				App.PlaySound( "SELECT" );
				
				//  選択したゲリラリストを隠す
				dex.Controller.GuerrillaListView.GetGuerrillaListController().Hide();
				
				CallBackAnimation();
			}
		}
		
		public void CallBackAnimation()
		{		
			// The level-list switch goes through whichever component on the view's object
			// implements IGuerrillaList, and isToNext is raised on its list controller before
			// ChangeStateToLevelList is called.
			IGuerrillaList gv = (IGuerrillaList)this.dex.gameObject.GetComponent(typeof(IGuerrillaList));
			gv.GetGuerrillaListController().isToNext = true;

			// ゲリラレベルリストへの切り替え
			gv.ChangeStateToLevelList( m_GuerrillaInfo.guerrillaId, m_GuerrillaInfo.title );
		}
		
		public bool IsClear()
		{
			return false;
		}
		
		public void StartAutoNewAnim()
		{
			
		}
		
		public void StopAutoNewAnim()
		{
			
		}
		
		// 日数に変換する
		private string ConvertElapsedTimeFormat(DateTime date)
		{	
			string text = string.Empty;
			DateTime dateNow = DateTime.Now;
			
			//  最大値を取るらないように256日以上は日付を時分秒表示にする
			int cnt = (int)(date - dateNow).TotalSeconds;
			// 22118400 seconds is 256 days; expiries further out than that are shown as the full
			// timestamp instead of a day count.
			if( cnt > 22118400 )
			{
				return text += date.ToString( "yyyy-MM-dd HH:mm:ss" );
			}
			
			// Only the largest unit is shown and integer division truncates: 90000 s gives 1日,
			// 7000 s gives 1時間, 150 s gives 2分. Exactly 60 s or less, including an expiry already
			// passed (negative count), falls through to 0分.
			if( cnt > 60 * 60 * 24 )
			{
				return text += Mathf.FloorToInt((int)(cnt / (60 * 60 * 24))) + "日";
			}
			else if( cnt > 60 * 60 )
			{
				return text += Mathf.FloorToInt((int)(cnt / (60 * 60))) + "時間";
			}
			else if( cnt > 60 )
			{
				return text += Mathf.FloorToInt((int)(cnt / (60))) + "分";
			}
			else
			{
				return "0分";
			}
				
		}
	}
}
