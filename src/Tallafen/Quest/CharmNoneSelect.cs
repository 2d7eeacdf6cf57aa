/*
 * Closes the charm view when OnTouchButton is called, and its EventListener touch overrides do
 * nothing. Init must supply the CharmView before any touch.
 */
using UnityEngine;
using Tallafen.Common;
using Tallafen.Farm;
using Tallafen.Quest;

namespace Tallafen.Quest
{
	// チャームをタップした際に表示されるボタン
	public class CharmNoneSelect : Tallafen.Common.EventListener 
	{
		private CharmView m_CharmView;

		public void Init (CharmView charmView)
		{
			m_CharmView = charmView;
		}
		
		
		// タッチスタート
		public override void OnTouchStart( EventDispatcher.MousePosition mPos ) {
		}
		// タッチムーブ
		public override void OnTouchMove( EventDispatcher.MousePosition mPos ) {
		}
		// タッチエンド
		public override void OnTouchEnd( EventDispatcher.MousePosition mPos ) {
		}
		// タッチ
		public override void OnTouch( EventDispatcher.MousePosition mPos ) {
		}

		// タッチされた場合
		public void OnTouchButton()
		{
			m_CharmView.Hide ();
		}
	}
}
