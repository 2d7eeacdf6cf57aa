#region Using

using System;
using System.Collections;
using UnityEngine;

#endregion

namespace Tallafen.Battle
{
	/// <summary>
	/// Class coop user interface result.
	/// </summary>
	public class CoopUiResult : BattleUIResultStory
	{		
		/// <summary>
		/// Shows the result enu.
		/// </summary>
		/// <returns>The result enu.</returns>
		protected override IEnumerator ShowResultEnu()
		{
			// ウインドウを表示
			ShowInnerFrame();
			
			// Each yield lets one frame pass between starting an animation and waiting for it to
			// finish.
			yield return null;

			// リザルト演出中
			isPlayingResult = true;
		
			// ダメージ表示
			DestroyCountUpAnimation();

			yield return null;

			// ダメージカウントアップ待ち
			DestroyCountUpAnimationComplete();
			
			// クリアタイム表示
			ClearTimeCountUpAnimation();

			yield return null;

			// クリアタイム表示待ち
			ClearTimeCountUpAnimationComplete();
			
			// その他表示
			EtcCountUpAnimation();

			yield return null;
			
			// その他表示待ち
			EtcCountUpAnimationComplete();

			// 合計表示
			SumCountUpAnimation();

			yield return null;

			// 合計表示待ち
			SumCountUpAnimationComplete();
				
			// アイテム表示
			ShowGetItems();

			yield return null;
			
			// アイテム表示待ち
			ShowGetItemsComplete();
			
			// OK
			ShowOkButton();
		}


		/// <summary>
		/// Shows the ok button.
		/// </summary>
		protected override void ShowOkButton()
		{
			// Moving the button into view ends the result sequence; the position is fixed for this
			// layout.
			m_resultOkButton.transform.localPosition = new Vector3(0f, -525f, -1f);
			
			// リザルト演出おわり
			isPlayingResult = false;
		}

		/// <summary>
		/// Raises the ok button event.
		/// </summary>
		protected override void OnOkButton()
		{
			ResetTrigger();
			
			m_resultButtonAnimator.SetTrigger("touch");
			// The animation trigger plays on every tap, but only the first tap closes the battle.
			if(isHelpPopup)
				return;
			
			isHelpPopup = true;
			App.PlaySound("OK", 1f, false);	
			
			Action action = () =>
			{
				if (m_clearIncentiveBox != null)
				{
					Destroy(m_clearIncentiveBox);
				}
				battleController.Close(string.Empty, false);
			};
			// Closing is delayed by one second so the touch animation and the sound can play.
			Util.SetTimeout(1f, action);
		}
	}
}
