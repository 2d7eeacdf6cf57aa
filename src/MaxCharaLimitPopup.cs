/*
 * A popup that slides a frame in over a fading backdrop and, when closed, can send the player to
 * the unit menu, optionally opening a named view there. Init must run before Show or Hide because
 * it sets up the "Fade" and "Frame" children that both of them use. Hide plays both items out, and
 * only when the frame finishes does it run closeCallback and destroy this component. Each button
 * handler starts the hide first, then changes the menu at once without waiting for the animation.
 */
using UnityEngine;
using System;
using Tallafen.Common;

public class MaxCharaLimitPopup : MonoBehaviour
{
	// UIs.
	private UiController			m_UiController;

	private SlideListItemBaseNonCollider	m_FadeItem;
	private SlideListItemBaseNonCollider	m_SlideItem;

	public System.Action closeCallback;

	/// <summary>
	/// Looks up the UiController singleton on first use and reuses the cached reference afterwards.
	/// </summary>
	private UiController GetUiController()
	{
		if( m_UiController == null )
		{
			m_UiController = UiController.GetInstance();
		}
		return m_UiController;
	}

	public void Init()
	{
		// The object is switched on for setup and switched off again at the end of Init, so it
		// stays hidden until Show activates it.
		this.gameObject.SetActive( true );

		Camera uiCamera = GetUiController().camera;

		m_FadeItem = transform.FindChild("Fade").GetComponent<SlideListItemBaseNonCollider>();
		if( m_FadeItem )
		{
			exSpriteBorder spriteBorder = m_FadeItem.GetComponent<exSpriteBorder>();
			// The fade item is initialized only when it also carries an exSpriteBorder, and it is
			// given that sprite's own alpha, where the frame below is given 1.0.
			if( spriteBorder )
			{
				Color orgColor = spriteBorder.color;
				m_FadeItem.Init( null, m_FadeItem.transform.localPosition, 1, false, false, orgColor.a, uiCamera );
			}
		}

		m_SlideItem = gameObject.transform.FindChild("Frame").GetComponent<SlideListItemBaseNonCollider>();
		if( m_SlideItem )
		{
			m_SlideItem.Init( null, m_SlideItem.transform.localPosition, 1, false, true, 1.0f, uiCamera );
		}

		this.gameObject.SetActive( false );
	}

	public void Show()
	{
		this.gameObject.SetActive( true );
		m_FadeItem.Show( true );
		m_SlideItem.Show( true );
	}

	public void Hide()
	{
		m_FadeItem.Hide( true );
		// closeCallback and the Destroy call both run from the frame's completion callback, so
		// they wait until the slide-out ends rather than the fade.
		m_SlideItem.Hide( true, ()=>
		{
			this.closeCallback();
			GameObject.Destroy(this);
		});
	}
	
	public void OnTouchCloseButton()
	{
		Hide();
	}

	public void OnTouchUnitButton()
	{
		Hide();
		GetUiController().OnChangeMenu( UiController.MenuType.Unit, true );
	}

	public void OnTouchExchangeButton()
	{
		Hide();
		// The view name is stored before OnChangeMenu is called, with the same Unit menu change
		// used by the plain unit button.
		GetUiController().NativeSceneManager.NextViewName = "Exchange";
		GetUiController().OnChangeMenu( UiController.MenuType.Unit, true );
	}

	public void OnTouchEnhancementButton()
	{
		Hide();
		GetUiController().NativeSceneManager.NextViewName = "Enhancement";
		GetUiController().OnChangeMenu( UiController.MenuType.Unit, true );
	}

}
