/*
 * Runs a scripted tutorial on the unit screen as a nested state machine: story episodes play
 * between steps, and the steps block nearby input while a tap effect points at the control being
 * taught. _ChangeState runs the old state's _Exit method, stores the new value in m_State and then
 * runs the new state's _Init method, and _UpdateState polls whichever state is current.
 * Transitions come from popup answers, episode completion callbacks, scene callbacks that pause at
 * scene number 1, and polls of UnitController's state or EnhancementView flags. Most _Init methods
 * that switch off colliders, the back button or the event dispatcher have an _Exit that switches
 * them back on. Confirming a skip sets m_Skip, which goes straight to reporting completion and
 * ends without the remaining episodes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Units
{
  /// <summary>
  /// The tutorial walks through base selection, the plus button, material selection and the start
  /// button. It reads Owner for the unit controller, episode creation and tap effects, and it uses
  /// Owner's UI objects for collider and visibility switches.
  /// </summary>
  public class State_Tutorial_Compo : State<UnitTutorialController> {
    // エピソード 進化
    private static readonly int EPISODE_NO1 = 1047;
    /// <summary>
    /// Each EPISODE_NO value is used only as a key into the dictionary passed to
    /// GetTutorialCompoEpisodes' callback. Indexing a Dictionary with a missing key throws
    /// KeyNotFoundException, so a key absent from that data stops its episode chain at that point.
    /// </summary>
    private static readonly int EPISODE_NO2 = 1048;
    private static readonly int EPISODE_NO3 = 1049;
    private static readonly int EPISODE_NO4 = 1050;
    private static readonly int EPISODE_NO5 = 1051;
    private static readonly int EPISODE_NO6 = 1052;
    private static readonly int EPISODE_NO7 = 1053;
    private static readonly int EPISODE_NO8 = 1054;
    private static readonly int EPISODE_NO9 = 1055;
    private static readonly int EPISODE_NO10 = 1056;
    private static readonly int EPISODE_NO11 = 1057;
    private static readonly int EPISODE_NO12 = 1058;
    private static readonly int EPISODE_NO13 = 1059;
    private static readonly int EPISODE_NO14 = 1060;
    private static readonly int EPISODE_NO15 = 1061;
    private static readonly int EPISODE_NO16 = 1062;
    private static readonly int EPISODE_NO17 = 1063;
    private static readonly int EPISODE_NO18 = 1064;
    private static readonly int EPISODE_NO19 = 1065;
    private static readonly int EPISODE_NO20 = 1067;
    private static readonly int EPISODE_NO21 = 1068;
      
    /// <summary>
    /// The declaration order here is not what drives the flow. Each step names its successor
    /// explicitly in a _ChangeState call. For example, State_CompoComplete leads to State_End or
    /// State_WaitCompoResult depending on m_Skip.
    /// </summary>
    private enum StateCompo
    {
      State_Confirm,
      State_FinalAnswer,
      State_Episode1,
      State_TapCompoTop,            // 進化のトップに戻る
      State_Episode2,
      State_SelectBaseChara,        // 進化ベースキャラを選択
      State_Episode3,
      State_SelectPlusButton,       // +ボタンを選択
      State_Episode4,
      State_SelectMaterialChara,    // 素材キャラを選択
      State_Episode5,
      State_TapCompoButton,         // 進化開始ボタンを選択
      State_CompoComplete,          // 進化が完了する
      State_WaitCompoResult,
      State_Episode6,
      State_End
    }

    private readonly int SECTION_ID = 99997;
    /// <summary>
    /// Compared against each thumbnail's charaThumbInfo.cId in _InitSelectBaseChara. Only
    /// thumbnails with this id keep their collider and get the tap mark.
    /// </summary>
    public const int SELECT_CHARA_ID = 230004;

    /// <summary>
    /// This starting value matters on entry. OnEnter's first _ChangeState calls _ExitState while
    /// m_State still holds it, so _ExitTapCompoTop runs once. That hides the no-mark tap effect and
    /// re-enables the footer and top-view colliders just before _InitConfirm disables them again.
    /// </summary>
    private StateCompo m_State = StateCompo.State_TapCompoTop;
    /// <summary>
    /// Set only when the player confirms skipping in State_FinalAnswer. _NextToState reads it after
    /// completion is reported: true goes to State_End, false goes to State_WaitCompoResult for the
    /// final episodes.
    /// </summary>
    private bool m_Skip;

    public State_Tutorial_Compo()
    {
    }

    /// <summary>
    /// The reset must come before _ChangeState. A second entry would otherwise reuse a skip choice
    /// left over from an earlier run. The header's leader and cookie colliders stay off for the
    /// whole tutorial; they are turned back on by OnExit and also by _InitEnd.
    /// </summary>
    public override void OnEnter()
    {
      m_Skip = false;
      _ChangeState(StateCompo.State_Confirm);
      
      Owner.UnitController.UiController.UiHeader.SetLeaderCharaCollider(false);
      Owner.UnitController.UiController.UiHeader.SetCookieCollider(false);
    }

    /// <summary>
    /// Undoes only the header switches made in OnEnter. Footer, top-view and list colliders are
    /// restored by the _Exit method of whatever inner state was current when they were switched.
    /// </summary>
    public override void OnExit()
    {
      Owner.UnitController.UiController.UiHeader.SetLeaderCharaCollider(true);
      Owner.UnitController.UiController.UiHeader.SetCookieCollider(true);
    }

    /// <summary>
    /// All per-frame or per-tick progress goes through _UpdateState. States whose _Update method is
    /// empty advance only through popup or episode callbacks.
    /// </summary>
    private void Update()
    {
      _UpdateState();
    }

    // --------------------------------------------------------

    // エピソード用コールバック
    private void EpisodeSceneCallback(Tallafen.Episode.EpisodeScenePlayer episodeScenePlayer)
    {
      // Registered in each _InitEpisode method for simple scenes. Its only effect is to make a
      // hidden background visible again; it never changes the tutorial state.
      var player = episodeScenePlayer as Tallafen.Episode.EpisodeSceneSimplePlayer;
      var scene = player.GetCurrentEpisodeScene();

      if (player != null)
      {
        if (player.BgVisible == false)
        {
          player.BgVisible = true;
        }
      }
    }

    /// <summary>
    /// The order is load-bearing. _ExitState must run while m_State still names the old state so
    /// its cleanup undoes the right switches, and _InitState must run after the assignment so it
    /// sets up the new one. Callbacks that call this from inside an _Init method still get a
    /// matching exit.
    /// </summary>
    private void _ChangeState(StateCompo state)
    {
      _ExitState();

      m_State = state;
      
      _InitState();
    }

    private void _InitState()
    {
      // A value missing from this switch would run no setup at all. The same holds for the update
      // and exit switches below, so a new step needs a case in all three.
      switch (m_State)
      {
      case StateCompo.State_Confirm:      _InitConfirm(); break;
      case StateCompo.State_FinalAnswer:  _InitFinalAnswer(); break;
      case StateCompo.State_Episode1:     _InitEpisode1(); break;
      case StateCompo.State_TapCompoTop:      _InitTapCompoTop(); break;
      case StateCompo.State_Episode2: _InitEpisode2(); break;
      case StateCompo.State_SelectBaseChara:      _InitSelectBaseChara(); break;
      case StateCompo.State_Episode3: _InitEpisode3(); break;
      case StateCompo.State_SelectPlusButton: _InitSelectPlusButton(); break;
      case StateCompo.State_Episode4: _InitEpisode4(); break;
      case StateCompo.State_SelectMaterialChara: _InitSelectMaterialChara(); break;
      case StateCompo.State_Episode5: _InitEpisode5(); break;
      case StateCompo.State_TapCompoButton:       _InitTapCompoButton(); break;
      case StateCompo.State_CompoComplete:      _InitCompoComplete(); break;
      case StateCompo.State_WaitCompoResult: _InitWaitCompoResult(); break;
      case StateCompo.State_Episode6: _InitEpisode6(); break;
      case StateCompo.State_End: _InitEnd(); break;
      }
    }

    private void _UpdateState()
    {
      switch (m_State)
      {
      case StateCompo.State_Confirm:      _UpdateConfirm(); break;
      case StateCompo.State_FinalAnswer:  _UpdateFinalAnswer(); break;
      case StateCompo.State_Episode1:     _UpdateEpisode1(); break;
      case StateCompo.State_TapCompoTop:      _UpdateTapCompoTop(); break;
      case StateCompo.State_Episode2: _UpdateEpisode2(); break;
      case StateCompo.State_SelectBaseChara:      _UpdateSelectBaseChara(); break;
      case StateCompo.State_Episode3: _UpdateEpisode3(); break;
      case StateCompo.State_SelectPlusButton: _UpdateSelectPlusButton(); break;
      case StateCompo.State_Episode4: _UpdateEpisode4(); break;
      case StateCompo.State_SelectMaterialChara: _UpdateSelectMaterialChara(); break;
      case StateCompo.State_Episode5: _UpdateEpisode5(); break;
      case StateCompo.State_TapCompoButton:       _UpdateTapCompoButton(); break;
      case StateCompo.State_CompoComplete:      _UpdateCompoComplete(); break;
      case StateCompo.State_WaitCompoResult: _UpdateWaitCompoResult(); break;
      case StateCompo.State_Episode6: _UpdateEpisode6(); break;
      case StateCompo.State_End: _UpdateEnd(); break;
      }
    }

    private void _ExitState()
    {
      switch (m_State)
      {
      case StateCompo.State_Confirm:      _ExitConfirm(); break;
      case StateCompo.State_FinalAnswer:  _ExitFinalAnswer(); break;
      case StateCompo.State_Episode1:     _ExitEpisode1(); break;
      case StateCompo.State_TapCompoTop:      _ExitTapCompoTop(); break;
      case StateCompo.State_Episode2: _ExitEpisode2(); break;
      case StateCompo.State_SelectBaseChara:      _ExitSelectBaseChara(); break;
      case StateCompo.State_Episode3: _ExitEpisode3(); break;
      case StateCompo.State_SelectPlusButton: _ExitSelectPlusButton(); break;
      case StateCompo.State_Episode4: _ExitEpisode4(); break;
      case StateCompo.State_SelectMaterialChara: _ExitSelectMaterialChara(); break;
      case StateCompo.State_Episode5: _ExitEpisode5(); break;
      case StateCompo.State_TapCompoButton:       _ExitTapCompoButton(); break;
      case StateCompo.State_CompoComplete:      _ExitCompoComplete(); break;
      case StateCompo.State_WaitCompoResult: _ExitWaitCompoResult(); break;
      case StateCompo.State_Episode6: _ExitEpisode6(); break;
      case StateCompo.State_End: _ExitEnd(); break;
      }
    }

    // 開始の確認
    private void _InitConfirm()
    {
      // Deactivates any episode controller the owner already holds, so no leftover scene is
      // visible while the confirmation popup is open.
      if (Owner.EpisodeController != null) Owner.EpisodeController.gameObject.SetActive(false);

      // フッター
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Farm, false);
      // The footer menus and top-view buttons are made non-collidable so the only thing that can
      // be answered is the popup. _ExitConfirm re-enables exactly this set of controls.
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Quest, false);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Unit, false);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Status, false);

      // ユニットトップ
      Owner.UnitController.TopView.SetPartyButtonCollider(false);
      Owner.UnitController.TopView.SetExpChangeButtonCollider(false);
      Owner.UnitController.TopView.SetLevelUpButtonCollider(false);
      Owner.UnitController.TopView.SetCompoButtonCollider(false);
      Owner.UnitController.TopView.SetCollectionButtonCollider(false);
      Owner.UnitController.TopView.SetCharaCountButtonCollider(false);

      // 確認のポップアップ開く
      Common.PopupDialog.I.OpenTutorialConfirm(Util.Translate("TUTORIAL_TITLE_COMPO"), (Common.PopupDialog.ButtonType bType) =>
      {
        // YesNo判定
        switch (bType)
        {
            // Ok starts the tutorial at State_Episode1. Any other button type, whatever the dialog
            // returns for cancel or close, falls to default and asks whether to skip.
            case Common.PopupDialog.ButtonType.Ok:
            {
              _ChangeState(StateCompo.State_Episode1);
              break;
            }

            default:
            {
              _ChangeState(StateCompo.State_FinalAnswer);
              break;
            }
          }
      });
    }

    private void _UpdateConfirm()
    {
    }
    
    /// <summary>
    /// Runs whenever the popup answer moves the machine on. It restores every control _InitConfirm
    /// disabled, before the next state's _Init applies its own restrictions.
    /// </summary>
    private void _ExitConfirm()
    {
      // フッター
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Farm, true);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Quest, true);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Unit, true);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Status, true);

      // ユニットトップ
      Owner.UnitController.TopView.SetPartyButtonCollider(true);
      Owner.UnitController.TopView.SetExpChangeButtonCollider(true);
      Owner.UnitController.TopView.SetLevelUpButtonCollider(true);
      Owner.UnitController.TopView.SetCompoButtonCollider(true);
      Owner.UnitController.TopView.SetCollectionButtonCollider(true);
      Owner.UnitController.TopView.SetCharaCountButtonCollider(true);
    }
    
    // キャンセル確認
    private void _InitFinalAnswer()
    {
      // フッター
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Farm, false);
      // This is the same lockout as in _InitConfirm, re-applied here because _ExitConfirm has just
      // turned everything back on during the transition.
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Quest, false);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Unit, false);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Status, false);

      // ユニットトップ
      Owner.UnitController.TopView.SetPartyButtonCollider(false);
      Owner.UnitController.TopView.SetExpChangeButtonCollider(false);
      Owner.UnitController.TopView.SetLevelUpButtonCollider(false);
      Owner.UnitController.TopView.SetCompoButtonCollider(false);
      Owner.UnitController.TopView.SetCollectionButtonCollider(false);
      Owner.UnitController.TopView.SetCharaCountButtonCollider(false);

      // 確認のポップアップ開く
      Common.PopupDialog.I.OpenYesNo(Util.Translate("TUTORIAL_ALERT_UNIT"), (Common.PopupDialog.ButtonType bType) =>
      {
        // YesNo判定
        switch (bType)
        {
            // Yes sets m_Skip and jumps to State_CompoComplete, so completion is still reported to
            // the tutorial manager, then _NextToState ends the tutorial. No returns to
            // State_Confirm, which reopens the first popup. Other button types leave the state
            // unchanged.
            case Common.PopupDialog.ButtonType.Yes:
            {
              // スキップ
              m_Skip = true;
              _ChangeState(StateCompo.State_CompoComplete);
              break;
            }

            case Common.PopupDialog.ButtonType.No:
            {
              // 開始確認に戻る
              _ChangeState(StateCompo.State_Confirm);
              break;
            }
          }
      });
    }
    
    private void _UpdateFinalAnswer()
    {
    }
    
    /// <summary>
    /// Mirrors _ExitConfirm, so whichever answer is chosen, the footer and top view are usable
    /// again before the next _Init runs.
    /// </summary>
    private void _ExitFinalAnswer()
    {
      // フッター
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Farm, true);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Quest, true);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Unit, true);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Status, true);

      // ユニットトップ
      Owner.UnitController.TopView.SetPartyButtonCollider(true);
      Owner.UnitController.TopView.SetExpChangeButtonCollider(true);
      Owner.UnitController.TopView.SetLevelUpButtonCollider(true);
      Owner.UnitController.TopView.SetCompoButtonCollider(true);
      Owner.UnitController.TopView.SetCollectionButtonCollider(true);
      Owner.UnitController.TopView.SetCharaCountButtonCollider(true);
    }
    // エピソード1

    private void _InitEpisode1()
    {
      // Event dispatching is switched off while the episodes play and switched back on in
      // _ExitEpisode1. Every episode state uses this same pairing.
      Util.HandleEventDispatcher(false); 

      // エピソードデータ生成
      Tallafen.Episode.EpisodeController episodeController = Owner.CreateEpisodeController();
      // Each episode state builds a fresh controller through Owner. The scene callback is
      // registered before playback starts, so it is in place for the first simple scene.
      episodeController.SetEpisodeSceneCallback(Tallafen.Episode.EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback);
      Owner.UnitController.UnitTutorialController.GetTutorialCompoEpisodes((Dictionary<int, Tallafen.Episode.EpisodeInfo> episodeInfos) =>
      {
        // The episodes are chained through completion callbacks: EPISODE_NO1 plays, then
        // EPISODE_NO2, and only when the second finishes does the tutorial move to
        // State_TapCompoTop. This is the only chain in the tutorial that passes true as the third
        // argument.
        episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO1], true, true, false, false, () =>
        {
          episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO2], true, true, false, false, () =>
          {
            _ChangeState(StateCompo.State_TapCompoTop);
          });
        });
      });

      // フッター
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Farm, false);
      // These collider switches run right after the episode request is made, not after the
      // episodes finish. The top view therefore stays locked while the episodes play.
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Quest, false);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Unit, false);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Status, false);

      // ユニットトップ
      Owner.UnitController.TopView.SetPartyButtonCollider(false);
      Owner.UnitController.TopView.SetExpChangeButtonCollider(false);
      Owner.UnitController.TopView.SetLevelUpButtonCollider(false);
      Owner.UnitController.TopView.SetCompoButtonCollider(false);
      Owner.UnitController.TopView.SetCollectionButtonCollider(false);
      Owner.UnitController.TopView.SetCharaCountButtonCollider(false);
    }

    private void _UpdateEpisode1()
    {
    }
    
    /// <summary>
    /// Restores the dispatcher and every control locked in _InitEpisode1. It runs just before
    /// _InitTapCompoTop, which locks everything again except the compo button.
    /// </summary>
    private void _ExitEpisode1()
    {
      Util.HandleEventDispatcher(true); 

      // フッター
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Farm, true);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Quest, true);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Unit, true);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Status, true);

      // ユニットトップ
      Owner.UnitController.TopView.SetPartyButtonCollider(true);
      Owner.UnitController.TopView.SetExpChangeButtonCollider(true);
      Owner.UnitController.TopView.SetLevelUpButtonCollider(true);
      Owner.UnitController.TopView.SetCompoButtonCollider(true);
      Owner.UnitController.TopView.SetCollectionButtonCollider(true);
      Owner.UnitController.TopView.SetCharaCountButtonCollider(true);
    }

    // 進化タップガイド
    private void _InitTapCompoTop()
    {
      // フッター
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Farm, false);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Quest, false);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Unit, false);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Status, false);

      // ユニットトップ
      Owner.UnitController.TopView.SetPartyButtonCollider(false);
      Owner.UnitController.TopView.SetExpChangeButtonCollider(false);
      Owner.UnitController.TopView.SetLevelUpButtonCollider(false);
      // The compo button is the only top-view control left collidable, so it is the one way off
      // the top screen apart from anything _InitTapCompoTop does not lock.
      Owner.UnitController.TopView.SetCompoButtonCollider(true);
      Owner.UnitController.TopView.SetCollectionButtonCollider(false);
      Owner.UnitController.TopView.SetCharaCountButtonCollider(false);

      // The tap effect on the compo button appears 0.6 seconds later rather than immediately. The
      // timeout callback does not check m_State when it fires.
      Util.SetTimeout(() =>
      {
        Owner.ShowTapEffectNoMark(Owner.UnitController.TopView.CompoButton.transform, 0f, -5f);
      }, 0.6f);
    }

    private void _UpdateTapCompoTop()
    {
      // The collection button collider is switched off again on every poll, not only once in
      // _InitTapCompoTop. This keeps it off even if something else re-enables it while this step
      // is active.
      Owner.UnitController.TopView.SetCollectionButtonCollider(false);

      // ユニットリストに変化したら終了
      if (Owner.UnitController.GetCurrentStateNo() != UnitController.UnitState.TOP)
      {
        // The step finishes as soon as the unit screen leaves TOP for any reason. It does not
        // check which screen was opened.
        _ChangeState(StateCompo.State_Episode2);
      }
    }

    // 進化タップガイド
    private void _ExitTapCompoTop()
    {
      // Clears the no-mark effect started by the delayed call in _InitTapCompoTop, then restores
      // every collider that step disabled.
      Owner.HideTapEffectNoMark();
      
      // フッター
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Farm, true);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Quest, true);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Unit, true);
      Owner.UnitController.UiController.UiFooter.SetCollideEnable(Common.UiController.MenuType.Status, true);

      // ユニットトップ
      Owner.UnitController.TopView.SetPartyButtonCollider(true);
      Owner.UnitController.TopView.SetExpChangeButtonCollider(true);
      Owner.UnitController.TopView.SetLevelUpButtonCollider(true);
      Owner.UnitController.TopView.SetCompoButtonCollider(true);
      Owner.UnitController.TopView.SetCollectionButtonCollider(true);
      Owner.UnitController.TopView.SetCharaCountButtonCollider(true);
    }

    // エピソード2
    private void _InitEpisode2()
    {
      // The back button is hidden so the player cannot leave the list while the episodes play.
      // _ExitEpisode2 shows it again.
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(false);
      
      Util.HandleEventDispatcher(false); 

      // エピソードデータ生成
      Tallafen.Episode.EpisodeController episodeController = Owner.CreateEpisodeController();
      episodeController.SetEpisodeSceneCallback(Tallafen.Episode.EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback);
      Owner.UnitController.UnitTutorialController.GetTutorialCompoEpisodes((Dictionary<int, Tallafen.Episode.EpisodeInfo> episodeInfos) =>
      {
        // EPISODE_NO3 plays under the plain callback. Then a new controller with
        // EpisodeSceneCallback2 plays EPISODE_NO4, whose completion callback is empty. This state
        // moves on only when EpisodeSceneCallback2 sees scene number 1.
        episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO3], true, false, false, false, () =>
        {
          episodeController = Owner.CreateEpisodeController();
          episodeController.SetEpisodeSceneCallback(Tallafen.Episode.EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback2);
          episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO4], true, false, false, false, () =>
          {
          });
        });
      });
    }

    private void _UpdateEpisode2()
    {
    }
    
    private void _ExitEpisode2()
    {
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(true);
      
      Util.HandleEventDispatcher(true); 
    }


    // エピソード用コールバック
    private void EpisodeSceneCallback2(Tallafen.Episode.EpisodeScenePlayer episodeScenePlayer)
    {
      // Besides the background fix, this watches for scene 1 of the episode to reach Wait or
      // WaitingVoice. It then pauses the player and switches to State_SelectBaseChara. The episode
      // stays paused on screen while the base character is chosen. Other scene numbers and states
      // change nothing.
      var player = episodeScenePlayer as Tallafen.Episode.EpisodeSceneSimplePlayer;
      var scene = player.GetCurrentEpisodeScene();

      if (player != null)
      {
        if (player.BgVisible == false)
        {
          player.BgVisible = true;
        }
      }

      if (scene != null)
      {
        // シーン開始待機状態
        if (player.state == Tallafen.Episode.EpisodeSceneSimplePlayer.State.Wait || player.state == Tallafen.Episode.EpisodeSceneSimplePlayer.State.WaitingVoice)
        {
          Tallafen.Episode.EpisodeSceneSimple body = scene.bodyObject as Tallafen.Episode.EpisodeSceneSimple;
          var number = scene.number;

          switch (number)
          {
            case 1:
            {
              // Pausing before the state change leaves the episode waiting mid-play.
              // _UpdateSelectBaseChara later deactivates Owner.EpisodeController when the list is
              // left.
              player.SetState(Tallafen.Episode.EpisodeSceneSimplePlayer.State.Pause);
             
              _ChangeState(StateCompo.State_SelectBaseChara);

              break;
            }
          }
        }
        else
        {
        }
      }
    }

    private void _InitSelectBaseChara()
    {
      // ヘッダー
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(false);

      // ソートボタン
      Owner.UnitController.ListView.SortFilter.SetSortButtonsCollider(false);

      List<Common.CharaThumbCommon> copyUserCharas = Owner.UnitController.ListView.m_userCharas;

      // Walks every thumbnail in the list view. A thumbnail whose cId equals SELECT_CHARA_ID gets
      // the tap mark at offset (-15, -50); every other one has its BoxCollider2D turned off. If no
      // thumbnail matches, nothing in the list can be tapped, and the list never leaves LIST
      // through a thumbnail tap.
      for (int k1 = 0; k1 < copyUserCharas.Count; k1++)
      {
        var charaThumb = copyUserCharas[k1];

        if (charaThumb.charaThumbInfo.cId == SELECT_CHARA_ID)
        {
          var titleCharaChara1 = charaThumb.gameObject;
          Owner.ShowTapEffectMark(titleCharaChara1.transform, -15f, -50f);
        }
        else
        {
          var charaThumbCollider = charaThumb.transform.GetComponent<BoxCollider2D>();
          charaThumbCollider.enabled = false;
        }
      }
    }
    
    private void _UpdateSelectBaseChara()
    {
      // Any change away from LIST ends this step. The paused episode controller is deactivated
      // first so it does not stay on screen during State_Episode3.
      if (Owner.UnitController.GetCurrentStateNo() != UnitController.UnitState.LIST)
      {
        Owner.EpisodeController.gameObject.SetActive(false);
        _ChangeState(StateCompo.State_Episode3);
      }
    }

    private void _ExitSelectBaseChara()
    {
      // ヘッダー
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(true);
      
      // ソートボタン
      Owner.UnitController.ListView.SortFilter.SetSortButtonsCollider(true);

      // Re-enables the BoxCollider2D on every thumbnail in the list, including the selected one
      // whose collider was never turned off. This relies on the list holding the same thumbnails
      // as when _InitSelectBaseChara ran.
      List<Common.CharaThumbCommon> copyUserCharas = Owner.UnitController.ListView.m_userCharas;

      for (int k1 = 0; k1 < copyUserCharas.Count; k1++)
      {
        var charaThumb = copyUserCharas[k1];
        var charaThumbCollider = charaThumb.transform.GetComponent<BoxCollider2D>();
        charaThumbCollider.enabled = true;
      }
      Owner.HideTapEffectMark();
    }

    // エピソード3
    private void _InitEpisode3()
    {
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(false);
      
      Util.HandleEventDispatcher(false); 

      // エピソードデータ生成
      Tallafen.Episode.EpisodeController episodeController = Owner.CreateEpisodeController();
      // EPISODE_NO5 plays under the plain callback. Then EPISODE_NO6 plays on a new controller
      // with EpisodeSceneCallback3, which moves the tutorial on at scene number 1.
      episodeController.SetEpisodeSceneCallback(Tallafen.Episode.EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback);
      Owner.UnitController.UnitTutorialController.GetTutorialCompoEpisodes((Dictionary<int, Tallafen.Episode.EpisodeInfo> episodeInfos) =>
      {
        episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO5], true, false, false, false, () =>
        {
          episodeController = Owner.CreateEpisodeController();
          episodeController.SetEpisodeSceneCallback(Tallafen.Episode.EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback3);
          episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO6], true, false, false, false, () =>
          {
          });
        });
      });
    }

    private void _UpdateEpisode3()
    {
    }
    
    private void _ExitEpisode3()
    {
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(true);
      
      Util.HandleEventDispatcher(true); 
    }

    // エピソード用コールバック
    private void EpisodeSceneCallback3(Tallafen.Episode.EpisodeScenePlayer episodeScenePlayer)
    {
      // Same pattern as EpisodeSceneCallback2, but scene 1 here pauses the player and leads to
      // State_SelectPlusButton.
      var player = episodeScenePlayer as Tallafen.Episode.EpisodeSceneSimplePlayer;
      var scene = player.GetCurrentEpisodeScene();

      if (player != null)
      {
        if (player.BgVisible == false)
        {
          player.BgVisible = true;
        }
      }

      if (scene != null)
      {
        // シーン開始待機状態
        if (player.state == Tallafen.Episode.EpisodeSceneSimplePlayer.State.Wait || player.state == Tallafen.Episode.EpisodeSceneSimplePlayer.State.WaitingVoice)
        {
          Tallafen.Episode.EpisodeSceneSimple body = scene.bodyObject as Tallafen.Episode.EpisodeSceneSimple;
          var number = scene.number;

          switch (number)
          {
            case 1:
            {
              player.SetState(Tallafen.Episode.EpisodeSceneSimplePlayer.State.Pause);
              _ChangeState(StateCompo.State_SelectPlusButton);

              break;
            }
          }
        }
        else
        {
        }
      }
    }

    private void _InitSelectPlusButton()
    {
      // ヘッダー
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(false);

      // The target is found by the child name "partyPlus" under the compo circle. If no such child
      // exists, FindChild returns null and reading .gameObject throws before the tap mark is
      // shown.
      var tapPoint = Owner.UnitController.EnhancementView.compoCircle.transform.FindChild("partyPlus").gameObject;
      Owner.ShowTapEffectMark(tapPoint.transform, 0f, -5f);
    }
    
    private void _UpdateSelectPlusButton()
    {
      // ベースリストが開いたら終了
      if (Owner.UnitController.GetCurrentStateNo() != UnitController.UnitState.ENHANCEMENT)
      {
        Owner.EpisodeController.gameObject.SetActive(false);
        _ChangeState(StateCompo.State_Episode4);
      }
    }

    private void _ExitSelectPlusButton()
    {
      // ヘッダー
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(true);

      Owner.HideTapEffectMark();
    }
    
    // エピソード4
    private void _InitEpisode4()
    {
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(false);

      Util.HandleEventDispatcher(false); 

      // エピソードデータ生成
      Tallafen.Episode.EpisodeController episodeController = Owner.CreateEpisodeController();
      // Three episodes play in sequence: EPISODE_NO7, then EPISODE_NO8 on the same controller,
      // then EPISODE_NO9 on a new controller with EpisodeSceneCallback4. The BGM volume is set to
      // 0.7 after each one finishes, and the final completion callback does nothing else; the
      // transition comes from EpisodeSceneCallback4.
      episodeController.SetEpisodeSceneCallback(Tallafen.Episode.EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback);
      Owner.UnitController.UnitTutorialController.GetTutorialCompoEpisodes((Dictionary<int, Tallafen.Episode.EpisodeInfo> episodeInfos) =>
      {
        episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO7], true, false, false, false, () =>
        {
          App.SetBgmVolume(0.7f);
          episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO8], true, false, false, false, () =>
          {
            App.SetBgmVolume(0.7f);
            episodeController = Owner.CreateEpisodeController();
            episodeController.SetEpisodeSceneCallback(Tallafen.Episode.EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback4);
            episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO9], true, false, false, false, () =>
            {
              App.SetBgmVolume(0.7f);
            });
          });
        });
      });
    }

    private void _UpdateEpisode4()
    {
    }
    
    private void _ExitEpisode4()
    {
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(true);
      
      Util.HandleEventDispatcher(true); 
    }

    // エピソード用コールバック
    private void EpisodeSceneCallback4(Tallafen.Episode.EpisodeScenePlayer episodeScenePlayer)
    {
      // Same pattern as the other scene callbacks; scene 1 pauses the player and moves to
      // State_SelectMaterialChara.
      var player = episodeScenePlayer as Tallafen.Episode.EpisodeSceneSimplePlayer;
      var scene = player.GetCurrentEpisodeScene();

      if (player != null)
      {
        if (player.BgVisible == false)
        {
          player.BgVisible = true;
        }
      }

      if (scene != null)
      {
        // シーン開始待機状態
        if (player.state == Tallafen.Episode.EpisodeSceneSimplePlayer.State.Wait || player.state == Tallafen.Episode.EpisodeSceneSimplePlayer.State.WaitingVoice)
        {
          Tallafen.Episode.EpisodeSceneSimple body = scene.bodyObject as Tallafen.Episode.EpisodeSceneSimple;
          var number = scene.number;

          switch (number)
          {
            case 1:
            {
              player.SetState(Tallafen.Episode.EpisodeSceneSimplePlayer.State.Pause);
              _ChangeState(StateCompo.State_SelectMaterialChara);

              break;
            }
          }
        }
        else
        {
        }
      }
    }

    private void _InitSelectMaterialChara()
    {
      // ヘッダー
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(false);

      // ソートボタン
      Owner.UnitController.ListView.SortFilter.SetSortButtonsCollider(false);     

      // カードの追加
      var addChara = Owner.UnitController.ListView.AddSpecialTutorialCompoChara();
      Owner.ShowTapEffectNoMark(addChara.transform, -15f, -50f);
    }
    
    private void _UpdateSelectMaterialChara()
    {
      // ベースリストが開いたら終了
      if (Owner.UnitController.GetCurrentStateNo() != UnitController.UnitState.LIST)
      {
        Owner.EpisodeController.gameObject.SetActive(false);
        _ChangeState(StateCompo.State_Episode5);
      }
    }

    /// <summary>
    /// Restores the back button and sort buttons and hides the no-mark effect. No thumbnail
    /// colliders were disabled in this step, so none are restored here.
    /// </summary>
    private void _ExitSelectMaterialChara()
    {
      // ヘッダー
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(true);
      
      Owner.UnitController.ListView.SortFilter.SetSortButtonsCollider(true);

      Owner.HideTapEffectNoMark();
    }

    // エピソード5
    private void _InitEpisode5()
    {
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(false);
      
      Util.HandleEventDispatcher(false); 

      // エピソードデータ生成
      Tallafen.Episode.EpisodeController episodeController = Owner.CreateEpisodeController();
      // EPISODE_NO10 and EPISODE_NO11 play in sequence. The state change comes directly from the
      // second episode's completion callback, so this state needs no scene callback of its own to
      // advance.
      episodeController.SetEpisodeSceneCallback(Tallafen.Episode.EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback);
      Owner.UnitController.UnitTutorialController.GetTutorialCompoEpisodes((Dictionary<int, Tallafen.Episode.EpisodeInfo> episodeInfos) =>
      {
        episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO10], true, false, false, false, () =>
        {
          App.SetBgmVolume(0.7f);
          episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO11], true, false, false, false, () =>
          {
            App.SetBgmVolume(0.7f);
            _ChangeState(StateCompo.State_TapCompoButton);
          });
        });
      });
    }

    private void _UpdateEpisode5()
    {
    }
    
    private void _ExitEpisode5()
    {
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(true);
      
      Util.HandleEventDispatcher(true); 
    }

    // 強化開始
    private void _InitTapCompoButton()
    {
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(false);

      // The selected-unit slot uses a 3D BoxCollider, not the BoxCollider2D on thumbnails.
      // Disabling it keeps the chosen unit from being changed while the start button is taught. If
      // the child "selectedUnit" is absent, this line throws.
      var unitSelectB1 = Owner.UnitController.EnhancementView.compoCircle.transform.FindChild("selectedUnit").gameObject;
      var unitSelectCollider = unitSelectB1.GetComponent<BoxCollider>();
      unitSelectCollider.enabled = false;
      var compoCollider = Owner.UnitController.EnhancementView.compoStartButton;
      Owner.ShowTapEffectNoMark(compoCollider.transform, 0f, 500f);

      // Marks the compo start as a tutorial run. _UpdateTapCompoButton then waits for
      // EnhancementView to raise TutorialCompoFlag. Both flags are owned by EnhancementView; this
      // class never clears them.
      Owner.UnitController.EnhancementView.TutorialCompoStart = true;
    }

    private void _UpdateTapCompoButton()
    {
      // 進化
      if (Owner.UnitController.EnhancementView.TutorialCompoFlag)
      {
        // Reaching here with m_Skip still false means the normal path. _NextToState will therefore
        // wait for the result view before the last episodes.
        _ChangeState(StateCompo.State_CompoComplete);
      }
    }

    // 強化開始
    private void _ExitTapCompoButton()
    {
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(true);

      // Looks up the same "selectedUnit" child again rather than keeping a reference from
      // _InitTapCompoButton, and re-enables its collider.
      var unitSelectB1 = Owner.UnitController.EnhancementView.compoCircle.transform.FindChild("selectedUnit").gameObject;
      var unitSelectCollider = unitSelectB1.GetComponent<BoxCollider>();
      unitSelectCollider.enabled = true;
      Owner.HideTapEffectNoMark();
    }

  

    // 強化完了
    private void _InitCompoComplete()
    {
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(false);
      // Completion is reported to the tutorial manager with the fixed value 503. The state machine
      // then waits in this state until _NextToState is called back. Both the normal path and the
      // skip path pass through here.
      Owner.UnitController.UiController.NativeSceneManager.TutorialManager.SendTutorialComplete(503, _NextToState);
    }
    
    private void _UpdateCompoComplete()
    {
    }

    /// <summary>
    /// The back button is shown again only when the unit screen is not on TOP. After a skip from
    /// State_FinalAnswer the screen is usually still on TOP, so the button stays as it was.
    /// </summary>
    private void _ExitCompoComplete()
    {
      // ユニットトップ以外なら
      if (Owner.UnitController.GetCurrentStateNo() != UnitController.UnitState.TOP)
      {
        Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(true);
      }
    }

    // 次のステートへ
    private void _NextToState()
    {
      // Opens the gacha footer entry for both branches, so skipping and finishing both unlock it
      // before the state changes.
      Owner.UnitController.UiController.NativeSceneManager.TutorialManager.OpenFooterGacha();

      if (m_Skip == true)
      {
        _ChangeState(StateCompo.State_End);
      }
      else
      {
        _ChangeState(StateCompo.State_WaitCompoResult);
      }
    }

    // 進化結果を開く待機
    private void _InitWaitCompoResult()
    {
      // Holds the back button hidden until EnhancementView reports TutorialCompoResultOK, so the
      // result cannot be left before the final episodes start.
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(false);
    }
    
    private void _UpdateWaitCompoResult()
    {
      if (Owner.UnitController.EnhancementView.TutorialCompoResultOK)
      {
        _ChangeState(StateCompo.State_Episode6);
      }
    }

    private void _ExitWaitCompoResult()
    {
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(true);
    }

    // エピソード6
    private void _InitEpisode6()
    {
      Owner.UnitController.UiController.UiHeader.SetBackButtonVisible(false);
      
      Util.HandleEventDispatcher(false); 

      // エピソードデータ生成
      Tallafen.Episode.EpisodeController episodeController = Owner.CreateEpisodeController();
      // The closing chain plays five episodes in this order: EPISODE_NO12, EPISODE_NO20,
      // EPISODE_NO21, EPISODE_NO18, EPISODE_NO19. The BGM volume is set to 0.7 after each, and
      // State_End follows only after the last one completes. EPISODE_NO13 to EPISODE_NO17 are not
      // played here.
      episodeController.SetEpisodeSceneCallback(Tallafen.Episode.EpisodeScene.SCENE_TYPE_SIMPLE, this.EpisodeSceneCallback);
      Owner.UnitController.UnitTutorialController.GetTutorialCompoEpisodes((Dictionary<int, Tallafen.Episode.EpisodeInfo> episodeInfos) =>
      {
        episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO12], true, false, false, false, () =>
        {
          App.SetBgmVolume(0.7f);
          episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO20], true, false, false, false, () =>
          {
            App.SetBgmVolume(0.7f);
            episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO21], true, false, false, false, () =>
            {
              App.SetBgmVolume(0.7f);
              episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO18], true, false, false, false, () =>
              {
                App.SetBgmVolume(0.7f);
                episodeController.PlayNotResetEventDispatcher(episodeInfos[EPISODE_NO19], true, false, false, false, () =>
                {
                  App.SetBgmVolume(0.7f);
                  _ChangeState(StateCompo.State_End);
                });
              });
            });
          });
        });
      });
    }

    private void _UpdateEpisode6()
    {
    }
    
    /// <summary>
    /// Only the dispatcher is restored here. The back button hidden in _InitEpisode6 is left for
    /// _InitEnd and the unit controller's own state change to handle.
    /// </summary>
    private void _ExitEpisode6()
    {
      Util.HandleEventDispatcher(true); 
    }

    private void _InitEnd()
    {
      // These repeat what OnExit does, so the header is usable as soon as the tutorial reaches its
      // end state, whether or not the outer state is exited straight away.
      Owner.UnitController.UiController.UiHeader.SetLeaderCharaCollider(true);
      Owner.UnitController.UiController.UiHeader.SetCookieCollider(true);

      // トップのガチャボタンを有効
      Owner.UnitController.UiController.UiFooter.SetLock(Common.UiController.MenuType.Gacha, false);

      // ユニットTOPへ
      if (Owner.UnitController.GetCurrentStateNo() != UnitController.UnitState.TOP)
      {
        Owner.UnitController.ChangeState(UnitController.UnitState.TOP);
      }
    }
    
    private void _UpdateEnd()
    {
    }

    private void _ExitEnd()
    {
    }
    
    // シーン移行で、チュートリアルでのエピソード再生状態をリセットしたくないエピソードID
    public static List<int> GetTutorialEpisodeNos()
    {
      List<int> episodeNos = new List<int>();

      episodeNos.Add(EPISODE_NO1);
      episodeNos.Add(EPISODE_NO2);
      episodeNos.Add(EPISODE_NO3);
      episodeNos.Add(EPISODE_NO4);
      episodeNos.Add(EPISODE_NO5);
      episodeNos.Add(EPISODE_NO6);
      episodeNos.Add(EPISODE_NO7);
      episodeNos.Add(EPISODE_NO8);
      episodeNos.Add(EPISODE_NO9);
      episodeNos.Add(EPISODE_NO10);
      episodeNos.Add(EPISODE_NO11);
      episodeNos.Add(EPISODE_NO12);
      episodeNos.Add(EPISODE_NO18);
      episodeNos.Add(EPISODE_NO19);
      episodeNos.Add(EPISODE_NO20);
      episodeNos.Add(EPISODE_NO21);

      return episodeNos;
    }
  }
}
