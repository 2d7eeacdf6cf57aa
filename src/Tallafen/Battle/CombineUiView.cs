/*
 * Drives the skip button for a combine sequence. Init hides the button during tutorials. Show
 * slides it from y 700 down to 500 over one second and registers its event dispatcher. Hide slides
 * it back and unregisters the dispatcher, and a touch raises OnSkip.
 */
using Tallafen.Battle;
using Tallafen.Common;
using System;
using UnityEngine;

namespace Tallafen.Battle
{
  public class CombineUiView : MonoBehaviour
  {
    private const float MAX_POSITION_SKIP_BUTTON = 700f;
    private const float MIN_POSITION_SKIP_BUTTON = 500f;

    [SerializeField]
    private EventDispatcher m_EventDispatcher;

    [SerializeField]
    private Transform m_SkipButton;

    private UiController m_UiController;
    private bool m_IsEnabled;

    public event Action OnSkip;

    public void Init(UiController controller)
    {
      m_UiController = controller;
      if (Singleton<BattleController>.I.tutorialController != null)
      {
        m_SkipButton.gameObject.SetActive(false);
      }
      else
      {
        TransformWrapper.SetLocalPositionY(m_SkipButton, MAX_POSITION_SKIP_BUTTON);
        m_SkipButton.gameObject.SetActive(true);
      }
    }

    public void Show()
    {
      // The flag turns repeated Show or Hide calls into no-ops, so the dispatcher is added or
      // removed only once per change.
      if (m_IsEnabled)
      {
        return;
      }

      m_IsEnabled = true;
      m_UiController.AddEventDispatcher(m_EventDispatcher);
      TransformWrapper.SetLocalPositionY(m_SkipButton, MAX_POSITION_SKIP_BUTTON);
      iTween.ValueTo(
        m_SkipButton.gameObject,
        iTween.Hash(
          "from", MAX_POSITION_SKIP_BUTTON,
          "to", MIN_POSITION_SKIP_BUTTON,
          "time", 1.0f,
          "easetype", iTween.EaseType.linear,
          "onupdate", (Action<float>)((val) => TransformWrapper.SetLocalPositionY(m_SkipButton, val))));
    }

    public void Hide()
    {
      if (!m_IsEnabled)
      {
        return;
      }

      m_IsEnabled = false;

      iTween.ValueTo(
        m_SkipButton.gameObject,
        iTween.Hash(
          "from", MIN_POSITION_SKIP_BUTTON,
          "to", MAX_POSITION_SKIP_BUTTON,
          "time", 1.0f,
          "easetype", iTween.EaseType.linear,
          "onupdate", (Action<float>)((val) => TransformWrapper.SetLocalPositionY(m_SkipButton, val))));

      // The dispatcher is removed right away, while the button is still sliding out.
      m_UiController.RemoveEventDispatcher(m_EventDispatcher);

    }

    private void OnTouch_Skip()
    {
      // A touch with no subscribers does nothing.
      if (OnSkip != null)
      {
        OnSkip();
      }
    }
  }
}
