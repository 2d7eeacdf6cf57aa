/*
 * Runs the skill-confirmation screen shown before a unit's skill fires. Activate freezes the other
 * units on the field and builds one skill panel per unit: the attacker, plus its relation units in
 * combined mode. It aims the attacker at the direction that hits the most targets and moves the
 * main camera toward that direction. HandleMouseButton then turns presses, drags and releases into
 * re-aiming through UpdateView, sliding between panels through SwitchUnit, executing the skill, or
 * cancelling through OnBackKey. Both the execute and the cancel paths end in Deactivate, which
 * tweens the camera back and removes the target marks that UpdateMarks placed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Common;

public class BattleUIConfirmSkill : MonoBehaviour
{
    /// <summary>
    /// Fetched in Init. Its position and field of view are moved while aiming and put back by
    /// RevertSwingCamera.
    /// </summary>
    private BattleCameraMain m_cameraMain;
    /// <summary>
    /// Holds only the child "Mark", which ClearDefaultValue hides. Target marks are drawn through
    /// the Unit mark methods instead.
    /// </summary>
    private List<Mark> m_markList = new List<Mark>();
    /// <summary>
    /// The four ground shapes. UpdateView hides all of them and then shows at most one, chosen by
    /// the skill's range figure; RangeFigure.All shows none.
    /// </summary>
    private Transform m_rangeCircle;
    private Transform m_rangeLine;
    private Transform m_rangeSector;
    private Transform m_rangeAll;
    private GameObject m_yubi;
    /// <summary>
    /// Shown on activation and on mouse release, and hidden while the player drags to aim.
    /// </summary>
    private SkillRangeArrow m_skillRangeArrow;
    /// <summary>
    /// Renders the skill panels, which lie side by side. SlideSkillList moves it 550 units per
    /// panel.
    /// </summary>
    [SerializeField] private Camera m_cameraUiConfirmSkill;
    private TextMesh m_skillLevel;
    /// <summary>
    /// Warning shown when fewer targets are in range than the skill requires. SwitchUnit re-points
    /// it at the panel now in view.
    /// </summary>
    private Transform m_skillWarning2;
    /// <summary>
    /// Taken from the OK button and used to swap its sprite between the green and grey button
    /// images.
    /// </summary>
    private exAtlas atlas;
    private exSpriteBorder m_btnOk;
    [SerializeField] private Texture2D m_RangeMember;
    [SerializeField] private Texture2D m_RangeEnemy;
    /// <summary>
    /// The one of the two textures above that ChangeAllRangeTexture chose for the current unit.
    /// </summary>
    private Texture2D m_Range;
    /// <summary>
    /// Recomputed by every UpdateView. While false, a press on the OK button does nothing.
    /// </summary>
    private bool m_canExecuteSkill;

    /// <summary>
    /// Index i matches panel "SkillList" + i and m_skillLists[i]; m_currentCount indexes into it.
    /// </summary>
    private List<Unit> m_units = new List<Unit>();

    /// <summary>
    /// Maps unit id to each unit that currently shows a target mark. UpdateMarks uses it to mark
    /// each unit once and unmark it when it leaves the range. Deactivate unmarks all entries, and
    /// the next ClearDefaultValue empties it.
    /// </summary>
    private Dictionary<int, Unit> m_unitMarkMap = new Dictionary<int, Unit>();

    private Unit m_baseUnit; // 選択した攻撃側のキャラ
    private Unit m_unit;     // 選択中のキャラ
    /// <summary>
    /// State for SwingCamera: current is the direction the camera has reached, and target is the
    /// unit's present aim.
    /// </summary>
    private Vector2 target = Vector2.zero;
    private Vector2 current = Vector2.zero;
    private Vector2 diff = Vector2.zero;
    /// <summary>
    /// Resting local position of the skill window. The window counts as fully shown only when it
    /// sits exactly here, which the Cancel release branch checks.
    /// </summary>
    private Vector3 m_originalPos;
    /// <summary>
    /// Resting position of the UI camera, where panel 0 is in view.
    /// </summary>
    private Vector3 m_originalCameraPos;
    private Transform m_skillWindow;
    private List<Transform> m_skillLists = new List<Transform>();
    private bool m_Initialized = false;
    /// <summary>
    /// When true, Activate also builds panels for the base unit's relation units.
    /// </summary>
    private bool m_isCombinedMode = false;

    /// <summary>
    /// Camera focus point and field of view captured in Activate. SwingCamera offsets from them and
    /// RevertSwingCamera returns to them.
    /// </summary>
    private Vector3 m_cameraInitPosision;
    private float m_initFieldOfView;

    /// <summary>
    /// Pointer moves of 1 pixel or less since this position are ignored when re-aiming.
    /// </summary>
    private Vector2 m_lastMouseMovePosition;

    private bool m_isActive = false;

    /// <summary>
    /// Index of the panel in view. isSwitching blocks a second switch during the 0.2 s slide.
    /// </summary>
    private int m_currentCount = 0;
    private bool isSwitching = false;

    /// <summary>
    /// Set when a press lands on no UI button. Only then does holding the button re-aim the skill.
    /// </summary>
    private bool m_isMove = false;

    private BattleUIButton.Type actionForUiCamera = BattleUIButton.Type.None;
    /// <summary>
    /// Raycast result against the skill camera, kept from the latest press or release. The hold
    /// branch re-aims only while it is None.
    /// </summary>
    private BattleUIButton.Type actionForSkillCamera = BattleUIButton.Type.None;

    /// <summary>
    /// Pointer x at press time. The swipe branch on release compares against it.
    /// </summary>
    private float m_buttonDownPosX = 0;

    /// <summary>
    /// Progress from 0 to 1 of SwingCamera's interpolation. It carries over between frames and
    /// resets to 0 once it reaches 1.
    /// </summary>
    private float ratio;

    public Camera CameraUiConfirmSkill
    {
        get
        {
            return m_cameraUiConfirmSkill;
        }
    }

    void Awake()
    {
        // Init is guarded, so an earlier explicit call to Init makes this call a no-op.
        Init();
    }

    // コンポーネント設定
    public void Init()
    {
        // Every later call returns here, so the child lookups and the captured rest positions run
        // once.
        if (m_Initialized)
        {
            return;
        }
        m_Initialized = true;

        gameObject.transform.localPosition = Vector3.zero;

        // The object starts hidden; AppearSkillWindow activates it.
        gameObject.SetActive(false);
        m_cameraMain = Singleton<BattleCameraMain>.GetInstance();

        m_rangeCircle = transform.FindChild("RangeCircle");
        m_rangeCircle.gameObject.SetActive(false);

        m_rangeSector = transform.FindChild("RangeSector");
        m_rangeSector.gameObject.SetActive(false);

        m_rangeLine = transform.FindChild("RangeLine");
        m_rangeLine.gameObject.SetActive(false);

        m_rangeAll = transform.FindChild("RangeAll");
        m_rangeAll.gameObject.SetActive(false);

        m_yubi = transform.FindChild("Yubi").gameObject;
        m_yubi.gameObject.SetActive(false);

        // キリックの方向表示部分
        m_skillRangeArrow = transform.FindChild("SkillRangeArrow").GetComponent<SkillRangeArrow>();
        m_skillRangeArrow.gameObject.SetActive(false);

        m_skillWindow = transform.FindChild("Window/SkillWindow");

        // Rest positions are captured before any tween has moved the window or the UI camera.
        m_originalPos = m_skillWindow.localPosition;
        m_originalCameraPos = m_cameraUiConfirmSkill.transform.position;

        m_markList.Add(transform.FindChild("Mark").GetComponent<Mark>());
        m_markList[0].gameObject.SetActive(false);
    }


    /// <summary>
    /// Resets per-activation state. Activate must call it after capturing the camera focus and
    /// before adding units.
    /// </summary>
    private void ClearDefaultValue()
    {
        m_units.Clear();
        m_skillLists.Clear();

        m_cameraUiConfirmSkill.transform.position = m_originalCameraPos;
        isSwitching = false;
        m_currentCount = 0;

        BattleController c = Singleton<BattleController>.I;
        // When own-side skills pause the battle, the current state is saved for OnBackKey to
        // restore, and the battle enters ConfirmSkill.
        if (c.CheckPauseInSkill(BattleSide.Own))
        {
            c.beforeState = c.state;
            c.state = BattleController.State.ConfirmSkill;
        }
        foreach (var mark in m_markList)
        {
            mark.gameObject.SetActive(false);
        }

        m_unitMarkMap.Clear();

    }

    // アクティベート
    // 重複して呼び出され無いように注意する
    public void Activate(Unit unit)
    {
        // The comment above asks callers not to call this twice; each call rebuilds the unit list
        // and restarts the camera tweens.
        m_isActive = true;
        unit.CheckCurrentState();

        ChangeAllRangeTexture(unit);


        // The focus point returned here becomes the center for every later camera offset.
        m_cameraInitPosision = m_cameraMain.FocusPosition(unit.pos);
        m_initFieldOfView = m_cameraMain.camera.fieldOfView;

        ClearDefaultValue();

        unit.PlaySkillMotion();
        unit.RelaySkillMotion(true);

        // Every other unit on the field freezes and gets a black outline while the player aims.
        Singleton<BattleController>.I.units.Where(u => u.inField).Where(u => u != unit).ToList().ForEach(u =>
        {
            u.StopMotion();
            u.unitModel.SetOutLine(Color.black);
        });

        m_baseUnit = unit;
        m_unit = m_baseUnit;
        m_units.Add(m_unit);
        InitSkillList(m_unit, 0);
        // Panel 0's warning and OK button are looked up now, because UpdateView below needs them.
        m_skillWarning2 = m_skillWindow.FindChild("SkillList0/SkillWarning2");
        m_skillWarning2.gameObject.SetActive(false);
        m_btnOk = m_skillWindow.FindChild("SkillList0/BtnOk").GetComponent<exSpriteBorder>();
        atlas = m_btnOk.atlas;


        if (m_isCombinedMode)
        {
            var i = 1;
            foreach (var u in unit.relationUnits)
            {
                m_units.Add(u);
                InitSkillList(u, i++);
            }
        }

        AppearSkillWindow();

        // RestTarget runs on the base unit here and again in the loop, since the base unit is also
        // the first entry of m_units.
        m_unit.RestTarget();
        m_unit.DispLineTip(false);
        foreach (Unit u in m_units)
        {
            u.RestTarget();
        }


        // The best direction must be found before current and target are set, so the camera starts
        // already pointing that way.
        SearchInitialTargets();

        current = m_unit.direction;
        target = m_unit.direction;
        SwingCameraSlide();
        // UpdateView draws the range and sets the OK button. It relies on m_skillWarning2 and
        // m_btnOk, which were assigned above.
        UpdateView();

        m_skillRangeArrow.gameObject.SetActive(true);
        m_skillRangeArrow.SetPosition(m_unit);
    }

    public bool IsActive()
    {
        return m_isActive;
    }

    // 範囲表示開始時に、今トータルで一番多くのキャラの選択を行える角度をセットする
    private void SearchInitialTargets()
    {
        // Tries all 360 whole-degree directions. The strict comparison keeps the first angle with
        // the highest count: if 90° and 200° both hit 3 units, 90° wins. If no angle hits anyone,
        // max stays 0 and the original direction is kept.
        var max = 0;
        var maxDirection = m_unit.direction;
        var units = Singleton<BattleController>.I.FilterUnitForSkill(m_unit);

        for (int i = 0; i < 360; i++)
        {
            var x = Mathf.Cos((i) * Mathf.Deg2Rad);
            var y = Mathf.Sin((i) * Mathf.Deg2Rad);
            m_unit.direction = new Vector2(x, y);
            var targets = m_unit.skill.GetTargets(m_unit, units);
            if (max < targets.Count)
            {
                max = targets.Count;
                maxDirection = m_unit.direction;
            }
        }
        m_unit.direction = m_unit.nextDirection = maxDirection;
    }

    private void InitSkillList(Unit unit, int index)
    {
        // Expects a child named "SkillList" + index under the window for every unit index used.
        var skillList = m_skillWindow.FindChild("SkillList" + index).GetComponent<Transform>();
        skillList.gameObject.SetActive(true);

        var skillUnitName = skillList.FindChild("UnitName").GetComponent<TextMesh>();
        skillUnitName.text = unit.unitName;
        skillUnitName.characterSize = 8.5f;

        skillList.FindChild("SkillName").gameObject.GetComponent<SpriteRenderer>().sprite = AstHelper.LoadFromSkillAsSprite(Ast.Skill, unit.skill.effectId, "n" + unit.skill.effectId);
        Sprite sprite = skillList.FindChild("SkillName").GetComponent<SpriteRenderer>().sprite;
        var skillLevel = skillList.FindChild("SkillLevel").GetComponent<TextMesh>();
        // The level text sits 75 plus 0.7 of half the skill-name sprite width. A 300 px sprite
        // gives 75 + 105 = 180.
        float skillLevelX = 75f + sprite.textureRect.width / 2.0f * 0.7f;
        skillLevel.transform.SetLocalPositionX(skillLevelX);
        skillLevel.text = "Lv." + unit.skill.level;

        // 名前からレベルの間で、被ってしまう場合スキルレベルを小さく表示する
        if (skillLevelX > 205 && unit.skill.level.ToString().Length >= 2)
        {
            skillLevel.transform.SetLocalScaleX(0.85f);
        }
        else
        {
            skillLevel.transform.SetLocalScaleX(1);
        }

        /// スキルの説明
        /// 1行の文字数=15文字
        var skillDesc = skillList.FindChild("SkillDescWaku");
        // Three lines of 15 characters each, so any description text past 45 characters is not
        // shown.
        skillDesc.FindChild("SkillDesc1").GetComponent<TextMesh>().text = NullSafeSubstring(unit.skill.description, 0, 15);
        skillDesc.FindChild("SkillDesc2").GetComponent<TextMesh>().text = NullSafeSubstring(unit.skill.description, 15, 15);
        skillDesc.FindChild("SkillDesc3").GetComponent<TextMesh>().text = NullSafeSubstring(unit.skill.description, 30, 15);

        Singleton<BattlePackTextureManager>.I.SetSprite("bu:" + unit.charaImageId, skillList.FindChild("UnitImage").gameObject);

        // Panels are added in index order so that m_skillLists[m_currentCount] is the panel in
        // view.
        m_skillLists.Add(skillList);
    }

    private string NullSafeSubstring(string src, int start, int length)
    {
        // A start equal to the length passes this check and returns an empty string. With "abc"
        // and start 15, the result is empty at once.
        if (src == null || start > src.Length)
        {
            return string.Empty;
        }

        // The length is clipped to what remains. A 20-character source with start 15 and length 15
        // yields 5 characters.
        if (start + length > src.Length)
        {
            length = src.Length - start;
        }

        try
        {
            return src.Substring(start, length);
        }
        catch (System.ArgumentOutOfRangeException)
        {
            return string.Empty;
        }
    }

    private void SwitchUnit(int add)
    {
        if (isSwitching)
        {
            return;
        }

        // Rejects moves outside 0..Count-1. With a single unit, both directions are rejected.
        if (m_currentCount + add < 0 ||
            m_currentCount + add == m_units.Count)
        {
            return;
        }

        // The index advances at once, but m_unit changes only when the slide finishes. UpdateView
        // still draws for the old unit until then.
        m_currentCount += add;

        isSwitching = true;

        SlideSkillList(() =>
        {
            m_unit = m_units[m_currentCount];
            SwingCameraSlide();
            ChangeAllRangeTexture(m_unit);
            // The switched-to unit is placed at the attacker's spot, so its range is drawn from
            // there.
            m_unit.pos = m_baseUnit.pos;

            m_skillWarning2 = m_skillLists[m_currentCount].FindChild("SkillWarning2");
            m_btnOk = m_skillLists[m_currentCount].FindChild("BtnOk").GetComponent<exSpriteBorder>();

            isSwitching = false;
            UpdateView();
        }, add);
    }

    public void Deactivate()
    {
        // The flag clears immediately. Hiding the object and unmarking units wait until the 0.3 s
        // camera return ends.
        m_isActive = false;
        RevertSwingCamera(() =>
        {
            gameObject.SetActive(false);

            foreach (Unit u in m_unitMarkMap.Values)
            {
                u.DeactiveMark();
            }

        });
    }

    /// <summary>
    /// スキル一覧ウィンドウを出す
    /// </summary>
    public void AppearSkillWindow()
    {
        // The window starts 280 units below its rest position. RevertSkillWindow then slides it
        // up. The object is activated first because a coroutine cannot start on an inactive
        // object.
        float initPosX = 280f;
        Vector3 initPos = new Vector3(m_originalPos.x, m_originalPos.y - initPosX, m_originalPos.z);
        m_skillWindow.localPosition = initPos;
        this.gameObject.SetActive(true);
        RevertSkillWindow();
    }

    public void SetOriginalPos()
    {
        m_skillWindow.localPosition = m_originalPos;
    }

    //テキストの大きさ調整
    private bool AdjustTextSize()
    {
        // Each pass shrinks every unit name wider than 200 units by 0.5 and reports whether any
        // shrank. The next frame measures again after that change.
        var flag = false;
        foreach (var skillList in m_skillLists)
        {
            var skillUnitName = skillList.FindChild("UnitName").GetComponent<TextMesh>();
            var size = (skillUnitName).renderer.bounds.max.x - (skillUnitName).renderer.bounds.min.x;
            var sa = size - 200;
            if (sa > 0)
            {
                skillUnitName.characterSize -= 0.5F;
                flag = true;
            }
        }
        return flag;
    }

    private IEnumerator AdjustTextSizeAsync()
    {
        // Repeats once per frame until every name fits.
        while (AdjustTextSize())
        {
            yield return 0;
        }
    }

    private void SlideSkillList(System.Action onComplete, int sign)
    {
        // The slide starts from the camera's x at call time and ends 550 × sign away. Its y and z
        // snap to the rest position.
        var currentX = m_cameraUiConfirmSkill.transform.position.x;
        iTween.ValueTo(m_cameraUiConfirmSkill.gameObject, iTween.Hash(
            "from", 0.0f,
            "to", 1.0f,
            "time", 0.2f,
            "easetype", iTween.EaseType.linear,
            "onupdate", (System.Action<float>)((val) =>
            {
                var newPosition = new Vector3(currentX + 550f * val * sign, m_originalCameraPos.y, m_originalCameraPos.z);
                m_cameraUiConfirmSkill.transform.position = newPosition;
            }), "oncomplete", (System.Action)(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            })));
    }

    private void HideSkillWindow()
    {
        // Any running window tween is stopped first, so hiding and reverting never drive the
        // window at the same time.
        iTween.Stop(m_skillWindow.gameObject);
        iTween.ValueTo(m_skillWindow.gameObject, iTween.Hash(
            "from", 0.0f,
            "to", 1.0f,
            "time", 0.2f,
            "easetype", iTween.EaseType.linear,
            "onupdate", (System.Action<float>)((val) =>
            {
                var posY = val * 280f;
                Vector3 pos = new Vector3(m_originalPos.x, m_originalPos.y - posY, m_originalPos.z);
                m_skillWindow.localPosition = pos;
            }), "oncomplete", (System.Action)(() =>
            {
            })));
    }

    private void RevertSkillWindow()
    {
        StartCoroutine(AdjustTextSizeAsync());

        iTween.Stop(m_skillWindow.gameObject);
        iTween.ValueTo(m_skillWindow.gameObject, iTween.Hash(
            "from", 0.0f,
            "to", 1.0f,
            "time", 0.2f,
            "easetype", iTween.EaseType.linear,
            "onupdate", (System.Action<float>)((val) =>
            {
                // Each update closes val of the remaining gap, measured upward from wherever the
                // window sits. At val = 1 it lands on the rest y. This assumes the window is below
                // rest, as HideSkillWindow and AppearSkillWindow leave it.
                var diffY = Mathf.Abs(m_skillWindow.localPosition.y - m_originalPos.y);
                var posY = val * diffY;
                Vector3 pos = new Vector3(m_originalPos.x, m_skillWindow.localPosition.y + posY, m_originalPos.z);
                m_skillWindow.localPosition = pos;
            }), "oncomplete", (System.Action)(() =>
            {
            })));
    }

    /// <summary>
    /// ボタン処理
    /// </summary>
    public void HandleMouseButton()
    {
        // A dead or missing selected unit cancels the whole confirmation.
        if (m_unit == null || m_unit.hp <= 0)
        {
            OnBackKey();
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            m_buttonDownPosX = Input.mousePosition.x;
            // The same pointer position is tested once with no camera and once with the skill
            // camera. The first result picks the button action, and the second gates the drag
            // below.
            actionForUiCamera = BattleUIButton.Raycast(Input.mousePosition, null);
            actionForSkillCamera = BattleUIButton.Raycast(Input.mousePosition, m_cameraUiConfirmSkill);

            switch (actionForUiCamera)
            {
                // Window swipes and Cancel act on release, so a press on them does nothing here.
                case BattleUIButton.Type.SwitchSkillWindow:
                    break;

                case BattleUIButton.Type.ConfirmSkillCancel:
                    break;

                case BattleUIButton.Type.ConfirmSkillOk:
                    if (!m_canExecuteSkill)
                    {
                        return;
                    }

                    // This recount runs against all battle units rather than the filtered
                    // candidates UpdateView uses. Falling short greys the button and blocks the
                    // skill.
                    var targetsCount = m_unit.skill.GetTargets(m_unit, Singleton<BattleController>.I.units).Count;
                    if (targetsCount < m_unit.skill.requiredTargetNum)
                    {
                        // 発動できない時はボタンをグレー表示にして発動できないようにする
                        m_canExecuteSkill = false;
                        m_skillWarning2.gameObject.SetActive(true);
                        m_btnOk.SetBorder(m_btnOk.guiBorder,
                           atlas,
                            atlas.GetIndexByName("ButtonLGrey"));
                        return;
                    }

                    Singleton<BattleController>.I.ResumeUnitMotion();
                    Singleton<BattleController>.I.units.Where(u => u.inField).Where(u => u != m_baseUnit).ToList().ForEach(u =>
                    {
                        u.CheckCurrentState();
                        u.unitModel.ForceChangeState(UnitModel.State.Idle);
                    });

                    // The selected unit, which may be a relation unit, acts from the attacker's
                    // position.
                    m_unit.transform.localPosition = m_baseUnit.transform.localPosition;
                    Singleton<BattleController>.I.ExecuteSkill(m_unit);

                    if (Singleton<BattleController>.I.CheckPauseInSkill(BattleSide.Own))
                    {
                        Singleton<BattleController>.I.state = BattleController.State.SkillEffect;
                    }

                    Singleton<BattleController>.I.uiMain.ResetSkillTimer();

                    Deactivate();
                    // Returning skips the release and hold handling for this frame, because the
                    // screen is closing.
                    return;

                case BattleUIButton.Type.SwitchSkillToLeft:
                    SwitchUnit(-1);
                    break;

                case BattleUIButton.Type.SwitchSkillToRight:
                    SwitchUnit(1);
                    break;

                // A press outside every button starts aiming and hides the skill window out of the
                // way.
                default:
                    m_isMove = true;
                    HideSkillWindow();
                    break;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            actionForUiCamera = BattleUIButton.Raycast(Input.mousePosition, null);
            actionForSkillCamera = BattleUIButton.Raycast(Input.mousePosition, m_cameraUiConfirmSkill);

            switch (actionForUiCamera)
            {
                case BattleUIButton.Type.SwitchSkillWindow:
                    // The sign of the drag picks the panel. Pressing at x = 400 and releasing at x
                    // = 300 gives diff 100, which maps to +1, the next panel.
                    var diff = m_buttonDownPosX - Input.mousePosition.x;
                    SwitchUnit(Mathf.FloorToInt(diff / Mathf.Abs(diff)));
                    break;

                case BattleUIButton.Type.ConfirmSkillCancel:
                    // Only a fully shown window lets Cancel back out. Otherwise the release just
                    // slides the window back up.
                    if (m_skillWindow.localPosition == m_originalPos)
                    {
                        OnBackKey();
                    }
                    else
                    {
                        RevertSkillWindow();
                    }
                    break;

                default:
                    RevertSkillWindow();
                    break;
            }

            m_isMove = false;
            m_skillRangeArrow.gameObject.SetActive(true);
            m_skillRangeArrow.SetPosition(m_unit);
        }

        if (Input.GetMouseButton(0))
        {
            // Holding re-aims only when the skill camera saw no button and the press started
            // aiming.
            if (actionForSkillCamera == BattleUIButton.Type.None)
            {
                if (!m_isMove)
                {
                    return;
                }

                // Both positions are pinned to the attacker, so switching units never moves the
                // range origin.
                m_unit.nextPos = m_unit.pos = m_baseUnit.pos;
                if (Vector2.Distance(Input.mousePosition, m_lastMouseMovePosition) > 1f)
                {
                    m_lastMouseMovePosition = Input.mousePosition;
                    // キャラの頭の Z 座標がおかしいので調整している
                    Vector3 characterPosition = m_cameraMain.WorldToScreenPoint(new Vector3(m_unit.pos.x, 0f, m_unit.pos.y));
                    // The aim runs from the unit's ground point on screen toward the pointer. Both
                    // the selected unit and the attacker take this direction.
                    Vector2 direction = new Vector2(Input.mousePosition.x - characterPosition.x, Input.mousePosition.y - characterPosition.y);

                    m_unit.nextDirection = m_unit.direction = direction.normalized;
                    m_baseUnit.nextDirection = m_baseUnit.direction = direction.normalized;

                }

                SwingCamera();
                UpdateView();
                m_skillRangeArrow.gameObject.SetActive(false);
            }
        }

    }

    public void OnBackKey()
    {
        App.PlaySound("NG", 1f, false);
        BattleController c = Singleton<BattleController>.I;

        if (c.CheckPauseInSkill(BattleSide.Own))
        {
            // Restores the battle state that ClearDefaultValue saved.
            c.state = c.beforeState;
        }

        c.ResumeUnitMotion();

        // A saved Skill state is cleared first. Then the attacker returns to its saved state and
        // stops relaying the skill motion.
        if (m_baseUnit.IsCheckedState(UnitModel.State.Skill))
        {
            m_baseUnit.ResetCheckedState();
        }
        m_baseUnit.BackToCheckedState();
        m_baseUnit.RelaySkillMotion(false);
        Deactivate();
    }


    /// <summary>
    /// スキル発動キャラをカメラの中央に持ってきて、カメラを揺らす
    /// </summary>
    private void SwingCamera()
    {
        var cameraCenter = m_cameraInitPosision;
        Vector2 direction = m_unit.direction;
        // Returns at once when the aim has not changed since the camera last arrived.
        target = direction;

        if (target == current)
        {
            return;
        }

        diff = target - current;
        var speed = 8f;
        // Speed is 2.4 divided by the gap, so a gap of 1.2 gives speed 2, and ratio reaches 1 in
        // 0.5 s while the aim holds still. The time taken is proportional to the gap.
        speed *= 0.3f / diff.magnitude;
        ratio += speed * Time.deltaTime;
        if (ratio > 1)
        {
            ratio = 1;
        }
        var direction2 = current + diff * ratio;

        // The camera sits at the focus point pushed along the aim by GetScalar, which keeps the
        // range area in view.
        var posX = cameraCenter.x + direction2.x * GetScalar();
        var posZ = cameraCenter.z + direction2.y * GetScalar();
        m_cameraMain.transform.position = new Vector3(posX, cameraCenter.y, posZ);

        if (ratio == 1)
        {
            current = target;
            ratio = 0;
        }
    }

    private float GetScalar()
    {
        // Sets how far the camera is pushed along the aim for each figure. Long lines go furthest:
        // aiming along (0, 1) with Straight_Long_Line moves the camera 6 units in z.
        switch (m_unit.skill.range.figure)
        {
            case BattleSkill.RangeFigure.All:
            case BattleSkill.RangeFigure.Circle:
                return 1;

            case BattleSkill.RangeFigure.Circle_Close:
                return 3f;

            case BattleSkill.RangeFigure.Fan_Close:
                return 3.5f;

            case BattleSkill.RangeFigure.Circle_Far_Forward:
            case BattleSkill.RangeFigure.Straight_Line:
                return 3.8f;

            case BattleSkill.RangeFigure.Straight_Long_Line:
                return 6f;

            default:
                return 1;
        }
    }

    private void SwingCameraSlide()
    {
        var time = 0.3f;
        iTween.ValueTo(m_cameraMain.gameObject, iTween.Hash(
            "from", 0.0f,
            "to", 1.0f,
            "time", time,
            "easetype", iTween.EaseType.easeInOutQuad,
            "onupdate", (System.Action<float>)((val) =>
            {
                var cameraCenter = m_cameraInitPosision;
                // Eases the camera from the focus point to its offset position over 0.3 s. m_unit
                // is read on every update, so a unit switch mid-tween retargets the camera.
                var cPosX = cameraCenter.x + m_unit.direction.x * GetScalar() * val;
                var cPosZ = cameraCenter.z + m_unit.direction.y * GetScalar() * val;
                m_cameraMain.transform.position = new Vector3(cPosX, cameraCenter.y, cPosZ);
                // Using val as the lerp factor on the current value means the field of view
                // reaches exactly 45 when val is 1.
                m_cameraMain.camera.fieldOfView = Mathf.Lerp(m_cameraMain.camera.fieldOfView, 45, val);
            }), "oncomplete", (System.Action)(() =>
            {
            })));
    }

    private void RevertSwingCamera(System.Action onComplete)
    {
        var time = 0.3f;
        // The offset is captured once. Val runs from 1 to 0, so the camera lands on the focus
        // point.
        var diff = m_cameraMain.transform.position - m_cameraInitPosision;
        iTween.ValueTo(m_cameraMain.gameObject, iTween.Hash(
            "from", 1.0f,
            "to", 0.0f,
            "time", time,
            "easetype", iTween.EaseType.easeInOutQuad,
            "onupdate", (System.Action<float>)((val) =>
            {
                m_cameraMain.transform.position = new Vector3(m_cameraInitPosision.x + diff.x * val,
                    m_cameraInitPosision.y + diff.y * val,
                                                                m_cameraInitPosision.z + diff.z * val);
                m_cameraMain.camera.fieldOfView = Mathf.Lerp(m_cameraMain.camera.fieldOfView, m_initFieldOfView, 1f - val);
            }), "oncomplete", (System.Action)(() =>
            {
                // The callback is invoked without a null check, so callers must pass one.
                onComplete();
            })));
    }


    private void ChangeAllRangeTexture(Unit unit)
    {
        // Targets on the own side get the m_RangeMember texture, and all other targets get
        // m_RangeEnemy, as UpdateMarks marks them.
        m_Range = BattleSideHelper.IsSameSideWith(BattleSkill.GetTargetSide(unit.skill.type, unit), BattleSide.Own) ? m_RangeMember : m_RangeEnemy;
        // All four shapes share the chosen texture, so whichever shape UpdateView shows carries
        // the right tint.
        m_rangeCircle.gameObject.GetComponent<MeshRenderer>().renderer.material.mainTexture = m_Range;
        m_rangeSector.gameObject.GetComponent<MeshRenderer>().renderer.material.mainTexture = m_Range;
        m_rangeAll.gameObject.GetComponent<MeshRenderer>().renderer.material.mainTexture = m_Range;
        m_rangeLine.gameObject.GetComponent<MeshRenderer>().renderer.material.mainTexture = m_Range;
    }

    private void DeacitivateAllRanges()
    {
        m_rangeCircle.gameObject.SetActive(false);
        m_rangeSector.gameObject.SetActive(false);
        m_rangeAll.gameObject.SetActive(false);
        m_rangeLine.gameObject.SetActive(false);
    }

    // 各ユニットの状態に合わせて範囲設定を行なう
    // BTN_OKボタンも処理を行っています。
    public void UpdateView()
    {
        // The warning and the execute flag reset on every call and are then re-derived below.
        m_skillWarning2.gameObject.SetActive(false);
        m_canExecuteSkill = true;

        var across = BattleSkillCalc.Across(m_unit);
        var range = BattleSkillCalc.Radius(m_unit);

        // Every shape is hidden first, so a figure change never leaves the old shape visible.
        DeacitivateAllRanges();
        var height = Const.BattleObjectHeight["SkillRange"];
        switch (m_unit.skill.range.figure)
        {
            case BattleSkill.RangeFigure.All:
                break;

            // 自身が中心
            case BattleSkill.RangeFigure.Circle:
                Vector2 circlePositionBase = m_unit.pos;
                m_rangeCircle.position = new Vector3(circlePositionBase.x, height, circlePositionBase.y);
                m_rangeCircle.localScale = new Vector3(across, 0f, across);
                m_rangeCircle.gameObject.SetActive(true);
                m_unit.skill.circlePosition = m_rangeCircle.position;
                break;

            // 近くに円が展開
            case BattleSkill.RangeFigure.Circle_Close:
                // 地面に置いていると範囲内に同一平面にあるキャラが入らないため、浮かせている
                Vector2 circlePosition = m_unit.pos + m_unit.direction * range;
                m_rangeCircle.position = new Vector3(circlePosition.x, height, circlePosition.y);
                m_rangeCircle.localScale = new Vector3(across, 0f, across);
                m_rangeCircle.gameObject.SetActive(true);
                m_unit.skill.circlePosition = m_rangeCircle.position;
                break;

            //前方に円が展開
            case BattleSkill.RangeFigure.Circle_Far_Forward:
                // Far circle: the center sits one across-length ahead. With the unit at (0, 0),
                // aim (1, 0) and across 4, the center is (4, height, 0).
                Vector2 circlePositionFar = m_unit.pos + m_unit.direction * across;
                m_rangeCircle.position = new Vector3(circlePositionFar.x, height, circlePositionFar.y);
                m_rangeCircle.localScale = new Vector3(across, 0f, across);
                m_rangeCircle.gameObject.SetActive(true);
                m_unit.skill.circlePosition = m_rangeCircle.position;
                break;

            // 近くに扇形が展開
            case BattleSkill.RangeFigure.Fan_Close:
                Vector2 fanPosition = m_unit.pos;
                m_rangeSector.position = new Vector3(fanPosition.x, height, fanPosition.y);
                var atan2 = Mathf.Atan2(m_unit.direction.y, m_unit.direction.x);
                // Unity's Y rotation turns the opposite way to atan2, so the angle is negated,
                // which points the shape's local x along the aim. Aim (0, 1) gives atan2 90° and
                // rotation -90°.
                m_rangeSector.rotation = Quaternion.Euler(0f, (-atan2) * 180 / Mathf.PI, 0f);
                m_rangeSector.localScale = new Vector3(across, 0f, across);
                m_rangeSector.gameObject.SetActive(true);
                m_unit.skill.circlePosition = m_rangeSector.position;
                break;

            case BattleSkill.RangeFigure.Straight_Line:
                float distanceBase = m_unit.skill.straightDistanceBase;
                float wide = BattleSkillCalc.Wide(m_unit);
                // The bar's center sits half its length ahead, so it starts at the unit. The +90
                // below points its local z, the axis scaled by distance, along the aim.
                Vector2 linePositionBase = m_unit.pos + m_unit.direction * distanceBase / 2;
                m_rangeLine.position = new Vector3(linePositionBase.x, height, linePositionBase.y);
                float atanBase = Mathf.Atan2(m_unit.direction.y, m_unit.direction.x);
                m_rangeLine.rotation = Quaternion.Euler(0f, (-atanBase) * 180 / Mathf.PI + 90, 0f);
                m_rangeLine.localScale = new Vector3(wide, 0f, distanceBase);
                m_rangeLine.gameObject.SetActive(true);
                m_unit.skill.circlePosition = m_rangeLine.position;
                break;

            case BattleSkill.RangeFigure.Straight_Long_Line:
                float widthBase = 1f;
                float straightDistance = BattleSkillCalc.StraightDistance(m_unit);
                // 中心からスタートするため、自身の位置を/2しています
                Vector2 linePosition = m_unit.pos + m_unit.direction * straightDistance / 2;
                m_rangeLine.position = new Vector3(linePosition.x, height, linePosition.y);
                float atan = Mathf.Atan2(m_unit.direction.y, m_unit.direction.x);
                m_rangeLine.rotation = Quaternion.Euler(0f, (-atan) * 180 / Mathf.PI + 90, 0f);
                // Long lines always have width 1, and only their length comes from the skill
                // calculation.
                m_rangeLine.localScale = new Vector3(widthBase, 0f, straightDistance);
                m_rangeLine.gameObject.SetActive(true);
                m_unit.skill.circlePosition = m_rangeLine.position;
                break;
        }

        m_unit.skill.circleScale = m_rangeCircle.localScale;

        // 自身のCircle内に存在している合体ユニットかスキル効果可能キャラ
        if (m_unit.CanSkill())
        {
            // Only the filtered candidates are tested. Having fewer targets than required shows
            // the warning and disables OK.
            var candidates = Singleton<BattleController>.I.FilterUnitForSkill(m_unit);
            var targets = m_unit.skill.GetTargets(m_unit, candidates);
            UpdateMarks(targets, BattleSkill.GetTargetSide(m_unit.skill.type, m_unit));

            if (targets.Count < m_unit.skill.requiredTargetNum)
            {
                m_skillWarning2.gameObject.SetActive(true);
                m_canExecuteSkill = false;
            }
        }
        else
        {
            // A unit that cannot use its skill gets a grey button but no warning.
            m_canExecuteSkill = false;
        }

        if (m_canExecuteSkill)
        {
            // Green also restores a fully opaque white tint. The grey branch leaves the color as
            // it is.
            m_btnOk.SetBorder(m_btnOk.guiBorder,
                atlas,
                atlas.GetIndexByName("ButtonLGreen"));
            m_btnOk.color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            m_btnOk.SetBorder(m_btnOk.guiBorder,
                atlas,
                atlas.GetIndexByName("ButtonLGrey"));
        }
    }

    //-----------------------------------------
    // 以降、キャラクターのターゲット設定処理

    /// <summary>
    /// マークの表示状態を更新する
    /// </summary>
    private void UpdateMarks(List<Unit> targetUnits, BattleSide targetSide)
    {
        // Two passes. New targets get a mark in the color of the target side, and marked units
        // missing from this call are unmarked. With marked ids {3, 5} and targets {5, 7}, unit 7
        // is marked, 5 is kept and 3 is unmarked.
        var visibleMarks = new HashSet<int>();
        foreach (var unit in targetUnits)
        {
            visibleMarks.Add(unit.id);
            if (m_unitMarkMap.ContainsKey(unit.id))
            {
                continue;
            }

            if (BattleSideHelper.IsSameSideWith(targetSide, BattleSide.Own))
            {
                unit.MarkAsMemberTarget(true);
            }
            else
            {
                unit.MarkAsEnemyTarget(true);
            }

            m_unitMarkMap[unit.id] = unit;
        }

        // The pairs are copied to a list first, because removing entries from a Dictionary while
        // enumerating it throws.
        var removeTargets = new List<KeyValuePair<int, Unit>>(m_unitMarkMap);
        foreach (var pair in removeTargets)
        {
            if (visibleMarks.Contains(pair.Key))
            {
                continue;
            }

            pair.Value.DeactiveMark();
            m_unitMarkMap.Remove(pair.Key);
        }
    }
}
