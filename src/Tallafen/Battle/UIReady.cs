/*
 * Pre-battle ready screen. Init finds the cameras and the animator, fills the ready list with the
 * own side's units, shows the win text and the boss image and words, and schedules the boss
 * animation. While characters are being chosen, HandleMouseButton routes press, drag and release
 * to OnMouseDown, OnMouseMove and OnMouseUp, which share m_TapType and m_SelectingThumb to drag a
 * thumbnail and then swap it into the regular list. OnSortieAnimationEnd starts the battle after
 * one frame and closes the list. Subclasses can change the counts and the state rules through the
 * virtual members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Battle {
public class UIReady : BattleUI {
	[SerializeField]
	protected TextMesh m_WinText;

	[SerializeField]
	protected GameObject m_BossImage;
	[SerializeField]
	protected TextMesh m_BossWords;

	[SerializeField]
	protected ReadyList m_MyReadyList;

	[SerializeField]
	protected GameObject m_ArrowUp;
	[SerializeField]
	protected GameObject m_ArrowDown;

	/// <summary>
	/// 出撃演出のためだけの白いモデル
	/// </summary>
	[SerializeField]
	protected GameObject m_WhiteOutPlane;
	public GameObject WhiteOutPlane { get { return m_WhiteOutPlane; } }

	/// <summary>
	/// buttonとかが配置されているレタボカメラ
	/// </summary>
	private static Camera m_UiCamera;
	/// <summary>
	/// Found by name once and cached in a static field shared by all instances; if the camera is
	/// destroyed, Unity's null check makes the next access search again.
	/// </summary>
	public static Camera UiCamera { 
		get {
			if(m_UiCamera == null) {
				m_UiCamera = GameObject.Find("CameraUI").GetComponent<Camera>();
			}
			return m_UiCamera;
		}
	}
	/// <summary>
	/// 3Dキャラが配置されているレタボカメラ
	/// </summary>
	private static Camera m_ReadyChara3DCamera;
	public static Camera ReadyChara3DCamera { 
		get {
			if(m_ReadyChara3DCamera == null) {
				m_ReadyChara3DCamera = GameObject.Find("ReadyChara3DCamera").GetComponent<Camera>();
			}
			return m_ReadyChara3DCamera;
		}
	}

	/// <summary>
	/// バトル用のカメラ
	/// </summary>
	[SerializeField]
	protected float m_MainCameraPosZ = -5f;
	protected Camera m_MainCamera;

	protected Animator m_UiReadyAnimator;

	public enum State {
		CharaSelect,
		BattleStart,
	}
	protected State m_State = State.CharaSelect;

    public enum TapType {
        None,
        BattleStart,
		ReadyCharaThumb,
		Back,
    }
    protected TapType m_TapType = TapType.None;

    private GameObject m_SelectingThumb;
    private UnitThumb m_TargetThumb;

	/// <summary>
	/// タッチで駒選択できる数
	/// ガてき戦闘時に30スロット表示するが
	/// 実際に出撃できるキャラ数は貫徹同様5体
	/// </summary>
	protected virtual int ReadyCharaCount { get { return 8; } }

	/// <summary>
	/// 出撃数
	/// </summary>
	protected virtual int RegularCount { get { return 5; } }

	protected virtual int PlayerNum { get { return 1; } }

	/// <summary>
	/// Deck edits are allowed only during CharaSelect; OnMouseDown checks this before it accepts a
	/// thumbnail tap.
	/// </summary>
	protected virtual bool IsCanDeckChange { get { return m_State == State.CharaSelect; } }

	protected virtual void Update()
	{
		// The main camera is found in Init; from then on its local Z is forced to m_MainCameraPosZ
		// every frame, overriding any other change to it.
		if(m_MainCamera != null) {
			m_MainCamera.transform.SetLocalPositionZ(m_MainCameraPosZ);
		}
	}

    public virtual void Init() {
		m_MainCamera = GameObject.Find("CameraMain").GetComponent<Camera>();
		m_UiReadyAnimator = this.gameObject.GetComponent<Animator>();
		GetComponent<FlexibleScreen>().SetCamera(UiCamera);

		// ownSide is cast to int so it can be compared with each unit's side, keeping only the
		// player's units.
		int groupId = (int)battleController.battleData.ownSide;
		var myUnits = battleController.units.Where(u => u.side == groupId).ToList();
		m_MyReadyList.Init(myUnits, RegularCount, ReadyCharaCount, PlayerNum, true);

		m_WinText.text = battleController.battleData.winText;

		if(battleController.battleData.mainBossData != null) {
			m_BossImage.renderer.material.SetTexture("_MainTex",AstHelper.LoadFromCharaAsTexture2D(Ast.Characters, battleController.battleData.mainBossData.charaImageId, AstHelper.CharactersType.BustUP));
			m_BossWords.text = battleController.battleData.mainBossData.readyText;
		}

		// The scroll arrows appear only when there are more own units than sortie slots, e.g. 7
		// units with RegularCount 5.
		bool isWide = RegularCount < myUnits.Count;
		m_ArrowUp.SetActive(isWide);
		m_ArrowDown.SetActive(isWide);

		// The boss animation trigger fires half a second after Init.
		Util.SetTimeout(0.5f, () => m_UiReadyAnimator.SetTrigger("boss"));

		OnOpen();
    }

	public virtual void OnBackKey() {
        OnClose();
	}
	protected virtual void OnOpen() { }
    protected virtual void OnClose() {
        m_MyReadyList.EndDisplay();
    }

    protected virtual void PlaySortie() {
		m_UiReadyAnimator.SetTrigger("sortie");
    }
    public virtual void PlaySortieSE() {
		App.PlaySound("BATTLE_READY_SORTIE", 1f, false);
		m_MyReadyList.AppearMotionAll();
    }

    /// <summary>
    /// Yielding 0 waits one frame before the battle starts.
    /// </summary>
    public virtual IEnumerator OnSortieAnimationEnd() {
		yield return 0;
		_OnSortieAnimationEnd();
    }
    protected virtual void _OnSortieAnimationEnd() {
		battleController.StartBattle(BattleController.State.InBattle);
		OnClose();
    }
    public override void HandleMouseButton()
    {
        if (Input.GetMouseButtonDown(0)) OnMouseDown();
        if (Input.GetMouseButton(0)) OnMouseMove();
        if (Input.GetMouseButtonUp(0)) OnMouseUp();
    }

    /// <summary>
    /// Sets the tap type for this press: Back only during CharaSelect, a thumbnail only when deck
    /// change is allowed and the thumbnail is Idle and on the own side; every other case resets it
    /// to None. The hit type is returned for overrides.
    /// </summary>
    protected virtual BattleUIButton.Type OnMouseDown()
    {
        var hit = BattleUIButton.Raycast(Input.mousePosition);
        switch (hit) {
		case BattleUIButton.Type.ReadyBattleBack:
			if(m_State == State.CharaSelect) m_TapType = TapType.Back;
			break;
        case BattleUIButton.Type.UIReadyCharaThumb:
			if(!IsCanDeckChange) break;	// BattleStart中にバトルスループらしき何か
            var cast = BattleUIButton.hitButton.GetComponent<ReadyCharaThumb>();
            if (cast.CurrentState == ReadyCharaThumb.State.Idle && cast.unit.side == (int)battleController.battleData.ownSide) {
				App.PlaySound("SELECT");
                m_TapType = TapType.ReadyCharaThumb;
                cast.ChangeState(ReadyCharaThumb.State.Tapped);
                m_SelectingThumb = cast.unitCopyImage;
				m_MyReadyList.ClearCurrentReadyTriggers();
            } else {
                m_TapType = TapType.None;
            }
            break;
        default:
            m_TapType = TapType.None;
            break;
        }
        return hit;
    }

    protected virtual void OnMouseMove()
    {
        switch (m_TapType) {
        case TapType.ReadyCharaThumb:
			if (m_State == State.CharaSelect && m_SelectingThumb != null) {
				var originZ = m_SelectingThumb.transform.localPosition;	// 一個上位の要素のZ値を上書きしないように
				// The thumbnail follows the pointer in X and Y through the UI camera, and its
				// saved local Z is put back afterwards.
				m_SelectingThumb.transform.position = UiCamera.ScreenToWorldPoint(Input.mousePosition);
				m_SelectingThumb.transform.SetLocalPositionZ(originZ.z);
			}
            break;
        }
    }

    protected virtual void OnMouseUp()
    {
        switch (m_TapType) {
		// Back is set only during CharaSelect, so this release closes the list through OnBackKey.
		case TapType.Back:
			OnBackKey();
			break;
        case TapType.ReadyCharaThumb:
			if (m_State == State.CharaSelect && m_SelectingThumb != null) {
				// どんな操作してもTouchUpは来るので状態確認
				var thumb = m_SelectingThumb.transform.parent.GetComponent<ReadyCharaThumb>();
				// The swap happens only if the thumbnail is still Tapped on release; the selection
				// is cleared either way, so the next drag starts fresh.
				if(thumb.CurrentState == ReadyCharaThumb.State.Tapped) {
					m_MyReadyList.ChangeRegularList(thumb);
				}
				m_SelectingThumb = null;
			}
            break;
        }
    }
}
}
