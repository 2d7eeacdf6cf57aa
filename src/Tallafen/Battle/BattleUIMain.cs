/*
 * Builds and runs the battle HUD. Init places the UI camera at z -100, fits the screen to it and
 * assigns it as render camera for everything below this object. It then sets up the skill button,
 * enemy counts, combine button, own-side thumbnail list, combine gauge and minimap. The combine
 * button's state lives in isActiveCombineButton and the collider's enabled flag. The gauge
 * callbacks, ShowCombineButton, ActiveCombineButton and HideCombineButton all read or change that
 * state, so Init must run first to fetch the collider and hook the callbacks. Per-turn updates go
 * through ExecuteTurn, and the pause button fades and slides with iTween.
 */
using System;
using System.Linq;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Battle
{
  public class BattleUIMain : BattleUI
  {
    public BattleUIMain_TimeBox TimeBox { get { return m_TimeBox; }}
    public CharaThumbList CharaThumbList { get { return m_uiCharaThumbList; } }
    public BattleUICombineGauge BattleUICombineGauge { get { return m_BattleUICombineGauge; } }
    public MiniMap MiniMap { get { return m_MiniMap; } }
    public Camera MiniMapCamera { get { return m_MiniMapCamera; } }
    public GameObject PauseButton { get { return m_PauseButton.gameObject; } }
    [SerializeField] GameObject m_CombineButton = null;
    Collider m_CombineButtonCollider;
    [SerializeField] SpriteRenderer m_CombineButtonImage = null;
    [SerializeField] GameObject m_CombineButtonStartEffect= null;
    [SerializeField] GameObject m_CombineButtonEffect = null;
    [SerializeField] GameObject m_PauseButton = null;
    [SerializeField] SpriteRenderer m_PauseButtonImage = null;
    [SerializeField] BattleUIMain_TimeBox m_TimeBox = null;
    [SerializeField] MiniMap m_MiniMap = null;
    [SerializeField] Camera m_MiniMapCamera = null;
    [SerializeField] CharaThumbList m_uiCharaThumbList = null;
    [SerializeField] BattleUICombineGauge m_BattleUICombineGauge = null;
    [SerializeField] Sprite m_CombineButtonOn = null;
    [SerializeField] Sprite m_CombineButtonOff = null;
    [SerializeField] BattleUISkillButton m_SkillButton = null;
    [SerializeField] BattleUIEnemyCounts m_EnemyCountIcons;
    bool isActiveCombineButton;

    public void Init()
    {
      // Only the z coordinate changes; x and y are kept from the camera's current position.
      battleController.cameraUI.transform.position = new Vector3(battleController.cameraUI.transform.position.x, battleController.cameraUI.transform.position.y, -100);
      // resize
      var flexibleScreen = GetComponent<FlexibleScreen>();
      flexibleScreen.SetCamera(battleController.cameraUI);
      flexibleScreen.Refresh();
      Util.SetRenderCamerasRecursively(transform, battleController.cameraUI);
      // 戦闘ボタン.
      m_SkillButton.Init();
      // 敵人数表示.
      m_EnemyCountIcons.Init(battleController);

      // combineButton.
      isActiveCombineButton = true;
      // The flag was just set true so the HideCombineButton call below takes its full path. The
      // button object stays active but shows the off sprite, its collider is off and both effects
      // are inactive.
      m_CombineButton.SetActive(true);
      // The collider must be cached here because HideCombineButton and the gauge callbacks use it.
      m_CombineButtonCollider = m_CombineButton.GetComponent<Collider>();
      HideCombineButton();
      /// 自軍.
      m_uiCharaThumbList.Init(battleController.units.Where(u => u.side == (int)battleController.battleData.ownSide).ToList());
      m_BattleUICombineGauge.Init();
      m_MiniMap.Init(battleController.units, battleController.crystals, battleController.battleData.fieldData);
      // UPゲインイベント.
      m_BattleUICombineGauge.OnUpGauge = (gauge) => {
        // Combine is offered when the gauge is at least 2, and there is at least one follow unit
        // but no more than the gauge value. For example, gauge 3 with 2 follow units passes, while
        // gauge 2 with 3 follow units does not.
        if (2 <= gauge && 0 < Unit.currentFollowUnits.Count() && Unit.currentFollowUnits.Count() <= gauge) { 
          if (Unit.currentFollowUnits[0].combineUnitNum == 1) {
            ShowCombineButton(true);
          }
        }
      };
      // DOWNゲインイベント.
      m_BattleUICombineGauge.OnDownGauge = (gauge) => {
        // Below 2 only the sprite and collider are switched off; isActiveCombineButton and the
        // effects are left as they are.
        if (2 <= gauge) { // combineが可能な場合は何もしない.
          return;
        }
        m_CombineButtonImage.sprite = m_CombineButtonOff;
        m_CombineButtonCollider.enabled = false;
      };
      // In multiplayer the pause button is hidden from the start.
      if (battleController.IsMulti) {
        PauseButton.SetActive(false);
      }
    }

    public void ExecuteTurn() {
      m_MiniMap.ExecuteTurn();
      // The minimap updates every turn, but the skill button and enemy counts only do so in PvP.
      if (battleController.IsPvp) {
        m_SkillButton.ExecuteTurn();
        m_EnemyCountIcons.ExecuteTurn();
      }
    }

    public void ShowSkillButton() {
      if (battleController.HideSkillButton) {
        return;
      }
      m_SkillButton.Show();
    }

    public void ShowCombineButton(bool isOn) {
      // A controller-wide flag overrides isOn and forces the button hidden.
      if (battleController.HideCombineButton) {
        HideCombineButton();
        return;
      }
      // Living own-side units that are not combined (combineUnitNum 1) are the candidates.
      var ownUnits = battleController.units.Where(u => u.battleSide == battleController.battleData.ownSide).Where(u => u.combineUnitNum == 1).Where(u => (int)u.hp > 0);
      int ownCnt = ownUnits.Count();
      int ownGatherCrystalCnt = ownUnits.Where(u => (int)u.hp > 0).Where(u => u.inField).Count();
      // Example: isOn true, 3 candidates, gauge 2.5 and 1 candidate in the field opens the button;
      // a gauge of 1.9 keeps it closed.
      bool isOpen = (isOn && ownCnt >= 2 && m_BattleUICombineGauge.Gauge >= 2f && ownGatherCrystalCnt >= 1);
      m_CombineButtonImage.sprite = (isOpen ? m_CombineButtonOn : m_CombineButtonOff);
      m_CombineButtonCollider.enabled = isOpen;
      // Hiding when closed also clears isActiveCombineButton, so the next opening plays the
      // effects again.
      if (!isOpen) {
        HideCombineButton();
      }
      // Effects play only on the change from inactive to open. The start effect is switched off
      // after a timeout of 2, while the looping effect stays on until HideCombineButton.
      if (!isActiveCombineButton && isOpen) {
        isActiveCombineButton = true;
        m_CombineButtonStartEffect.SetActive(true);
        m_CombineButtonEffect.SetActive(true);
        Util.SetTimeout(2, () => { // stop effects.
          m_CombineButtonStartEffect.SetActive(false);
        });
      }
    }

    // ゲージの最大値が収まるのか判定.
    public void ActiveCombineButton() {
      // An already enabled collider is left untouched.
      if (m_CombineButtonCollider.enabled) return;
      var ownUnits = battleController.units.Where(u => u.battleSide == battleController.battleData.ownSide).Where(u => u.combineUnitNum == 1).Where(u => (int)u.hp > 0);
      int ownCnt = ownUnits.Count();
      // This check uses GaugeFinal instead of Gauge, ignores whether units are in the field, and
      // only enables the collider, leaving sprite and effects unchanged.
      bool isActive = (ownCnt >= 2 && m_BattleUICombineGauge.GaugeFinal >= 2f);
      if (isActive) {
        m_CombineButtonCollider.enabled = true;
      }
    }


    public void ShowPauseButton() {
      // The button starts fully transparent and 100 units up. Over 0.2 seconds it fades in while
      // sliding to y 0; at val 0.5 it has alpha 0.5 and y 50.
      m_PauseButtonImage.color = new Color(1, 1, 1, 0);
      m_PauseButton.SetActive(true);
      m_PauseButtonImage.transform.SetLocalPositionY(100.0f);
      // Stopping any running tween first keeps a show and a hide from driving the image at the
      // same time.
      iTween.Stop(m_PauseButton);
      iTween.ValueTo(m_PauseButton, iTween.Hash("from", 0.0f, "to", 1.0f, "time", 0.2f, "easetype", iTween.EaseType.linear, "onupdate", (Action<float>)((val) => {
        m_PauseButtonImage.color = new Color(1, 1, 1, val);
        m_PauseButtonImage.transform.SetLocalPositionY(100.0f * (1 - val));
      }) ));
    }

    public void HideSkillButton() {
      m_SkillButton.Hide();
    }

    public void HideCombineButton() {
      // When already inactive, only the start effect is forced off, which also covers the timeout
      // that switches it off.
      if (!isActiveCombineButton) {
        m_CombineButtonStartEffect.SetActive(false);
        return;
      }
      isActiveCombineButton = false;
      m_CombineButtonImage.sprite = m_CombineButtonOff;
      m_CombineButtonCollider.enabled = false;
      m_CombineButtonStartEffect.SetActive(false);
      m_CombineButtonEffect.SetActive(false);
    }

    public void HideCombineButtonWithoutAnimation() {
      HideCombineButton();
    }

    public void HidePauseButton() {
      iTween.Stop(m_PauseButton);
      // This mirrors ShowPauseButton: it fades out while moving up 100, and the object is
      // deactivated when the tween completes.
      iTween.ValueTo(m_PauseButton, iTween.Hash("from", 0.0f, "to", 1.0f, "time", 0.2f, "easetype", iTween.EaseType.linear, "onupdate", (Action<float>)((val) => {
        m_PauseButtonImage.color = new Color(1, 1, 1, 1 - val);
        m_PauseButtonImage.transform.SetLocalPositionY(100.0f * val);
      }), "oncomplete", (Action)(() => {
        m_PauseButton.SetActive(false);
      }) ));
    }

    public void ResetSkillTimer() {
      // The skill timer is only reset in PvP.
      if (battleController.IsPvp) {
        m_SkillButton.ResetTimer();
      }
    }
  }
}
