/*
 * Tracks which battle UI button is under the pointer through one static hit button that all
 * instances share. Raycast casts from the UI camera against layer 18 and stores the BattleUIButton
 * it hits. When the hit changes, it deactivates the previous active button and activates the new
 * one, which plays that button's Open animation and sound. Each active button then checks itself
 * in LateUpdate every frame. It deactivates once the primary mouse button is released or the
 * pointer leaves it.
 */
using System;
using UnityEngine;

/// <summary>
/// Battle ui button.
/// </summary>
public class BattleUIButton : MonoBehaviour
{
    public enum Type : int
    {
        None = 0,

        ConfirmSkillOk = 10,
        ConfirmSkillCancel = 11,

        SkillSelected = 12,
        SwitchSkillToRight = 13,
        SwitchSkillToLeft = 14,
        SwitchSkillWindow = 15,

        Menu = 20,
        MenuArea = 21,
        MenuLeftArrow = 22,
        MenuRightArrow = 23,
        MenuPopUp = 24,
        MenuPopUpLongTap = 25,

        MenuHelp = 31,
        MenuBack = 32,
        MenuDisplay = 33,
        MenuGiveup = 34,

        MiniMap = 40,

        ReadyBattleStart = 51,
        ReadyBattleBack = 52,

        ResultOk = 61,
        ResultArrowLeft = 62,
        ResultArrowRight = 63,
        ResultDetail = 64,

        BattleUISymbol = 70,

        UICharaThumb = 80,
        UnitCharaThumb = 81,

        UIReadyCharaThumb = 82,

        PopupOk = 90,
        PopupCancel = 91,

        DebugMenuAuto = 100,
        DebugMenuRate = 101,

        PrologueTap = 111,

        Combine = 120,
        CombineCancel = 121,
        CombinePopup = 122,
        CombineCharaThumb = 123,

        MultiSelectPin = 131,
        CoopReadyBattleStart = 141,
        CoopReadyBattleBack = 142,
    }

    [SerializeField]
    private bool useAnimation = false;
    [SerializeField]
    private bool useHighlight = false;
    [SerializeField]
    private bool useSe = false;
    [SerializeField]
    private Type m_type;
    [SerializeField]
    string seTag = string.Empty;


    public bool UseSe
    {
        set
        {
            this.useSe = value;
        }
    }

    private static Camera m_uiCamera = null;
    private static BattleUIButton m_hitButton;

    public Type type
    {
        get
        { return m_type; }
    }

    public static BattleUIButton hitButton
    {
        get
        { return m_hitButton; }
    }

    public static Type hitButtonType
    {
        get
        {
            if (m_hitButton == null)
            { return Type.None; }

            return m_hitButton.type;
        }
    }

    /// <summary>
    /// Returns the type of the button under screenPoint. It returns None when the ray hits nothing
    /// on layer 18 or hits a collider without this component, and both of those cases also clear
    /// the shared hit.
    /// </summary>
    public static Type Raycast(Vector3 screenPoint, Camera camera = null)
    {
        // On the first call the UI camera singleton is used whatever camera is passed. After that,
        // a passed camera replaces it and null falls back to the singleton, and LateUpdate reuses
        // whichever camera was stored last.
        if (m_uiCamera == null)
        { m_uiCamera = Singleton<BattleCameraUI>.I.camera; }
        else
        { m_uiCamera = camera == null ? Singleton<BattleCameraUI>.I.camera : camera; }

        var ray = m_uiCamera.ScreenPointToRay(screenPoint);
        RaycastHit hit;

        // 1 << 18 is a mask with only layer 18 set, so colliders on other layers are ignored.
        if (!Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, 1 << 18))
        {
            m_hitButton = null;

            return Type.None;
        }

        var saveHitButton = m_hitButton;
        m_hitButton = hit.collider.gameObject.GetComponent<BattleUIButton>();

        // The previous button is not deactivated here. Its own LateUpdate sees the cleared shared
        // hit and drops to Deactive without the Close animation.
        if (m_hitButton == null)
        {
            return Type.None;
        }

        // Activation, with its animation and sound, happens only when the hit changes, so repeated
        // calls over the same button do not replay them.
        if (m_hitButton != saveHitButton)
        {
            // Deactive on the old button nulls the shared m_hitButton, so the new hit is kept
            // aside and restored afterwards.
            var newHitButton = m_hitButton;
            if (saveHitButton != null && saveHitButton.m_state == State.Active)
            {
                saveHitButton.Deactive();
            }
            m_hitButton = newHitButton;
            m_hitButton.Active();
        }

        return m_hitButton.type;
    }

    enum State
    {
        Active,
        Deactive
    }

    private State m_state = State.Deactive;

    public void Active()
    {
        m_state = State.Active;

        if (useAnimation && this.animation != null && this.animation["Open"] != null)
        {
            this.animation.Stop();
            this.animation.Play("Open");
        }
        if (useSe && seTag != string.Empty)
        {
            App.PlaySound(seTag);
        }
    }

    public void Deactive()
    {
        m_state = State.Deactive;
        // Clearing the shared hit here means hitButton and hitButtonType report nothing until the
        // next successful Raycast.
        m_hitButton = null;

        if (useAnimation && this.animation != null && this.animation["Close"] != null)
        {
            // PlayQueued lets any running Open animation finish before Close plays.
            this.animation.PlayQueued("Close");
        }
    }

    void OnDisable()
    {
        if (useAnimation && this.animation != null)
        {
            this.animation.Stop();
            this.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Only an Active button does work here. It ends the press when the mouse button is released,
    /// or when a ray from the current mouse position misses layer 18 or hits another object. It
    /// calls Deactive on the shared hit button, which is normally this one.
    /// </summary>
    void LateUpdate()
    {
        if (m_state == State.Deactive)
        {
            return;
        }

        if (m_hitButton == null)
        {
            m_state = State.Deactive;
            return;
        }

        if (Input.GetMouseButton(0) == false)
        {
            m_hitButton.Deactive();
            return;
        }

        var ray = m_uiCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (!Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, 1 << 18))
        {
            m_hitButton.Deactive();
            return;
        }

        if (m_hitButton != hit.collider.gameObject.GetComponent<BattleUIButton>())
        {
            m_hitButton.Deactive();
            return;
        }
    }
}
