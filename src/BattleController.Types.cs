/*
 * Nested types for the battle controller: a flags enum of actions that can be suppressed, enums
 * for tap kinds, result kinds and controller states, and the countdown of a long-tap tracker. Both
 * CountDown overloads are meant to run once per frame while a press is held, subtracting the frame
 * time from the timer and, before it runs out, able to cancel the long tap.
 */
using UnityEngine;
using Tallafen.Battle;
using Ionic.Zlib;
using Tallafen.Common;

public partial class BattleController : Singleton<BattleController>, ISceneEventReceiver
{
    /// <summary>
    /// Bit flags, so values combine, e.g. Skill | MoveCamera is 3.
    /// </summary>
    [System.Flags]
    public enum IgnoreAction
    {
        None 		= 0,
        Skill 		= 1<<0,
        MoveCamera 	= 1<<1,
    }

    #region Class Definition
    public partial class LongTapStatus
    {
        public void CountDown(Vector3 mousePosition)
        {
            BattleCameraMain cameraMain = Singleton<BattleCameraMain>.I;

    		if (isAble && timer > 0)
    		{
    			// Cancels when the pointer drifts too far from the press start; comparing squared
    			// lengths avoids a square root. With pixelWidth 800 the limit is 800*800/800 = 800
    			// squared pixels, about 28 pixels of travel.
    			if ((mousePosition - m_startMousePosition).sqrMagnitude > cameraMain.pixelWidth * cameraMain.pixelWidth / 800f)
    			{
    				isAble = false;
    				return;
    			}
    		}
    		timer -= Time.deltaTime;
        }
        public void CountDown(BattleController.TapType type)
        {
            // Cancels when the tap target changes before the timer expires.
            if (isAble && timer > 0 && m_type != type)
    		{
    			isAble = false;
    			return;
    		}
    		timer -= Time.deltaTime;
        }
    }
    #endregion

    #region Enum

    public enum TapType {

        None,

        Menu,
        Field,
        MiniMap,

        UnitTap,
        EnemyTap,
        
        UnitSwipe,
        
        Fotter,
        FotterSwipe,
        
        Symbol,

        Thumb,
        UnitThumb,
        UnitThumbBg,
        UnitThumbLeftArrow,
        UnitThumbRightArrow,

        Pinch,

        CombinePopup,

        FieldLongTap,
        MultiSelectSwipe,
        Skill,
    }

		public enum ResultType
		{
			None = 0,
			Story,
			Pvp,
			Prologue,
		}

    public enum State
    {
        Close,
        Ready,
        InBattle,
        Menu,
        ConfirmSkill,
        SkillEffect,
		InWholeEffect,
        BattleWinEffectEnd,
        BattleWin,
        BattleLose,
        BattleLosePopup,
        BattleLoseConfirmPopup,
        BattleEventResultWait,
        BattleEventResult,
        GoShop,
        Giveup,
        Continue,
        InTalk,
        Popup,
        TutorialReady,
        Prolouge,
        WaitPvpResult,
        CombinePopup,
        InEpisode,
        InTutorial,
        InBattleWithoutAI,
        InBattleWithoutAppear,
        InTutorialPause,
        Pause,
        InTips,
        None,
    }
    #endregion
}
