using UnityEngine;
using System;
using Tallafen.Common;

namespace Tallafen.Opening
{
	/// <summary>
	/// タイトル画面。StartButtonでゲーム開始、DeviceChangeButtonで機種変更へ。
	/// A player without data goes to the opening (registration); a registered player is sent to
	/// the current tutorial, or to the farm when none is left.
	/// </summary>
	public class TitleView : ViewBase
	{
		private GameObject m_StartButton;
		private GameObject m_DeviceChangeButton;

		protected override void OnInit()
		{
			m_StartButton = OpeningButton.Create( transform, "StartButton", "OnTouchStartButton" );
			m_DeviceChangeButton = OpeningButton.Create( transform, "DeviceChangeButton", "OnTouchDeviceChangeButton" );
			SetButtonsActive( false );
		}

		public override void OnShow()
		{
			SetButtonsActive( true );
		}

		public override void OnHide()
		{
			SetButtonsActive( false );
		}

		/// <summary>
		/// オープニング(ユーザー登録、オープニングストーリー)を開始する
		/// </summary>
		public void StartOpening()
		{
			OpeningController.ChangeState( OpeningController.ViewState.OPENING );
		}

		/// <summary>
		/// Reloads the player from the server, then sends a player still in a tutorial to it;
		/// callback runs only when no tutorial is left.
		/// </summary>
		public void CheckTutorialEnd( Action callback )
		{
			ModelManager<MyModelManager, MyModel>.I.ClearModel();
			OpeningController.UiController.NativeSceneManager.TutorialManager.StartTutorial( callback );
		}

		public void OnTouchStartButton()
		{
			SetButtonsActive( false );

			// ローカルデータがない場合は登録から
			if ( ModelManager<MyModelManager, MyModel>.I.Json == null )
			{
				StartOpening();
				return;
			}

			CheckTutorialEnd( () => {
				OpeningController.UiController.NativeSceneManager.LoadAssetBundle( () => {
					OpeningController.UiController.OnChangeMenu( UiController.MenuType.Farm, true );
				});
			});
		}

		public void OnTouchDeviceChangeButton()
		{
			OpeningController.ChangeState( OpeningController.ViewState.DEVICE_CHANGE );
		}

		private void SetButtonsActive( bool isActive )
		{
			m_StartButton.SetActive( isActive );
			m_DeviceChangeButton.SetActive( isActive );
		}
	}
}
