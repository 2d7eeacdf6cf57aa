/*
 * Runs one battle golem from setup to teardown. Init, or InitAtCombine for a merged unit, fills
 * its stats from a UnitFolder and builds the model and UI. Each frame, Update draws the unit
 * between pos and nextPos according to turn progress, keeps it out of walls, water and the field
 * edge, drives the walk and idle animations, and places the target line and thumbnail. Attack only
 * queues damage per target; HitDamage later applies it through the target's Damage, adds knockback
 * and broadcasts the hit, and Down, Pull and FinishPull remove a defeated unit and may start an
 * enemy respawn timer. Per-turn skill states, bad statuses, slip damage and curses are ticked by
 * the Turn* methods. In multiplayer the original instance sends Relay* packets, and copies on
 * other clients apply them in the *_Socket handlers that InitCoop or InitPvp registers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Battle;
using Tallafen.Battle.Coop;
using Tallafen.Common;
using StatusType = Tallafen.Battle.UnitStatus.StatusType;

/// <summary>
/// pos, nextPos, id, side, battleSide, inField, m_collisionSize and battleController are not
/// declared in this class, so they come from BattleObject; the constructor only tags the object as
/// a Unit.
/// </summary>
public class Unit : BattleObject, IUnit
{
        /// <summary>
        /// Seconds a unit may keep overlapping a wall or water collider in Update before it is
        /// snapped onto the path node for that point.
        /// </summary>
        private const float limitStayTime = 1f;

        public static float radius = 0.5f;

        public Unit()
        {
                m_objectType = BattleObject.ObjectType.Unit;
        }

        #region TmpNodes
        /// <summary>
        /// Path given through SetPath; in this class only the gizmo drawing reads it.
        /// </summary>
        [SerializeField]
        public List<Node> m_tmpNodes = new List<Node>();
        #endregion TmpNodes

        ////// 雑魚ステ
        #region Golem HP
        /// <summary>ゴーレムのHP</summary>
        [SerializeField] private AutoResizeTextMesh m_hpVal;
        /// <summary>ゴーレムのMaxHP</summary>
        [SerializeField] private AutoResizeTextMesh m_maxHpVal;
        /// <summary>ゴーレムのATK</summary>
        [SerializeField] private AutoResizeTextMesh m_attackVal;
        #endregion //Golem HP

        #region BattleSkill
        /// <summary>
        /// Active battle skill effects, at most one per skill type, because CreateSkillState
        /// replaces any entry that is already there.
        /// </summary>
        private Dictionary<BattleSkill.Type, BattleSkillState> m_skillStateMap = new Dictionary<BattleSkill.Type, BattleSkillState>();
        public UnitFolder unitFolder{ get; set; }
        public Dictionary<BattleSkill.Type, BattleSkillState> skillStateMap{ get { return m_skillStateMap; } }
        /// <summary>
        /// Returns null rather than throwing when no state is running for the type.
        /// </summary>
        public BattleSkillState GetSkillState(BattleSkill.Type type)
        {
                if( m_skillStateMap.ContainsKey( type ))
                {
                        return m_skillStateMap[type];
                }
                return null;
        }
        /// <summary>
        /// Always returns a fresh state with callCount 0. A running state of the same type is
        /// dropped without its afterAction, so its cleanup never runs.
        /// </summary>
        public BattleSkillState CreateSkillState(BattleSkill.Type type)
        {
                if (m_skillStateMap.ContainsKey(type))
                {
                        m_skillStateMap.Remove(type);
                }
                m_skillStateMap.Add(type, new BattleSkillState());
                return m_skillStateMap[type];
        }
        /// <summary>
        /// Removes without running afterAction; an unknown type is ignored.
        /// </summary>
        public void RemoveSkillState(BattleSkill.Type type )
        {
                if (m_skillStateMap.ContainsKey(type))
                {
                        m_skillStateMap.Remove(type);
                }
        }
        /// <summary>
        /// Per-turn timer for a skill effect, ticked by TurnSkillStateBy. action fires every
        /// callPeriod ticks and afterAction once when the state finishes.
        /// </summary>
        public class BattleSkillState
        {
                /// <summary>
                /// Ticks between two action calls; the 0.2f factor in Finished is its reciprocal.
                /// </summary>
                private const int callPeriod = 5;

                /// <summary>
                /// Length counted in whole blocks of callPeriod ticks; it is floored before the
                /// comparison, so any fractional part has no effect.
                /// </summary>
                public float duration;
                public Action action;
                public Action afterAction;
                public int callCount = 0;
                /// <summary>
                /// Status item the skill applied; the afterAction built in InitAtCombine removes it
                /// again through RemoveStatus.
                /// </summary>
                public Tallafen.Battle.UnitStatus.Item item;

                /// <summary>
                /// True once the number of whole 5-tick blocks exceeds floor(duration). With
                /// duration 3 this first holds at callCount 20 (floor(4.0) = 4 &gt; 3), so the
                /// state lives through ticks 0 to 19.
                /// </summary>
                public bool Finished()
                {
                        return Mathf.FloorToInt(callCount * 0.2f) > Mathf.FloorToInt(duration);
                }
                public bool CanCallSkill()
                {
                        // Due at callCount 0, 5, 10 and 15 for duration 3, which gives four action
                        // calls; at 20 Finished already holds, so no fifth call happens.
                        return callCount % callPeriod == 0 && !Finished();
                }
        }
        #endregion BattleSkill

        #region BadStatus
        /// <summary>
        /// Active bad statuses, one param per type; AddBadStatus replaces any existing entry.
        /// </summary>
        private Dictionary<UnitStatus.BadStatusType, UnitStatus.BadStatusParam> m_badStatusMap = new Dictionary<UnitStatus.BadStatusType, UnitStatus.BadStatusParam>();
        public Dictionary<UnitStatus.BadStatusType, UnitStatus.BadStatusParam> badStatusMap { get { return m_badStatusMap; } }
        public UnitStatus.BadStatusParam GetBadStatus(UnitStatus.BadStatusType type)
        {
                if (m_badStatusMap.ContainsKey(type))
                {
                        return m_badStatusMap[type];
                }
                return null;
        }
        /// <summary>
        /// The incoming param object itself is stored and its callCount is reset to 0, so applying
        /// the same status again restarts its timer and drops the old param without its
        /// afterAction.
        /// </summary>
        public void AddBadStatus(UnitStatus.BadStatusParam param)
        {
                if (m_badStatusMap.ContainsKey(param.type))
                {
                        m_badStatusMap.Remove(param.type);
                }
                param.callCount = 0;
                m_badStatusMap.Add(param.type, param);
        }
        /// <summary>
        /// Removes without running afterAction; an unknown type is ignored.
        /// </summary>
        public void RemoveBadStatus(UnitStatus.BadStatusType type)
        {
                if (m_badStatusMap.ContainsKey(type))
                {
                        m_badStatusMap.Remove(type);
                }
        }
        #endregion BadStatus

        #region Snapshot
        /// <summary>
        /// Game positions are 2D on the ground plane, and world space puts game y on the z axis at
        /// height 0.
        /// </summary>
        public Vector3 worldPos{ get{ return new Vector3( pos.x, 0.0f, pos.y );}}
        public Vector3 worldNextPos{ get{ return new Vector3( nextPos.x, 0.0f, nextPos.y );}}
        #endregion

        #region Base Parameter

        /// <summary>
        /// Written each turn by BeforeTurn from the nearest crystal whose recovery range contains
        /// the unit.
        /// </summary>
        public AIActionType CurrentAIActionType = AIActionType.Other;
        /// <summary>
        /// Id of that crystal, or 0 when the unit is inside no crystal's range.
        /// </summary>
        public int CurrentCrystalId = 0;
		
        public enum AIActionType
        {
                OwnPoint,
                EnemyPoint,
                Other
        }

        public enum Type
        {
                None = 0,
                Fencer = 1,
                Magician = 2,
                Angel = 3,
                Devil = 4,
                Dragon = 5,
                SpecialSkill = 800
        }

        /// <summary>
        /// Turns a stored integer code into a type. Any unlisted value, including 0, falls back to
        /// Fencer, so None can never come out of this method.
        /// </summary>
        public static Unit.Type IntToType(int i) 
        {
                switch (i)
                {
                case 1:
                        return Unit.Type.Fencer;
                case 2:
                        return Unit.Type.Magician;
                case 3:
                        return Unit.Type.Angel;
                case 4:
                        return Unit.Type.Devil;
                case 5:
                        return Unit.Type.Dragon;
                case 800:
                        return Unit.Type.SpecialSkill;
                }
                return Unit.Type.Fencer;
        }

        /// <summary>
        /// Inverse of IntToType. None and any other unlisted value map to 1, which is the Fencer
        /// code.
        /// </summary>
        public static int TypeToInt(Unit.Type t)
        {
                switch (t)
                {
                case Unit.Type.Fencer:
                        return 1;
                case Unit.Type.Magician:
                        return 2;
                case Unit.Type.Angel:
                        return 3;
                case Unit.Type.Devil:
                        return 4;
                case Unit.Type.Dragon:
                        return 5;
                case Unit.Type.SpecialSkill:
                        return 800;
                }
                return 1;
        }

        /// <summary>カメラから視認可能か</summary>
        public bool IsVisible
        {
                // Tests the 3D model's world position against the main battle camera, so
                // CreateUnitModel must have run before this is read.
                get{ return Singleton<BattleCameraMain>.I.IsVisible(m_unitModel.transform.position);}
        }

        public enum MotionType
        {
                Damage,
                Healing
        }

        public enum TypeMatch
        {
                Lose = 1,
                Draw = 2,
                Win  = 3
        }

        public enum ViewType
        {
                Normal,
                ThumbnailOnly
        }

        public enum RelativePositionSide
        {
                LeftSide,
                CenterSide,
                RightSide
        }

        /// <summary>
        /// Bit flags changed with |= and ^= by Appear, StartDisplay and the skill invocation code.
        /// Idel is 0, so OR-ing it never changes a value, and an exact == test against Walk or 0
        /// fails as soon as any other flag is also set.
        /// </summary>
        [Flags]
        public enum State
        {
                Idel = 0,
                Walk = 1,
                Attack = 2,
                Damage = 4,
                Appear = 8,
                SkillInvocation = 16,
                Display = 1024
        }

        /// <summary>
        /// Prefab that CreateUnitModel instantiates; m_unitModel holds the live instance under the
        /// Model child.
        /// </summary>
        [SerializeField] private UnitModel m_unitModelPrefab;
        private UnitModel m_unitModel;
        public UnitModel unitModel
        {
                get{ return m_unitModel;}
        }

        /// <summary>UIへの参照</summary>
        private Transform m_unitUi;
        public Transform unitUI
        {
                get{ return m_unitUi;}
        }

        /// <summary>カメラUIへの参照</summary>
        private BattleCameraUI m_cameraUI;
        public BattleCameraUI cameraUI
        {
                get{ return m_cameraUI;}
        }

        /// <summary>ユニットの3Dモデルへの参照</summary>
        private Transform m_model;
        public Transform model
        {
                get{ return m_model;}
        }

        private CharacterController m_characterController;
        public CharacterController characterController
        {
                get{ return m_characterController;}
        }

        public int userId = 0;
        public int charaId = 0;
        public int charaImageId = 0;
        /// <summary>
        /// Controller radius for the unit type, captured in Init. Update blends the live radius
        /// from this value toward 1 as the camera zooms.
        /// </summary>
        public float ccRadius{private set; get;}

        /// <summary>
        /// エフェクトへの参照
        /// </summary>
        public Transform effect{private set; get;}

        /// <summary>ユニットの目標線への参照</summary>
        private Transform m_line;
        public Transform line{get{return m_line;}}
        private LineRenderer m_lineRenderer;
        private Transform m_lineTip;
        public Transform lineTip{get{return m_lineTip;}}
        private Transform m_moveTarget;
        private Transform m_battleTarget;

        /// <summary>
        /// Whether the target line renderer is drawn; DispLineTip sets it only for units the player
        /// can control.
        /// </summary>
        private bool m_isDispLine = false;

        /// <summary>
        /// ThumbnailOnly hides the 3D model and stops Update from moving the thumbnail.
        /// </summary>
        private ViewType m_viewType = ViewType.Normal;

        /// <summary>サムネイルの読み込み中か</summary>
        private bool m_isThumbnailLoading = false;

        /// <summary>
        /// Created in Awake under the UI node; Clear destroys it.
        /// </summary>
        private UnitThumbAnimator m_thumbAnimator;
        public UnitThumbAnimator thumbAnimator{get{return m_thumbAnimator;}}

        /// <summary>マーク</summary>
        private Transform m_mark;
        /// <summary>
        /// Selection mark that MarkeTarget sizes and shows.
        /// </summary>
        private Transform m_targetMark;

        /// <summary>ゴーレムが動いている時はIniteTimer</summary>
        private float stayTimeInCollider;

        /// <summary>
        /// Skill uses per refill; RecoverSkill copies this value into m_SkillCount.
        /// </summary>
        [SerializeField] private int m_SkillLimit = 1;
        [SerializeField] private int m_SkillCount = 1;

        public string unitName;
        public Type m_type;
        public Type type
        {
                set { m_type = value; }
                get { return m_type; }
        }

        public UnitModelBoneType m_boneType;
        public UnitModelBoneType boneType
        {
                set { m_boneType = value; }
                get { return m_boneType; }
        }

        /// <summary>
        /// Reset to None at the end of Init.
        /// </summary>
        public Unit.Type m_forceWinType = Unit.Type.None;
        public Unit.Type forceWinType
        {
                get
                {
                        return m_forceWinType;
                }
                set
                {
                        m_forceWinType = value;
                }
        }

        [SerializeField] private BattleSkill m_skill;
        public BattleSkill skill { get { return m_skill; } }

        /// <summary>
        /// Refills skill uses to the limit. UseSkill has no lower bound, and CanSkill treats any
        /// count of 0 or less as empty.
        /// </summary>
        public void RecoverSkill()
        {
                m_SkillCount = m_SkillLimit;
        }
        public void UseSkill()
        {
                m_SkillCount--;
        }
        public int SkillCount
        {
                get { return m_SkillCount; }
                set { m_SkillCount = value; }
        }

        /// <summary>使用可能なスキルがあるか</summary>
        public bool CanSkillMoreThanOne(){
                // Gives the same result as CanSkill.
                return CanSkill();
        }

        /// <summary>使用可能なスキルがあるか</summary>
        public bool CanSkill(){
                // Checks in order: uses left, not frozen by a Stop status, battle not ended, not
                // in an episode, and, for an own combined unit with more than one member, a
                // combine skill type other than ForcingAI. Any failing check returns false.
                if (m_SkillCount <= 0) {
                        return false;
                }
                if( IsFreeze ){
                        return false;
                }
                if( battleController.m_isBattleEnd ){
                        return false;
                }
                if (Singleton<BattleController>.I.state == BattleController.State.InEpisode)
                {
                        return false;
                }
                if (battleSide == BattleSide.Own)
                {
                        if (combineUnitNum > 1)
                        {
                                if (combineSkillData.CombineSkillType == Tallafen.Battle.CombineSkill.CombineSkillType.ForcingAI) {
                                        return false;
                                }
                        }
                }
                return true;
        }

        #region CombineSkill Effect

        /// <summary>現在発動中のコンバインスキル数</summary>
        private Dictionary<CombineSkill.EffectType, GameObject> m_combineSkillEffectMap = 
                new Dictionary<CombineSkill.EffectType, GameObject>();
        /// <summary>現在発動中のスキル種(上書きで表示)</summary>
        private CombineSkill.EffectType m_playingCombineSkillEffect = CombineSkill.EffectType.NONE;
        /// <summary>
        /// Combine skill items in the order they were applied; CheckCombineSkillEffect shows the
        /// effect of the last one.
        /// </summary>
        private List<UnitStatus.Item> m_combineSkillList = new List<UnitStatus.Item>();

        #endregion

        #endregion Base Parameter

        #region BaseStatus
        /// <summary>向きベクトル</summary>
        [SerializeField] private Vector2 m_direction = Vector2.up;
        public Vector2 direction{
                get{ return m_direction;}
                // Also caches the look rotation for Update's slerp. A zero vector gets the
                // identity rotation, because LookRotation needs a non-zero forward vector.
                set
                {
                        m_direction = value;
                        Vector3 list = new Vector3( m_direction.x, 0.0f, m_direction.y );
                        if( list == Vector3.zero ){
                                m_directionLookRotation = Quaternion.Euler(Vector3.zero);
                        }else{
                                m_directionLookRotation = Quaternion.LookRotation( list );
                        }
                }
        }

        private Quaternion m_directionLookRotation{ get;
                set;}
        public Quaternion directionLookRotation{
                get{ return m_directionLookRotation;}
        }

        public bool canSortie = false;
        /// <summary>
        /// Respawn timer created by FinishPull for enemies; when it completes it sets canSortie and
        /// clears this field.
        /// </summary>
        public BattleTimer SortieTimer;

        [SerializeField] public CombineSkillData combineSkillData = default( CombineSkillData );

        /// <summary>ターゲット位置</summary>
        [SerializeField] private Vector2 m_targetPos = Vector2.zero;
        public Vector2 targetPos{get{return m_targetPos;}}

        /// <summary>ターゲットオブジェクト</summary>
        [SerializeField] private BattleObject m_targetObject = null;
        /// <summary>
        /// The setter darkens the outline of the previous target before replacing it; colouring the
        /// new target is left to the caller.
        /// </summary>
        public BattleObject targetObject {
                get
                {
                        return m_targetObject;
                }
                set {
                        if( m_targetObject != null ){
                                ChangeModelOutlineColor( m_targetObject, Color.black );
                        }
                        m_targetObject = value;
                }
        }

        /// <summary>
        /// Kind of the last targeting order; PlayVoiceByTargeting plays the attack voice only when
        /// this changes to Battle.
        /// </summary>
        private BattleTargetPoint m_beforeBattleTargetPoint = BattleTargetPoint.None;

        /// <summary>現在攻撃中の相手</summary>
        [SerializeField] private List<BattleObject> m_currentBattleTargets = default( List<BattleObject >);
        /// <summary>
        /// Objects this unit is attacking right now. Attack adds to it, EndAttack and
        /// SetTargetPosSimple clear it, and Init replaces it with a new list.
        /// </summary>
        public List<BattleObject> currentBattleTargets {
                get
                {
                        return m_currentBattleTargets;
                }
                private set
                {
                        m_currentBattleTargets = value;
                }
        }

        /// <summary>演出用の表示位置</summary>
        private Vector3 m_DisplayWorldPosition;

        /// <summary>
        /// Holds the transform at a fixed world position for a presentation. While the Display flag
        /// is set, Update uses this position instead of the interpolated one.
        /// </summary>
        public void StartDisplay(Vector3 worldPosition)
        {
                m_DisplayWorldPosition = worldPosition;
                m_state |= State.Display;
        }

        /// <summary>
        /// The XOR flips the Display bit, so each call must follow a StartDisplay; a call without
        /// one would set the flag instead of clearing it.
        /// </summary>
        public void EndDisplay()
        {
                m_state ^= State.Display;
        }

        /// <summary>
        /// False while a player order is in effect (SetTargetObject, SetTargetPos,
        /// SetTargetPosMulti). ResetTarget and arriving at the destination in Update set it back to
        /// true.
        /// </summary>
        public bool auto = true;
        public int number;

        /// <summary>現在追従中のユニット</summary>
        private static List<Unit> m_currentFollowUnits = new List< Unit >();
        /// <summary>
        /// Units the player has selected, shared by every unit through a static field.
        /// </summary>
        public static List<Unit> currentFollowUnits
        {
                get
                {
                        return m_currentFollowUnits;
                }
                set
                {
                        // Units new to the selection get OnFollow. Every unit in the new list
                        // shows its attack range only when exactly one unit is selected.
                        for( int i = 0; i < value.Count; i++ ){
                                Unit list = value[i];
                                if( m_currentFollowUnits.IndexOf( list ) == -1 && list != null ){
                                        list.OnFollow();
                                }
                                list.attackRange.SetActive( value.Count == 1 );
                        }
                        // Units that were selected but are missing from the new list get
                        // OnUnfollow before the list is replaced.
                        for( int i = 0; i < m_currentFollowUnits.Count; i++ ){
                                Unit list = m_currentFollowUnits[i];
                                if( value.IndexOf( list ) == -1 && list != null ){
                                        list.OnUnfollow();
                                }
                        }
                        m_currentFollowUnits = value;
                        // The skill button appears only for a single selected unit that passes
                        // CanSkill; any other selection hides it.
                        if (m_currentFollowUnits.Count() == 1 && m_currentFollowUnits.First().CanSkill())
                        {
                                Singleton<BattleController>.I.uiMain.ShowSkillButton();
                        }
                        else
                        {
                                Singleton<BattleController>.I.uiMain.HideSkillButton();
                        }
                }
        }

        /// <summary>冒険な状態か</summary>
        public bool boss{ get;
                private set;}

        /// <summary>
        /// Only own-side units take player input, and not while frozen. A combined unit with more
        /// than one member whose combine skill type is ForcingAI is excluded as well.
        /// </summary>
        public bool ControllableByPlayer()
        {
                if (this.battleSide != BattleSide.Own)
                {
                        return false;
                }
                if (IsFreeze)
                {
                        return false;
                }
                if (combineUnitNum > 1)
                {
                        if (combineSkillData.CombineSkillType == Tallafen.Battle.CombineSkill.CombineSkillType.ForcingAI)
                        {
                                return false;
                        }
                }
                return true;
        }

        #region Multi

        /// <summary>
        /// Multiplayer role flags, read from the battle controller or the coop component.
        /// </summary>
        public bool IsOwner
        {
                get { return battleController.IsOwner; }
        }

        /// <summary>
        /// Original instances run the game logic and send Relay packets; outside multiplayer every
        /// unit counts as original.
        /// </summary>
        public bool IsOriginal
        {
                get
                {
                        if (IsMulti)
                        {
                                return CoopComponent.IsOriginal;
                        }
                        return true;
                }
        }

        /// <summary>
        /// Puppets also apply damage, downs and heal effects locally (see HitDamage, Damage and
        /// Recovery); this is always false outside multiplayer.
        /// </summary>
        public bool IsPuppet
        {
                get
                {
                        if (IsMulti)
                        {
                                return CoopComponent.IsPuppet;
                        }
                        return false;
                }
        }

        /// <summary>
        /// Frozen while any Stop status item is present. Frozen units have zero speed, take no
        /// skill or player input, skip knockback and ignore StopMotion and ResumeMotion.
        /// </summary>
        public bool IsFreeze
        {
                get { return ContainsStatus(StatusType.Stop); }
        }

        #endregion Multi

        #endregion //BaseStatus

        #region Method

        /// <summary>ターゲットをリセットする</summary>
        public void ResetTarget(bool isExecutingMovingSkill = false)
        {
                // Drops the target object and parks the destination at the current position, hides
                // the line, stops attacking and hands control back to the AI. While a moving skill
                // runs, nextPos is kept so the skill's motion is not cut short.
                if( m_targetObject != null ){	//ターゲットを解除した時にオーラを暗く
                        ChangeModelOutlineColor( m_targetObject, Color.black );
                }
                targetObject = null;
                m_beforeBattleTargetPoint = BattleTargetPoint.None;
                m_targetPos = pos;
                if (!isExecutingMovingSkill)
                {
                        nextPos = pos;
                }
                ResetLine();
                EndAttack();

                auto = true;
        }
        /// <summary>
        /// Targets an object without changing auto. The destination is reset to the current
        /// position so the old target point no longer pulls the unit away, and the choice is
        /// broadcast when this is the original in multiplayer.
        /// </summary>
        public void SetTargetObjectSimple( BattleObject obj ){
                targetObject = obj;
                m_targetPos = pos;

                RelayTarget();
                BattleTargetPoint type = BattleTargetPoint.None;
                type = BattleTargetPoint.Battle;
                // The red outline and battle tip appear only for player orders or for the selected
                // unit, so AI retargeting stays silent on screen.
                if(!auto || currentFollowUnits.Contains(this))
                {
                        ChangeModelOutlineColor(obj, Color.red);
                        ChangeLineTip(type);
                        DispLineTip( true );
                }
        }
        /// <summary>
        /// Player order: auto is cleared first so the shared setter shows the outline and tip.
        /// </summary>
        public void SetTargetObject( BattleObject obj ){
                auto = false;
                SetTargetObjectSimple( obj );
        }

        /// <summary>
        /// ターゲット位置をセットする
        /// </summary>
        public void SetTargetPosSimple(Vector2 pos, bool relay = true )
        {
                // Sets a move destination and drops the target object. The old target's outline is
                // reset only when the markers are shown, that is for player orders or the selected
                // unit.
                if( !auto || currentFollowUnits.Contains( this ) ){
                        if( m_targetObject != null ){
                                ChangeModelOutlineColor( m_targetObject, Color.black );
                        }
                }
                // The destination is clamped just inside the field before it is stored.
                m_targetPos = ClampByFieldSize(pos);
                targetObject = null;

                // ユニットの攻撃ターゲットに自分が含まれているか調査する。
                // 含まれていたら攻撃ターゲットから自分を消す。
                currentBattleTargets.Clear();
                // This unit stops attacking anything, and it is also removed from the attack lists
                // of every in-field unit that had it as a battle target.
                foreach( Unit unit in battleController.units.Where( ( Unit u ) => { return u.inField; }).Where( ( Unit u ) => { return u.currentBattleTargets.Contains( this ); }) ){
                        unit.currentBattleTargets.Remove( this );
                }

                // With relay false the caller can apply a position without broadcasting it again.
                if (relay)
                {
                        RelayTargetPos();
                }

                if( !auto || currentFollowUnits.Contains( this ) ){
                        ChangeLineTip( BattleTargetPoint.Move );
                        DispLineTip( true );
                }
        }
        /// <summary>
        /// ターゲット位置をセットする
        /// </summary>
        public void SetTargetPos(Vector2 pos)
        {
                // Player order: clears auto before the shared setter, so the move marker shows.
                auto = false;
                SetTargetPosSimple( pos ,true );
        }

        /// <summary>
        /// ユニットのターゲット位置セットする.
        /// マルチ用
        /// </summary>
        /// <param name="pos"></param>
        public void SetTargetPosMulti(Vector2 pos, bool relay)
        {
                // Same as SetTargetPos, except that the caller chooses whether the new position is
                // broadcast.
                auto = false;
                SetTargetPosSimple(pos, relay);
        }

        /// <summary>
        /// Voices play only for side 1 and only when not silent. A move order speaks every time, an
        /// attack order only when the previous order was not already Battle, so repeated attack
        /// orders stay quiet. The kind is stored even when silent.
        /// </summary>
        public void PlayVoiceByTargeting(BattleTargetPoint point, bool silent = false)
        {
                if (!silent && this.side == 1 ){
                        switch(point)
                        {
                        case BattleTargetPoint.Move:
                            Singleton<BattleVoice>.I.RandomPlay(this, BattleVoice.ActionType.Walk);
                            break;
                        case BattleTargetPoint.Battle:
                            if (m_beforeBattleTargetPoint != point)
                            {
                                Singleton<BattleVoice>.I.RandomPlay(this, BattleVoice.ActionType.Attack);
                            }
                            break;
                        }
                }
                m_beforeBattleTargetPoint = point;
        }


        /// <summary>次のターゲットへのベクトル</summary>
        public Vector2 targetVector{
                get{
                        // Remaining step of this turn, from pos toward nextPos.
                        return nextPos - pos;
                }
        }

        /// <summary>
        /// 次の方向ベクトル
        /// </summary>
        [SerializeField] private Vector2 m_nextDirection = Vector2.zero;
        public Vector2 nextDirection
        {
                get
                {
                        return m_nextDirection;
                }
                set
                {
                        // Zero vectors are ignored and the previous direction and rotation stay,
                        // because LookRotation needs a non-zero forward vector.
                        if (value.sqrMagnitude != 0)
                        {
                                m_nextDirection = value;
                                m_nextDirectionLookRotation = Quaternion.LookRotation( new Vector3( m_nextDirection.x, 0.0f, m_nextDirection.y ));
                        }
                }
        }

        private Quaternion m_nextDirectionLookRotation{ get;
                set;}
        public Quaternion nextDirectionLookRotation{
                get{ return m_nextDirectionLookRotation;}
        }

        /// <summary>
        /// 現在発動中のスキルを更新する。
        /// ターン毎に呼ばれる
        /// </summary>
        public void TurnSkillState()
        {
                // Finished types are collected and removed after the loop, because removing keys
                // from a Dictionary while enumerating it throws.
                List<BattleSkill.Type> endList = new List<BattleSkill.Type>();
                foreach (BattleSkill.Type type in m_skillStateMap.Keys) {
                        if( TurnSkillStateBy( type )){
                                endList.Add( type );
                        }
                }

                foreach( BattleSkill.Type list in endList ){
                        m_skillStateMap.Remove( list );
                }
        }

        /// <summary>
        /// Runs one tick of a skill state and returns true when it has finished and should be
        /// removed. Per tick: action if due, then the end check, which runs afterAction; otherwise
        /// callCount advances. A null entry is kept and never ticks.
        /// </summary>
        private bool TurnSkillStateBy( BattleSkill.Type type ){
                BattleSkillState state = m_skillStateMap[type];
                if (state == null) {
                        return false;
                }

                if( state.CanCallSkill() && state.action != null ){
                        state.action();
                }

                if( state.Finished() ){
                        if( state.afterAction != null ){
                                state.afterAction();
                        }
                        return true;
                }
                // Counts up only while the state is unfinished, so the tick that ends it is not
                // counted.
                state.callCount++;
                return false;
        }

        /// <summary>
        /// バットステータスを更新する。
        /// ターン毎に呼ばれる
        /// </summary>
        public void TurnBadStatus()
        {
                // Same collect-then-remove pass as TurnSkillState, for bad statuses.
                List<UnitStatus.BadStatusType> endList = new List<UnitStatus.BadStatusType>();
                foreach (UnitStatus.BadStatusType type in m_badStatusMap.Keys) {
                        if( TurnBadStatusBy( type ))
                        {
                                endList.Add(type);
                        }
                }

                foreach (UnitStatus.BadStatusType type in endList)
                {
                        m_badStatusMap.Remove(type);
                }
        }
        /// <summary>
        /// 指定されたバットステータスの処理を行う
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool TurnBadStatusBy(UnitStatus.BadStatusType type)
        {
                // Same flow as TurnSkillStateBy, with the timing rules of BadStatusParam; a null
                // param is kept and never ticks.
                UnitStatus.BadStatusParam param = m_badStatusMap[type];
                if (param == null)
                {
                        return false;
                }

                if (param.CanCallSkill() && param.action != null)
                {
                        param.action();
                }

                if (param.Finished())
                {
                        if (param.afterAction != null)
                        {
                                param.afterAction();
                        }
                        return true;
                }
                param.callCount++;
                return false;
        }

        /// <summary>
        /// 次の位置と向きを現在の値にする
        /// </summary>
        public void CopyNext(){
                // Commits the finished turn: next position and direction become current, so
                // Update's interpolation starts from here. Direction is written through the fields
                // so the cached next rotation is copied rather than recomputed.
                pos = nextPos;
                m_direction = m_nextDirection;
                m_directionLookRotation = m_nextDirectionLookRotation;
        }

        public bool attacking { get; set; }

        #endregion //Method

        #region UnitStatus
        ////// ユニットステータス

        /// <summary>Lv</summary>
        public int level{ get; private set; }
        public int charaLevel { get; private set; }
        public int eId{ get; private set; }
        public int huId{ get; private set; }
        public int isFriend{ get; private set; }
        public int startNum{ get; set; }
        public int bossStartNum{ get; set; }

        [SerializeField]
        private float m_speed;
        /// <summary>
        /// Raw speed; baseSpeed and speed both write this same field.
        /// </summary>
        public float baseSpeed
        {
                set { m_speed = value;}
                get { return m_speed; }
        }
        /// <summary>速度</summary>
        public float speed
        {
                set { m_speed = value;}
                // Effective speed is 0 while frozen, otherwise raw speed times the Speed status
                // multiplier times the curse's speed rate. Raw 2.0 with a 1.5 buff and rate 0.5
                // gives 1.5.
                get{
                        if (IsFreeze)
                        {
                                return 0;
                        }
                        return m_speed * m_UnitStatus.GetValue(UnitStatus.StatusType.Speed) * m_Curse.SpeedRate;
                }
        }
        /// <summary>
        /// Raw attack before status multipliers; arithmetic elsewhere casts it to int and back.
        /// </summary>
        [SerializeField] private XorInt m_attack = new XorInt(0);
        public XorInt baseAttack
        {
                set{ m_attack = value;}
                get{ return m_attack;}
        }
        /// <summary>
        /// Attack as Init read it from the unit folder; AddAttack and DescAttack change only
        /// m_attack.
        /// </summary>
        private XorInt m_noncorrectAttack;
        public XorInt noncorrectAttack
        {
                set{ m_noncorrectAttack = value;}
                get{ return m_noncorrectAttack;}
        }
        /// <summary>攻撃力</summary>
        public XorInt attack
        {
                // Raw attack times the Attack status multiplier, floored. 100 with a 1.25 buff
                // gives 125, and with 1.255 it still gives 125.
                get{ return (XorInt)Mathf.FloorToInt( (int)m_attack * m_UnitStatus.GetValue( UnitStatus.StatusType.Attack ));}
        }
        /// <summary>ブロック攻撃力</summary>
        public XorInt attackToCrystal
        {
                // Built on the already floored attack and floored again: attack 125 with an
                // AttackToCrystal multiplier of 1.5 gives 187.
                get{ return (XorInt)Mathf.FloorToInt( (int)attack * m_UnitStatus.GetValue( UnitStatus.StatusType.AttackToCrystal ));}
        }

        /// <summary>
        /// 個別用攻撃力
        /// </summary>
        private int m_attackRatioByGolem;
        /// <summary>
        /// Copied from the folder's ratioAttack in Init.
        /// </summary>
        public int attackRatioByGolem
        {
                get{ return m_attackRatioByGolem;}
                set{ m_attackRatioByGolem = value;}
        }

        /// <summary>
        /// ゴーレムじゃない時の攻撃力
        /// </summary>
        private int m_attackBaseNotInGolem = 0;
        public int attackBaseNotInGolem
        {
                get{ return m_attackBaseNotInGolem;}
                set{ m_attackBaseNotInGolem = value;}
        }

        [SerializeField]
        private UnitRarity m_rarity;
        public UnitRarity rarity
        {
                get { return m_rarity; }
        }

        [SerializeField] private XorInt m_hp;
        public XorInt hp
        {
                get{ return m_hp;}
                // Every write refreshes the HP ring with hp/maxHp, the battle stats entry for this
                // id and the thumbnail gauge. When both change, maxHp should be set first, as
                // RecoverUnitSet does. SetHp, AddHp and DescHp write the field without these
                // refreshes.
                set
                {
                        m_hp = value;
                        hpRing.SetValueAndAnimation(battleSide, (float)(int)m_hp / (int)m_maxHp);
                        var list2 = Singleton<BattleController>.I.battleStats.GetUnitStats(id);
                        list2.hp = m_hp;
                        if(CharaThumb != null)
                        {
                                CharaThumb.UpdateHpGaugeValue();
                        }
                }
        }
        private XorInt m_maxHpRatioByGolem;
        /// <summary>
        /// Copied from the folder's ratioHp in Init.
        /// </summary>
        public XorInt maxHpRatioByGolem//個別
        {
                get{ return m_maxHpRatioByGolem;}
                set{ m_maxHpRatioByGolem = value;}
        }

        private XorInt m_maxHpBaseNotInGolem;
        /// <summary>
        /// Copied from the folder's baseHp in Init; NormalizeHp also sets it.
        /// </summary>
        public XorInt maxHpBaseNotInGolem//ゴーレムじゃない時のベースHP
        {
                get{ return m_maxHpBaseNotInGolem;}
                set{ m_maxHpBaseNotInGolem = value;}
        }

        /// <summary>
        /// ★だけでゴーレムが参加しないときに発揮するパワー
        /// </summary>
        private XorInt m_maxHpBase;
        /// <summary>
        /// Set equal to maxHp in Init; InitAtCombine and RecoverUnitSet restore it from other
        /// sources.
        /// </summary>
        public XorInt maxHpBase
        {
                get{ return m_maxHpBase;}
                set{ m_maxHpBase = value;}
        }

        private XorInt m_maxHp;
        public XorInt maxHp
        {
                get{ return m_maxHp;}
                set{ m_maxHp = value;}
        }

        /// <summary>
        /// Writes HP only, with no ring, stats or thumbnail refresh and no clamping.
        /// </summary>
        public void SetHp(int value)
        {
                m_hp = (XorInt)value;
        }

        /// <summary>
        /// Ignores zero or negative amounts and does not cap the result at maxHp.
        /// </summary>
        public void AddHp(int value)
        {
                if( value > 0 ){
                        m_hp = (XorInt)( (int)m_hp + value );
                }
        }

        /// <summary>
        /// Ignores zero or negative amounts and does not stop at zero.
        /// </summary>
        public void DescHp(int value)
        {
                if (value > 0)
                {
                        m_hp = (XorInt)((int)m_hp - value);
                }
        }

        /// <summary>
        /// Accepts negative values, unlike AddAttack and AddHp.
        /// </summary>
        public void AddMaxHp(int value){
                m_maxHp = (XorInt)( (int)m_maxHp + value );
        }
        public void AddMaxHpBase(int value){
                m_maxHpBase = (XorInt)( (int)m_maxHpBase + value );
        }
        public void AddAttack(int value){
                if( value > 0 ){
                        m_attack = (XorInt)( (int)m_attack + value );
                }
        }
        public void DescAttack(int value)
        {
                if (value > 0)
                {
                        m_attack = (XorInt)((int)m_attack - value);
                }
        }
        /// <summary>
        /// Sets current HP, max HP, base max and the non-golem base to one value without the hp
        /// setter's UI refresh.
        /// </summary>
        public void NormalizeHp( int value )
        {
                m_hp = (XorInt)value;
                m_maxHp = (XorInt)value;
                m_maxHpBase = (XorInt)value;
                m_maxHpBaseNotInGolem = (XorInt)value;
        }


        public CombineUnitModelParameter combineUnitModelParameter {
                get
                {
                        return m_combineUnitModelParameter;
                }
                set
                {
                        m_combineUnitModelParameter = value;
                }
        }
        private CombineUnitModelParameter m_combineUnitModelParameter = null;

        /// <summary>合体したユニットの数</summary>
        [SerializeField] private int m_combineUnitNum = 1;
        /// <summary>
        /// 1 for a single golem, or the member count for a combined one; Init turns a folder value
        /// of 0 into 1.
        /// </summary>
        public int combineUnitNum
        {
                get
                {
                        return m_combineUnitNum;
                }
        }

        private int m_userCharaId = 0;
        public int userCharaId {
                get
                {
                        return m_userCharaId;
                }
                set
                {
                        m_userCharaId = value;
                }
        }


        /// <summary>
        /// How many times Combined has shrunk this unit on the receiving side; it sets the exponent
        /// of the 0.8 model scale.
        /// </summary>
        private int m_combineMaterialNum = 0;
        public int combineMaterialNum
        {
                get{ return m_combineMaterialNum;}
                set{ m_combineMaterialNum = value;}
        }
        private Unit m_baseUnit = null;
        /// <summary>
        /// Assigned only by InitAtCombine; Die reads it.
        /// </summary>
        public Unit baseUnit
        {
                get{ return m_baseUnit;}
        }
        private List<Unit> m_relationUnits = null;
        /// <summary>
        /// Units merged into this one, assigned by InitAtCombine; Down uses them for the group
        /// leave voice.
        /// </summary>
        public List< Unit > relationUnits
        {
                get{ return m_relationUnits;}
        }

        /// <summary>防御力</summary>
        public float defense
        {
                // Defense is the Defense status multiplier rather than a stored stat; CalcDamage
                // divides by it.
                get{ return m_UnitStatus.GetValue( UnitStatus.StatusType.Defense );}
        }

        /// <summary>攻撃矩形のサイズ</summary>
        [SerializeField] private float m_range = 2.0f;
        /// <summary>
        /// The private setter keeps sqrRange equal to range squared for squared-distance checks;
        /// only Init sets range.
        /// </summary>
        public float range {
                get
                {
                        return m_range;
                }
                private set
                {
                        m_range = value;
                        m_sqrRange = value * value;
                }
        }

        /// <summary>
        /// The serialized default of 4 matches the default range of 2.
        /// </summary>
        [SerializeField] private float m_sqrRange = 4.0f;
        public float sqrRange{
                get{ return m_sqrRange;}
        }

        [SerializeField] private int m_combo = 0;
        public int combo
        {
                get{ return m_combo;}
                set{ m_combo = value;}
        }

        private float m_dominationSpeed = 0.5f;
        public float dominationSpeed
        {
                // Grows by 0.5 for each extra combined member: base 0.5 with 3 members gives 1.5.
                get
                {
                        float list = m_dominationSpeed + ( combineUnitNum - 1 ) * 0.5f;
                        return list;
                }
                set
                {
                        m_dominationSpeed = value;
                }
        }

        [SerializeField] private int m_stepSoundId = 28;
        [SerializeField] private int m_attackSoundId = 40;
        public int attackSoundId
        {
                get
                {
                        return m_attackSoundId;
                }
        }

        /// <summary>ターゲットオブジェクトの追従オブジェクト</summary>
        private GameObject m_follow;
        public GameObject follow{ get{ return m_follow;}}
        private GameObject m_shadow;
        public GameObject shadow{
                get{ return m_shadow;}
        }
        ////// ユニットステータス


        #endregion UnitStatus

        #region BattleTimer
        ////// バトルタイマー
        private GameObject m_attackRange;
        public GameObject attackRange{get{
                return m_attackRange;
                        }}
        ////// バトルタイマー

        #endregion //BattleTimer

        #region UI
        ////// UI

        [SerializeField] private UnitStatusIcon m_UnitStatusIcon;
        public UnitStatusIcon UnitStatusIcon{ get{ return m_UnitStatusIcon;}}
        public CharaThumb CharaThumb{ get; set; }
        [SerializeField] private BattleVoice.VoiceType m_voiceType;
        public BattleVoice.VoiceType voiceType { get { return m_voiceType; } }

        [SerializeField] private Transform m_thumbnail;
        public Transform thumbnail{get{return m_thumbnail;}}

        [SerializeField] private Transform m_frame;
        public Transform frame {get{ return m_frame;}}

        HpRing m_hpRing = null;
        HpRing hpRing
        {
                // The ring prefab is chosen by side number, and friend units always use ring 4.
                // The field is passed by reference, and Clear destroys it with
                // DestroyResourceObject.
                get
                {
                        var list = side;
                        if (isFriend == 1)
                        {
                                list = 4;
                        }
                        return Util.GetResourceObject(ref m_hpRing, "Ring/hp_ring_" + list, m_frame);
                }
        }

        private GameObject m_appearEffect = null;
        /// <summary>
        /// Own and Partner sides use the ally appearance effect and every other side the enemy one,
        /// parented under the Effect node.
        /// </summary>
        GameObject appearEffect{get{
                        string effectPath;
                        if( BattleSideHelper.Contains( battleSide, BattleSide.Own_And_Partner ))
                                effectPath = "Effect/AppearEffect/G_appearance_mikata";
                        else
                                effectPath = "Effect/AppearEffect/G_appearance_enemy";
                        return Util.GetResourceGameObject(ref m_appearEffect, effectPath, effect);
                }}
        private GameObject m_deathEffect = null;
        GameObject deathEffect{get{
                        // The death effect path ends in the numeric unit type, so a Magician uses
                        // suffix 2.
                        return Util.GetResourceGameObject(ref m_deathEffect, "Effect/DeathEffect/GolemDeathEffect_" + (int)this.type, effect);
                }}
        private GameObject m_enemyDeathEffect = null;
        GameObject enemyDeathEffect{get{
                        return Util.GetResourceGameObject(ref m_enemyDeathEffect, "Effect/DeathEffect/GolemDeathEffect_Enemy", true);
                }}
        private GameObject m_soulEffect = null;
        GameObject soulEffect{get{
                        return Util.GetResourceGameObject(ref m_soulEffect, "Effect/DeathEffect/GolemSoulEffect_2", true);
                }}
        private GameObject m_daiDamageEffect = null;
        public GameObject daiDamage{
                get{
                        // Own and Partner sides get the ally big-damage effect, all others the
                        // enemy variant.
                        string type = BattleSideHelper.Contains( battleSide, BattleSide.Own_And_Partner) ? "dai_damage" : "enemy_dai_damage";
                        return Util.GetResourceGameObject(ref m_daiDamageEffect, "Effect/DamageEffect/" + type, effect);
                }
        }
        private GameObject m_dropBoxEffect = null;
        public GameObject dropBoxEffect {
                get{
                        return Util.GetResourceGameObject(ref m_dropBoxEffect, "Effect/TreasureEffect/DropTreasureBox", true);
                }
        }

        private WeakEffect m_weakDamageEffect = null;
        public WeakEffect weakDamage {
                get{
                        // Init runs only when the field was null on entry, that is on the first
                        // load.
                        if( m_weakDamageEffect == null ){
                                Util.GetResourceObject(ref m_weakDamageEffect, "Effect/DamageEffect/Weak_pack", effect);
                                m_weakDamageEffect.Init();
                        }
                        return m_weakDamageEffect;
                }
        }

        private Animation m_recoveryEffect = null;
        Animation recoveryEffect {get{
                        // Loaded on first use with its Animation component cached; Recovery checks
                        // isPlaying so an effect already running is not restarted.
                        if( m_recoveryEffect == null ){
                                GameObject list = null;
                                Util.GetResourceGameObject(ref list, "Effect/RecoveryEffect/kaihuku_fx_1", effect);
                                m_recoveryEffect = list.GetComponent<Animation>();
                        }
                        return m_recoveryEffect;
                }}

        private ParticleSystem m_combineCircleEffect = null;
        ParticleSystem combineCircleEffect {
                get
                {
                        // Enemies use the Enemy variant of the combine circle; the ParticleSystem
                        // component is cached after the first load.
                        if (m_combineCircleEffect == null)
                        {
                                GameObject list = null;
                                Util.GetResourceGameObject(ref list, "Effect/CombineEffect/CombineCircle" + (battleSide == BattleSide.Enemy ? "Enemy" : string.Empty), true);
                                m_combineCircleEffect = list.GetComponent<ParticleSystem>();
                        }
                        return m_combineCircleEffect;
                }
        }
        private GameObject m_combineEnemyEffect;
        GameObject combineEnemyEffect
        {
                get
                {
                        // Text effect shown over combined enemies by CombineAppearCircle;
                        // ClearForDisabledUnit releases it.
                        if (m_combineEnemyEffect == null)
                        {
                                GameObject effect = null;
                                Util.GetResourceGameObject(ref effect, "Effect/CombineEffect/CombineEnemyText", true);
                                m_combineEnemyEffect = effect;
                        }
                        return m_combineEnemyEffect;
                }
        }

        /// <summary>
        /// Hit effect instances keyed by effect id, filled by GetCircleDamageEffect and destroyed
        /// by ClearForDisabledUnit.
        /// </summary>
        private Dictionary<int, GameObject> m_circleDamageEffectMap = new Dictionary<int, GameObject>();

        /// <summary>キャラ画像</summary>
        [SerializeField] public GameObject m_charaImage = null;
        public GameObject charaImage{get{return m_charaImage;}}

        /// <summary>移動中か</summary>
        bool m_isMove = false;
        public bool isMove{
                get{ return m_isMove;}
                set{ m_isMove = value;}
        }

        [SerializeField] private GameObject m_ui;
        public GameObject ui {
                get
                {
                        return m_ui;
                }
        }

        [SerializeField] private GameObject m_unitAlert;
        [SerializeField] private GameObject m_bossIcon;

        /// <summary>
        /// Indexed by type in Init: 0 for Fencer through 4 for Dragon.
        /// </summary>
        [SerializeField] private GameObject[] m_typeIcon;

        [SerializeField] private GameObject m_missIcon;
        public GameObject missIcon {get{ return m_missIcon; }}
        /// <summary>ゴーレム回復範囲</summary>
        [SerializeField] private exSprite m_recoveryRange;
        public exSprite recoveryRange{get{return m_recoveryRange;}}

        #region PVP(待機ゲージ)
        public float sortieInterval
        {
                get
                {
                        // PvP wait before a sortie: 10 s for N, NP and any other rarity, 15 s for
                        // R and S, scaled by the WaitTimeDown multiplier. An R unit with
                        // multiplier 0.8 waits 12 s.
                        float base_sortie = 0f;
                        switch (this.rarity)
                        {
                        case UnitRarity.N:
                            base_sortie = 10f;
                                break;
                        case UnitRarity.NP:
                            base_sortie = 10f;
                                break;
                        case UnitRarity.R:
                            base_sortie = 15f;
                                break;
                        case UnitRarity.S:
                            base_sortie = 15f;
                                break;
                        default:
                                base_sortie = 10f;
                                break;
                        }

                        return base_sortie * m_UnitStatus.GetValue( UnitStatus.StatusType.WaitTimeDown );
                }
        }
        #endregion PVP(待機ゲージ)

        /// <summary>ゲーム内の座標をワールド座標に変更する</summary>
        public static Vector3 GameToWorldPoint( Vector2 vec ){
                // Game (x, y) becomes world (x, 0, y).
                return new Vector3( vec.x, 0f, vec.y );
        }

        /// <summary>ワールド内の座標をゲーム座標に変更する</summary>
        public static Vector2 WorldToGamePoint( Vector3 vec ){
                // World height is dropped and world z becomes game y.
                return new Vector2( vec.x, vec.z );
        }

        #endregion UI

        #region Law
        ////// 法則
        private float pastPercent;
        /// <summary>
        /// Status container that speed, attack, defense, sortieInterval and IsFreeze read their
        /// values from.
        /// </summary>
        private UnitStatus m_UnitStatus = new UnitStatus();
        public UnitStatus GetUnitStatus(){
                return m_UnitStatus;
        }

        public void SetStatus(UnitStatus.Item item)
        {
                // Stop is checked before the Add while IsFreeze still shows the old state, so
                // motion is paused only by the first Stop item.
                if (item.Status == Tallafen.Battle.UnitStatus.StatusType.Stop && !IsFreeze)
                {
                        unitModel.StopMotion();
                }
                m_UnitStatus.Add(item);
                // Only status values below 999 get icons; higher values are stored without any
                // icon.
                if ((int)item.Status < 999)
                {
                        // ShowIcon reports the icon slots it changed, and each one is added to or
                        // removed from the chara thumbnail so both icon sets match.
                        List<UnitStatusIcon.SettingIconInfo> infoList = m_UnitStatusIcon.ShowIcon(item);
                        if (CharaThumb != null && infoList.Count > 0)
                        {
                                foreach (UnitStatusIcon.SettingIconInfo info in infoList)
                                {
                                        if (info.isRemove)
                                        {
                                                CharaThumb.ResetStatusIcon(info);
                                        }
                                        else
                                        {
                                                CharaThumb.SetStatusIcon(info);
                                        }
                                }

                        }
                }
                // Combine skill items also get their visual effect; other items return early
                // inside that method.
                this.CreateCombineSkillEffect(item);
        }

        public void RemoveStatus(UnitStatus.Item item)
        {
                // The icon is hidden only when no other item of the same status remains, so
                // overlapping items keep it.
                m_UnitStatus.Remove(item);
                if (!m_UnitStatus.ContainsStatus(item.Status))
                {
                        UnitStatusIcon.SettingIconInfo info = m_UnitStatusIcon.HideIcon(item);
                        if (CharaThumb != null && info != null)
                        {
                                CharaThumb.ResetStatusIcon(info);
                        }
                }

                // Checked after the removal, so motion resumes only once the last Stop item is
                // gone.
                if (item.Status == Tallafen.Battle.UnitStatus.StatusType.Stop && !IsFreeze)
                {
                        unitModel.ResumeMotion();
                }

                // For combine items this only updates the list; CheckCombineSkillEffect must be
                // called to refresh the effect on screen.
                this.RemoveCombineSkillEffect(item);
        }
        public void ClearStatus()
        {
                // Clears all status items directly, with no icon, motion or combine effect
                // updates.
                m_UnitStatus.map.Clear();
        }
        public bool ContainsStatus(UnitStatus.StatusType status)
        {
                return m_UnitStatus.ContainsStatus(status);
        }
        public Dictionary<UnitStatus.StatusType, List<UnitStatus.Item>> GetStatusMap()
        {
                return m_UnitStatus.map;
        }

        /// <summary>
        /// コンバインスキルのエフェクトを作成しStatusに保存
        /// </summary>
        /// <param name="item"></param>
        private void CreateCombineSkillEffect(UnitStatus.Item item)
        {
                // Only combine-skill items that carry an effect type take part.
                if (item.Action != UnitStatus.ActionType.COMBINE_SKILL)
                {
                        return;
                }

                if (item.CombineEffectType == CombineSkill.EffectType.NONE)
                {
                        return;
                }

                // Every such item is appended to the list, even when its effect object already
                // exists.
                this.m_combineSkillList.Add(item);
                // One effect object per effect type, loaded once. The path is built from Up or
                // Down, the combine member count and the colour name, so an UP item on a 3-member
                // unit loads "CombineSkill/Up/3tai/Combine_skill_up_" followed by the colour name.
                if (!this.m_combineSkillEffectMap.ContainsKey(item.CombineEffectType))
                {
                        GameObject effectCtrl = null;
                        var suffix = item.Effect == UnitStatus.EffectType.UP ? "Up" : "Down";
                        Util.GetResourceGameObject(ref effectCtrl, string.Format("CombineSkill/{0}/{1}tai/Combine_skill_{2}_{3}",
                                                                                 suffix,
                                                                                 this.combineUnitNum,
                                                                                 suffix.ToLower(),
                                                                                 CombineSkill.EffectColorName[item.CombineEffectType]), false);
                        // Parented to the Effect node at zero local X and Z, keeping the prefab's
                        // own height.
                        effectCtrl.transform.parent = this.effect;
                        TransformWrapper.SetLocalPositionX(effectCtrl.transform, 0f);
                        TransformWrapper.SetLocalPositionZ(effectCtrl.transform, 0f);
                        this.m_combineSkillEffectMap[item.CombineEffectType] = effectCtrl;
                }
                else if (!this.m_combineSkillEffectMap[item.CombineEffectType].activeSelf)
                {
                        // An existing effect that was hidden is shown again.
                        this.m_combineSkillEffectMap[item.CombineEffectType].SetActive(true);
                }
                // The newest item's effect becomes the visible one.
                this.SetPlayingCombineEffect(item.CombineEffectType);
        }

        /// <summary>
        /// コンバインスキルのエフェクトを削除しStatusから削除
        /// </summary>
        /// <param name="item"></param>
        private void RemoveCombineSkillEffect(UnitStatus.Item item)
        {
                if (item.Action != UnitStatus.ActionType.COMBINE_SKILL)
                {
                        return;
                }

                if (item.CombineEffectType == CombineSkill.EffectType.NONE)
                {
                        return;
                }

                this.m_combineSkillList.Remove(item);
        }

        /// <summary>
        /// デバフステータスの切れ、新規のバフ、デバフステータス追加時に凡庸的に呼ぶようにしているが、
        /// 処理効率、ロジック的にもっと綺麗に出来そう
        /// </summary>
        public void CheckCombineSkillEffect()
        {
                // Shows the effect of the most recently added item that remains, or none when the
                // list is empty.
                if (this.m_combineSkillList.Count() == 0)
                {
                        this.SetPlayingCombineEffect(CombineSkill.EffectType.NONE);
                }
                else
                {
                        this.SetPlayingCombineEffect(this.m_combineSkillList.Last().CombineEffectType);
                }
        }

        /// <summary>
        /// バフの重ね掛けや、デバフも同じく重ね掛けは上書き更新になるイメージ
        /// </summary>
        /// <param name="type"></param>
        private void SetPlayingCombineEffect(CombineSkill.EffectType type)
        {
                // Nothing changes when the type is already playing. Otherwise only the matching
                // effect is shown and all others are hidden; NONE hides every effect because no
                // key equals it.
                if (this.m_playingCombineSkillEffect != type)
                {
                        foreach (var pair in this.m_combineSkillEffectMap)
                        {
                                var obj = pair.Value;
                                if (pair.Key == type)
                                {
                                        if (!obj.activeSelf)
                                        {
                                                obj.SetActive(true);
                                        }
                                }
                                else
                                {
                                        obj.SetActive(false);
                                }
                        }

                        this.m_playingCombineSkillEffect = type;
                }
        }

        public GameObject GetCircleDamageEffect(int effectId)
        {
                // A cached instance is returned as it is; callers activate it.
                if (m_circleDamageEffectMap.ContainsKey(effectId))
                {
                        return m_circleDamageEffectMap[effectId];
                }

                // Enemy and Opponent units use the "hit" variant, every other side "hit_enemy".
                var effectPath = BattleSideHelper.Contains(battleSide, BattleSide.Enemy_And_Opponent) ? "hit" : "hit_enemy";
                // The skill asset source is tried first, then Resources at "Skill/skill" plus the
                // id padded to ten digits, so id 12 gives "Skill/skill0000000012/hit".
                GameObject obj = AstHelper.LoadFromSkillEffect( Ast.Skill, effectId, string.Format("{0}_{1}", effectId, effectPath ));
                if( obj == null ){
                        obj = (GameObject)Resources.Load("Skill/" + string.Format("skill{0:0000000000}", effectId) + "/" + effectPath);
                }
                // Nothing is cached when neither source has the asset, so every later call tries
                // both loads again.
                if (obj == null)
                {
                        return null;
                }

                GameObject result = (GameObject)Instantiate(obj);
                if( result != null ){
                        result.transform.parent = effect;
                        result.transform.localPosition = Vector3.zero;
                        // Stored inactive under the Effect node at zero local position.
                        result.SetActive(false);

                        m_circleDamageEffectMap.Add(effectId, result);
                }

                return result;
        }

        public void SetPath(IEnumerable<Node> nodes)
        {
                // Replaces any previous path with a copy of the given nodes.
                m_tmpNodes.Clear();
                foreach (Node node in nodes) {
                        m_tmpNodes.Add(node);
                }
        }

        /// <summary>有効な状態か</summary>
        public override bool IsActive(){
                // Active means placed on the field.
                return inField;
        }
        /// <summary>
        /// 攻撃が可能な相手か調べる
        /// </summary>
        /// <returns>可能である</returns>
        /// <param name="targetObject">Target object.</param>
        public override bool IsAttackable( BattleObject targetObject, float sqrDistance = 0 )
        {
                // A sqrDistance of 0 means none was given and it is computed from pos; a true zero
                // distance is simply computed again.
                if (sqrDistance == 0)
                {
                        sqrDistance = (pos - targetObject.pos).sqrMagnitude;
                }

                // The target's collision size is subtracted, so larger targets can be hit from
                // further away. Distance 3, target collision 0.5 and range 2.5 give 2.5 ≤ 2.5,
                // which is attackable.
                return (Math.Sqrt(sqrDistance) - targetObject.collisionSize) <= this.range;
        }

        /// <summary>次の場所への影響がありそうか</summary>
        public bool IsCollisionNext( Vector2 pos ){
                // Inactive units never collide. Otherwise the squared distance from the given
                // point to this unit's nextPos is compared with m_collisionSize as stored.
                if( !IsActive() ){
                        return false;
                }
                return ( pos - nextPos ).sqrMagnitude < this.m_collisionSize;
        }

        #endregion //Law

        #region UnityFunction
        /// <summary>
        /// Looks up the named children of the unit prefab: Model, UI, Line with Tip, MoveTarget,
        /// BattleTarget and AttackRange, Effect with Follow and Shadow, and the Mark children. A
        /// missing child makes the following calls throw.
        /// </summary>
        private void Awake(){
                m_cameraUI = Singleton<BattleCameraUI>.I;
                m_model = transform.FindChild("Model");
                m_unitUi = transform.FindChild("UI");
                m_line = transform.FindChild("Line");
                m_lineRenderer = m_line.GetComponent<LineRenderer>();
                m_lineRenderer.enabled = false;
                // The line starts hidden; DispLineTip turns it on.
                m_isDispLine = false;

                m_lineTip = m_line.FindChild("Tip");
                // Marker heights come from the shared object height table.
                TransformWrapper.SetPositionY( m_lineTip, Const.BattleObjectHeight["CharaTarget"]);
                m_moveTarget = m_lineTip.FindChild("MoveTarget");
                m_battleTarget = m_lineTip.FindChild("BattleTarget");
                m_attackRange = m_lineTip.transform.FindChild("AttackRange").gameObject;
                // The attack range is shown only through DispAttackRange or the selection setter.
                m_attackRange.SetActive (false);

                effect = transform.FindChild("Effect");
                m_follow = effect.transform.FindChild("Follow").gameObject;
                TransformWrapper.SetPositionY( m_follow.transform, Const.BattleObjectHeight["CharaFollow"] );
                m_follow.SetActive(false);

                m_shadow = effect.transform.FindChild("Shadow").gameObject;
                TransformWrapper.SetPositionY( m_shadow.transform, Const.BattleObjectHeight["CharaShadow"] );
                // The shadow is the only effect child that starts visible.
                m_shadow.SetActive(true);

                // The thumbnail animator is created under the UI node; Update moves the thumbnail
                // to it.
                m_thumbAnimator = UnitThumbAnimator.Create(this, m_unitUi);

                m_enemyTargetMark = transform.FindChild("Mark/EnemyTargetMark");
                TransformWrapper.SetPositionY( m_enemyTargetMark.transform, Const.BattleObjectHeight["CharaTarget"] );
                m_memberTargetMark = transform.FindChild("Mark/MemberTargetMark");
                TransformWrapper.SetPositionY( m_memberTargetMark.transform, Const.BattleObjectHeight["CharaTarget"] );
                m_targetMark = transform.FindChild("Mark/TargetMark");

                m_characterController = gameObject.GetComponent<CharacterController>();
        }

        /// <summary>
        /// inactiveオブジェクトの生成で
        /// </summary> 
        public void InitAtCombine(int id, Unit targetUnit, List<Unit> relationUnits, Tallafen.Battle.CombineUnitModelParameter combineUnitModelParameter, Tallafen.Battle.CombineSkillData csData )
        {
                // Sets up this object as a combined golem built on targetUnit. Order matters:
                // stats are recorded, Init runs with a folder copied from the base unit, HP is
                // restored, buffs and enhance states are moved over, and finally the base unit's
                // maps are cleared so nothing is applied twice.
                this.m_combineUnitModelParameter = combineUnitModelParameter;
                 
                //合体後のベースユニット設定
                this.m_baseUnit = targetUnit;

                //合体消滅するユニット設定
                m_relationUnits = relationUnits;

                // 合体バイバイリスト追加
                var stats = Singleton<BattleController>.I.battleStats.GetUnitStats(id);
                // Battle stats record the base unit and every material unit under this combined
                // id.
                stats.combineBaseId = this.m_baseUnit.id;
                foreach (Unit item in this.m_relationUnits)
                {
                        stats.AddCombineMaterialId(item.id);
                }

                // Most fields come from the base unit. The bone comes from the combine parameter,
                // the unit faces -y, and combineNum counts the materials plus the base, so 2
                // materials give 3.
                var unitFolder = new UnitFolder()
                {
                        side = targetUnit.side,
                        number = targetUnit.number,
                        name = targetUnit.unitName,            // ベースのユニット
                        typeLevel = targetUnit.level,           // ベースのユニット
                        charaLevel = targetUnit.charaLevel,      // ベースのユニット
                        charaImageId = targetUnit.charaImageId,      // ベースのユニット
                        charaRarity = (int)targetUnit.rarity,      // ベースのユニット
                        type = targetUnit.type,                  // ベースのユニット
                        boneType = combineUnitModelParameter.bone,     // ベースのユニット
                        pos = targetUnit.pos,
                        direction = -Vector2.up,
                        hp = targetUnit.hp,                    // iniUnitの中でsetHp(maxHp) してる
                        attack = targetUnit.baseAttack,
                        speed = targetUnit.baseSpeed,
                        skill = targetUnit.skill,                // ベースのユニット
                        eId = targetUnit.eId,               // ベースのユニット
                        voiceType = targetUnit.voiceType,
                        huId = targetUnit.huId,
                        isFriend = targetUnit.isFriend,
                        startNum = targetUnit.startNum,
                        combineSkillData = csData,
                        combineNum = relationUnits.Count() + 1,
                        userId = targetUnit.userId,               // 所有者ID
                        userCharaId = targetUnit.userCharaId		// 所有キャラID
                };
                // The combine parameter takes the combine skill type before Init builds the model
                // from it.
                m_combineUnitModelParameter.type = unitFolder.combineSkillData.CombineSkillType;
                this.Init(id, unitFolder);

                // Init makes maxHp equal to the folder's hp, which is the base unit's current HP;
                // these lines put back the base unit's real maximum and base maximum.
                hp = targetUnit.hp;
                maxHp = targetUnit.maxHp;
                maxHpBase = targetUnit.maxHpBase;

                // 合体後 HPゲージUi変更
                if (BattleSideHelper.Contains(this.battleSide, BattleSide.Own_And_Partner))
                {
                        // Own and Partner thumbnails switch over to the combined unit.
                        battleController.uiMain.CharaThumbList.UpdateCombinedCharaThumb(this);
                }
                
                //以下ベースユニットの持っていたステータスを引き継ぐ
                Dictionary<UnitStatus.StatusType, List<UnitStatus.Item >> statusMap = targetUnit.GetStatusMap();
                // Only UP items carry over; debuffs stay with the base unit and are cleared below.
                foreach (UnitStatus.StatusType type in statusMap.Keys)
                {
                        List<UnitStatus.Item> list = statusMap[type];
                        foreach (UnitStatus.Item item in list)
                        {
                                if (item.Effect == UnitStatus.EffectType.UP)
                                {
                                        this.SetStatus(item);
                                }
                        }
                }

                // Only the three enhance skill states carry over. The state object itself is
                // moved, and its afterAction is rebound so the status is removed from this unit
                // instead of the base.
                Dictionary<BattleSkill.Type, BattleSkillState> skillStateMap = targetUnit.skillStateMap;
                foreach (BattleSkill.Type type in skillStateMap.Keys)
                {
                        switch (type)
                        {
                        case BattleSkill.Type.Enhance_Atk:
                        case BattleSkill.Type.Enhance_Def:
                        case BattleSkill.Type.Enhance_Speed:
                                BattleSkillState state = skillStateMap[type];
				state.afterAction = () =>
                                {
                                        this.RemoveStatus(state.item);
                                };
                                // Dictionary.Add throws if this unit already holds a state of that
                                // type.
                                m_skillStateMap.Add(type, state);
                                break;
                        }
                }
                
                //引き継ぎが終わったので、ベースユニットのステータス情報削除
                targetUnit.GetStatusMap().Clear();
                targetUnit.skillStateMap.Clear();
                targetUnit.badStatusMap.Clear();
        }

        /// <summary>
        /// 以下 init は新規ユニットが呼ぶ
        /// </summary>
        public void Init(int id, UnitFolder unitFolder)
        {
                // Resets every per-battle field from the folder. InitAtCombine reuses it, which is
                // why canSortie, the combine count, targets and coroutines are reset explicitly.
                this.unitFolder = unitFolder;

                this.m_id = id;
                this.side = unitFolder.side;
                this.number = unitFolder.number;
                this.level = unitFolder.typeLevel;
                this.charaLevel = unitFolder.charaLevel;
                m_voiceType = unitFolder.voiceType;
                this.eId = unitFolder.eId;
                this.huId = unitFolder.huId;
                this.isFriend = unitFolder.isFriend;
                this.startNum = unitFolder.startNum;
                this.bossStartNum = unitFolder.bossStartNum;
                this.type = unitFolder.type;
                this.canSortie = false;

                combineSkillData = unitFolder.combineSkillData;
                // A folder combineNum of 0 counts as a single golem; the collision size scales
                // with the followScale for the member count.
                m_combineUnitNum = unitFolder.combineNum != 0 ? unitFolder.combineNum : 1;
                m_collisionSize = Const.CharaCollisionBaseSize * Const.BattleCharaSize[m_combineUnitNum].followScale;
                combineMaterialNum = 0;

                charaImageId = unitFolder.charaImageId;
                charaId = unitFolder.charaId;

                // Current and max HP both start at the folder's hp; base max copies max.
                m_maxHp = m_hp = maxHp = unitFolder.hp;
                maxHpBase = maxHp;
                m_maxHpBaseNotInGolem = unitFolder.baseHp;
                m_maxHpRatioByGolem = unitFolder.ratioHp;
                userId = unitFolder.userId;

                // When the ring animation ends with HP at 0 or below, the thumbnail is hidden.
                hpRing.OnFinishAnimation = () =>
                {
                        if ((int)this.hp <= 0)
                        {
                                this.m_thumbnail.gameObject.SetActive(false);
                        }
                };

                // Enemies and opponents get the normal type thumbnail at 0.8 scale and a smaller
                // alert; own and partner units use full size.
                if (BattleSideHelper.Contains(battleSide, BattleSide.Enemy_And_Opponent))
                {
                        this.SetNormalThumbnail();
                        this.thumbnail.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
                        m_unitAlert.transform.localScale = Vector3.one * 0.375f;
                }
                else
                {
                        this.thumbnail.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                        m_unitAlert.transform.localScale = Vector3.one * 0.47f;
                }

                // Falls back to the id as the name. The GameObject name combines side, id and
                // name, and CoopComponent reuses it.
                this.unitName = string.IsNullOrEmpty(unitFolder.name) ? id.ToString() : unitFolder.name;
                this.gameObject.name = "Unit:" + side + "-" + id + ":" + unitName;
                m_rarity = (UnitRarity)unitFolder.charaRarity;
                // In PvP a combined enemy shows its type icon.
                if (IsPvp && battleSide == BattleSide.Enemy && unitFolder.combineId != null && combineUnitNum > 1)
                {
                        switch (this.type)
                        {
                                case Unit.Type.Fencer: this.m_typeIcon[0].SetActive(true); break;
                                case Unit.Type.Magician: this.m_typeIcon[1].SetActive(true); break;
                                case Unit.Type.Angel: this.m_typeIcon[2].SetActive(true); break;
                                case Unit.Type.Devil: this.m_typeIcon[3].SetActive(true); break;
                                case Unit.Type.Dragon: this.m_typeIcon[4].SetActive(true); break;
                        }
                }

                // Combined units read their bone and parts from the combine id. The base type
                // comes from the right arm part, or from the head for the Dragon bone; a missing
                // part leaves None.
                if( unitFolder.combineId != null && unitFolder.combineId.Length > 0 ){
                        UnitModelGenerator generator = new UnitModelGenerator();
                        UnitModelBoneType boneType = generator.GetBoneType4CombineId( unitFolder.combineId );
                        IEnumerable<UnitModelPartsInfo> parts = generator.GetUnitModelPartsInfos4CombineId( unitFolder.combineId );

                        Unit.Type headUnitType = Unit.Type.None;
                        Unit.Type rightAtkUnitType = Unit.Type.None;

                        foreach (UnitModelPartsInfo info in parts ){
                                switch( info.parts )
                                {
                                        case UnitModelParts.Head:
                                                headUnitType = info.type;
                                                break;
                                        case UnitModelParts.RightArm:
                                                rightAtkUnitType = info.type;
                                                break;
                                        default:
                                                break;
                                }
                        }

                        Unit.Type baseUnitType = boneType != UnitModelBoneType.Dragon ? rightAtkUnitType : headUnitType;

                        m_combineUnitModelParameter = new CombineUnitModelParameter {
                                side = (BattleSide)unitFolder.side,
                                baseType = baseUnitType,
                                bone = boneType,
                                unitModelPartsInfos = parts.ToArray(),
                                combineNum = unitFolder.combineNum
                        };
                        this.boneType = boneType;
                        this.type = baseUnitType;
                }else{
                        // Single units use the folder's bone when one is set; otherwise Devil and
                        // Dragon get their own bones and every other type uses Human.
                        if (unitFolder.boneType == UnitModelBoneType.None)
                        {
                                switch (type)
                                {
                                        default:
                                                this.boneType = UnitModelBoneType.Human;
                                                break;
                                        case Unit.Type.Devil:
                                                this.boneType = UnitModelBoneType.Devil;
                                                break;
                                        case Unit.Type.Dragon:
                                                this.boneType = UnitModelBoneType.Dragon;
                                                break;
                                }
                        }
                        else
                        {
                                this.boneType = this.unitFolder.boneType;
                        }
                }

                m_speed = unitFolder.speed;

                this.boss = unitFolder.boss;
                this.m_userCharaId = unitFolder.userCharaId;
                if( boss ){
                        m_bossIcon.SetActive(true);
                        m_bossIcon.GetComponent<BossIcon>().SetIcon( type );
                }else{
                        m_bossIcon.SetActive(false);
                }
                m_missIcon.gameObject.SetActive(false);

                // The five golem types take the type's range minus the base collision size plus
                // this unit's collision size, so larger combined units reach further: type range
                // 3, base 0.5 and own collision 1 give 3.5. Other types use twice the golem range
                // table entry for the member count.
                switch( this.type ){
                case Type.Fencer:
                case Type.Magician:
                case Type.Angel:
                case Type.Devil:
                case Type.Dragon:
                        float baseRange = Const.BattleTypeSize[type].range - Const.CharaCollisionBaseSize;
                        this.range = baseRange + this.collisionSize;
                        this.characterController.height = Const.BattleTypeSize[this.type].height;
                        this.characterController.radius = Const.BattleTypeSize[this.type].radius;
                        break;
                default:
                        this.range = 2.0f * Const.GolemAttackRangeMap[m_combineUnitNum];
                        break;
                }
                // Captured after the controller radius is set above, for Update's zoom blend.
                ccRadius = this.characterController.radius;

                m_skill = unitFolder.skill;

                // Current and next values are set together so no interpolation runs on the first
                // frame.
                pos = nextPos = unitFolder.pos;
                nextDirection = direction = unitFolder.direction;
                m_attack = unitFolder.attack;
                m_noncorrectAttack = m_attack;
                m_attackBaseNotInGolem = (int)unitFolder.baseAttack;
                m_attackRatioByGolem = (int)unitFolder.ratioAttack;
                // ResetTarget needs pos already in place, because it copies it into the target
                // position.
                ResetTarget(false);

                // The model is built after type and boneType are final.
                this.CreateUnitModel();

                m_unitUi.gameObject.SetActive( true );
                m_line.gameObject.SetActive( true );

                var unitCharaImage = m_charaImage.GetComponent<UnitCharaImage>();
                unitCharaImage.Init(this);

                Util.ChangeLayersRecursively(m_model, "BattleSubCamera");

                m_UnitStatusIcon.Init();

                m_recoveryRange.gameObject.SetActive(false);

                InitVoice();

                // Cancels any pull started earlier on this object by Lose or Die.
                StopCoroutine("_pull");

                this.currentBattleTargets = new List<BattleObject>();
                m_unitAlert.gameObject.SetActive(false);

                HideCharaImage();

                // Each acts only in its own mode, setting the coop mode and registering the packet
                // handlers.
                InitCoop();
                InitPvp();
                m_forceWinType = Unit.Type.None;
        }
	
        /// <summary>
        /// ユニットを移動開始状態にする
        /// </summary>
        public void InitMove()
        {
                // Stops movement by making the next and target positions equal the current one.
                nextPos = pos;
                m_targetPos = pos;
        }

        /// <summary>
        /// ユニットの3Dモデルを生成する
        /// </summary>
        private void CreateUnitModel()
        {
                // Any previous model is destroyed first, so repeated Init calls keep a single
                // model.
                if (m_unitModel != null)
                {
                        Destroy(m_unitModel.gameObject);
                        m_unitModel = null;
                }

                this.m_unitModel = (UnitModel)Instantiate(this.m_unitModelPrefab, Vector3.zero, Quaternion.identity);
                this.m_unitModel.transform.parent = this.m_model.transform;
                this.m_unitModel.transform.localPosition = Vector3.zero;
                this.m_unitModel.CreateModel(this);
        }

        public void CombineAppearCircle()
        {
                // Enemies also show a text effect 2 s later, 1.5 above the point half a model
                // scale above the model root, which hides again after 2 more seconds.
                if (battleSide == BattleSide.Enemy)
                {
                        Util.SetTimeout(2f, () => {
                                this.combineEnemyEffect.SetActive(true);
                                var scale = Const.BattleCharaSize[this.combineUnitNum].scale;
                                var rootPos = this.m_unitModel.GetRootPos();
                                var pos = rootPos + 0.5f * scale * Vector3.up;
                                this.combineEnemyEffect.transform.position = pos + 1.5f * Vector3.up;
                                Util.SetTimeout(2f, () => {
                                        this.combineEnemyEffect.SetActive(false);
                                });
                        });
                }

                // The combine circle sits 0.1 above the unit and turns off after 5 s.
                combineCircleEffect.gameObject.SetActive(true);
                combineCircleEffect.transform.position = this.transform.position + new Vector3(0f, 0.1f, 0f);
                Util.SetTimeout(5f, () => {
                        combineCircleEffect.gameObject.SetActive(false);
                });
        }
        /// <summary>ユニットを登場させる</summary>
        public void Appear(bool isRelay = true)
        {
                // Puts the unit on the field with no movement pending, the transform snapped to
                // pos and the Appear flag set. Update holds it in the appear phase for 1 s before
                // movement and AI run.
                this.inField = true;
                this.canSortie = false;
                this.nextPos = pos;
                this.m_targetPos = pos;
                this.transform.position = new Vector3(pos.x, 0.0f, pos.y);
                this.m_line.gameObject.SetActive(true);
                this.m_thumbnail.gameObject.SetActive(true);
                this.currentBattleTargets.Clear();

                this.gameObject.SetActive(true);
                this.ResetTarget(false);
                m_unitModel.ChangeState(UnitModel.State.Appear);
                this.m_state |= State.Appear;
                this.m_appearTimer = 0.0f;

                if( CharaThumb != null ){
                        CharaThumb.Appear();
                        this.battleController.uiMain.CharaThumbList.UpdateCharaThumbList();
                }

                appearEffect.SetActive(true);

                // Only the controlling player's side plays one of three appear sounds;
                // Random.Range with ints excludes the upper bound 4.
                if (this.battleSide == this.battleController.battleData.ownSide)
                {
                        App.PlaySound("BATTLE_APPEAR_" + UnityEngine.Random.Range(1, 4));
                }
                // 登場
                var unitStats = Singleton<BattleController>.I.battleStats.GetUnitStats(id);
                // A combined unit registers its combine skill on each appearance; Die and
                // DisappearForContinue remove it again.
                if (this.combineUnitNum > 1 && this.combineSkillData != null)
                {
                        battleController.AddCombineSkill(combineSkillData.CombineSkillId, this);
                        unitStats.combineSkillId = this.combineSkillData.CombineSkillId;
                }

                unitStats.appearCount++;
                unitStats.state = UnitStats.State.In;

                // Copies receiving an appear packet also pass true, but RelayAppear sends only for
                // originals.
                if (isRelay)
                {
                        RelayAppear();
                }
        }

        /// <summary>攻撃状態に切り替える</summary>
        public void Attack(BattleObject targetObject)
        {
                // The attack animation starts only when the base layer is not already in Attack,
                // so repeated calls do not restart it.
                AnimatorStateInfo animStateInfo = unitModel.m_UnitAnimator.GetCurrentAnimatorStateInfo( 0 );
                if (!animStateInfo.IsName("Base Layer.Attack"))
                {
                        m_unitModel.ChangeState( UnitModel.State.Attack );
                }
                // Targets are kept unique by id.
                if (currentBattleTargets.Count() == 0)
                {
                        currentBattleTargets.Add(targetObject);
                }
                else
                {
                        var ie = currentBattleTargets.Where(delegate(BattleObject t) { return t.id == targetObject.id; });
                        if (ie.Count() == 0)
                        {
                                currentBattleTargets.Add(targetObject);
                        }
                }
                // Damage is queued, not applied: each call adds the target's CalcDamage for this
                // attacker to the pending total, which HitDamage applies and clears. Two calls
                // worth 10 each before a hit apply 20.
                if( m_DamageMap.ContainsKey( targetObject )){
                        float list = m_DamageMap[ targetObject ];
                        list += targetObject.CalcDamage( this );
                        m_DamageMap[ targetObject ] = list;
                }else{
                        m_DamageMap.Add( targetObject, targetObject.CalcDamage( this ));
                }
        }

        public void EndAttackMotionEvent()
        {
                // Called when an attack motion ends. Only the exact states Walk or Idel switch the
                // animation; any combination with other flags leaves it as it is.
                if (m_state == Unit.State.Walk)
                {
                        m_unitModel.ChangeState(UnitModel.State.Walk);
                }
                else if(m_state == 0)
                {
                        m_unitModel.ChangeState(UnitModel.State.Idle);
                }
        }
        public void EndAttack()
        {
                // Returns to Idle when the model is still attacking.
                EndAttack(UnitModel.State.Idle);
        }

        /// <summary>発動前保持変数</summary>
        private UnitModel.State m_CheckedState = UnitModel.State.Idle;
        
        public void EndAttack( UnitModel.State nextState )
        {
                // Always clears the attack list; the animation changes only if the model is still
                // in Attack.
                currentBattleTargets.Clear();

                if ( m_unitModel != null && m_unitModel.CurrentState() == UnitModel.State.Attack )
                {
                        m_unitModel.ChangeState( nextState );
                }
        }

        /// <summary>
        /// 現状態を保持
        /// </summary>
        public void CheckCurrentState()
        {
                // Saves the model state so BackToCheckedState can return to it after a skill
                // motion.
                m_CheckedState = m_unitModel.CurrentState();
        }
        /// <summary>
        /// 保持していた状態へ戻る
        /// </summary>
        public void BackToCheckedState()
        {
                // Restores the saved state; the saved value stays until ResetCheckedState or the
                // next check.
                m_unitModel.ChangeState(m_CheckedState );
        }

        public bool IsCheckedState( UnitModel.State state )
        {
                return m_CheckedState == state;
        }

        public void ResetCheckedState()
        {
                // Idle is also the initial saved state.
                m_CheckedState = UnitModel.State.Idle;
        }

        public void PlaySkillMotion(){
                // Forces the Skill state even when a normal state change would be refused.
                m_unitModel.ForceChangeState( UnitModel.State.Skill );
        }

        IEnumerator ForceSkillMotion(){

                // The state info is read once before the loop, and Skill is forced again each
                // frame while that info does not name Skill.
                AnimatorStateInfo animStateInfo = unitModel.m_UnitAnimator.GetCurrentAnimatorStateInfo( 0 );
                while (!animStateInfo.IsName("Base Layer.Skill"))
                {
                        m_unitModel.ForceChangeState(UnitModel.State.Skill);
                        yield return 0;
                }
        }

        /// <summary>ダメージ計算</summary>
        public override float CalcDamage( Unit attackUnit ){

                #region 攻撃力の基本計算
                // Damage this unit takes from attackUnit: attack divided by this unit's Defense
                // multiplier and by 100, times the type matchup rate, with a floor of 1. Attack
                // 5000, defense 1.0 and rate 1.2 give 60.
                float damage = ( (int)attackUnit.attack / this.defense / 100.0f ) * Singleton<UnitTypeHelper>.I.GetMyRate(attackUnit, this);
                if (damage <= 0)
                {
                        damage = 1;
                }
                #endregion

                return damage;
        }

        public float CalcDamage( int attackStick )
        {
                // Version for a raw attack value, using the stick rate for this unit's own type
                // instead of an attacker matchup; the minimum is also 1.
                float damage = ( (float)attackStick / this.defense / 100.0f ) * Singleton<UnitTypeHelper>.I.GetStickRate(this.type );
                if( damage <= 0.0f ){
                        damage = 1.0f;
                }

                return damage;
        }

        /// <summary>攻撃対象のダメージ反映:ガード判定</summary>
        public bool GuardDamage()
        {
                // Always returns false.
                bool isGuard = false;
                return isGuard;
        }

        /// <summary>
        /// 前回からのダメージを解除する
        /// </summary>
        public void ResetDamage(Unit targetUnit)
        {
                // An inactive unit drops all pending damage. Otherwise only the entry for
                // targetUnit is removed, and a missing entry is ignored.
                if (!this.gameObject.activeSelf)
                {
                        this.m_DamageMap.Clear();
                        return;
                }
                if (this.m_DamageMap.Count == 0)
                {
                        return;
                }
                if (!this.m_DamageMap.ContainsKey(targetUnit))
                {
                        return;
                }

                this.m_DamageMap.Remove(targetUnit);
        }


        /// <summary>攻撃対象のダメージ反映</summary>
        public void HitDamage( BattleObject targetObject )
        {
                // Inactive attackers drop all pending damage.
                if (!this.gameObject.activeSelf)
                {
                        this.m_DamageMap.Clear();
                        return;
                }
                // A target on neither the opposing side nor the neutral side drops every pending
                // entry, not just its own.
                if (!BattleSideHelper.Contains(Unit.OtherSide(this.battleSide), targetObject.battleSide ) &&
                          targetObject.battleSide != BattleSide.Neutral )
                {
                        this.m_DamageMap.Clear();
                        return;
                }
                if (this.m_DamageMap.Count == 0)
                {
                        return;
                }
                if (!m_DamageMap.ContainsKey(targetObject))
                {
                        return;
                }

                // Pending total queued by Attack for this target.
                float damage = m_DamageMap[targetObject];

                #region ダメージ適応の計算
                if( targetObject.inField){
                        // Other copies skip applying the damage here; they get it through
                        // DamageRecieved_Socket.
                        if( IsOriginal || IsPuppet )
                        {
                                #region Multi
                                // In PvP, hits on the enemy side or neutral objects fill the
                                // combine gauge: 0.05 for a crystal, 0.1 otherwise.
                                if (IsPvp)
                                {
                                        if (BattleSideHelper.IsSameSideWith(targetObject.battleSide, BattleSide.Enemy) ||
                                                  targetObject.battleSide == BattleSide.Neutral)
                                        {
                                                var gaugeInc =
                                                        targetObject is BattleCrystal
                                                                ? 0.05f
                                                                : 0.1f;
                                                battleController.uiMain.BattleUICombineGauge.AddGaugeQueue(gaugeInc);
                                        }
                                }
                                #endregion Multi

                                // Crystal hits: Dragons deal 1.2x, and Angels deal 0.7x in PvP, so
                                // 100 becomes 120 or 70.
                                if (targetObject is BattleCrystal)
                                {
                                        if (type == Type.Dragon)
                                        {
                                                damage *= 1.2f;
                                        }
                                        if (IsPvp && type == Type.Angel)
                                        {
                                                damage *= 0.7f;
                                        }
                                }

                                // Damage returns true when the hit downs the target. The id is
                                // recorded, and a downed unit broadcasts its own death.
                                if( targetObject.Damage( damage , -1, battleSide) ){
                                        battleController.downUnitids.Add( targetObject.id );
                                        if( targetObject is Unit)
                                        {
                                                Unit unit = targetObject as Unit;
                                                unit.RelayDead();
                                        }
                                }else{
                                        if( targetObject is Unit ){
                                                Unit targetUnit = targetObject as Unit;
                                                // Combine skill on-hit effects run only for hits
                                                // that did not down the target.
                                                battleController.DoDamageCombineSkill(this, targetUnit, true);
                                        }
                                }
                        }
                }
                #endregion

                // Knockback and the damage broadcast run whether or not the damage was applied
                // locally; the entry is then removed so the next hit starts from zero.
                KnockBack( targetObject );

                RelayDamage( targetObject, damage );

                m_DamageMap.Remove( targetObject );
        }

        /// <summary>
        /// ノックバック
        /// </summary>
        /// <param name="targetObject"></param>
        private void KnockBack( BattleObject targetObject )
        {
                // Only units are pushed. Targets in exactly the Appear state, in a skill motion,
                // Dragons and frozen units are not.
                if( !( targetObject is Unit ) ){
                        return;
                }
                Unit targetUnit = targetObject as Unit;
                if( targetUnit.state == State.Appear ){
                        return;
                }
                if( targetUnit.IsPlayingSkillMotion() ){
                        return;
                }
                if( targetUnit.type == Type.Dragon ){
                        return;
                }
                if (targetUnit.IsFreeze)
                {
                        return;
                }
                // Direction from attacker to target; the push moves the target further along it.
                Vector2 dir = targetUnit.pos - this.pos;
                float z1;
                float size = Const.BattleCharaSize[targetUnit.combineUnitNum].scale;
                z1 = size * size * size;

                float z2;
                float size2 = Const.BattleCharaSize[this.combineUnitNum].scale;
                z2 = size2 * size2 * size2;

                // Weight is the cube of the size scale. The attacker/target ratio is capped at 1
                // and scaled by the attacker type's knockback rate, so an attacker of scale 1
                // against a target of scale 2 gives 1/8.
                float sizeRatio = z2 / z1;
                sizeRatio = Mathf.Clamp01( sizeRatio );
                sizeRatio *= Const.KnockBackRate[ type ];
                
                string paramType = Singleton<UnitTypeHelper>.I.TypeToParam( this.boneType, this.type );
                float speed = Const.AttackSpeed[paramType];
                
                // Push distance is 0.175 divided by the attacker's attack speed parameter, times
                // the ratio: ratio 0.125 with speed 0.5 gives 0.04375.
                float knockMove = 0.175f / speed * sizeRatio;
                Vector2 knockVec = targetUnit.pos + dir.normalized * knockMove;

                float fieldX = battleController.currentField.fieldX;
                float fieldY = battleController.currentField.fieldY;
                
                // The push is skipped, not shortened, when the landing point leaves the field or
                // falls in a wall, or in water unless the attacker is an Angel.
                bool canNotBanish = knockVec.x < -fieldX || fieldX < knockVec.x || knockVec.y < -fieldY || fieldY < knockVec.y;
                
                BattleField field = battleController.currentField;
                bool exitsCollision = type == Type.Angel ? field.WallTest(GameToWorldPoint(knockVec), 0f) :
                                          field.WallTest(GameToWorldPoint(knockVec), 0f) ||
                                                  field.WaterTest(GameToWorldPoint(knockVec), 0f);
                
                if( !canNotBanish && !exitsCollision ){
                        // Only nextPos changes; Update moves the target there over the turn.
                        targetUnit.nextPos = knockVec;
                }
        }

        /// <summary>
        /// Pending damage per target, filled by Attack and emptied by HitDamage or ResetDamage.
        /// </summary>
        private Dictionary<BattleObject, float> m_DamageMap = new Dictionary<BattleObject, float>();
        private SlipDamage m_SlipDamage = new SlipDamage();
        private Curse m_Curse = new Curse();
        /// <summary>
        /// Seconds a skill invocation knockback lasts in Update.
        /// </summary>
        private float knockBackTime = 0.6f;
        private float knockBackElapsedTime;
        /// <summary>
        /// Run once by Update when a skill invocation knockback ends; cleared afterwards and by
        /// _ClearSkillInvocation.
        /// </summary>
        public Action strikeDamageAction;

        public void EnterSlipDamage( float damage )
        {
                // Initialises the slip damage helper on first use, then passes the damage to it.
                if (!m_SlipDamage.IsInitialized)
                {
                        m_SlipDamage.OnInit(this);
                }

                m_SlipDamage.OnEnter(damage);
        }

        /// <summary>
        /// スリップダメージを与える。
        /// </summary>
        /// <returns></returns>
        public bool TurnSlipDamage()
        {
                // Deals this turn's slip damage as neutral damage. Returns true when it downs the
                // unit and false when there is no slip damage.
                float damage = m_SlipDamage.GetDamage();
                if (damage == 0)
                {
                        return false;
                }

                return Damage(damage, -1, BattleSide.Neutral);
        }

        /// <summary>
        /// 呪い開始
        /// </summary>
        public void EnterCurse()
        {
                // Initialised on first use like slip damage; the curse's SpeedRate feeds the speed
                // getter.
                if (!m_Curse.IsInitialized)
                {
                        m_Curse.OnInit(this);
                }

                m_Curse.OnEnter();
        }

        /// <summary>
        /// 呪い処理	
        /// </summary>
        public void TurnCurse()
        {
                // Advances the curse by one turn.
                m_Curse.OnTurn();
        }

        /// <summary>ゴーレムDEFEAT表示</summary>
        public IEnumerator PlayDefeatEffect()
        {
                // 戦闘以外であれば、待つ
                while (!Singleton<BattleController>.I.IsFightingState())
                {
                        // Checks again once per frame.
                        yield return 0;
                }

                // The Future's action plays the leave voice at once and the defeat sound 0.7 s
                // later, the boss sound for combined units, then marks itself completed. The
                // banner does not start once the battle is won or retired.
                Tallafen.Battle.Future future = new Future();
                future.action = () =>
                {
                        Util.SetTimeout(() =>
                        {
                                if (combineUnitNum > 1)
                                {
                                        App.PlaySound("BATTLE_BOSS_DEFEAT");
                                }
                                else
                                {
                                        App.PlaySound("BATTLE_GOLEM_DIE");
                                }
                                future.completed = true;
                        }, 0.7f);
                        Singleton<BattleVoice>.I.RandomPlay(this, BattleVoice.ActionType.Leave);
                };

                // The banner offset is the world x of the screen's left edge.
                var offset = Vector3.Scale(battleController.cameraUI.ScreenToWorldPoint(new Vector3(0f, 0f, 0f)), new Vector3(1f, 0f, 0f));
                var parameter = new WholeEffectManager.Parameter
                {
                        type = WholeEffectManager.Type.OwnUnitDefeat,
                        offset = offset,
                        cIId = charaImageId,
                        checkCanStart = () => {
                                if (battleController.m_isWin)
                                {
                                        return false;
                                }
                                if (battleController.m_isRetire)
                                {
                                        return false;
                                }
                                return true;
                        },
                        onstart = future,
                        oncomplete = () =>
                        {
                        }
                };
                // The next unit is summoned right after queueing, without waiting for the banner.
                battleController.wholeEffectManager.PlayQueue(parameter);
                //残りのゴーレムを出現させる
                battleController.SummonNextUnit(this.pos);//死んだゴーレム（の位置に）出す、バイバイリストに何も残ってない時は出さない場合もあり
        }

        /// <summary>ゴーレムがダメージ受けるメソッド</summary>
        public override bool Damage( float damage , int currentHp = -1, BattleSide attackSide = 0 )
        {
                // Units off the field take no damage and report false.
                if( !inField ){
                        return false;
                }
                // A positive currentHp first overwrites HP, so a caller can resync before the
                // damage is applied.
                if( currentHp > 0 ){
                        hp = (XorInt)currentHp;
                }
                // PvP halves the damage, then it is floored: 75.6 becomes 37.8, then 37.
                float scaledDamage = IsPvp ? damage * 0.5f : damage;
                int hpDamage = Mathf.FloorToInt(scaledDamage);
                hp = (XorInt)((int)hp - hpDamage);
                if ((int)hp < 0)
                {
                        // HP is clamped at 0.
                        hp = (XorInt)0;
                }
                if( (int) hp <= 0 ){
                        // Only originals and puppets go down locally; other copies wait for a dead
                        // packet.
                        if( IsOriginal || IsPuppet ){
                                Down();
                        }
                }

                //大きなダメージを受けた時はカメラを揺らす
                if(battleSide == BattleSide.Own)
                {
                        // Own units shake the camera when a hit takes over half of max HP; above
                        // 80% both the large and then the middle shake are requested.
                        if ((float)hpDamage / (int)this.maxHp > 0.8)//0.8でためしてみる
                        {
                                Singleton<BattleCameraMain>.GetInstance().ShakeByType(BattleSkillCamera.ShakeType.Large);
                        }
                        if ((float)hpDamage / (int)this.maxHp > 0.5)//0.5でためしてみる
                        {
                                Singleton<BattleCameraMain>.GetInstance().ShakeByType(BattleSkillCamera.ShakeType.Middle);
                        }
                }

                var battleSideStats = Singleton<BattleController>.I.battleStats.GetBattleSideStats(this.battleSide);
                // Records the floored damage as a candidate for the side's biggest hit.
                battleSideStats.UpdateMaxDamage(hpDamage);

                // True once the unit has left the field, which Down causes.
                return !inField;
        }

        public void Recovery(int recovery)
        {
                // Full or dead units are not healed.
                if ((int) hp >= (int) maxHp || (int) hp <= 0)
                {
                        return;
                }

                int preHp = (int)hp;
                // Healing is capped at maxHp: 450 + 100 with max 500 gives 500.
                hp = (XorInt)((int) hp + recovery);
                if ((int) hp > (int) maxHp)
                {
                        hp = maxHp;
                }
                // Effect and sound play only on originals and puppets, and only when the effect is
                // not already running.
                if( IsOriginal || IsPuppet ){
                        if( !recoveryEffect.isPlaying ){
                                recoveryEffect.Play();
                                AudioClip sound = App.GetSoundAudioClip( 30229 );
                                PlaySE( sound );
                        }
                }
                // Sends the amount and the HP before healing, so receivers reach the same result.
                RelayRecovery( recovery, preHp );
        }

        public void CombineDisappear(bool playEffect)
        {
                // With the effect, the unit hides after 0.5 s and the effect after 2 s; otherwise
                // the unit hides at once.
                if (playEffect)
                {
                        enemyDeathEffect.transform.position = m_model.position;
                        enemyDeathEffect.SetActive(true);
                        Util.SetTimeout(0.5f, () => { gameObject.SetActive(false); });
                        Util.SetTimeout(2f, () => { enemyDeathEffect.SetActive(false); });
                }
                else
                {
                        this.gameObject.SetActive(false);
                }
        }

        /// <summary>ゴーレムが合体するメソッド</summary>
        public void Combined(bool isBase = false)
        {
                // isBase true takes this unit out of play as used up by a combine: HP 0, hidden,
                // no sortie, stats state Combine.
                var unitStats = Singleton<BattleController>.I.battleStats.GetUnitStats(id);
                if (isBase)
                {
                        inField = false;
                        canSortie = false;
                        SortieTimer = null;
                        hp = (XorInt)0;
                        m_thumbnail.gameObject.SetActive(false);
                        gameObject.SetActive(false);
                        unitStats.state = UnitStats.State.Combine;
                }
                else
                {
                        // 合体される側はHPは半分で表示される
                        double decrementRate = 0.8;
                        // The other branch shrinks the model to 0.8 to the power of the combine
                        // count and halves max and current HP, floored. The second time gives
                        // scale 0.64, and HP 301 becomes 150.
                        combineMaterialNum++;

                        float decrement = (float)Math.Pow(decrementRate, combineMaterialNum);
                        TransformWrapper.SetLocalScale(this.model, decrement, decrement, decrement);

                        maxHp = (XorInt)Mathf.FloorToInt(((int)maxHp) * 0.5f);
                        hp = (XorInt)Mathf.FloorToInt(((int)hp) * 0.5f);
                }

        }

        /// <summary> 合体 消去</summary>
        private IEnumerator _combined( float sec )
        {
                // Hides the unit after the given delay.
                yield return new WaitForSeconds( sec);
                this.gameObject.SetActive( false );
        }
			

        /// <summary>
        /// ゴーレムが勝利する状態に切り替えるメソッド
        /// </summary>
        public void Victory()
        {
                // Frozen units keep their current pose.
                if( IsFreeze )
                {
                        return;
                }
                m_unitModel.ChangeState( UnitModel.State.Victory );
        }

        /// <summary> ゴーレムが負ける状態に切り替えるメソッド </summary>
        public void Lose()
        {
                // Clears any skill invocation, forces the dead animation and starts the pull after
                // 1.6 s.
                _ClearSkillInvocation();
                ResetSkillParameter();
                m_unitModel.ForceChangeState( UnitModel.State.Dead );
                StartCoroutine( "_pull" , 1.6f);    //石が戻る処理を発生させる
        }

        /// <summary>死ぬメソッド</summary>
        public void Die()
        {
                // Writes the state of m_baseUnit, which InitAtCombine assigns.
                m_baseUnit.state = State.Idel;
                m_line.gameObject.SetActive(false);
                _ClearSkillInvocation();
                m_unitModel.ForceChangeState( UnitModel.State.Dead );

                UnitStats stats = Singleton<BattleController>.I.battleStats.GetUnitStats(id);
                // Combined units remove their combine skill registration.
                if (this.combineUnitNum > 1 && combineSkillData != null)
                {
                        battleController.RemoveCombineSkill(combineSkillData.CombineSkillId, this);
                        stats.combineSkillId = 0;
                }

                stats.disAppearCount++;
                stats.state = UnitStats.State.Wait;

                // Only enemy deaths count toward defeatCount.
                if (this.battleSide == BattleSide.Enemy)
                {
                        battleController.battleStats.defeatCount++;
                }

                // In event battles a milestone banner plays each time defeatCount reaches a
                // multiple of 25.
                if (this.battleController.IsEventBattle() && (int)battleController.battleStats.defeatCount % 25 == 0)
                {
                        var param = new WholeEffectManager.Parameter
                        {
                                type = WholeEffectManager.Type.EventDefeatCount,
                                oncomplete = () => {
                                },
                                visibleValue = (int)battleController.battleStats.defeatCount
                        };
                        battleController.wholeEffectManager.PlayQueue( param );
                }

                // The object is destroyed after the pull delay plus 3.9 s, 5.5 s in all; in wave
                // battles (winType 3) its stats are removed first.
                StartCoroutine("_pull", 1.6f);    //石が戻る処理を発生させる

                Util.SetTimeout(() => {
                        if (this.battleController.battleData.winType == 3)
                        {
                                battleController.battleStats.RemoveUnitStats(stats);
                                stats = null;
                        }
                        Destroy(gameObject);
                }, 1.6f + 3.9f);

                // 合体されているunitが同じテームからDiedCombineUnitsにいた場合、そのスキルの効果を消す
                battleController.UpdateDiedUnitCombineSkill(this);
        }

        /// <summary>石が引くコールーチン</summary>
        public void Pull(float duration = 1.6f)
        {
                // Runs only once the unit has left the field. Like Die, it resets state, clears
                // skill invocation, plays the dead animation and records the disappearance.
                if (!inField)
                {
                        unitModel.ResumeMotion();	// テームがいないときは戦闘中を知らせる石を引っ張るのでアニメーションを再開しておく

                        m_line.gameObject.SetActive(false);
                        state = State.Idel;

                        _ClearSkillInvocation();
                        m_unitModel.ChangeState(UnitModel.State.Dead);
                        UnitStats stats = Singleton<BattleController>.I.battleStats.GetUnitStats(id);
                        stats.disAppearCount++;
                        stats.state = UnitStats.State.Wait;

                        // Only enemy pulls count toward defeatCount.
                        if (this.battleSide == BattleSide.Enemy)
                        {
                                battleController.battleStats.defeatCount++;
                        }

                        if (this.battleController.IsEventBattle() && (int)battleController.battleStats.defeatCount % 25 == 0)
                        {
                                var param = new WholeEffectManager.Parameter
                                {
                                        type = WholeEffectManager.Type.EventDefeatCount,
                                        oncomplete= () => {
                                        } ,
                                        visibleValue = (int)battleController.battleStats.defeatCount
                                };

                                battleController.wholeEffectManager.PlayQueue(param);
                        }

                        // The chara thumbnail shows the death and the list is refreshed.
                        if (CharaThumb != null)
                        {
                                CharaThumb.Die();
                                this.battleController.uiMain.CharaThumbList.UpdateCharaThumbList();
                        }

                        // Enemies spawn a soul that flies from the UI position to the combine
                        // gauge, and the gauge fills when it arrives.
                        if( battleSide == BattleSide.Enemy ){
                                deathEffect.SetActive(true);
                                Vector3 pos = m_unitUi.transform.position;
                                soulEffect.transform.position = pos;
                                Vector3 currentPos = pos;
                                Vector3 diff = battleController.uiMain.BattleUICombineGauge.GaugeEffect.position - soulEffect.transform.position;
                                ParticleSystem soulEffectParticle = soulEffect.GetComponent<ParticleSystem>();
                                // Treasure boxes drop, with their count recorded in the battle
                                // stats.
                                if( this.treasureBoxNum > 0 ){
                                        dropBoxEffect.transform.position = m_unitUi.transform.position;
                                        TransformWrapper.AddLocalPositionZ(dropBoxEffect.transform, -100.0f);
                                        battleController.battleStats.dropTreasureList.Add((XorInt)this.treasureBoxNum);
                                        App.PlaySound( "BATTLE_TREASURE_DROP" );
                                }
                                Util.SetTimeout( () =>{
                                        App.PlaySound( "BATTLE_SOUL" );
                                },0.5f);
                                Util.SetTimeout( () =>{
                                        App.PlaySound( "BATTLE_GOLEM_DIE" );
                                },1.7f);
                                // Starts after half the pull duration and takes 1 s. val runs from
                                // 0 to 1 and moves the soul along the line, with z pinned at -60.
                                iTween.ValueTo(soulEffect.gameObject, iTween.Hash(
                                        "delay",	duration * 0.5f,
                                        "from",	0f,
                                        "to", 		1f,
                                        "time", 		1.0f,
                                        "easetype", 	iTween.EaseType.linear,
                                        "onstart", 	(System.Action)(() => {
                                                soulEffectParticle.Play();
                                }),
                                        "onupdate", 	(System.Action<float>)(val => {
                                                soulEffect.transform.position = currentPos + diff * val;
                                                TransformWrapper.SetPositionZ(soulEffect.transform, -60);
                                }),
                                        "oncomplete", (System.Action)(() =>{
                                                soulEffectParticle.Stop();
                                                // Turning the gauge effect off and on again restarts
                                                // it.
                                                battleController.uiMain.BattleUICombineGauge.GaugeEffect.gameObject.SetActive(false);
                                                battleController.uiMain.BattleUICombineGauge.GaugeEffect.gameObject.SetActive(true);
                                                // Gauge gain is 1.0 for a boss, 0.1 in wave battles
                                                // and 0.3 otherwise.
                                                if (this.boss)
                                                {
                                                        battleController.uiMain.BattleUICombineGauge.AddGaugeQueue(1.0f);
                                                }
                                                else if (battleController.battleData.winType == 3){
                                                        battleController.uiMain.BattleUICombineGauge.AddGaugeQueue(0.1f);
                                                }else{
                                                        battleController.uiMain.BattleUICombineGauge.AddGaugeQueue(0.3f);
                                                }

                                                FinishPull();
                                }) ));
                        }else{
                                // Coroutines cannot start on an inactive GameObject, so an
                                // inactive unit finishes the pull at once.
                                if( gameObject.activeSelf ){
                                        StartCoroutine( "_pull" , duration);
                                }else{
                                        FinishPull();
                                }
                        }
                }
        }

        /// <summary>石が戻るアニメーションを発生させるコルーチン</summary>
        private IEnumerator _pull( float sec ){
                // Waits the delay, then waits until fighting resumes, so the unit is never hidden
                // during a non-fighting state.
                yield return new WaitForSeconds( sec );
                while( !battleController.IsFightingState() )
                {
                        yield return 0;
                }
                FinishPull();
        }

        /// <summary> 石が引いた直後に行う消去処理
        /// </summary>
        private void FinishPull()
        {
                // Hides the unit and puts the model back at its normal local offset.
                gameObject.SetActive(false);
                m_model.localPosition = new Vector3( 0.0f, 0.08f, 0.0f );//ずれたモデルを戻す

                //ウエーブの時は止める
                if (battleController.battleData.winType != 3)
                {
                        // Outside wave battles, the loaded effects are released.
                        ClearForDisabledUnit();

                        switch (battleSide)
                        {
                                case BattleSide.Own:
                                        break;
                                case BattleSide.Enemy:
                                        // Enemies outside winType 4 show the death effect and
                                        // start a respawn timer based on the battle grade; when it
                                        // completes they may sortie again and the effect hides.
                                        if (battleController.battleData.winType != 4)
                                        {
                                                enemyDeathEffect.transform.position = m_model.position;
                                                enemyDeathEffect.SetActive(true);
                                                SortieTimer = BattleTimer.CreateTimer(this.gameObject.name + "Timer");
                                                SortieTimer.OnComplete = () =>
                                                {
                                                        canSortie = true;
                                                        enemyDeathEffect.SetActive(false);
                                                        SortieTimer = null;
                                                };
                                                SortieTimer.Play(Const.EnemyResponeTimeMap[battleController.battleData.grade]);
                                        }
                                        break;
                                case BattleSide.Opponent:
                                        break;
                                default:
                                        break;
                        }
                }
                else
                {
                        //ウエーブゲームの時はウエーブ演出を出す
                        enemyDeathEffect.transform.position = m_model.position;
                        enemyDeathEffect.SetActive(true);

                        // Wave battles remove the stats at once. After 1 s bosses only release
                        // their effects, while other units are cleared completely.
                        var unitStats = Singleton<BattleController>.I.battleStats.GetUnitStats(id);
                        battleController.battleStats.RemoveUnitStats(unitStats);
                        unitStats = null;
                        Util.SetTimeout(() => {
                                if(this.boss){
                                        //冒険は3Dモデルもウエーブ演出で消す
                                        ClearForDisabledUnit();                                        
                        }
                                else {
                                        //雑魚はUIのみを破棄
                                        Clear();
                        }
                        }, 1.0f);
                }
        }

        /// <summary> ウエーブゲームの時はゴーレムを消すコールーチン
        /// </summary>
        private IEnumerator _DestroyWaveUnit()
        {
                // すぐに消すと演出の意味が無いので少し待機する
                yield return new WaitForSeconds( 0.5f );

                // Waits 0.5 s, then bosses only release their effects while other units lose their
                // stats and are cleared completely.
                if(this.boss){
                        //冒険は3Dモデルもウエーブ演出で消す
                        ClearForDisabledUnit();                                        
                }
                else {
                        //雑魚はUIのみを破棄
                        var unitStats = Singleton<BattleController>.I.battleStats.GetUnitStats(id);
                        battleController.battleStats.RemoveUnitStats(unitStats);
                        unitStats = null;
                        Clear();
                }

        }

        /// <summary>
        /// 見た目だけ消えて、相手の出現を制限しないように非表示にする
        /// </summary>
        public void DisappearForContinue()
        {
                // Hides the unit and cancels any respawn timer. An in-field unit also leaves the
                // field with its combine skill unregistered, and canSortie ends true either way.
                state = State.Idel;
                m_unitModel.ChangeState( UnitModel.State.Idle );
                gameObject.SetActive(false);
                if( SortieTimer != null ){
                        Destroy( SortieTimer.gameObject );
                        SortieTimer = null;
                }

                if (inField)
                {
                        ResetTarget(false);
                        var unitStats = Singleton<BattleController>.I.battleStats.GetUnitStats(id);
                        if (combineUnitNum > 1 && combineSkillData != null)
                        {
                                battleController.RemoveCombineSkill(combineSkillData.CombineSkillId, this);
                                unitStats.combineSkillId = 0;
                        }
                        unitStats.state = UnitStats.State.Wait;
                        inField = false;
                }
                this.canSortie = true;
        }

							
        /// <summary>攻撃の射程範囲に入っているかチェックする</summary>
        public bool CheckAttackAngle(Vector2 targetPos)
        {
                // The dot product divided by |dir| is the cosine of the angle to the target,
                // assuming direction has length 1. Values above 1 from rounding are clamped.
                // 1.0471976 rad is 60°, so targets within 60° on either side pass, and a target
                // exactly at pos gives NaN and fails.
                Vector2 dir = targetPos - pos;
                float angle = ( dir.x * direction.x + dir.y * direction.y) / dir.magnitude;
                if( angle > 1f ){
                        angle = 1f;
                }

                return Mathf.Acos( angle ) < 1.0471976f;
        }

        /// <summary>ターゲットオブジェクトになった時の設定</summary>
        public override void SetSelecting( bool selecting ){
                Vector3 pos = m_thumbnail.transform.position;
                UnityEngine.Animation anim = m_thumbnail.GetComponent<UnityEngine.Animation>();
                // Selected plays the thumbnail clip forward from the start; deselected plays it
                // backward from its end.
                if( selecting ){
                        pos.z = -20;
                        anim[ anim.clip.name ].time = 0f;
                        anim[ anim.clip.name ].speed = 1f;
                }else{
                        pos.z = -id * 2;
                        anim[ anim.clip.name ].time = anim.clip.length;
                        anim[ anim.clip.name ].speed = -1.0f;
                }
                anim.Play();
        }

        /// <summary>基本的にこいつらはactiveのままにしてるので 追尾らったら使いそう</summary>
        private void OnFollow(){
                // Shows the follow ring and the tip that matches the current order.
                m_follow.SetActive( true );
                m_follow.GetComponent<Animation>().Play("Follow");
                ChangeLineTip( targetObject != null ? BattleTargetPoint.Battle : BattleTargetPoint.Move );
                DispLineTip( true );
        }
        private void OnUnfollow(){
                // Hiding the tip also turns off its collider through DispLineTip.
                m_follow.SetActive( false );
                HideAttackRange();
                DispLineTip( false );
        }

        /// <summary>ターゲットの表示を切り替える</summary>
        public void ChangeLineTip( BattleTargetPoint point ){
                // Only own-side units show tips. Battle and Move each show one marker, and any
                // other value hides both.
                if (battleSide == BattleSide.Own)
                {
                        switch (point)
                        {
                                case BattleTargetPoint.Battle:
                                        m_moveTarget.gameObject.SetActive(false);
                                        m_battleTarget.gameObject.SetActive(true);
                                        break;
                                case BattleTargetPoint.Move:
                                        m_moveTarget.gameObject.SetActive(true);
                                        m_battleTarget.gameObject.SetActive(false);
                                        break;
                                default:
                                        m_moveTarget.gameObject.SetActive(false);
                                        m_battleTarget.gameObject.SetActive(false);
                                        break;
                        }
                }
        }

        Transform m_memberTargetMark;
        Transform m_enemyTargetMark;

        /// <summary>ターゲットオブジェクトとして印をつける</summary>
        public void MarkAsMemberTarget( bool active ){
                // Blue outline while marked, black when cleared.
                m_memberTargetMark.gameObject.SetActive(active);
                MarkeTarget(active);

                Color color = active ? Color.blue : Color.black;

                ChangeModelOutlineColor( color );
        }
        /// <summary>ターゲットオブジェクトとして印をつける</summary>
        public void MarkAsEnemyTarget( bool active ){
                // Red outline while marked, black when cleared.
                m_enemyTargetMark.gameObject.SetActive(active);
                MarkeTarget(active);

                Color color = active ? Color.red : Color.black;

                ChangeModelOutlineColor( color );
        }

        /// <summary>
        /// このゴーレムに対してオーラをする
        /// </summary>
        private void ChangeModelOutlineColor( Color color ){
                // Skips the outline when no model exists.
                if( gameObject == null ){
                        return;
                }
                if( unitModel  != null ){
                        unitModel.SetOutLine(color);
                }

        }
        private void ChangeModelOutlineColor( BattleObject obj, Color color ){
                // Only units have outlines; crystals and other objects are ignored.
                if( obj is Unit ){
                        Unit unit = (Unit)obj;
                        if( unit.unitModel != null ){
                                unit.unitModel.SetOutLine(color);
                        }
                }
        }
        public void ChangeModelOutlineColorToBlack(){
                ChangeModelOutlineColor( m_targetObject, Color.black );
        }

        /// <summary>
        /// マーカーを動かす
        /// </summary>
        /// <param name="active"></param>
        private void MarkeTarget(bool active){
                // The mark is scaled by the combine size with a margin of 2 and raised to half the
                // model height, so scale 1 gives (1, 0.6, 1).
                float height = Const.BattleCharaSize[ combineUnitNum ].height;
                float scale = Const.BattleCharaSize[ combineUnitNum ].scale;
                float baseHeight = Const.BattleTypeSize[ type ].height;
                const float MARGIN = 2.0f;
                m_targetMark.gameObject.transform.localScale = new Vector3( 0.5f * scale * MARGIN, 0.3f * scale * MARGIN, 0.5f * scale * MARGIN );
                m_targetMark.gameObject.transform.localPosition = new Vector3( 0, height * baseHeight * 0.5f, 0 );

                m_targetMark.gameObject.SetActive( active );
        }

        /// <summary>マークを解除する</summary>
        public void DeactiveMark()
        {
                // Clears both marks; the outline ends black.
                MarkAsEnemyTarget( false );
                MarkAsMemberTarget( false );
        }

        /// <summary>攻撃範囲を表示する</summary>
        public void DispAttackRange()
        {
                // The range sprite's diameter is (range + 0.5) × 2, so range 2 gives 5.
                m_attackRange.SetActive( true );

                ( m_attackRange.GetComponent<exSprite>() ).scale = new Vector2( ( range + 0.5f ) * 2.0f, ( range + 0.5f ) * 2.0f );


                // The grow animation plays only when it is idle and the object is still shrunk,
                // with squared scale length under 0.999.
                if(! m_attackRange.animation.isPlaying )
                {
                        if (m_attackRange.transform.localScale.sqrMagnitude < 0.999f)
                        {
                                m_attackRange.animation.Play();
                        }
                }
        }
        public void HideAttackRange()
        {
                m_attackRange.SetActive( false );
        }

        /// <summary>
        /// タイヤの表示を切り替える
        /// </summary>
        public void RestTarget()
        {

                // Hides both tip markers without touching the line.
                m_moveTarget.gameObject.SetActive(false);
                m_battleTarget.gameObject.SetActive(false);
        }

        /// <summary>
        /// ラインヒョオジを切り替える
        /// </summary>
        public void DispLineTip(bool b)
        {
                // The tip follows b, but the line is drawn only for player-controllable units;
                // hiding also turns off the tip collider.
                m_isDispLine = b && ControllableByPlayer();
                m_lineTip.gameObject.SetActive(b);
                m_lineRenderer.enabled = m_isDispLine;
                if (!b)
                {
                        OnTipCollider(false);
                }
        }

        public void ResetLine()
        {
                // Pulls the tip back onto the unit before hiding it.
                m_lineTip.localPosition = Vector3.zero;

                m_moveTarget.gameObject.SetActive(false);
                m_battleTarget.gameObject.SetActive(false);
                DispLineTip(false);
        }

        #region モーションフレームチェック

        public MoveChecker moveChecker
        {
                // Created on first access.
                get { return m_moveChecker != null ? m_moveChecker : m_moveChecker = new MoveChecker( this );}
        }
        private MoveChecker m_moveChecker = null;
        /// <summary>
        /// Detects a unit stuck in place. The timer runs down while the unit stays near its anchor,
        /// and restarts with a new anchor once the unit moves farther.
        /// </summary>
        public class MoveChecker
        {
                Unit unit;
                const float interval = 3f;
                float timer;
                Vector2 pastPos = Vector2.zero;
                public MoveChecker( Unit u){
                        unit = u;
                        InitTimer();
                }
                public void InitTimer(){
                        timer = interval;
                }
                public MoveChecker CountDown( Vector2 currentPos){
                        // Squared distance is compared with sqrCollisionSize, so the threshold is
                        // the collision size itself.
                        if( ( currentPos - pastPos ).sqrMagnitude < unit.sqrCollisionSize ){
                                timer -= Time.deltaTime;
                        }else{
                                InitTimer();
                                pastPos = currentPos;
                        }
                        return this;
                }
                public bool IsMove(){
                        // True until 3 s have passed without leaving the anchor area.
                        return timer > 0f;
                }
                public bool IsStopLongTime( float time = interval ){
                        // True until the timer drops below -time; with the default it turns false
                        // after 6 s in place.
                        return timer > -time;
                }
        }

        #endregion

        #region
        // ゴーレムデバックパラメータ表示
        private void SetGolemParam( Unit unit )
        {
                // Debug text of HP, max HP and attack, enlarged for enemies.
                m_hpVal.gameObject.SetActive( true );
                m_maxHpVal.gameObject.SetActive( true );
                m_attackVal.gameObject.SetActive( true );
                m_hpVal.SetText("H " + unit.hp);
                m_maxHpVal.SetText("M " + unit.maxHp);
                m_attackVal.SetText("A " + unit.attack);
                if ( battleSide == BattleSide.Enemy  ) {
                        m_hpVal.gameObject.transform.localScale = new Vector3( 1.3f, 1.3f, 1.0f );
                        m_maxHpVal.gameObject.transform.localScale = new Vector3( 1.3f, 1.3f, 1.0f );
                        m_attackVal.gameObject.transform.localScale = new Vector3( 1.3f, 1.3f, 1.0f );
                }
                m_ScouterEnabled = true;
        }
        // ゴーレムのパラメータ非表示
        private void HideGolemParam(){
                // Hides the debug text and records that it is off.
                m_hpVal.gameObject.SetActive( false );
                m_maxHpVal.gameObject.SetActive( false );
                m_attackVal.gameObject.SetActive( false );
                m_ScouterEnabled = false;
        }

        /// <summary>
        /// スカウター表示更新チェック
        /// </summary>
        bool m_ScouterEnabled = false;
        /// <summary>
        /// デバッグ表示ON中の無駄処理を減らす
        /// </summary>
        float executeDebugInterval = 0.2f;
        float executeDebugTime = 0f;
        /// <summary>
        /// Runs at most every 0.2 s. Shows the parameters while the global scouter flag is on, and
        /// hides them once when it turns off.
        /// </summary>
        private void checkScouterUse(){
                executeDebugTime += Time.deltaTime;
                if( executeDebugTime < executeDebugInterval ){
                        return;
                }
                executeDebugTime = 0;

                if( BattleController.useScouter ) {

                        SetGolemParam( this );
                }
                else {
                        if( m_ScouterEnabled ){
                                HideGolemParam();
                        }
                }
        }

        #endregion

        [SerializeField] private State m_state = State.Idel;

        public bool IsDead()
        {
                // Dead means the model is in its Dead state, which Lose, Die and Pull set.
                if (unitModel.CurrentState() == UnitModel.State.Dead)
                {
                        return true;
                }
                return false;
        }

        
        private float m_appearTimer = 0.0f;	//登場時間計測用
        public void updateThumbnail(Vector2 i_Pos){
                // The UI root follows the field position through the camera UI, and the thumbnail
                // follows the animator.
                m_unitUi.transform.position = m_cameraUI.GetPositioinFromFieldPos(i_Pos, 0f);
                m_thumbnail.transform.position = m_thumbAnimator.transform.position;
        }
        
        /// <summary>
        /// ターゲットからゴーレムまで軌跡ラインを表示する
        /// </summary>
        void Update()
        {
                BattleController bc = Singleton<BattleController>.I;
                // Dead units skip all per-frame work.
                if( IsDead() ){
                        return;
                }

                checkScouterUse();
                float showRate = 1f;
                if (Singleton<BattleCameraMain>.I != null)
                {
                        // The controller radius blends from the type radius at zoom 0 to 1 at full
                        // zoom: radius 0.4 at zoom 0.5 gives 0.7.
                        m_characterController.radius = ( ( showRate - ccRadius ) * Singleton<BattleCameraMain>.I.zoomPercent ) + ccRadius;
                }

                // percent is how far the current turn has gone: a turn started at 10.0 with the
                // next at 10.5 gives 0.4 at 10.2. It stays 0 in the menu, during the combine popup
                // outside multiplayer, and when both turn times are equal.
                float percent = 0.0f;
                if ( (bc != null && bc.state != BattleController.State.Menu) && (bc.IsMulti || bc.state != BattleController.State.CombinePopup))
                {
                        if( bc.executedTurnTime != bc.nextTurnTime ){
                                percent = ( Time.time - bc.executedTurnTime ) / ( bc.nextTurnTime - bc.executedTurnTime );
                        }
                }

                #region SkillInvocation
                float knockBackRate = 0f;
                // During a skill invocation the knockback timer, not the turn time, drives the
                // interpolation.
                if ((m_state & State.SkillInvocation) == State.SkillInvocation)
                {
                        knockBackElapsedTime += Time.deltaTime;
                        knockBackRate = knockBackElapsedTime / knockBackTime;

                        bool exitCollision = false;
                        // With a strike pending, touching a wall freezes progress at the previous
                        // frame's value.
                        if (strikeDamageAction != null)
                        {
                                RaycastHit result;
                                exitCollision =
                                        bc.currentField.WallTest(new Vector3(base.transform.position.x, 0, base.transform.position.z), out result, 0);
                        }

                        percent = exitCollision ? pastPercent : knockBackRate;
                        pastPercent = percent;
                }

                bool exec = false;
                // When the knockback completes, the flag clears, pos moves by the progress made,
                // and the strike action runs once.
                if ((m_state & State.SkillInvocation) == State.SkillInvocation && knockBackRate >= 1f)
                {
                        m_state ^= State.SkillInvocation;
                        knockBackElapsedTime = 0f;
                        pos = pos + (nextPos - pos) * Mathf.Min(percent, 1f);

                        if (strikeDamageAction != null)
                        {
                                strikeDamageAction();
                        }
                        strikeDamageAction = null;
                        exec = true;
                }
                #endregion

                // post is the drawn position this frame, between pos and nextPos.
                var post = exec ? pos : pos + (nextPos - pos) * percent;

                #region Move
                // Wall and water checks run only in battle, and Angels ignore water.
                if (bc.state == BattleController.State.InBattle){
                        RaycastHit hitInfo;
                        var hit = bc.currentField.WallTest(new Vector3(post.x, 0.0f, post.y), out hitInfo, 0.0f);

                        RaycastHit hitInfoWater;
                        var hitWater = bc.currentField.WaterTest(new Vector3(post.x, 0.0f, post.y), out hitInfoWater, 0.0f);

                        var hitCollision = type == Type.Angel ? hit : hit || hitWater;

                        if (hitCollision){
                                // The wall collider is preferred when both hit. post and nextPos
                                // are each pushed 0.1 away from the collider's centre.
                                var collider = hitInfo.collider != null ? hitInfo.collider : hitInfoWater.collider;
                                var colliderPos = new Vector2(collider.transform.position.x, collider.transform.position.z);

                                var backPost = post + (post - colliderPos).normalized * 0.1f;
                                post = backPost;

                                nextPos = nextPos + (nextPos - colliderPos).normalized * 0.1f;

                                stayTimeInCollider += Time.deltaTime;

                                // ゴーレムが止まり処理
                                if(stayTimeInCollider > limitStayTime){
                                        // After more than 1 s of overlap the unit snaps to the
                                        // path node for this point and takes it as its new
                                        // destination, which is also broadcast.
                                        stayTimeInCollider = 0f;

                                        var targetWorldPost = GameToWorldPoint(post);

                                        Node node = null;

                                        if (hitInfo.collider != null)
                                        {
                                                node = bc.currentField.GetNodeForPoint(targetWorldPost, hitInfo);
                                        }
                                        else if(hitInfoWater.collider != null)
                                        {
                                                node = bc.currentField.GetNodeForPoint(targetWorldPost, hitInfoWater);
                                        }
                                        else
                                        {
                                                node = bc.currentField.GetNodeForPoint(targetWorldPost, new RaycastHit());
                                        }

                                        var nodePos = node.transform.position;

                                        post = WorldToGamePoint(nodePos);
                                        nextPos = WorldToGamePoint(nodePos);
                                        SetTargetPosSimple(post);
                                }
                        }else{
                                stayTimeInCollider = 0f;
                        }
                }

                if (bc.state == BattleController.State.InBattle)
                {
                        // フィールドサイズ内に収める。
                        post = ClampByFieldSize(post);
                        // Both the drawn and the next position stay inside the field.
                        nextPos = ClampByFieldSize(nextPos);
                }
                #endregion

                // After the battle ends, the transform and rotation are no longer updated.
                if (!bc.m_isBattleEnd)
                {
                        // 何かウエーブタイミングでscale ( 0 , 0 , 0 )しかみていなかったBugに対して追加
                        // - 現象　登場演出中のTweenが停止する。
                        var isDisplay = (m_state & State.Display) == State.Display;
                        // A Display presentation overrides the interpolated position.
                        if (isDisplay)
                        {
                                TransformWrapper.SetPosition(transform, this.m_DisplayWorldPosition);
                        }
                        else
                        {
                                TransformWrapper.SetPosition(transform, post.x, 0f, post.y);
                        }


                        // Rotation follows the same progress as the position.
                        m_model.rotation = Quaternion.Slerp(directionLookRotation, nextDirectionLookRotation, percent);
                }

                //UI
                if (m_cameraUI != null && m_viewType != ViewType.ThumbnailOnly)
                {
                        // Skipped for ThumbnailOnly units.
                        updateThumbnail(post);
                }

                #region Line

                Vector3 targetPos;
                // The line ends at the target object when there is one, otherwise at the stored
                // target point, at the line height.
                if (targetObject != null)
                {		//ターゲットオブジェクトがあればポジションと向き向きを取得
                        targetPos = new Vector3(targetObject.transform.position.x, Const.BattleObjectHeight["CharaTargetLine"], targetObject.transform.position.z);
                }
                else
                {				//ターゲットがなければ記録されている場所を、向きはy軸のみで計算
                        targetPos = new Vector3(this.targetPos.x, Const.BattleObjectHeight["CharaTargetLine"], this.targetPos.y);
                }

                m_lineTip.position = targetPos;

                Vector3 unitPos = new Vector3(post.x, Const.BattleObjectHeight["CharaTargetLine"], post.y);

                float gap = (unitPos - targetPos).sqrMagnitude;
                m_lineRenderer.SetPosition(0, unitPos);
                m_lineRenderer.SetPosition(1, targetPos);
                // Texture repeats grow with the squared line length: 100 gives 2 repeats.
                m_lineRenderer.material.mainTextureScale = new Vector2(gap / 100.0f + 1.0f, 1.0f);
                #endregion

                #region Appear
                // The timer always runs; Appear and AppearForSortie reset it.
                m_appearTimer += Time.deltaTime;
                // For 1 s after appearing the method returns here, skipping movement logic, the
                // low-HP alert and the stats write.
                if ((m_state & State.Appear) == State.Appear)
                {
				
                        if (m_appearTimer > 1.0f)
                        {
                                m_state ^= State.Appear;
                                // Idel is 0, so this OR leaves the flags unchanged.
                                m_state |= State.Idel;
                                appearEffect.SetActive(false);

                                var currentState = m_unitModel.CurrentState ();
                                if (currentState == UnitModel.State.Appear)
                                {
                                        m_unitModel.ChangeState(UnitModel.State.Idle);
                                }
                        }
                        else
                        {
                                return;
                        }
                }
                #endregion // Appear

                // Walk and idle logic runs only while fighting and before the battle ends.
                if (Singleton<BattleController>.I.IsFightingState() && !bc.m_isBattleEnd)
                {
                        // In multiplayer a skill motion pauses this logic for the frame.
                        if (battleController.IsMulti && IsPlayingSkillMotion())
                        {
                                return;
                        }

                        moveChecker.CountDown(post);

                        #region MoveStatus
                        // Walking stops within the collision distance of the destination when the
                        // unit is either exactly there or has been stuck for 3 s; auto is then
                        // restored.
                        if ((m_state & State.Walk) == State.Walk)
                        {
                                Vector2 to = targetObject != null ? targetObject.pos : this.targetPos;

                                if ((to - pos).sqrMagnitude < sqrCollisionSize && (to == pos || !moveChecker.IsMove()))
                                {	//止まる距離（ゴーレム同士の衝突しそう距離と同じ）まで近づいたら
                                        m_state ^= State.Walk;
                                        auto = true;
                                        var animator = m_unitModel.m_UnitAnimator;
                                        var currentState = animator.GetCurrentAnimatorStateInfo(0);

                                        if (!currentState.IsName("Base Layer.Idle"))
                                                m_unitModel.ChangeState(UnitModel.State.Idle);
                                }
                                else
                                {
                                        var animator = m_unitModel.m_UnitAnimator;
                                        var currentState = animator.GetCurrentAnimatorStateInfo(0);
                                        if (!currentState.IsName("Base Layer.Walk"))
                                                m_unitModel.ChangeState(UnitModel.State.Walk);
                                }
                        }
                        else if ( nextPos != pos )
                        {
                                // A pending step starts the walk.
                                m_state |= State.Walk;
                                var animator = m_unitModel.m_UnitAnimator;
                                var currentState = animator.GetCurrentAnimatorStateInfo(0);
                                if (!currentState.IsName("Base Layer.Walk"))
                                        m_unitModel.ChangeState(UnitModel.State.Walk);
                        }
                        #endregion

                        // A target in range cancels queued model states.
                        if (targetObject != null && IsAttackable(targetObject, 0f))
                        {	// 近くの標的発見
                                m_unitModel.CancelStateQueue();
                        }
                }


                if (bc.IsMulti)
                {
                        // In multiplayer every unit triggers the controller's skill range update
                        // each frame.
                        bc.UpdateSkillRange();
                }

                if (battleSide == bc.battleData.ownSide)
                {
                        // Own units show the low-HP alert at 20% of max HP or below, so 200 of
                        // 1000.
                        m_unitAlert.gameObject.SetActive(inField && (int)hp <= (int)maxHp * 0.2f);
                }

                // Position and directions are written to the battle stats every frame.
                var unitStats = Singleton<BattleController>.I.battleStats.GetUnitStats(id);
                unitStats.pos = pos;
                unitStats.dir = direction;
                unitStats.nextDir = nextDirection;
        }

        public State state
        {
                get { return m_state; }
                set { m_state = value; }
        }

        public void Motion(MotionType motionType)
        {
        }

        /// <summary>
        /// ユニットの全てのColliderからサムネイルの領域の計算情報を生成する。
        /// </summary>
        /// <param name="callback">データの渡しはコールバックで行う。画面の左下を基準(0,0)として全てのColliderが内包されている領域</param>
        public void EachThumbnailColliders(UnitThumbAnimator.ColliderCallback callback)
        {
                // Projects the model root and points half a scale above and below it to the
                // screen. The larger gap is the radius, doubled for Dragon bones and ×1.8
                // otherwise, and the model reports its colliders with that centre and radius.
                if (m_unitModel)
                {

                        var scale = 1.0f;
                        scale = Const.BattleCharaSize[combineUnitNum].scale;
                        var unitRootToline = m_unitModel.GetRootPos() - 0.5f * scale * Vector3.up;
                        var unitRootToOnelineCastToGameScreen = this.m_cameraUI.GetPositionFrom3DPos(unitRootToline);

                        var rootOffset = m_unitModel.GetRootPos() + 0.5f * scale * Vector3.up;
                        var rootOffsetToGameScreen = this.m_cameraUI.GetPositionFrom3DPos(rootOffset);

                        var rootToGameScreen = this.m_cameraUI.GetPositionFrom3DPos(m_unitModel.GetRootPos());

                        #region ドラゴンに対する当たり判定の調整 


                        var radius = default(float);
                        var rootDistance = rootToGameScreen;
                        var mag = Mathf.Max((rootOffsetToGameScreen - rootToGameScreen).magnitude, (unitRootToOnelineCastToGameScreen - rootToGameScreen).magnitude);	//レイの出ている高基準ではルートが高すぎてる
                        if (this.boneType == UnitModelBoneType.Dragon)
                        {
                                radius = mag * 2f;
                        }
                        else
                        {
                                radius = mag * 1.8f;
                        }
                        #endregion

                        m_unitModel.EachThumbnailColliders(callback, rootDistance, radius);
                }
        }


		/// <summary>
		/// Gets the thumb collider.
		/// サムネイル用。
		/// </summary>
		/// <returns>The thumb collider.</returns>
        public UnitThumbManager.ThumbCollision GetThumbCollider()
        {
                // Builds one screen-space collider with the same centre and radius rule; null when
                // there is no model.
                if (m_unitModel)
                {

                        var scale = 1.0f;
                        scale = Const.BattleCharaSize[combineUnitNum].scale;
                        var unitRootToline = m_unitModel.GetRootPos() - 0.5f * scale * Vector3.up;
                        var unitRootToOnelineCastToGameScreen = this.m_cameraUI.GetPositionFrom3DPos(unitRootToline);

                        var rootOffset = m_unitModel.GetRootPos() + 0.5f * scale * Vector3.up;
                        var rootOffsetToGameScreen = this.m_cameraUI.GetPositionFrom3DPos(rootOffset);

                        var rootToGameScreen = this.m_cameraUI.GetPositionFrom3DPos(m_unitModel.GetRootPos());

                        #region ドラゴンに対する当たり判定の調整 


                        var radius = default(float);
                        var rootDistance = rootToGameScreen;
                        var mag = Mathf.Max((rootOffsetToGameScreen - rootToGameScreen).magnitude, (unitRootToOnelineCastToGameScreen - rootToGameScreen).magnitude);	//レイの出ている高基準ではルートが高すぎてる
                        if (this.boneType == UnitModelBoneType.Dragon)
                        {
                                radius = mag * 2f;
                        }
                        else
                        {
                                radius = mag * 1.8f;
                        }
                        #endregion

                        return new UnitThumbManager.ThumbCollision(rootDistance, radius, float.PositiveInfinity, Vector3.zero, this);

                }
                return null;
        }
        #endregion

        #region Gizmo
        private void OnDrawGizmosSelected()
        {
                // Gizmos are drawn only after Awake has cached the camera UI.
                if (m_cameraUI == null)
                {
                        return;
                }
                // Red marks the node under the unit, yellow the target, and red spheres the path
                // nodes except the last.
                var node = Singleton<BattleController>.I.currentField.GetNodeForPoint(GameToWorldPoint(pos), new RaycastHit());
                Gizmos.color = new Color( 1.0f, 0.0f, 0.0f, 0.3f );
                Gizmos.DrawSphere(node.transform.position, node.size);

                Gizmos.color = new Color( 1.0f, 1.0f, 0.0f, 0.3f );
                Gizmos.DrawSphere( GameToWorldPoint( targetObject != null ? targetObject.pos : targetPos ), 0.2f );
                for (int index = 0; index < this.m_tmpNodes.Count - 1; index++)
                {
                        Gizmos.color = Color.red;
                        Gizmos.DrawSphere(this.m_tmpNodes[index].transform.position, node.size);
                }
        }

        private void OnDrawGizmos()
        {
                // Cyan shows the heading toward nextPos, white or yellow shows auto, and the red
                // sphere shows the collision size.
                if (m_cameraUI)
                {
                        Gizmos.color = Color.cyan;
                        Gizmos.DrawLine( worldPos, worldPos + ( worldNextPos - worldPos ).normalized * 5 );

                        Gizmos.color = auto ? Color.white : Color.yellow;
                        Gizmos.DrawSphere( transform.position + 1.5f * Vector3.up , 0.2f );

                        for( int i = 0; i < m_tmpNodes.Count - 1; i++ ){
                                Gizmos.color = Color.red;
                                Gizmos.DrawLine( m_tmpNodes[ i ].transform.position, m_tmpNodes[ i+1 ].transform.position );
                        }
                        Gizmos.color = Color.red;
                        Gizmos.DrawSphere( transform.position, m_collisionSize );
                }
        }

        #endregion Gizmo

        #region ShowCase
        /// <summary>
        /// 表示種別を設定する
        /// </summary>
        public void SetViewType( ViewType viewType )
        {
                // The view type takes effect at once through UpdateThumbnail.
                m_viewType = viewType;
                UpdateThumbnail();
        }

        public void SetThumbnailLoading( bool b )
        {
                // Hides the chara image while a thumbnail loads.
                m_isThumbnailLoading = b;
                UpdateThumbnail();
        }

        protected void UpdateThumbnail()
        {

                // The chara image hides while loading, then the view type decides model
                // visibility.
                if (m_isThumbnailLoading)
                {
                        m_charaImage.gameObject.SetActive(false);
                }
                else
                {
                        m_charaImage.gameObject.SetActive(true);
                }
                switch( m_viewType ){
                case ViewType.Normal:
                        m_model.gameObject.SetActive( true );
                        m_thumbnail.transform.localPosition = Vector3.zero;
                        break;
                case ViewType.ThumbnailOnly:
                        m_model.gameObject.SetActive( false );
                        // ThumbnailOnly moves the thumbnail toward the camera by 2 per id: id 5
                        // gives -10.
                        m_thumbnail.transform.localPosition = new Vector3( 0.0f, 0.0f, -id * 2 );
                        break;
                }
        }

        #endregion // ShowCase

        public void OnTipCollider( bool on ){
                // Turns the line tip's collider on or off.
                m_lineTip.collider.enabled = on;
        }
        public BattleObject GetTargetObject(){
                return m_targetObject;
        }
        public Vector2 GetPos(){
                return pos;
        }
        public float GetSqrRange(){
                return sqrRange;
        }
        public bool hasVoice {get; private set;}

        AudioClip m_voiceSortie;
        AudioClip m_voiceLeave;
        AudioClip m_voiceSkill;
        AudioClip m_voiceWin;

        public AudioClip VoiceSortie { get { return m_voiceSortie; } }
        public AudioClip VoiceLeave { get { return m_voiceLeave; } }
        public AudioClip VoiceSkill { get { return m_voiceSkill; } }
        public AudioClip VoiceWin { get { return m_voiceWin; } }

        public void InitVoice(){
                // Voices load only for units with a chara image and a rarity value of at least 30.
                // hasVoice depends on the sortie clip alone.
                if (charaImageId > 0 && (int)rarity >= 30)
                {
                        m_voiceSortie = AstHelper.LoadFromCharaAsVoice
                                (Ast.Characters, charaImageId, AstHelper.CharaVoiceType.Retreat);
                        m_voiceLeave = AstHelper.LoadFromCharaAsVoice
                                (Ast.Characters, charaImageId, AstHelper.CharaVoiceType.Sally);
                        m_voiceSkill = AstHelper.LoadFromCharaAsVoice
                                (Ast.Characters, charaImageId, AstHelper.CharaVoiceType.Skill);
                        m_voiceWin = AstHelper.LoadFromCharaAsVoice
                                (Ast.Characters, charaImageId, AstHelper.CharaVoiceType.Win);

                        if (VoiceSortie != null)
                        {
                                hasVoice = true;
                        }
                }
        }
        /// <summary>
        /// このユニットの位置からSEを再生する。
        /// </summary>
        /// <param name="audioClip">再生するAudioClip</param>
        public void PlaySE( AudioClip audioClip )
        {
                // The user's SE setting from 0 to 100 becomes a volume from 0 to 1.
                float volume = AppHelper.userSetting.se / 100.0f;
                base.gameObject.audio.PlayOneShot( audioClip, volume);
        }
        public void StopSE()
        {
                base.gameObject.audio.Stop();
        }

        public void PlayVoice( BattleVoice.ActionType actionType ){
                // Start, sortie, walk and attack share one clip, and both skill kinds share
                // another; nothing plays without voices.
                if( hasVoice ){
                        switch( actionType ){
                        case BattleVoice.ActionType.Start:
                        case BattleVoice.ActionType.Sortie:
                        case BattleVoice.ActionType.Walk:
                        case BattleVoice.ActionType.Attack:
                                App.PlayAudioClip( VoiceSortie, 1.0f);
                                break;
                        case BattleVoice.ActionType.Leave:
                                App.PlayAudioClip( VoiceLeave, 1.0f);
                                break;
                        case BattleVoice.ActionType.Skill:
                        case BattleVoice.ActionType.SkillHeal:
                                App.PlayAudioClip( VoiceSkill, 1.0f);
                                break;
                        case BattleVoice.ActionType.Win:
                                App.PlayAudioClip( VoiceWin, 1.0f);
                                break;
                        }
                }
        }

        /// <summary>
        /// 自身のアニメーションを停止する。
        /// </summary>
        public void StopMotion()
        {
                // Skipped in multiplayer, while frozen and during skipped enemy events.
                if (battleController.IsMulti)
                {
                        return;
                }
                if (this.IsFreeze)
                {
                        return;
                }
                if (battleController.IsSkipEnemyEvent())
                {
                        return;
                }
                m_unitModel.StopMotion();
        }

        /// <summary>
        /// 追加の影響を受けていなければ、自身のアニメーションを開始する。
        /// </summary>
        public void ResumeMotion()
        {
                // Skipped in multiplayer and while frozen; RemoveStatus resumes motion once a
                // freeze ends.
                if (battleController.IsMulti)
                {
                        return;
                }

                if (this.IsFreeze)
                {
                        return;
                }

                m_unitModel.ResumeMotion();
        }

        /// <summary>通常サムネイルを設定する</summary>
        public void SetNormalThumbnail()
        {
                // Swaps the chara image for the type thumbnail through the GolemTypeThumb
                // component.
                var golemTypeThumb = gameObject.GetComponent<GolemTypeThumb>();
                golemTypeThumb.SetNormalThumbnail(type, ref m_charaImage);
        }

        /// <summary>
        /// ゴーレム特別イベント終了時にゴーレムアイコンを停める
        /// </summary>
        public void ShowCharaImage(bool isForce = false)
        {
                // Shown for non-enemy sides, combined bosses, forced calls and every PvP battle.
                // Shown means local z 0 with the HP ring refreshed; HideCharaImage moves the image
                // to z -900.
                if(!BattleSideHelper.Contains(BattleSide.Enemy_And_Opponent, battleSide) || 
        (boss && combineUnitNum > 1) || isForce || battleController.IsPvp)
                {
                        TransformWrapper.SetLocalPositionZ(this.charaImage.transform, 0);

                        this.hpRing.SetValueAndAnimation(this.battleSide, (float)(int)this.m_hp / (int)this.m_maxHp);

                        TransformWrapper.SetLocalPositionZ(this.frame, 0);
                }
        }

        public void HideCharaImage()
        {
                TransformWrapper.SetLocalPositionZ(this.charaImage.transform, -900);

                TransformWrapper.SetLocalPositionZ(this.frame, -900);
        }

        #region 合体
        /// <summary>
        /// Side offsets for startNum 1 to 5, used with a 1.2 spacing.
        /// </summary>
        Vector2[] relativePosition = new Vector2[]{
                new Vector2( 2f, 1f ),
                new Vector2( 2f, -1f ),
                new Vector2( 1f, 0f ),
                new Vector2( 1f, 2f ),
                new Vector2( 1f, -2f )
        };
        /// <summary>
        /// Center offsets for startNum 1 to 5, used with a 2.0 spacing.
        /// </summary>
        Vector2[] relativePositionCenter = new Vector2[]{
                new Vector2( 0.5f, -1f ),
                new Vector2( -0.5f, -1f ),
                new Vector2( 0f, 1f ),
                new Vector2( -1f, 0f ),
                new Vector2( 1f, 0f )
        };

        /// <summary>
        /// シンクロ
        /// </summary>
        readonly float[] relayPointRates_Hp = new float[]
        {
                0.5f,
                0.1f
        };

        /// <summary>
        /// ベースユニットからの即対位置を返す
        /// </summary>
        /// <param name="fromPos">固定位置</param>
        /// <param name="startNum">ユニットマップの左からの相対位置</param>
        public void SetRelativePosition( Vector2 fromPos, int startNum, RelativePositionSide relSide ){
                // The left side uses the side offsets ×1.2 facing +x, the right side mirrors them
                // facing -x, and the center uses its own table ×2 facing -y. startNum 3 on the
                // left gives fromPos + (1.2, 0); a startNum outside 1 to 5 throws.
                switch (relSide) {
                case RelativePositionSide.LeftSide:
                        pos = fromPos + relativePosition[startNum - 1] * 1.2f;
                        direction = Vector2.right;
                        break;
                case RelativePositionSide.CenterSide:
                        pos = fromPos + relativePositionCenter[startNum - 1] * 2f;
                        direction = -Vector2.up;
                        break;
                case RelativePositionSide.RightSide:
                        pos = fromPos - relativePosition[startNum - 1] * 1.2f;
                        direction = -Vector2.right;
                        break;
                }
                // Next values match current ones, so nothing is interpolated and the target is
                // reset here.
                nextPos = pos;
                nextDirection = direction;
                ResetTarget(false);
        }

        /// <summary>
        /// 出撃用位置の設定
        /// </summary>
        public void SetSortiePosition( int index )
        {
                //各ゴーレム数
                float dist = 3.6f;
                // Lines units up near x = 3000, far from the field, 0.9 apart: index 1 gives
                // 2998.2 and index 3 gives 3000.
                float x = 3000f - dist / 2f + dist / 4f * (index - 1);
                // The Vector3 converts to Vector2, keeping x and y.
                pos = nextPos = m_targetPos = new Vector3( x, 0f, 0f );
                direction = -Vector2.up;	//表示上はy軸下を向いている
        }

        public void SetSortiePosition( Vector3 worldPosition ){
                // The same conversion drops the world z, so only world x and y become the game
                // position.
                pos = nextPos = m_targetPos = worldPosition;
                direction = -Vector2.up;	//表示上はy軸下を向いている
        }

        /// <summary>
        /// 予定地点に出現させる（フェードはない）
        /// </summary>
        public void AppearForSortie( )
        {
                // Shows the unit in its appear state without the field or stats bookkeeping of
                // Appear.
                gameObject.SetActive( true );
                m_unitModel.ChangeState( UnitModel.State.Appear );
                this.m_state |= State.Appear;
                this.m_appearTimer = 0.0f;
        }

        /// <summary>
        /// 即消去
        /// </summary>
        public void DisappearForSortie(){
                // Hides the unit at once and clears all state flags.
                m_unitModel.ChangeState( UnitModel.State.Idle );
                m_state = State.Idel;
                gameObject.SetActive( false );
        }

        /// <summary>
        /// UI表示を消す
        /// </summary>
        public void HideUi(){
                if( ui != null ){
                        // Skips when no UI object is assigned.
                        ui.SetActive( false );
                }
        }
        #endregion // 合体

        #region Rethrow
        /// <summary>ターン最初のとき</summary>
        public override void BeforeTurn(){

                // Sorts the unit for the AI by the nearest crystal whose recovery range contains
                // it: own crystal, enemy crystal, or neither.
                Nearest<BattleCrystal> crystal = FindNearest<BattleCrystal>( pos, battleController.crystals );
                if( crystal != null && crystal.sqrDistance < crystal.obj.sqrRecoveryRange){

                        if( crystal.obj.battleSide == battleSide ){
                                // 自陣地
                                CurrentAIActionType = AIActionType.OwnPoint;
                                CurrentCrystalId = crystal.obj.id;
                        }else{
                                // 敵陣地
                                CurrentAIActionType = AIActionType.EnemyPoint;
                                CurrentCrystalId = crystal.obj.id;
                        }
                }else{
                        // 陣地以外
                        CurrentAIActionType = AIActionType.Other;
                        CurrentCrystalId = 0;
                }
        }

        /// <summary>
        /// 破棄する。
        /// </summary>
        public void Clear()
        {
                // Full teardown: effects, HP ring, model, thumbnail animator and packet handlers
                // go, the unit leaves the controller's list, and the GameObject is destroyed. The
                // model and animator must still exist.
                ClearForDisabledUnit();

                Util.DestroyResourceObject<HpRing>(ref this.m_hpRing);

                Destroy(m_unitModel.gameObject);
                Destroy(m_thumbAnimator.gameObject);
                m_unitModel = null;
                m_thumbAnimator = null;

                ClearCoop();
                ClearPvp();

                battleController.units.Remove(this);
                Destroy(gameObject);
        }

        /// <summary>
        /// 見た目を削除し、不要な参照を削除する。
        /// </summary>
        public void ClearForDisabledUnit()
        {
                // Hides the unit, destroys each loaded effect and nulls the fields; the damage
                // effect cache is emptied too.
                gameObject.SetActive(false);

                Util.DestroyResourceGameObject( m_deathEffect );
                Util.DestroyResourceGameObject( m_dropBoxEffect );
                Util.DestroyResourceGameObject( m_enemyDeathEffect );
                Util.DestroyResourceGameObject( m_soulEffect );
                Util.DestroyResourceGameObject( m_daiDamageEffect );
                Util.DestroyResourceGameObject( m_combineEnemyEffect );
                if( m_combineCircleEffect != null ){
                        Util.DestroyResourceGameObject( m_combineCircleEffect.gameObject );
                }
                if( m_recoveryEffect != null ){
                        Util.DestroyResourceGameObject( m_recoveryEffect.gameObject );
                }
                foreach( int key in m_circleDamageEffectMap.Keys ){
                        Util.DestroyResourceGameObject( m_circleDamageEffectMap[ key ]);
                }
                m_circleDamageEffectMap.Clear();
                m_deathEffect = null;
                m_dropBoxEffect = null;
                m_enemyDeathEffect = null;
                m_soulEffect = null;
                m_daiDamageEffect = null;
                m_combineEnemyEffect = null;
                m_combineCircleEffect = null;
                m_recoveryEffect = null;
        }

        public void Down()
        {
                // inField is cleared first, so Damage reports the down and ignores later hits.
                inField = false;
                // If this was the only selected unit, its combine and skill buttons are hidden.
                if (currentFollowUnits.Count == 1 && currentFollowUnits.Contains(this))
                {
                        Singleton<BattleController>.I.uiMain.HideCombineButton();
                        Singleton<BattleController>.I.uiMain.HideSkillButton();
                }

                _ClearSkillInvocation();
                if (Singleton<BattleController>.I.uiConfirmSkill.IsActive())
                {
                        Singleton<BattleController>.I.uiConfirmSkill.UpdateView();
                }

                // Own units show the defeat banner. Others play a leave voice, as a group for
                // combined units, and PvP puppets also show the enemy defeat banner.
                if (BattleSideHelper.Contains(BattleSide.Own, this.battleSide))
                {
                        StartCoroutine(this.PlayDefeatEffect());
                }
                else
                {
                        if (relationUnits == null || relationUnits.Count == 0)
                        {
                                Singleton<BattleVoice>.I.RandomPlay(this, BattleVoice.ActionType.Leave);
                        }
                        else
                        {
                                List<Unit> targetUnitList = new List<Unit>( relationUnits );
                                targetUnitList.Add( this );
                                Singleton<BattleVoice>.I.RandomPlay( targetUnitList, BattleVoice.ActionType.Leave);
                        }

                        if (battleController.IsPvp && IsPuppet)
                        {
                                StartCoroutine(PlayDefeatPuppetEffect());
                        }
                }
        }

        public void RecoverUnit(Tallafen.Battle.UnitStats unitStats)
        {
                // Own and Partner material units, which have no combine base id, get their 0.8^n
                // shrink back.
                if (BattleSideHelper.Contains(BattleSide.Own_And_Partner, unitStats.battleSide))
                {
                        if (unitStats.combineBaseId <= 0 && unitStats.combineMaterialNum > 0)
                        {
                                var decrementRate = 0.8;
                                var decrement = (float)Math.Pow(decrementRate, unitStats.combineMaterialNum);
                                TransformWrapper.SetLocalScale(this.model, decrement, decrement, decrement);
                        }
                }

                StartCoroutine(this.RecoverUnitSet(unitStats));
        }

        public IEnumerator RecoverUnitSet(Tallafen.Battle.UnitStats unitStats)
        {
                // Waits for CharaThumb, because the hp setter refreshes it; max values are set
                // before hp so the ring ratio uses the restored maximum.
                while (this.CharaThumb == null)
                {
                        yield return 0;
                }
                this.maxHpBase = unitStats.baseMaxHp;
                this.maxHp = unitStats.maxHp;
                this.hp = unitStats.hp;
        }

        public bool IsPlayingSkillMotion()
        {
                // True while the model is in its Skill state.
                return this.unitModel.CurrentState() == UnitModel.State.Skill;
        }

        /// <summary>
        /// 背景動く系スキルを実行中か
        /// </summary>
        /// <returns></returns>
        public bool IsExecutingMovingSkill()
        {
                // True for a player-controllable unit whose Move_Damage skill motion is running.
                return ControllableByPlayer() && this.unitModel.CurrentState() == UnitModel.State.Skill && this.skill.type == BattleSkill.Type.Move_Damage;
        }

        public Tallafen.Battle.WaveEnemyAi waveEnemyAi
        {
                get; set;
        }

        public int treasureBoxNum
        {
                get; set;
        }

        public void SetWaveEnemyAi()
        {
                // Any other value hands a null AI to the first enemy-side controller, and First
                // throws if there is none.
                Tallafen.Battle.UnitAI unitAI = null;
                switch (this.waveEnemyAi)
                {
                        case Tallafen.Battle.WaveEnemyAi.Wave:
                                unitAI = new Tallafen.Battle.UnitAi_Enemy_Wave(this);
                                break;
                        case Tallafen.Battle.WaveEnemyAi.WaveStay:
                                unitAI = new Tallafen.Battle.UnitAi_Enemy_Wave_Stay(this);
                                break;
                }

                var ai = battleController.battleAIs.Where(a => a.Side == BattleSide.Enemy).First();
                ai.SetUnitAI(this, unitAI);
                return;
        }

        void _ClearSkillInvocation()
        {
                // Clears the invocation flag, knockback timer and pending strike action only when
                // an invocation is active.
                if( ( m_state & State.SkillInvocation ) == State.SkillInvocation ){

                        m_state ^= State.SkillInvocation;
                        knockBackElapsedTime = 0f;
                        strikeDamageAction = null;
                }
        }

        /// <summary>
        /// スキル発動時のノックバック値を初期化する。
        /// スキルを発動しなかった場合でも呼ばれるので注意。
        /// </summary>
        public void ResetSkillParameter()
        {
                // Calls the clear even when no skill was invoked; it does nothing then.
                _ClearSkillInvocation();
        }
        private Vector2 ClampByFieldSize(Vector2 pos)
        {
                // Keeps positions 0.001 inside the edge: fieldX 10 allows -9.999 to 9.999.
                float range_x = battleController.currentField.fieldX - 0.001f;
                float range_y = battleController.currentField.fieldY - 0.001f;
                pos.x = Mathf.Clamp(pos.x, -range_x, range_x);
                pos.y = Mathf.Clamp(pos.y, -range_y, range_y);
                return pos;
        }

        public bool IsMulti
        {
                get { return battleController.IsMulti; }
        }

        public bool IsPvp
        {
                get { return battleController.IsPvp; }
        }

        public bool IsCoop
        {
                get
                {
                        return battleController.IsCoop;
                }
        }

        public int CoopObjId;

        /// <summary>
        /// 自身のObjectを保持しているBattleCoopObjectへの参照
        /// </summary>
        private Tallafen.Battle.Coop.CoopObject_Unit m_CoopComponent;
        public Tallafen.Battle.Coop.CoopObject_Unit CoopComponent
        {
                get
                {
                        // Created on first access as a sibling GameObject named after this unit.
                        if (m_CoopComponent == null)
                        {
                                var name = "Coop_" + this.gameObject.name;
                                var go = new GameObject(name);
                                go.transform.parent = this.gameObject.transform.parent;
                                this.m_CoopComponent = go.AddComponent<Tallafen.Battle.Coop.CoopObject_Unit>();
                        }
                        return this.m_CoopComponent;
                }
        }

        public void InitCoop()
        {
                // Does nothing outside coop battles.
                if (!this.IsCoop)
                {
                        return;
                }

                // Packet object id is 2000 plus the unit id, so id 7 gives 2007.
                this.CoopObjId = 2000 + this.id;
                switch(this.battleSide)
                {
                        case BattleSide.Own:
                                // Own units are original and partners are mirrored with 0.7 icon
                                // scale. Enemies are original only for the room owner.
                                this.SetCoopMode(Tallafen.Coop.CoopObjectAbstract.CoopModeType.ORIGINAL);
                                break;
                        case BattleSide.Partner:
                                this.SetCoopMode(Tallafen.Coop.CoopObjectAbstract.CoopModeType.MIRROR);
                                TransformWrapper.SetLocalScale(ui.transform, PARTNER_ICON_SIZE, PARTNER_ICON_SIZE, 1);
                                // The second partner's HP ring and ring base get their own
                                // colours.
                                if (battleController.IsSecondPartner(userId))
                                {
                                        var ring = this.hpRing.transform.FindChild("ring").GetComponent<MeshRenderer>();
                                        ring.materials[0].color = new Color(0.8627451f, 0f, 1f, 1f);
                                        var ringBase = this.hpRing.transform.FindChild("ring_base").GetComponent<exSprite>();
                                        ringBase.color = new Color(0.5294118f, 0, 0.6392157f, 1f);
                                }
                                break;
                        case BattleSide.Enemy:
                                this.SetCoopMode(Singleton<Tallafen.Coop.CoopManager>.I.IsRoomOwner() ?
                                                 Tallafen.Coop.CoopObjectAbstract.CoopModeType.ORIGINAL : Tallafen.Coop.CoopObjectAbstract.CoopModeType.MIRROR);
                                break;
                }

                // One handler per unit packet type; ClearCoop removes the same set.
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_TARGET, this.TargetRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_MOVE_TO, this.TargetPosRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_APPEAR, this.AppearRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_DAMAGE, this.DamageRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_DEAD, this.DeadRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_RECOVERY, this.RecoveryRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_SKILL, this.SkillRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_SKILL_MOTION, this.Receive_SkillMotion);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_COMBAINE, this.CombineReceived_Socket);
        }

        public void ClearCoop()
        {
                // Does nothing outside coop battles.
                if (!this.IsCoop)
                {
                        return;
                }

                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_TARGET);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_MOVE_TO);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_APPEAR);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_DAMAGE);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_DEAD);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_RECOVERY);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_SKILL);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_SKILL_MOTION);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_COMBAINE);
        }

        readonly Vector2[] relativePositionCoop = new Vector2[]{
                new Vector2(1f, 3f),
                new Vector2(2f, 2f),
                new Vector2(3f, 1f),
                new Vector2(3f, -1f),
                new Vector2(2f, -2f),
                new Vector2(1f, -3f),
        };

        readonly Vector2[] relativePositionCenterCoop = new Vector2[]{
                new Vector2(-1f, 1f),
                new Vector2(-2f, 0f),
                new Vector2(-1f, -1f),
                new Vector2(1f, 1f),
                new Vector2(2f, 0f),
                new Vector2(1f, -1f),
        };

        readonly float PARTNER_ICON_SIZE = 0.7f;
        /// <summary>
        /// ベースユニットからの即対位置を返す
        /// </summary>
        /// <param name="fromPos">固定位置</param>
        /// <param name="unit">配置するユニット</param>
        public void SetRelativePositionForCoop(Vector2 fromPos, Unit unit, RelativePositionSide relSide)
        {
                // Units beyond the regular count are not placed. The table index follows the
                // owner's slot: RegularCount 3, slot 1 and startNum 2 give dispNum 5, which is
                // table entry 4. nextPos is not set here.
                var startNum = unit.startNum;
                if (battleController.RegularCount < startNum)
                {
                        return;
                }
                var slotInfo = Singleton<Tallafen.Coop.CoopManager>.I.GetSlotInfoFromUserId(unit.userId);
                var idx = Singleton<Tallafen.Coop.CoopManager>.I.SlotInfos.IndexOf(slotInfo);
                var dispNum = battleController.RegularCount * idx + unit.startNum;
                switch (relSide)
                {
                        case RelativePositionSide.LeftSide:
                                pos = fromPos + relativePositionCoop[dispNum - 1];
                                direction = Vector2.right;
                                break;
                        case RelativePositionSide.CenterSide:
                                pos = fromPos + relativePositionCenterCoop[dispNum - 1];
                                direction = -Vector2.up;
                                break;
                        case RelativePositionSide.RightSide:
                                pos = fromPos - relativePositionCoop[dispNum - 1];
                                direction = -Vector2.right;
                                break;
                }
                nextDirection = direction;

        }

        /// <summary>
        /// 同期モードをセットする。
        /// </summary>
        /// <param name="coopMode">Coop mode.</param>
        public void SetCoopMode(Tallafen.Coop.CoopObjectAbstract.CoopModeType coopMode)
        {
                // Sets whether this copy is the original or a mirror.
                this.CoopComponent.CoopMode = coopMode;
        }
        public Tallafen.Coop.CoopObjectAbstract.CoopModeType GetCoopMode()
        {
                return this.CoopComponent.CoopMode;
        }

        /// <summary>
        /// 指定したHPをまたいでいる時にtrueを返す。
        /// </summary>
        /// <param name="before">ゲージ減少前の値</param>
        /// <param name="after">ゲージ減少後の値</param>
        /// <returns>trueであれば、指定したHPポイントをまたいでいる</returns>
        private bool IsRelayPointHp(int before, int after)
        {
                // True when one HP change crosses 50% or 10% of max going down, only for originals
                // in multiplayer with others present. With max 1000, 520 to 480 crosses 500, but
                // ending exactly on 500 does not.
                if (!IsMulti)
                {
                        return false;
                }

                if (!IsOriginal)
                {
                        return false;
                }

                if (battleController.IsOnlyOneMember())
                {
                        return false;
                }

                foreach (var rate in this.relayPointRates_Hp)
                {
                        var point = Mathf.FloorToInt((int)maxHp * rate);
                        if (before > point)
                        {
                                if (point > after)
                                {
                                        return true;
                                }
                        }
                }

                return false;
        }

        /// <summary>
        /// ゴーレム出現を送信する。
        /// </summary>
        private void RelayAppear()
        {
                // Shared guard of the Relay methods: only originals in multiplayer with at least
                // one other member, and not after the battle ends.
                if (!IsMulti)
                {
                        return;
                }
                if (!IsOriginal)
                {
                        return;
                }
                if (battleController.IsOnlyOneMember())
                {
                        // 送信するメンバーがいない場合には送信しない。
                        return;
                }

                if (battleController.m_isBattleEnd)
                {
                        return;
                }

                var pos = this.pos;

                var packet = new Tallafen.Coop.Coop_Model_Unit_Appear();
                packet.id = this.CoopObjId;
                packet.position = pos;

                Singleton<Tallafen.Coop.CoopManager>.I.SendBroadcast(packet);
        }

        /// <summary>
        /// ゴーレム移動先送信
        /// </summary>
        private void RelayTargetPos()
        {
                // Sends the stored destination, which SetTargetPosSimple has already clamped.
                if (!IsMulti)
                {
                        return;
                }
                if (!IsOriginal)
                {
                        return;
                }

                if (battleController.IsOnlyOneMember())
                {
                        // 送信するメンバーがいない場合には送信しない。
                        return;
                }

                if (battleController.m_isBattleEnd)
                {
                        return;
                }

                var targetPos = this.targetPos;

                var packet = new Tallafen.Coop.Coop_Model_Unit_MoveTo();
                packet.id = this.CoopObjId;
                packet.to = targetPos;

                Singleton<Tallafen.Coop.CoopManager>.I.SendBroadcast(packet, false);
        }

        private void RelayTarget()
        {
                // Reads targetObject.id, so a target must be set before the call.
                if (!IsMulti)
                {
                        return;
                }
                if (!IsOriginal)
                {
                        return;
                }
                if (battleController.IsOnlyOneMember())
                {
                        // 送信するメンバーがいない場合には送信しない。
                        return;
                }

                if (battleController.m_isBattleEnd)
                {
                        return;
                }

                var targetId = this.targetObject.id;

                var packet = new Tallafen.Coop.Coop_Model_Unit_Target();
                packet.id = this.CoopObjId;
                packet.targetId = targetId;

                Singleton<Tallafen.Coop.CoopManager>.I.SendBroadcast(packet, false);
        }

        /// <summary>
        /// ゴーレム死亡を送信する。
        /// </summary>
        public void RelayDead()
        {
                // Calls RefreshCombineMembers before the member check, and has no battle-end
                // check.
                if (!IsMulti)
                {
                        return;
                }

                if (!IsOriginal)
                {
                        return;
                }
                this.battleController.RefreshCombineMembers(this);
                if (battleController.IsOnlyOneMember())
                {
                        // 送信するメンバーがいない場合には送信しない。
                        return;
                }
                var packet = new Tallafen.Coop.Coop_Model_Unit_Dead();
                packet.id = this.CoopObjId;

                Singleton<Tallafen.Coop.CoopManager>.I.SendBroadcast(packet);
        }

        /// <summary>
        /// ゴーレムのHPを通知する。
        /// </summary>
        public void RelayHp()
        {
                // Sends the current HP.
                if (!IsMulti)
                {
                        return;
                }
                if (!IsOriginal)
                {
                        return;
                }
                if (battleController.IsOnlyOneMember())
                {
                        // 送信するメンバーがいない場合には送信しない。
                        return;
                }
                if (battleController.m_isBattleEnd)
                {
                        return;
                }

                var packet = new Tallafen.Coop.Coop_Model_Unit_Hp();
                packet.id = this.CoopObjId;
                packet.value = (int)this.hp;

                Singleton<Tallafen.Coop.CoopManager>.I.SendBroadcast(packet, false);
        }

        /// <summary>
        /// ゴーレムダメージを送信する。
        /// </summary>
        public void RelayDamage(BattleObject target, float damage, bool isCombineSkill = false)
        {
                // No battle-end check. Unit targets also carry their current and next positions.
                if (!IsMulti)
                {
                        return;
                }
                if (!IsOriginal)
                {
                        return;
                }
                if (battleController.IsOnlyOneMember())
                {
                        // 送信するメンバーがいない場合には送信しない。
                        return;
                }

                var packet = new Tallafen.Coop.Coop_Model_Unit_Damage();
                packet.id = this.CoopObjId;
                packet.targetId = target.id;
                packet.damage = damage;
                if (target is Unit)
                {
                        packet.position_from = target.pos;
                        packet.position_to = target.nextPos;
                }
                packet.attackerId = this.id;
                packet.isCombineSkill = isCombineSkill;

                Singleton<Tallafen.Coop.CoopManager>.I.SendBroadcast(packet);
        }

        /// <summary>
        /// ゴーレムリカバーを送信する。
        /// </summary>
        public void RelayRecovery(int value, int hp)
        {
                // Sends the heal amount and the HP before healing.
                if (!IsMulti)
                {
                        return;
                }
                if (!IsOriginal)
                {
                        return;
                }
                if (battleController.IsOnlyOneMember())
                {
                        // 送信するメンバーがいない場合には送信しない。
                        return;
                }
                if (battleController.m_isBattleEnd)
                {
                        return;
                }

                var packet = new Tallafen.Coop.Coop_Model_Unit_Recovery();
                packet.id = this.CoopObjId;
                packet.value = value;
                packet.hp = hp;

                Singleton<Tallafen.Coop.CoopManager>.I.SendBroadcast(packet);
        }

        /// <summary>
        /// ゴーレムスキルを送信する。
        /// </summary>
        public void RelaySkill(List<Unit> targetUnit)
        {
                // Sends the caster's pose and target ids.
                if (!IsMulti)
                {
                        return;
                }
                if (!IsOriginal)
                {
                        return;
                }
                if (battleController.IsOnlyOneMember())
                {
                        // 送信するメンバーがいない場合には送信しない。
                        return;
                }
                if (battleController.m_isBattleEnd)
                {
                        return;
                }

                var packet = new Tallafen.Coop.Coop_Model_Unit_Skill();
                packet.id = this.CoopObjId;
                packet.pos = this.pos;
                packet.direction = this.direction;
                packet.next_direction = this.nextDirection;
                foreach (var unit in targetUnit)
                {
                        packet.targetUnitIds.Add(unit.id);
                }
                switch (this.skill.type)
                {
                        case BattleSkill.Type.Death:
                                {
                                        // The seed, the whole seconds of Time.time, is applied
                                        // locally and sent so receivers draw the same random
                                        // numbers.
                                        packet.param.Clear();
                                        var seed = (int)Time.time;
                                        MathUtil.MyRandom.SetSeed(seed);
                                        packet.param.Add(seed);
                                        break;
                                }
                }
                Singleton<Tallafen.Coop.CoopManager>.I.SendBroadcast(packet);
        }

        /// <summary>
        /// スキルモーションを送信する。
        /// </summary>
        public void RelaySkillMotion(bool bPlay)
        {
                if (!IsMulti)
                {
                        return;
                }
                if (!IsOriginal)
                {
                        return;
                }
                if (battleController.IsOnlyOneMember())
                {
                        // 送信するメンバーがいない場合には送信しない。
                        return;
                }
                if (this.battleController.m_isBattleEnd)
                {
                        return;
                }

                var packet = new Tallafen.Coop.Coop_Model_Unit_Skill_Motion();
                packet.id = this.CoopObjId;
                packet.motionPlay = bPlay;

                Singleton<Tallafen.Coop.CoopManager>.I.SendBroadcast(packet);
        }

        /// <summary>
        /// 合体権利者が合体内容を送信する。
        /// </summary>
        /// <param name="materialUnits"></param>
        public void RelayCombineBase(List<Unit> materialUnits)
        {
                // Sends this unit's id first, then the materials; the receiver rebuilds the list
                // in that order.
                if (!IsMulti)
                {
                        return;
                }
                if (!IsOriginal)
                {
                        return;
                }
                if (battleController.IsOnlyOneMember())
                {
                        // 送信するメンバーがいない場合には送信しない。
                        return;
                }
                if (battleController.m_isBattleEnd)
                {
                        return;
                }
                
                var packet = new Tallafen.Coop.Coop_Model_Unit_Combine();
                packet.id = this.CoopObjId;
                packet.uIds.Add(this.id);
                foreach (Unit unit in materialUnits)
                {
                        packet.uIds.Add(unit.id);
                }
                Singleton<Tallafen.Coop.CoopManager>.I.SendBroadcast(packet);
        }
        #endregion

        #region 受信
        /// <summary>
        /// ゴーレム向き変更受信
        /// </summary>
        /// <param name="model">Model.</param>
        void TargetRecieved_Socket(Tallafen.Coop.Coop_Model_Base model)
        {
                var data = model as Tallafen.Coop.Coop_Model_Unit_Target;

                // An id of 0 is ignored. Units are searched before crystals, and unknown ids are
                // dropped.
                var targetId = data.targetId;
                if (targetId != 0)
                {
                        var units = battleController.units.Where(u => u.id == targetId);
                        if (units.Count() > 0)
                        {
                                SetTargetObjectSimple(units.First());
                        }
                        else
                        {
                                var crystals = battleController.crystals.Where(c => c.id == targetId);
                                if (crystals.Count() > 0)
                                {
                                        SetTargetObjectSimple(crystals.First());
                                }
                        }
                }
        }
        /// <summary>
        /// ゴーレム移動先受信
        /// </summary>
        /// <param name="model">Model.</param>
        void TargetPosRecieved_Socket(Tallafen.Coop.Coop_Model_Base model)
        {
                var data = model as Tallafen.Coop.Coop_Model_Unit_MoveTo;

                // Applies the received destination; the onward send happens only on originals.
                SetTargetPosSimple(data.to, true);
        }

        /// <summary>
        /// ゴーレム出現受信
        /// </summary>
        /// <param name="model">Model.</param>
        void AppearRecieved_Socket(Tallafen.Coop.Coop_Model_Base model)
        {
                var data = model as Tallafen.Coop.Coop_Model_Unit_Appear;

                // Resets position, direction and HP, registers on the minimap, shows the model and
                // shadow if hidden, then appears.
                this.pos = data.position;
                this.nextPos = this.pos;
                this.direction = Vector2.up;
                this.nextDirection = this.direction;
                this.hp = this.maxHp;
                battleController.uiMain.MiniMap.AddUnit(this);
                if (this.model.gameObject != null && !this.model.gameObject.activeInHierarchy)
                {
                        this.model.gameObject.SetActive(true);  //応急処置
                }
                if (this.shadow != null && !this.shadow.activeInHierarchy)
                {
                        this.shadow.SetActive(true);
                }
                this.Appear(true);
        }

        /// <summary>
        /// ゴーレム死亡受信
        /// </summary>
        /// <param name="model">Model.</param>
        void DeadRecieved_Socket(Tallafen.Coop.Coop_Model_Base model)
        {
                // Ignored once the unit is off the field; HP is forced to 0 before Down.
                if (!this.inField)
                {
                        return;
                }
                if( (int) hp > 0 ){
                        hp = (XorInt)0;
                }
                Down();
                battleController.downUnitids.Add(this.id);
        }

        /// <summary>
        /// ゴーレムHP受信
        /// </summary>
        /// <param name="model">Model.</param>
        void HpRecieved_Socket(Tallafen.Coop.Coop_Model_Base model)
        {
                var data = model as Tallafen.Coop.Coop_Model_Unit_Hp;

                // Sets HP from the packet through the hp setter.
                this.hp = (XorInt)data.value;
        }

        /// <summary>
        /// ゴーレムダメージ受信
        /// </summary>
        /// <param name="model">Model.</param>
        void DamageRecieved_Socket(Tallafen.Coop.Coop_Model_Base model)
        {
                var data = model as Tallafen.Coop.Coop_Model_Unit_Damage;

                // An id of 0 is ignored; units are searched before crystals.
                var targetId = data.targetId;
                if (targetId != 0)
                {
                        var units = battleController.units.Where(u => u.id == targetId);
                        if (units.Count() > 0)
                        {
                                var target = units.First();

                                // Targets already off the field are ignored.
                                if (!target.inField)
                                {
                                        return;
                                }

                                // Applied as neutral damage. A down zeroes HP, records the id and
                                // broadcasts the death, which only originals send.
                                if (target.Damage(data.damage, -1, BattleSide.Neutral))
                                {
                                        target.hp = (XorInt)0;
                                        battleController.downUnitids.Add(targetId);
                                        target.RelayDead();
                                }
                                // Combine on-hit effects run when the packet marks a combine skill
                                // and the attacker is known.
                                if (data.isCombineSkill && data.attackerId > 0)
                                {
                                        var attackers = battleController.units.Where(u => u.id == data.attackerId);
                                        if (attackers.Count() > 0)
                                        {
                                                battleController.DoDamageCombineSkill(attackers.First(), target, false);
                                        }
                                }
                        }
                        else
                        {
                                var crystals = battleController.crystals.Where(c => c.id == targetId);
                                if (crystals.Count() > 0)
                                {
                                        var crystal = crystals.First();

                                        // Crystal damage is credited to the attacker's side, or
                                        // neutral when the attacker is unknown, and skipped when
                                        // the crystal is on that side.
                                        var battleSide = BattleSide.Neutral;
                                        if (data.attackerId > 0)
                                        {
                                                var attackers = battleController.units.Where(u => u.id == data.attackerId);
                                                if (attackers.Count() > 0)
                                                {
                                                        var attacker = attackers.First();
                                                        battleSide = attacker.battleSide;
                                                }
                                        }

                                        if (crystal.battleSide != battleSide)
                                        {
                                                crystal.Damage(data.damage, -1, battleSide);
                                        }
                                }
                        }
                }
        }

        /// <summary>
        /// ゴーレム回復受信
        /// </summary>
        /// <param name="model">Model.</param>
        void RecoveryRecieved_Socket(Tallafen.Coop.Coop_Model_Base model)
        {
                var data = model as Tallafen.Coop.Coop_Model_Unit_Recovery;

                // HP is first set to the sender's pre-heal value, then the same heal is applied:
                // 400 plus 150 with max 500 gives 500 on both clients.
                hp = (XorInt)data.hp;
                Recovery(data.value);
        }

        /// <summary>
        /// ゴーレムスキル受信
        /// </summary>
        /// <param name="model">Model.</param>
        void SkillRecieved_Socket(Tallafen.Coop.Coop_Model_Base model)
        {
                var data = model as Tallafen.Coop.Coop_Model_Unit_Skill;

                // Takes the caster's pose from the packet.
                pos = data.pos;
                direction = data.direction;
                nextDirection = data.next_direction;


                var targetUnit = new List<Unit>();
                foreach (var tuId in data.targetUnitIds)
                {
                        // Ids unknown on this client are skipped.
                        if (battleController.units.Where(_u => _u.id == tuId).Count() == 0)
                        {
                                continue;
                        }

                        var unit = battleController.units.Where(_u => _u.id == tuId).First();
                        targetUnit.Add(unit);
                }
                // With no targets left, the skill's range figure is rebuilt from the received
                // pose, and a placeholder Unit at the circle centre is passed as the only target.
                if (targetUnit.Count == 0)
                {
                        var distanceY = Const.BattleObjectHeight["SkillRange"];
                        var circle = new GameObject().transform;
                        var radius = BattleSkillCalc.Radius(this);
                        var across = BattleSkillCalc.Across(this);
                        switch (skill.range.figure)
                        {
                                case BattleSkill.RangeFigure.Circle:
                                        var circlePosition = pos;
                                        circle.position = new Vector3(circlePosition.x, distanceY, circlePosition.y);
                                        circle.localScale = new Vector3(across, 0, across);
                                        circle.gameObject.SetActive(true);
                                        break;
                                case BattleSkill.RangeFigure.Circle_Close:
                                        var circleClosePosition = pos + direction * radius;
                                        circle.position = new Vector3(circleClosePosition.x, distanceY, circleClosePosition.y);
                                        circle.localScale = new Vector3(across, 0, across);
                                        circle.gameObject.SetActive(true);
                                        break;
                                default:
                                        break;
                        }

                        skill.circlePosition = circle.position;
                        skill.circleScale = circle.localScale;

                        var radiusIneffectiveObject = new Unit();
                        radiusIneffectiveObject.pos = WorldToGamePoint(skill.circlePosition);//BattleSkillCalcの内部はこの値しか見ていない
                        targetUnit.Add(radiusIneffectiveObject);
                }

                // ★ここでシンクロを取る！
                switch (skill.type)
                {
                        case BattleSkill.Type.Death:
                                {
                                        // Uses the sender's seed so the random draws match.
                                        if (data.param != null && data.param.Count > 0)
                                        {
                                                var seed = data.param[0];
                                                MathUtil.MyRandom.SetSeed(seed);
                                        }
                                        break;
                                }
                }
                battleController.ExecuteSkill(this, targetUnit);
        }
        
        /// <summary>
        /// ゴーレムスキルモーション受信
        /// </summary>
        /// <param name="model">Model.</param>
        void Receive_SkillMotion(Tallafen.Coop.Coop_Model_Base model)
        {
                var data = model as Tallafen.Coop.Coop_Model_Unit_Skill_Motion;

                // Stopping returns to the saved state, but a saved Skill state is first reset to
                // Idle so the skill motion is not played again.
                if( data.motionPlay ){
                        PlaySkillMotion();
                } else {
                        if( IsCheckedState( UnitModel.State.Skill )){
                                ResetCheckedState();
                        }
                        BackToCheckedState();
                }
        }
        /// <summary>
        /// ゴーレムのコンバインを受信
        /// </summary>
        void CombineReceived_Socket(Tallafen.Coop.Coop_Model_Base model)
        {
                var packet = model as Tallafen.Coop.Coop_Model_Unit_Combine;

                // First throws InvalidOperationException when an id is unknown locally.
                var baseUnit = new List<Unit>();
                foreach (var id in packet.uIds)
                {
                        var bUnit = battleController.units.First(_u => _u.id == id);
                        baseUnit.Add(bUnit);
                }

                // The combine result is drawn locally and applied at this unit's position.
                var lottery = Singleton<Tallafen.Battle.UnitCombiner>.I.Lottery(this, baseUnit);
                battleController.CombineCoop(lottery, this.pos);
        }

        #endregion
	
        #region Pvp
        public void InitPvp()
        {
                // Does nothing outside PvP. Own units are original, and Partner and Enemy are
                // mirrored.
                if (!this.IsPvp)
                {
                        return;
                }
                this.CoopObjId = 2000 + this.id; //ミラー対象は自分のオブジェクトをそのまんま使用
                switch (this.battleSide)
                {
                        case BattleSide.Own:
                                this.SetCoopMode(Tallafen.Coop.CoopObjectAbstract.CoopModeType.ORIGINAL);
                                break;
                        case BattleSide.Partner:
                                this.SetCoopMode(Tallafen.Coop.CoopObjectAbstract.CoopModeType.MIRROR);
                                break;
                        case BattleSide.Enemy:			//PVPの場合はパーティーに他でも発生するので注意
                                this.SetCoopMode(Tallafen.Coop.CoopObjectAbstract.CoopModeType.MIRROR);
                                break;
                }

                // Same handler set as InitCoop; ClearPvp removes it.
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_TARGET, this.TargetRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_MOVE_TO, this.TargetPosRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_APPEAR, this.AppearRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_DAMAGE, this.DamageRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_DEAD, this.DeadRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_RECOVERY, this.RecoveryRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_SKILL, this.SkillRecieved_Socket);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_SKILL_MOTION, this.Receive_SkillMotion);
                this.CoopComponent.AddEvent(Tallafen.Coop.PACKET_TYPE.UNIT_COMBAINE, this.CombineReceived_Socket);
        }

        public void ClearPvp()
        {
                // Does nothing outside PvP.
                if (!this.IsPvp)
                {
                        return;
                }

                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_TARGET);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_MOVE_TO);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_APPEAR);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_DAMAGE);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_DEAD);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_RECOVERY);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_SKILL);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_SKILL_MOTION);
                this.CoopComponent.RemoveEvent(Tallafen.Coop.PACKET_TYPE.UNIT_COMBAINE);
        }
        /// <summary>ゴーレムDEFEAT表示</summary>
        public IEnumerator PlayDefeatPuppetEffect()
        {
                // 戦闘以外であれば、待つ
                while (!Singleton<BattleController>.I.IsFightingState())
                {
                        // Checks again once per frame until fighting.
                        yield return 0;
                }

                // Same sound and voice sequence as PlayDefeatEffect, completing its Future after
                // 0.7 s.
                var future = new Tallafen.Battle.Future();
                future.action = () =>
                {
                        Util.SetTimeout(() =>
                        {
                                if (combineUnitNum > 1)
                                {
                                        App.PlaySound("BATTLE_BOSS_DEFEAT");
                                }
                                else
                                {
                                        App.PlaySound("BATTLE_GOLEM_DIE");
                                }
                                future.completed = true;
                        }, 0.7f);
                        Singleton<BattleVoice>.I.RandomPlay(this, BattleVoice.ActionType.Leave);
                };

                // The banner offset is the world x of the screen's right edge; it does not start
                // once the battle is lost or retired.
                var offset = Vector3.Scale(battleController.cameraUI.ScreenToWorldPoint(new Vector3(Screen.width, 0f, 0f)), new Vector3(1f, 0f, 0f));
                var parameter = new WholeEffectManager.Parameter
                {
                        type = WholeEffectManager.Type.EnemyUnitDefeat,
                        cIId = charaImageId,
                        text = string.Empty,
                        offset = offset,
                        checkCanStart = () =>
                        {
                                if (battleController.m_isLose)
                                {
                                        return false;
                                }
                                if (battleController.m_isRetire)
                                {
                                        return false;
                                }
                                return true;
                        },
                        oncomplete = () =>
                        {
                        }
                };
                battleController.wholeEffectManager.PlayQueue(parameter);
                //残りのゴーレムを出現させる
                battleController.SummonPvpNextUnit(this.pos);//死んだゴーレム（の位置に）出す、バイバイリストに何も残ってない時は出さない場合もあり
        }

        #endregion

        #region IUnit member var
        /// <summary>
        /// Explicit IUnit members forward to the BattleObject id and side.
        /// </summary>
        int IUnit.id
        {
                get { return this.id; }
        }

        int IUnit.side
        {
                get { return this.side; }
        }
        
        #endregion // IUnit member var
}
