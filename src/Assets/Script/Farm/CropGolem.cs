/*
 * Drives one farm plot's crop golem through its growth stages by comparing server-supplied stage
 * times against the server clock every frame, and hands per-state behaviour to a StateManager.
 * Init must run first to wire the controller, sprite, collider, mole-hit effect and states, and
 * SetData then loads a plot record and its stage times. Taps and ForceHarvest move the golem into
 * HARVESTING or MOLE_KNOCKDOWN, and Update stops re-evaluating times until the golem returns to
 * NONE. OnHarvest copies the crop's fields into the Harvested* fields, and the flight's completion
 * callback reads those copies, because ResetTime has already cleared the times.
 */
using UnityEngine;
using System;
using Tallafen.Common;

namespace Tallafen.Farm
{
[RequireComponent(typeof(exSpriteAnimHelper))]
[RequireComponent(typeof(Animation))]
public class CropGolem : MonoBehaviour
{
	/// <summary>
	/// Taps needed to knock a mole down; restored in Init and whenever the MOLE idle animation
	/// completes.
	/// </summary>
	const int MOLE_MAX_HIT_POINT = 3;
		
	/// <summary>
	/// Every state change goes through this manager; the seven states are registered in Init, so
	/// changing state before Init has nothing to switch to.
	/// </summary>
	protected StateManager<GolemState, CropGolem> m_StateManager = new StateManager<GolemState, CropGolem>();

    [SerializeField]
	private Smoke m_SmokeEffect;

    [SerializeField]
    private GameObject m_MoleAttackPrefab;
    /// <summary>
    /// Instantiated from m_MoleAttackPrefab in Init and parented to the golem, so the random
    /// localPosition set on each tap is relative to the golem.
    /// </summary>
    private ParticleSystem m_MoleAttackEffect;

    private exSprite 	m_Sprite;
	private exAtlas 	m_Atlas;
	
	private BoxCollider m_Collider;
	
	private SpriteRenderer m_CharaIcon;
	
	/// <summary>
	/// Stage start times from the record's "times" object; ResetTime sets all four to the
	/// controller's DEFAULT_TIME, and a DEFAULT_TIME sprouting time makes CheckState choose NONE.
	/// </summary>
	private DateTime m_SproutingTime;
	private DateTime m_GrowthTime;
	private DateTime m_HarvestableTime;
	private DateTime m_MoleTime;

	private GolemController m_Controller;
	
	
	private int m_UserGolemId;
	/// <summary>
	/// Filled only by OnHarvest, as a copy of the live values taken at the moment of harvest.
	/// </summary>
	private int m_HarvestedUserGolemId;
	private int m_GolemId;
	private int m_AtlasId;
	private string m_GolemName;
	private int m_GolemProp;
	private int m_GolemPos;
	private int m_GolemType;
	/// <summary>
	/// True when the record carried a "mole" object; the golem then turns into a mole once the
	/// server clock reaches m_MoleTime.
	/// </summary>
	private bool m_IsToBeMole;
	private int m_Rarity;
	private int m_GolemCropYield;
	private DateTime m_LastCropDate;
	private DateTime m_HarvestedLastCropDate;
	
	/// <summary>
	/// NORMAL for a tapped or forced harvest of a ripe crop, MOLE when the crop ends through a mole
	/// knockdown.
	/// </summary>
	private CropStateForServer m_CropState;
	private CropStateForServer m_HarvestedCropState;
	
	private int m_MoleAtlasId;
	private int m_MoleId;
	
	
	private bool m_WithGrowEffect;
	
	private int m_CharaId;
	private int m_UserCharaId;
	private FooterChara m_FooterChara;
	
	/// <summary>
	/// Picked at random in Init; StartAnim then appends "_F" to clip names, and FlyingAnim mirrors
	/// the sprite scale on x.
	/// </summary>
	private bool m_IsHFlipped;
	
	private Vector3 m_GolemStoragePos;
	private Vector3 m_WitchHousePos;
	
	/// <summary>
	/// Taps left while in MOLE; at 0 the knockdown has started and further taps are ignored.
	/// </summary>
	private int m_MoleHitPoint;
    
    [SerializeField]
    private GameObject m_CharaExpEffectPrefab;
    
    private Vector3 m_SkyPos;
    
    private int m_HarvestedGolemId;
    private int m_HarvestedGolemType;
    private int m_HarvestedGolemCropYield;
    
    [SerializeField]
    private GameObject m_FreshFlyingEffectPrefab;
    private GameObject m_FreshFlyingEffect;
    
    /// <summary>
    /// Set by ForceHarvest; it stops OnHarvest and the end of FlyingAnim from calling the
    /// controller's harvest callbacks, and is cleared at the end of the flight or by SetData.
    /// </summary>
    private bool m_IsForceHarvest;
	
	public enum GolemState
	{
		NONE,
		SPROUT,
		IMMATURE,
		HARVESTABLE,
		HARVESTING,
		MOLE,
		MOLE_KNOCKDOWN
	}
	
	public enum CropStateForServer
	{
		NORMAL = 4,
		MOLE = 5,
	}
	
	/// <summary>
	/// Codes compared against the record's "prop" field.
	/// </summary>
	private enum GolemDataProp
	{
		NORMAL = 1,
		STRENGTH = 2,
		SPECIAL = 3,
	}
	
	
	/// <summary>
	/// Codes compared against the record's "type" field; the checks below use them only together
	/// with the SPECIAL prop.
	/// </summary>
	private enum GolemDataType
	{
		GP = 1,
		CHARA_EXP = 2,
		ITEM = 3,
	}

	public void ChangeState(GolemState state)
	{
		m_StateManager.Change(state);
	}
	
	public GolemState GetCurrentStateNo(){
		return m_StateManager.CurrentStateNo;
	}

	public Smoke SmokeEffect
	{
		get{ return m_SmokeEffect; }
	}

	public exSprite ExSprite
	{
		get{ return m_Sprite; }
	}

	public BoxCollider Collider{
		get{ return m_Collider; }
	}
	
	public void ShowCharaIcon()
	{
		m_CharaIcon.gameObject.SetActive(true);
	}
	
	public void HideCharaIcon()
	{
		m_CharaIcon.gameObject.SetActive(false);
	}
	
	public DateTime HarvestableTime{
		get{ return m_HarvestableTime; }
	}
	
	public GolemController GolemController{
		get{ return m_Controller; }
	}
	
	public int UserGolemId{
		get{ return m_UserGolemId; }
	}
	
	public int HarvestedUserGolemId{
		get{ return m_HarvestedUserGolemId; }
	}
	
	public int GolemId{
		get{
			return m_GolemId;
		}
	}
	
	public string GolemName{
		get{ return m_GolemName; }
	}
	
	public int GolemProp{
		get{ return m_GolemProp; }
	}
	
	public int GolemPos{
		get{ return m_GolemPos; }
	}
	
	public int GolemType{
		get{ return m_GolemType; }
	}
	
	public bool IsToBeMole{
		get{ return m_IsToBeMole; }
	}
	
	public int Rarity{
		get{ return m_Rarity; }
	}
	
	public int GolemCropYield{
		get{ return m_GolemCropYield; }
	}
	
	public DateTime LastCropDate{
		get{ return m_LastCropDate; }
		set{ m_LastCropDate = value; }
	}
	
	public DateTime HarvestedLastCropDate{
		get{ return m_HarvestedLastCropDate; }
	}
	
	public CropStateForServer CropState{
		get{ return m_CropState; }
	}
	
	public CropStateForServer HarvestedCropState{
		get{ return m_HarvestedCropState; }
	}
	
	public bool WithGrowEffect{
		get{ return m_WithGrowEffect; }
		set{ m_WithGrowEffect = value; }
	}

    public bool IsItemGolem
    {
        get
        {
            if (m_GolemProp == (int)GolemDataProp.SPECIAL && m_GolemType == (int)GolemDataType.ITEM)
            {
                return true;
            }
            
            return false;
        }
    }

	public bool IsExpGolem
	{
		get
		{
			if(m_GolemProp == (int)GolemDataProp.SPECIAL && m_GolemType == (int)GolemDataType.CHARA_EXP){
				return true;
			}
			
			return false;
		}
	}
	
	public bool IsStrengthGolem
	{
		get{
			if(m_GolemProp == (int)GolemDataProp.STRENGTH){
				return true;
			}
			
			return false;
		}
	}

	
	/// <summary>
	/// Returns the crop yield for NORMAL golems and for SPECIAL golems of type GP, and 0 once a
	/// mole has emerged or for any other kind; e.g. prop 1 with "p" 12 gives 12, while prop 3 with
	/// type 2 gives 0.
	/// </summary>
	public int ManaCount()
    {
		if (IsMole()) {
			return 0;
		}
			
		if (m_GolemProp == (int)GolemDataProp.NORMAL ||
            (m_GolemProp == (int)GolemDataProp.SPECIAL && m_GolemType == (int)GolemDataType.GP)) {
			
            return m_GolemCropYield;
		}
		
		return 0;
	}

	/// <summary>
	/// True only when the record was flagged as a mole and the server clock is strictly past
	/// m_MoleTime; CheckState uses &gt;=, so at exactly m_MoleTime the state is already MOLE while
	/// this still returns false.
	/// </summary>
	private bool IsMole()
    {
		if (!m_IsToBeMole) {
			return false;
		}
		
		DateTime now = m_Controller.FarmView.FarmController.UiController.ServerNow;
		
		if (now > m_MoleTime) {
			return true;
		}else{
			return false;
		}
	}

	/// <summary>
	/// Rarity values above 1 count as rare; OnHarvest attaches the fresh flying effect to such
	/// crops.
	/// </summary>
	private bool IsRare()
    {
		if(m_Rarity > 1){
			return true;
		}else{
			return false;
		}
	}

	
	public int HarvestedGolemId{
		get{ return m_HarvestedGolemId; }
	}
	
	public int HarvestedGolemType{
		get{ return m_HarvestedGolemType; }
	}

	public bool IsHarvestable
    {
		get{
			if (m_HarvestableTime < m_Controller.FarmView.FarmController.UiController.ServerNow) {
				return true;
			}
			
			return false;
		}
	}

	/// <summary>
	/// Point 45 units above the golem's pivot.
	/// </summary>
	public Vector3 CenterPos()
    {
		return this.transform.position + Vector3.up * 45.0f;
	}

	/// <summary>
	/// Must run before SetData or any state change: every step below reads m_Controller, and
	/// ResetTime runs before the states are registered so the first CheckState sees DEFAULT_TIME
	/// and keeps the golem in NONE.
	/// </summary>
	public void Init(GolemController controller)
	{
		m_Controller = controller;
		
		m_Sprite = GetComponent<exSprite>();
        m_Sprite.renderCamera = m_Controller.FarmView.Camera;
		
        // SetSprite and SetMoleSprite later resize this box to fit each sprite.
        m_Collider = m_Sprite.gameObject.collider as BoxCollider;
		
        m_CharaIcon = transform.FindChild("CharaIcon").GetComponent<SpriteRenderer>();
		
        HideCharaIcon();
		
        m_GolemStoragePos = m_Controller.FarmView.GolemStorage.transform.position;
        m_WitchHousePos = m_Controller.FarmView.WitchHouse.transform.position;
        m_SkyPos = m_Controller.FarmView.MountainTrans.position;
		
        m_SmokeEffect.Stop();
		
        m_MoleHitPoint = MOLE_MAX_HIT_POINT;
        GameObject parMole = Instantiate(m_MoleAttackPrefab, this.transform.position, this.transform.rotation) as GameObject;
        parMole.transform.parent = this.transform;
        m_MoleAttackEffect = parMole.GetComponent<ParticleSystem>();
		
		
		// The integer Range excludes its upper bound, so rand is 0 or 1 and the golem is flipped
		// half of the time.
		int rand = UnityEngine.Random.Range(0, 2);
		m_IsHFlipped = rand == 0 ? true : false;
		
		ResetTime();
		
		
		m_StateManager.AddState(GolemState.NONE, typeof(GolemState_None), this);
		m_StateManager.AddState(GolemState.SPROUT, typeof(GolemState_Sprout), this);
		m_StateManager.AddState(GolemState.IMMATURE, typeof(GolemState_Immature), this);
		m_StateManager.AddState(GolemState.HARVESTABLE, typeof(GolemState_Harvestable), this);
		m_StateManager.AddState(GolemState.HARVESTING, typeof(GolemState_Harvesting), this);
		m_StateManager.AddState(GolemState.MOLE, typeof(GolemState_Mole), this);
		m_StateManager.AddState(GolemState.MOLE_KNOCKDOWN, typeof(GolemState_MoleKnockdown), this);
		
		m_StateManager.Change(GolemState.NONE);
	}
	
	private void ResetTime()
	{
		m_SproutingTime = m_Controller.DEFAULT_TIME;
		m_GrowthTime = m_Controller.DEFAULT_TIME;
		m_HarvestableTime = m_Controller.DEFAULT_TIME;
		m_MoleTime = m_Controller.DEFAULT_TIME;
	}
	
	/// <summary>
	/// Loads one plot record; Init must already have run because the EXP branch and SetAtlas go
	/// through m_Controller.
	/// </summary>
	public void SetData(JSONObject data, bool withGrowEffect)
	{
        m_IsForceHarvest = false;
		m_WithGrowEffect = withGrowEffect;
		
		m_UserGolemId = (int)data.GetField("ugcId").n;
		m_GolemPos = (int)data.GetField("pos").n;
		
		var moleData = data.GetField("mole");
		
		// A missing "mole" field, or one whose type value is 0, means no mole; otherwise the
		// mole's atlas and sprite id are read for later use.
		if(moleData == null || (int)moleData.type == 0){
			m_IsToBeMole = false;
		}else{
			m_IsToBeMole = true;
			
			m_MoleAtlasId = (int)moleData.GetField("atlas").n;
			m_MoleId = (int)moleData.GetField("id").n;
		}
		
		var gData = data.GetField("golem");
		

		m_GolemId = (int)gData.GetField("id").n;
		
		m_AtlasId = (int)gData.GetField("atlas").n;
		m_GolemProp = (int)gData.GetField("prop").n;
		m_GolemType = (int)gData.GetField("type").n;
		m_Rarity = (int)gData.GetField("r").n;
		m_GolemCropYield = (int)gData.GetField("p").n;
		m_GolemName = gData.GetField("nm").str;
		
		// Only EXP golems read "cId" and "ucId"; the icon takes its sprite from the matching
		// footer character when one is found, and other kinds get -1 ids and no character.
		if(IsExpGolem){
			m_CharaId = (int)data.GetField("cId").n;
			m_UserCharaId = (int)data.GetField("ucId").n;
			
			m_FooterChara = m_Controller.FarmView.CharaController.GetFooterChara(m_UserCharaId);
			
			if(m_FooterChara != null){
				m_CharaIcon.sprite = m_FooterChara.ThumbSprite;
			}
			
		}else{
			m_CharaId = -1;
			m_UserCharaId = -1;
			m_FooterChara = null;
		}
		
		// Keys "2" to "5" hold the sprout, growth, harvestable and mole times, each parsed with
		// DateTime.Parse.
		var timesData = data.GetField("times");
		
		m_SproutingTime = DateTime.Parse(timesData.GetField("2").str);
		m_GrowthTime = DateTime.Parse(timesData.GetField("3").str);
		m_HarvestableTime = DateTime.Parse(timesData.GetField("4").str);
		m_MoleTime = DateTime.Parse(timesData.GetField("5").str);
		
		SetAtlas(m_AtlasId);
	}


	/// <summary>
	/// During HARVESTING and MOLE_KNOCKDOWN the times are not re-evaluated, so those animations can
	/// play out; they end when FlyingAnim or CompleteAnim changes the state to NONE.
	/// </summary>
	void Update()
	{
		GolemState currentState = this.GetCurrentStateNo();
		
		if (currentState == GolemState.HARVESTING || currentState == GolemState.MOLE_KNOCKDOWN) {
			return;
		}
		
		CheckState();
	}

	public void SetAtlas(int id)
	{
		m_Atlas = m_Controller.FarmView.FarmController.GetAtlas(Ast.FarmGolemAtlas, id);
	}
	
	public void SetGolemId(int golemId)
	{
		m_GolemId = golemId;
	}

	/// <summary>
	/// Stop comes first so that playing the clip that is already running starts it again from the
	/// beginning.
	/// </summary>
	public void StartAnim(string name)
	{
		if (m_IsHFlipped) {
			name += "_F";
		}
		
		animation.Stop();
		animation.Play(name);
	}

	public void SetMoleSprite()
	{
		SetAtlas(m_MoleAtlasId);
		// e.g. mole id 7 gives "GOLEM_007_03".
		string spriteName = "GOLEM_" + m_MoleId.ToString("000") + "_03";
		
		m_Sprite.SetSprite(m_Atlas, m_Atlas.GetIndexByName(spriteName), false);
		
		
		HideCharaIcon();
		
		// Box fitted to the sprite and raised by half its height, so it rises from the pivot
		// rather than being centred on it.
		m_Collider.size = new Vector3(m_Sprite.width, m_Sprite.height, m_Collider.size.z);
		m_Collider.center = Vector3.up * m_Sprite.height * 0.5f;
	}

	/// <summary>
	/// Picks the atlas and frame for a state; MOLE_KNOCKDOWN uses the mole's ids, and NONE returns
	/// early, leaving the sprite, icon and collider untouched.
	/// </summary>
	public void SetSprite(GolemState state)
	{
		int golemId = m_GolemId;
		int atlasId = m_AtlasId;
		
		if(state == GolemState.MOLE_KNOCKDOWN){
			golemId = m_MoleId;
			atlasId = m_MoleAtlasId;
		}
		
		SetAtlas(atlasId);
		
		// Custom numeric format: the letters are literal and the zeros pad the id, so id 7 gives
		// "GOLEM_007_", and SPROUT then gives "GOLEM_007_01".
		string spriteName = golemId.ToString("GOLEM_000_");
		
		switch (state) {
			case GolemState.SPROUT:
				spriteName += "01";
				break;
			case GolemState.IMMATURE:
				spriteName += "02";
				break;
			case GolemState.HARVESTABLE:
			case GolemState.MOLE:
				spriteName += "03";
				
				if (m_GolemId == 1) {
					// Golem id 1 adds a random variant from "_01" to "_16", because the integer
					// Range excludes 17.
					spriteName += UnityEngine.Random.Range(1, 17).ToString("_00");
				}
				break;
			case GolemState.HARVESTING:
				spriteName += "04";
				break;
			case GolemState.MOLE_KNOCKDOWN:
				spriteName += "04";
				break;
			default:
				return;
		}
		
		m_Sprite.SetSprite(m_Atlas, m_Atlas.GetIndexByName(spriteName), false);
		
		// The character icon shows only for EXP golems while sprouting, immature or harvestable.
		if (IsExpGolem && (state == GolemState.SPROUT || state == GolemState.IMMATURE || state == GolemState.HARVESTABLE)) {
			ShowCharaIcon();
		}else{
			HideCharaIcon();
		}

		m_Collider.size = new Vector3(m_Sprite.width, m_Sprite.height, m_Collider.size.z);
		m_Collider.center = Vector3.up * m_Sprite.height * 0.5f;
	}

	public void ChangeSprite()
	{
		this.SetSprite(GetCurrentStateNo());
	}

	public void PlaySound(string tag)
	{
		App.PlaySound(tag, 1f, false);
	}
	
	/// <summary>
	/// Moves on once the current clip finishes: HARVESTING starts the flight, MOLE resets the hit
	/// points and enables taps, and MOLE_KNOCKDOWN returns to NONE so that Update resumes checking
	/// times.
	/// </summary>
	public void CompleteAnim()
	{
		switch (GetCurrentStateNo()) {
			case GolemState.SPROUT:
				this.StartAnim("IdleSprout");
				break;
			case GolemState.IMMATURE:
				this.StartAnim("IdleImmature");
				break;
			case GolemState.HARVESTABLE:
				this.StartAnim("Idle");
				break;
			case GolemState.HARVESTING:
				FlyingAnim();
				break;
			case GolemState.MOLE:
				this.StartAnim("MoleIdle");
				m_Collider.enabled = true;
				m_MoleHitPoint = MOLE_MAX_HIT_POINT;
				break;
			case GolemState.MOLE_KNOCKDOWN:
				this.ChangeState(GolemState.NONE);
				break;
			case GolemState.NONE:
			default:
				HideCharaIcon();
				break;
		}
	}
	
	/// <summary>
	/// Priority order is mole, then harvestable, growth and sprout; e.g. a mole-flagged crop past
	/// its harvestable time but before its mole time becomes HARVESTABLE.
	/// </summary>
	private void CheckState()
	{
		GolemState nextState = GolemState.NONE;

		if (m_SproutingTime != m_Controller.DEFAULT_TIME) {
			
			DateTime now = m_Controller.FarmView.FarmController.UiController.ServerNow;

			if(now >= m_MoleTime && m_IsToBeMole){
				nextState = GolemState.MOLE;
			}else if (now >= m_HarvestableTime) {
				
				nextState = GolemState.HARVESTABLE;
				
				// This call happens on every check that lands here, not only when the state
				// changes.
				if(m_GolemId == TutorialController.FENCER_GOLEM_ID){
					m_Controller.NotifyHarvestableStrengthGolem(m_GolemPos);
				}
				
			} else if (now >= m_GrowthTime) {
				nextState = GolemState.IMMATURE;
			} else if (now >= m_SproutingTime) {
				nextState = GolemState.SPROUT;
			} else {
				nextState = GolemState.NONE;
			}
		}

		// From MOLE_KNOCKDOWN or HARVESTING the only change allowed is to NONE.
		if (GetCurrentStateNo() != nextState) {
			
			if(GetCurrentStateNo() == GolemState.MOLE_KNOCKDOWN && nextState != GolemState.NONE){
				return;
			}
			
			if(GetCurrentStateNo() == GolemState.HARVESTING && nextState != GolemState.NONE){
				return;
			}
			
			ChangeState(nextState);
		}
	}

	/// <summary>
	/// A tap harvests only from HARVESTABLE, and only when the controller allows harvesting at this
	/// position.
	/// </summary>
	public void OnGolemTouch()
    {
		GolemState state = GetCurrentStateNo();

		if (state != GolemState.HARVESTABLE) {
			return;
		}
		
		if (!m_Controller.EnableHarvest(m_GolemPos)) {
			return;
		}
		
		m_CropState = CropStateForServer.NORMAL;
		
		ChangeState(GolemState.HARVESTING);
		
		m_Controller.FarmView.FarmBanner.UpBoard();
	}
	
	/// <summary>
	/// Checks the controller's permission first; a mole goes straight to knockdown without taps, a
	/// ripe crop is harvested as if tapped, and any other state does nothing.
	/// </summary>
	public void ForceHarvest()
	{
		if (!m_Controller.EnableHarvest(m_GolemPos)) {
			return;
		}
		
		GolemState state = GetCurrentStateNo();
		
		if (state == GolemState.MOLE) {
            m_IsForceHarvest = true;
			m_CropState = CropStateForServer.MOLE;
			ChangeState(GolemState.MOLE_KNOCKDOWN);
		}else if(state == GolemState.HARVESTABLE){
			m_IsForceHarvest = true;
			m_CropState = CropStateForServer.NORMAL;
			ChangeState(GolemState.HARVESTING);
			m_Controller.FarmView.FarmBanner.UpBoard();
		}
	}

	/// <summary>
	/// With 3 hit points, taps take them 3→2 and 2→1 with the attack clip, and 1→0 starts the
	/// knockdown; each tap places the hit effect within ±25 on x, 0–50 on y, and 10 units toward
	/// the camera.
	/// </summary>
	public void OnGolemTouchDown()
	{
		if (GetCurrentStateNo() != GolemState.MOLE) {
			return;
		}
		
		if (!m_Controller.EnableHarvest(m_GolemPos)) {
			return;
		}
		
		if (m_MoleHitPoint == 0) {
			return;
		}
		
		App.PlaySound("FARM_MOLE_ATTACK", 1f, false);
		
		m_MoleAttackEffect.transform.localPosition = new Vector3(
            UnityEngine.Random.Range(-25.0f,25.0f),
            UnityEngine.Random.Range(0.0f,50.0f),
            -10.0f);
        
		m_MoleAttackEffect.Play();
		
		m_MoleHitPoint --;
		
		if (m_MoleHitPoint == 0) {
			
			m_CropState = CropStateForServer.MOLE;
			ChangeState(GolemState.MOLE_KNOCKDOWN);
			
		}else{
			StartAnim("MoleAttack");
		}
	}
	
	/// <summary>
	/// The attack clip returns to idle only if the golem is still a mole.
	/// </summary>
	public void OnCompleteMoleAttackAnim()
	{
		if (GetCurrentStateNo() == GolemState.MOLE) {
			StartAnim("MoleIdle");
		}
	}

    /// <summary>
    /// Throws the mole toward a random point near m_SkyPos (x ±100, y 150–200 below) in two tweens:
    /// 1 s easeOutExpo to a relay point 90% of the way across on x and 50 above the target, then
    /// 0.5 s easeInSine down to the target; e.g. base x 0 and target x 100 put the relay at x 90.
    /// </summary>
    public void MoleKnockDownAnim()
    {
        StartAnim("MoleKnockdown");

        Vector3 basePos = this.transform.position;
        Vector3 targetPos = new Vector3(m_SkyPos.x + UnityEngine.Random.Range(-100.0f, 100.0f),
                                        m_SkyPos.y - UnityEngine.Random.Range(150.0f, 200.0f), 
                                        this.transform.position.z);
        Vector3 relayPos = new Vector3(0.1f * basePos.x + 0.9f * targetPos.x, targetPos.y + 50f, targetPos.z);
        
        // After 0.05 s the sprite anchor moves to its centre and the knockdown frame is shown.
        Util.SetTimeout(()=>{
        	m_Sprite.anchor = exSprite.Anchor.MidCenter;
        	this.ChangeSprite();
        }, 0.05f);
        
        m_Controller.FarmView.FarmBanner.MoleAttackBoard(this.transform.parent.position.x - m_SkyPos.x + (targetPos.x - basePos.x));

        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", basePos,
            "to", relayPos,
            "time", 1.0f,
            "easetype", iTween.EaseType.easeOutExpo,
            "onupdate", (Action<Vector3>)((Vector3 nowPos)=>{
                this.transform.position = nowPos;
                
            }),
            "oncomplete", (Action)(()=>{
                								iTween.ValueTo(this.gameObject, iTween.Hash(
				            "from", relayPos,
				            "to", targetPos,
				            "time", 0.5f,
				            "easetype", iTween.EaseType.easeInSine,
				            "onupdate", (Action<Vector3>)((Vector3 nowPos)=>{
				                this.transform.position = nowPos;
				                
				            })
				        ));
            })
        ));
    }

	/// <summary>
	/// Does nothing without a footer character; otherwise spawns the effect 100 units above the
	/// golem at z -300 and passes it the crop yield.
	/// </summary>
	public void CharaExpAnim()
	{
		if (m_FooterChara == null) {
			return;
		}
		
		GameObject obj = Instantiate(m_CharaExpEffectPrefab) as GameObject;
		
		obj.transform.position = new Vector3(this.transform.position.x, this.transform.position.y + 100f, -300.0f);
		
		CharaExpEffect script = obj.GetComponent<CharaExpEffect>();
		
		script.StartAnim(m_FooterChara, m_GolemCropYield);
	}
	
	/// <summary>
	/// Clips and names are paired by index, so nameList needs at least as many entries as clipList.
	/// </summary>
	public void SetAnimationClip(AnimationClip[] clipList, string[] nameList)
	{
		var anim = this.animation;
		
		for(int i = 0; i < clipList.Length; i++){
			anim.AddClip(clipList[i], nameList[i]);
		}
	}
	
	/// <summary>
	/// Strength golems fly to the witch house and the others to the storage, by way of a relay
	/// point 620 units past the target on x and 600 above it.
	/// </summary>
	private void FlyingAnim()
	{
		Vector3 basePos = this.transform.position;
		Vector2 baseSize;
		if (m_IsHFlipped) {
			baseSize = new Vector2(-1.0f, 1.0f);
		}else{
			baseSize = new Vector2(1.0f, 1.0f);
		}
		
		bool isStrength = IsStrengthGolem;
		Vector3 targetPos;
		Vector3 relayPos;
		
		if (isStrength) {
			targetPos = m_WitchHousePos + new Vector3(58.0f, 75.0f, 0.0f);
			relayPos = new Vector3(targetPos.x + 620f, targetPos.y + 600.0f, targetPos.z);
		}else{
			targetPos = m_GolemStoragePos + new Vector3(-65.0f, 100.0f, 0.0f);
			relayPos = new Vector3(targetPos.x - 620f, targetPos.y + 600.0f, targetPos.z);
		}
		
		PlaySound("FARM_FLYING_GOLEM");
		
		bool notify = false;
		iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", 0.0f,
            "to", 1.0f,
            "time", 2.0f,
            "easetype", iTween.EaseType.linear,
            "onupdate", (Action<float>)((float n)=>{
                						
				Vector3 nowPos = this.transform.position;
				
				// For n from 0 to 1 over 2 s, x moves toward the relay by 1−cos(nπ/2), y by n³,
				// then both toward the target by n²; at n = 1 every weight is 1, so the golem
				// lands exactly on the target.
				float t1 = (1.0f - Mathf.Cos(n / 2.0f * Mathf.PI));
				float n2 = n * n;
				float n3 = n * n * n;
				
				nowPos.x = nowPos.x + t1 * (relayPos.x - nowPos.x);
				nowPos.y = nowPos.y + n3 * (relayPos.y - nowPos.y);
				nowPos += n2 * (targetPos - nowPos);
				
				var nextPos = new Vector3(nowPos.x, nowPos.y, basePos.z);
				var baseRotate = this.transform.rotation;
				var nextRotate = Quaternion.Euler(new Vector3(0.0f, 0.0f, AngleOfVector(nextPos - this.transform.position)));
				
				// Turns only 10% of the way toward the path direction on each update, which
				// smooths the rotation.
				this.transform.rotation = Quaternion.Lerp(baseRotate, nextRotate, 0.1f);
				this.transform.position = nextPos;
				
				// Shrinks to 20% of full size at n = 1, keeping the flip sign.
				m_Sprite.scale = baseSize * (1.0f - n * 0.8f);

				// Opens the storage once, after 80% of the flight.
				if(!isStrength && n > 0.8f && !notify){
					m_Controller.FarmView.GolemStorage.OpenAnim();
					notify = true;
				}
				
            }),
            "oncomplete", (Action)(()=>{
                
				if(m_FreshFlyingEffect != null){
					Destroy(m_FreshFlyingEffect);
					m_FreshFlyingEffect = null;
				}
				
				m_Controller.CheckNewGolem(m_HarvestedGolemId);
				
				if(isStrength){
					m_Controller.FarmView.WitchHouse.CheckIn((LabView.UnitType)m_HarvestedGolemType, m_HarvestedGolemCropYield);
				}else{
					m_Controller.FarmView.GolemStorage.CheckIn();
				}
				
				// Zero scale hides the sprite until the next SetSprite.
				m_Sprite.scale = Vector2.zero;
				ChangeState(GolemState.NONE);
				
                if(!m_IsForceHarvest){
                m_Controller.FarmView.FarmController.OnCompleteHarvest(m_GolemPos);
                }else{
                    m_IsForceHarvest = false;
                }
            })
        ));
	}
	
	/// <summary>
	/// Returns the degrees from +x, signed by y, minus 90, so straight up gives 0 and straight
	/// right gives -90; FlyingAnim uses it as a z rotation.
	/// </summary>
	private float AngleOfVector(Vector3 target)
	{
        target.Normalize();

        float x = Vector3.Dot(target, Vector3.right);
        float angle = Mathf.Acos(x);

        if (target.y < 0.0f) {
            angle = -angle;
        }

        angle = angle * 180.0f / Mathf.PI;
        return angle - 90.0f;
	}

	/// <summary>
	/// Must run before the flight ends, because the completion callback reads the copies made here;
	/// ResetTime at the end makes the next CheckState choose NONE.
	/// </summary>
	public void OnHarvest()
	{
		m_HarvestedGolemId = m_GolemId;
		m_HarvestedGolemType = m_GolemType;
		m_HarvestedGolemCropYield = m_GolemCropYield;
		m_HarvestedCropState = m_CropState;
		m_HarvestedUserGolemId = m_UserGolemId;
		m_HarvestedLastCropDate = m_LastCropDate;
		if(!m_IsForceHarvest){
		m_Controller.OnHarvest(this);
		m_Controller.FarmView.FarmController.OnStartHarvest(m_GolemPos);
		}
		
		// IsMole is checked before ResetTime, while the mole time is still set.
		if (IsItemGolem && !IsMole()) {
			UserItemModelManager.I.ClearModel();
		}
		
		if (IsRare() && !IsMole()) {
			if(m_FreshFlyingEffect != null){
				Destroy(m_FreshFlyingEffect);
			}
			
			// Spawned 20 units above the golem and 10 toward the camera, replacing any earlier
			// effect; FlyingAnim destroys it when the flight ends.
			m_FreshFlyingEffect = Instantiate(m_FreshFlyingEffectPrefab, this.transform.position + Vector3.up * 20.0f + Vector3.back * 10.0f, Quaternion.identity) as GameObject;
			m_FreshFlyingEffect.transform.parent = this.transform;
		}
		
		ResetTime();
	}
}
}
