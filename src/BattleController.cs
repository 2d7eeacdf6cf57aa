/*
 * Holds the shared state of one battle as a scene-wide singleton: its phase, units, crystals, turn
 * timing, cameras, AI lists, result flags, input-tracking fields and network flags. Its UI panels,
 * effect view and judge are reached through getters that hand a backing field by reference to
 * Util.GetResourceObject together with a resource path, and each has a matching destroy method
 * that passes the same field to Util.DestroyResourceObject. Several of these paths are picked from
 * the mode flags (IsCoop, IsPvp), so the same getter can resolve to a different prefab in
 * cooperative, versus or solo play.
 */
using System.Collections.Generic;
using UnityEngine;

using Tallafen.Battle;
using Tallafen.Common;

public partial class BattleController : Singleton<BattleController>, ISceneEventReceiver
{
    private readonly float tapThreshold = 200.0f;
    /// <summary>
    /// Returns true for the four battle phases listed and for the combine popup only in
    /// multiplayer; for example, state CombinePopup with IsMulti false gives false, so a solo
    /// combine popup counts as not fighting.
    /// </summary>
    public bool IsFightingState()
    {
        return 
            state == State.InBattle ||
            state == State.InTutorial ||
            state == State.InBattleWithoutAI ||
            state == State.InBattleWithoutAppear ||
            (state == State.CombinePopup && IsMulti);
    }
    public float MoveLimitationX = 100f;
    public bool HideSkillButton = false;
    public bool HideCombineButton = false;
    public bool m_completeStartEffect = false;
    private bool m_isUnitSwipInField = true;
    public string m_param = "";
    public string m_recover = "";
    private bool m_Auto = true;
    /// <summary>
    /// Plain wrapper over m_Auto, which starts as true, so auto mode is on until something sets it
    /// off.
    /// </summary>
    public bool auto
    {
        get { return m_Auto; }
        set { m_Auto = value; }
    }

    private static readonly float BATTLE_INFO_SYNC_INTERVAL_TIME = 3.0f;

    private bool m_skipEnemyEvent = false;
    public bool SkipEnemyEvent
    {
        get { return m_skipEnemyEvent; }
        set { m_skipEnemyEvent = value; }
    }

    private bool m_canContinue = true;

    private int m_continueCount = 0;
    public int continueCount
    {
        get { return m_continueCount; }
        set { m_continueCount = value; }
    }


    private int m_nextObjectId = 0;

    /// <summary>
    /// Private but serialized, so Unity stores the value with the object and shows it in the
    /// Inspector, while code reads and writes it through the state property.
    /// </summary>
    [SerializeField]
    private State m_state;
    public State state
    {
        get { return m_state; }
        set { m_state = value; }
    }
    public State beforeState;

    [SerializeField]
    private BattleData m_battleData = new BattleData();
    [SerializeField]
    private ResultType m_resultType;

    [SerializeField]
    private List<UnitFolder> m_unitFolders = new List<UnitFolder>();
    [SerializeField]
    private Unit m_prefabUnit;
    [SerializeField]
    private BattleCrystal m_prefabCrystal;

    private List<Unit> m_units = new List<Unit>();
    private List<BattleCrystal> m_crystals = new List<BattleCrystal>();

    private int m_turn;
    private float m_executedTurnTime;
    private float m_nextTurnTime;

    private BattleCameraMain m_cameraMain;
    private Camera m_cameraUI;

    [SerializeField]
    private List<BattleAI> m_battleAIs = new List<BattleAI>();
    [SerializeField]
    private List<int> m_downUnitids = new List<int>();
    private List<BattleSide> m_CurrentBattleSide = new List<BattleSide>();

    /// <summary>
    /// Getter only: callers can change the contents of the BattleData created at declaration but
    /// cannot swap in another instance through this property.
    /// </summary>
    public BattleData battleData
    {
        get { return m_battleData; }
    }

    /// <summary>
    /// Returns the controller's own list rather than a copy, so adding or removing through it
    /// changes the battle's unit set directly; the same holds for crystals, battleAIs, downUnitids
    /// and currentBattleSide.
    /// </summary>
    public List<Unit> units
    {
        get { return m_units; }
    }
    public List<BattleCrystal> crystals
    {
        get { return m_crystals; }
    }

    public int turn
    {
        get { return m_turn; }
        set { m_turn = value; }
    }
    public float executedTurnTime
    {
        get { return m_executedTurnTime; }
        set { m_executedTurnTime = value; }
    }
    public float nextTurnTime
    {
        get { return m_nextTurnTime; }
        set { m_nextTurnTime = value; }
    }

    public BattleCameraMain cameraMain
    {
        get { return m_cameraMain; }
    }
    public Camera cameraUI
    {
        get { return m_cameraUI; }
    }
    /// <summary>
    /// Forwards to fieldManager, so it and arrowMoveRect can only be read once fieldManager has
    /// been assigned, which its private setter limits to this class.
    /// </summary>
    public BattleField currentField
    {
        get { return fieldManager.currentField; }
    }
    public List<BattleAI> battleAIs
    {
        get { return m_battleAIs; }
    }

    public List<int> downUnitids
    {
        get { return m_downUnitids; }
    }

    public List<BattleSide> currentBattleSide
    {
        get { return m_CurrentBattleSide; }
    }

    public FieldManager fieldManager { get; private set; }
    public CutInManager cutInManager { get; private set; }
    public CutInManager cutInManager2 { get; private set; }

    public Rect arrowMoveRect
    {
        get { return fieldManager.currentField.arrowMoveRect; }
    }

    [SerializeField]
    private BattleUIConfirmSkill m_uiConfirmSkill;
    public BattleUIConfirmSkill uiConfirmSkill
    {
        get { return m_uiConfirmSkill; }
    }

    /// <summary>
    /// The confirm-skill panel is a serialized field with no loading getter here; this only
    /// releases it through the shared destroy helper by reference.
    /// </summary>
    protected void DestroyUIConfirmSkill()
    {
        Util.DestroyResourceObject(ref m_uiConfirmSkill);
    }

    private UIReady m_UIReady;
    public UIReady uiReady
    {
        get
        {
            // The solo path is the default and is replaced by mode; IsCoop is tested first, so if
            // both flags were true the coop prefab would be used.
            string path = "Prefabs/UIReady";
            if (IsCoop)
            {
                path = "Prefabs/Coop/CoopUIReady";
            }
            else if (IsPvp)
            {
                path = "Prefabs/PvP/PvPUIReady";
            }
            return Util.GetResourceObject(ref m_UIReady, path, m_view2D);
        }
    }
    private void DestroyUIReady()
    {
        Util.DestroyResourceObject(ref m_UIReady);
    }
    private BattleUIMain m_UIMain;
    /// <summary>
    /// Same pattern as the other panels: the field, the path and m_view2D as the third argument go
    /// to the helper, and DestroyUIMain releases the same field.
    /// </summary>
    public BattleUIMain uiMain
    {
        get { return Util.GetResourceObject(ref m_UIMain, "Prefabs/UI", m_view2D); }
    }
    private void DestroyUIMain()
    {
        Util.DestroyResourceObject(ref m_UIMain);
    }

    private BattleUIMenu m_uiMenu;
    public BattleUIMenu uiMenu
    {
        get { return Util.GetResourceObject(ref m_uiMenu, "Prefabs/UIMenu", m_view2D); }
    }
    private void DestroyUIMenu()
    {
        Util.DestroyResourceObject(ref m_uiMenu);
    }

    private BattleUISetting m_uiSetting;
    public BattleUISetting uiSetting
    {
        get { return Util.GetResourceObject(ref m_uiSetting, "Prefabs/UISetting", m_view2D); }
    }
    private void DestroyUISetting()
    {
        Util.DestroyResourceObject(ref m_uiSetting);
    }
    private BattleUICombinePopup m_uiCombinePopup;
    public BattleUICombinePopup uiCombinePopup
    {
        // Both branches pass the same m_uiCombinePopup field, differing only in path, so the
        // versus and regular popups share one slot.
        get { return IsPvp ? Util.GetResourceObject(ref m_uiCombinePopup, "Prefabs/PvP/UICombinePopupPvp", m_view2D) : Util.GetResourceObject(ref m_uiCombinePopup, "Prefabs/UICombinePopup", m_view2D); }
    }
    public void DestroyBattleUICombinePopup()
    {
        Util.DestroyResourceObject(ref m_uiCombinePopup);
    }

    private WholeEffectManager m_wholeEffectManager;
    public WholeEffectManager wholeEffectManager
    {
        // Unlike the UI panels, this call and those for judgeManager and uiContinue pass no
        // m_view2D argument.
        get { return Util.GetResourceObject(ref m_wholeEffectManager, "WholeEffect/WholeEffectView"); }
    }
    private void DestroyWholeEffectManager()
    {
        // The manager's own OnDestroy is called before the object is released, and both steps are
        // skipped when the field is null.
        if (m_wholeEffectManager != null)
        {
            m_wholeEffectManager.OnDestroy();
            Util.DestroyResourceObject(ref m_wholeEffectManager);
        }
    }
    private JudgeManager m_judgeManager;
    public JudgeManager judgeManager
    {
        // The path ends with battleData.winType turned to a string, so a win type whose string
        // form is "A" loads "Judge/JudgeManager_A"; the judge used depends on the battle data at
        // the time of the call.
        get { return Util.GetResourceObject(ref m_judgeManager, "Judge/JudgeManager_" + battleData.winType); }
    }
    private void DestroyJudgeManager()
    {
        Util.DestroyResourceObject(ref m_judgeManager);
    }
    private BattleUIResultPvp m_uiResultPvp;
    public BattleUIResultPvp uiResultPvp
    {
        get {
            string path = "Prefabs/PvP/UIResultPvp";
            return Util.GetResourceObject(ref m_uiResultPvp, path, m_view2D);
        }
    }

    private BattleUIResultStory m_uiResultStory;
    public BattleUIResultStory uiResultStory
    {
        get
        {
            // Coop battles use their own result prefab; all other modes, versus included, share
            // the story result path in this getter.
            var path = IsCoop ? "Prefabs/Coop/CoopUIResult" : "Prefabs/UIResultStory";
            return Util.GetResourceObject(ref m_uiResultStory, path, m_view2D);
        }
    }
    private void DestroyUiResultStory()
    {
        Util.DestroyResourceObject(ref m_uiResultStory);
    }

    private BattleUIResultEvent m_uiResultEvent;
    public BattleUIResultEvent uiResultEvent
    {
        get
        {
            return Util.GetResourceObject(ref m_uiResultEvent, "Prefabs/UIResultEvent", m_view2D);
        }
    }
    private void DestroyUiResultEvent()
    {
        Util.DestroyResourceObject(ref m_uiResultEvent);
    }

    private BattleUIContinue m_uiContinue;
    public BattleUIContinue uiContinue
    {
        get { return Util.GetResourceObject(ref m_uiContinue, "Prefabs/UIContinue"); }
    }
    private void DestroyUiContinue()
    {
        Util.DestroyResourceObject(ref m_uiContinue);
    }
    //結果
    public bool m_isWin = false;
    /// <summary>
    /// Each outcome has its own flag, all starting false.
    /// </summary>
    public bool m_isLose = false;
    public bool m_isDraw = false;
    public bool m_isRetire = false;
    public bool m_isTimeup = false;
    //設置水晶
    public BattleCrystal m_lastDominatedCrystal = null;
    //スリープ対応
    private float m_sleepTime = 1.0f;

    private CombineManager m_combineManager;

    [SerializeField]
    private BattleStats m_battleStats = new BattleStats();
    public BattleStats battleStats
    {
        get { return m_battleStats; }
    }

    private List<Unit> m_lockingUnits = new List<Unit>();

    private LastUseTable<string> m_unitCollisionTable = new LastUseTable<string>();

    [SerializeField]
    private GameObject m_battleHelperPrefab;

    [SerializeField]
    private MultiSelect m_multiSelect = new MultiSelect();//フリック操作用

    public MultiSelect multiSelect
    {
        get { return m_multiSelect; }
        set { m_multiSelect = value; }
    }

    private bool m_isMoveCamera;
    private Vector3 m_startMousePosition;
    private Vector3 m_beforeMousePosition;
    private LongTapStatus m_longTap = new LongTapStatus();
    public List<EffectiveCircle> effectiveCircles = new List<EffectiveCircle>();

    private TapType m_tapType;
    private Ray m_tapStartRay;
    private Unit m_tappedUnit;
    private GameObject m_selectingThumb;
    private UnitThumb m_targetUnitThumb;

    [SerializeField]
    private Transform m_view2D;
    [SerializeField]
    private Transform m_view3D;

    public Transform view2D
    {
        get { return m_view2D; }
    }
    public Transform view3D
    {
        get { return m_view3D; }
    }

    public GameObject m_fieldFlamePrefab;

    private UiController m_UiController;
    private TutorialController m_TutorialController;

    private Unit m_CurrentUnitTargetByUser;
    private float m_beforeDist = 0.0f;

    /// <summary>
    /// One factory per kind of product, built at declaration, so they exist before any battle logic
    /// runs.
    /// </summary>
    private Factory<CombineSkill> m_CombineSkillFactory = new Factory<CombineSkill>();
    private Factory<ItemEffect> m_ItemEffectFactory = new Factory<ItemEffect>();

    //ソウルを使う時は、実行直前の情報で使用する必要があるため一次保存しておく
    private List<Unit> m_statusEffectAddUnits = new List<Unit>();

    private GameObject m_WhiteOut;

    private List<int> m_PreparedUserIds = new List<int>();

    private int m_mySumPower;
    private int m_enemySumPower;

    [SerializeField]
    private BattleSkillEffect m_battleSkillEffect;

    bool sendDataCompleted;
    bool sendDataReceived;
    int sendDataRetryCount = 0;

    private bool m_IsForceOwner = false;

    private List<int> m_PartnerList = new List<int>();

    private bool m_IsPvp = false;
    public bool m_IsCoop = false;

    private bool m_IsDisConnect = false;

    private float turnSyncIntervalSec = 1f;

    private bool m_isFlgTimer1 = false;
    private bool m_isFlgTimer2 = false;
    private bool m_isFligSETimer = false;
    public string m_debugParam = "";
    public bool m_isDebug;

    private Dictionary<int, bool> m_ReceiveJoinPacket = new Dictionary<int, bool>();

    /// <summary>
    /// Nullable, so null is a third value distinct from paused and not paused.
    /// </summary>
    private bool? pauseStatus;

    /// <summary>
    /// Static, so unlike m_debugParam it is shared by every instance and keeps its value outside
    /// any single controller.
    /// </summary>
    public static string s_debugParam = "";

    public static bool useScouter = false;
}
