/*
 * Hosts the shop screen: OnInit wires up the child ShopController and FadeAnim and starts hidden,
 * and OnShow resets the controller to MAIN and fades in. The back button steps one level up the
 * shop's state machine, and ForceChangeScene closes whichever sub-view matches the current state
 * before fading back to the farm.
 */
using UnityEngine;
using Tallafen.Common;


namespace Tallafen.Farm
{
	public class ShopView : ViewBase
	{
		private FadeAnim m_FadeAnim;
		public ShopController ShopController { get { return m_Controller; } }
		private ShopController m_Controller;

		protected override void OnInit()
		{
			m_Controller = transform.FindChild("ShopController").GetComponent<ShopController>();
			m_Controller.Init(this);

			m_FadeAnim = GetComponent<FadeAnim>();
			Hide();
		}

		public override void OnShow()
		{
			m_Controller.ChangeState(ShopController.ShopState.MAIN);
			m_FadeAnim.FadeIn(null);
		}

		public override void OnHide()
		{
			m_FadeAnim.FadeOut(null);
		}

		/// <summary>
		/// SELECT and MOLE_SELECT go back to MAIN; CHANGE and MOLE_CHANGE hide their view first and
		/// switch state only in the hide callback, so the list returns after the change view is
		/// gone; MAIN leaves the shop.
		/// </summary>
		public override void OnTouchBackButton()
		{
			switch (m_Controller.GetCurrentStateNo())
			{
				case ShopController.ShopState.MAIN:
					m_FarmController.UiController.SetBackButtonVisible(false);
					m_Controller.ShopMainView.Hide(true, null);
					ChangeStateToFarm();
					break;
				case ShopController.ShopState.SELECT:
					m_Controller.ChangeState(ShopController.ShopState.MAIN);
					break;
				case ShopController.ShopState.CHANGE:
					m_Controller.ChangeItemView.Hide(() => {
						m_Controller.ChangeState(ShopController.ShopState.SELECT);
					});
					break;
				case ShopController.ShopState.MOLE_SELECT:
					m_Controller.ChangeState(ShopController.ShopState.MAIN);
					break;
				case ShopController.ShopState.MOLE_CHANGE:
					m_Controller.ChangeMoleItemView.Hide(() => {
						m_Controller.ChangeState(ShopController.ShopState.MOLE_SELECT);
					});
					break;
				case ShopController.ShopState.ARUGIRA_CHALLENGE:
					m_Controller.ArugiraChallengeView.OnTouchBackButton();
					break;
			}
		}

		/// <summary>
		/// Each shop state hides its own view here without switching the shop state machine, and
		/// the shop then fades out to FARM.
		/// </summary>
		public override void ForceChangeScene(FarmController.FarmState state)
		{
			switch (m_Controller.GetCurrentStateNo())
			{
				case ShopController.ShopState.MAIN:
					m_Controller.ShopMainView.Hide(true, null);
					break;
				case ShopController.ShopState.SELECT:
					m_Controller.SelectItemView.Hide(true);
					break;
				case ShopController.ShopState.CHANGE:
					m_Controller.ChangeItemView.Hide(null);
					break;
				case ShopController.ShopState.MOLE_SELECT:
					m_Controller.SelectMoleItemView.Hide(true);
					break;
				case ShopController.ShopState.MOLE_CHANGE:
					m_Controller.ChangeMoleItemView.Hide(null);
					break;
				case ShopController.ShopState.ARUGIRA_CHALLENGE:
					m_Controller.ArugiraChallengeView.Hide(true);
					break;
			}
			ChangeStateToFarm();
		}

		/// <summary>
		/// The farm state changes only after the fade-out finishes.
		/// </summary>
		public void ChangeStateToFarm()
		{
			m_FadeAnim.FadeOut(() => {
				m_FarmController.ChangeState(FarmController.FarmState.FARM);
			});
		}
	}
}
