/*
 * Builds the lab's selection screen. GolemCountArea keeps one counter per unit type and fades them
 * all together. SelectUnitView builds a scrolling list of unit boards and fills them with costs
 * from server data. It turns a short tap on a board into a switch to the upgrade screen through
 * LabView. Touch start, touch end and slide moves share state, so that a drag is not taken as a
 * tap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Tallafen.Farm
{
	public class GolemCountArea:MonoBehaviour
	{
		private Dictionary<LabView.UnitType,StrangthGolemCount> m_GolemCountDict = new Dictionary<LabView.UnitType,StrangthGolemCount>();
		/// <summary>
		/// Each child name must match a unit type. Calling Init a second time would throw on Add,
		/// because the keys are already present.
		/// </summary>
		public void Init()
		{
			StrangthGolemCount golemCount_Fencer = transform.FindChild("Fencer").GetComponent<StrangthGolemCount>();
			golemCount_Fencer.Init();
			m_GolemCountDict.Add(LabView.UnitType.Fencer,golemCount_Fencer);

			StrangthGolemCount golemCount_Magician = transform.FindChild("Magician").GetComponent<StrangthGolemCount>();
			golemCount_Magician.Init();
			m_GolemCountDict.Add(LabView.UnitType.Magician,golemCount_Magician);

			StrangthGolemCount golemCount_Angel = transform.FindChild("Angel").GetComponent<StrangthGolemCount>();
			golemCount_Angel.Init();
			m_GolemCountDict.Add(LabView.UnitType.Angel,golemCount_Angel);

			StrangthGolemCount golemCount_Devil = transform.FindChild("Devil").GetComponent<StrangthGolemCount>();
			golemCount_Devil.Init();
			m_GolemCountDict.Add(LabView.UnitType.Devil,golemCount_Devil);

			StrangthGolemCount golemCount_Dragon = transform.FindChild("Dragon").GetComponent<StrangthGolemCount>();
			golemCount_Dragon.Init();
			m_GolemCountDict.Add(LabView.UnitType.Dragon,golemCount_Dragon);

			StrangthGolemCount golemCount_Stick = transform.FindChild("Stick").GetComponent<StrangthGolemCount>();
			golemCount_Stick.Init();
			m_GolemCountDict.Add(LabView.UnitType.Stick,golemCount_Stick);
		}

		/// <summary>
		/// Each counter's value is read from the field named by its type's integer, e.g. "1" for
		/// Fencer and "100" for Stick.
		/// </summary>
		public void SetData(JSONObject strGo)
		{
			foreach(LabView.UnitType unitType in m_GolemCountDict.Keys)
			{
				int unitTypeInt = (int)unitType;
				int count = (int)strGo.GetField(unitTypeInt.ToString()).n;
				m_GolemCountDict[unitType].SetCount(count);
			}
		}
		public void Show(bool isAnim)
		{
			// Any running fade is stopped first, so a show and a hide cannot fight over the alpha.
			iTween.Stop(gameObject);
			if(isAnim)
			{
				// The Fencer counter's current alpha stands in for all counters, since they always
				// get the same alpha; a fade started midway at 0.6 runs from 0.6 rather than from
				// 0.
				AlphaColorAnim(m_GolemCountDict[LabView.UnitType.Fencer].AlpaColor() , 1);
			}
			else
			{
				SetAlphaColor(1);
			}
		}
		public void Hide(bool isAnim)
		{
			iTween.Stop(gameObject);
			if(isAnim)
			{
				AlphaColorAnim(m_GolemCountDict[LabView.UnitType.Fencer].AlpaColor() ,0);
			}
			else
			{
				SetAlphaColor(0);
			}
		}
		

		private void SetAlphaColor(float alpha)
		{
			foreach(StrangthGolemCount golemCount in m_GolemCountDict.Values)
			{
				golemCount.SetAlphaColor(alpha);
			}
		}
		/// <summary>
		/// Fades linearly over 0.25 seconds, applying each step's value to every counter.
		/// </summary>
		private void AlphaColorAnim(float from, float to)
		{
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", from,
				"to", to,
				"time", 0.25f,
				"easetype", iTween.EaseType.linear,
				"onupdate",(Action<float>)((float nowValue) =>
				{
					SetAlphaColor((float)nowValue);
				})
			));
		}
	
	}


	public class SelectUnitView : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_SlideFramePrefab;
		private Tallafen.Common.SlideFrame m_SlideFrame;

		[SerializeField]
		private GameObject m_UnitBoardPrefab;
		private Dictionary<LabView.UnitType,UnitBoard> m_UnitBoardDict = new Dictionary<LabView.UnitType,UnitBoard>();
		/// <summary>
		/// The array order sets the list order: board i sits at y = -220*i, so Fencer is at 0 and
		/// Stick is last at -1100.
		/// </summary>
		private LabView.UnitType[] m_UnitTypeList = {LabView.UnitType.Fencer,
			LabView.UnitType.Magician,LabView.UnitType.Angel,LabView.UnitType.Devil,LabView.UnitType.Dragon,LabView.UnitType.Stick};

		private readonly float ITEM_HEIGHT = 220f;
		private readonly float SLIDE_ORIGIN = -450f;

		private float m_SlidePos;
		private LabView.UnitType m_TouchUnitType = LabView.UnitType.None;
		private Vector2 m_TouchMove = Vector2.zero;


		private LabView m_LabView;
		private float m_CenterFramePosY ;

		private GolemCountArea m_GolemCount;

		public void Init( LabView view )
		{
			m_LabView = view;

			// This is the centre frame's target height for this screen, e.g. an orthographicSize
			// of 568 gives 250.
			m_CenterFramePosY = m_LabView.Camera.orthographicSize - 318f;

			GameObject frameObject = Instantiate(m_SlideFramePrefab) as GameObject;
			frameObject.transform.parent = transform;
			frameObject.transform.localPosition = Vector3.zero;

			m_SlideFrame = frameObject.GetComponent<Tallafen.Common.SlideFrame>();
			m_SlideFrame.Init(SLIDE_ORIGIN);

			m_SlideFrame.SetSlideRange(550f);
			m_SlideFrame.SetArrowPosZ( -500f );
			m_SlideFrame.setArrowUpPosition(-350f) ;
			m_SlideFrame.setArrowDownPosition(-1095f) ;
			// Sliding stays disabled until Show has finished moving the centre frame.
			m_SlideFrame.SetEnable(false);

			ResetSlidePos();

			m_TouchUnitType = LabView.UnitType.None;

			for( int i = 0 ; i < m_UnitTypeList.Length ; i ++ ){
				GameObject uiObject = Instantiate(m_UnitBoardPrefab) as GameObject;
				uiObject.transform.parent = m_SlideFrame.OriginTrans;
				// Each board is named after its unit type, and that name is the string the board's
				// type has, e.g. "Stick".
				uiObject.name = m_UnitTypeList[i].ToString();

				UnitBoard unitBoard = uiObject.GetComponent<UnitBoard>();
				unitBoard.Init( m_UnitTypeList[i] , new Vector3( 0 , -ITEM_HEIGHT*i , -1 ) , this , m_LabView.Lab3DManager , m_LabView.Camera );

				m_UnitBoardDict.Add( m_UnitTypeList[i] , unitBoard );
			}


			m_GolemCount = transform.FindChild("GolemCountArea").GetComponent<GolemCountArea>();
			m_GolemCount.Init();
		}
		public void Show()
		{
			// Everything waits for the centre frame to reach its position. Then the object is
			// activated, the saved slide position is restored, sliding is enabled, and the boards
			// and counters fade in.
			m_LabView.CenterFrame.MoveTo( m_CenterFramePosY , () =>
			{			
				gameObject.SetActive(true);
				
				m_SlideFrame.SetPosition(m_SlidePos);
				m_SlideFrame.SetEnable(true);
				
				App.PlaySound( "PAGE" , 1f , false );
				
				foreach(UnitBoard item in m_UnitBoardDict.Values)
				{		
					item.Show( true );
				}
				m_GolemCount.Show(true);

				// チュートリアル用の状態を変更
				if (m_LabView.FarmController.IsGolemUpgradeTutorial)
				{
					m_LabView.FarmController.OnChangeGolemUpgradeState(TutorialController.GolemUpgradeState.OnChangeLab);
				}
			});


		}

		public void Hide()
		{
			foreach( LabView.UnitType type in m_UnitBoardDict.Keys ){
				// Only the Stick board's hide callback deactivates this object, so it goes
				// inactive when that board's animation finishes; sliding is disabled right away.
				if( type == LabView.UnitType.Stick ){
					m_UnitBoardDict[ type ].Hide( true , () =>
					{
						this.gameObject.SetActive( false );
					});
				}
				else{
					m_UnitBoardDict[ type ].Hide( true , null );
				}
			}
			m_SlideFrame.SetEnable(false);

			m_GolemCount.Hide(true);
		}


		public void SetData( Dictionary<LabView.UnitType , UnitData > data , JSONObject my )
		{
			// "m" is the player's mana and "strGo" holds owned counts keyed by type integer, both
			// used to show each board's costs against what the player has.
			int mana = (int)my.GetField("m").n;
			JSONObject strGo = my.GetField("strGo");

			foreach( LabView.UnitType type in data.Keys ){
				m_UnitBoardDict[ type ].SetLevel( data[ type ] );

				// Max-level boards show the max-level state instead of costs; the other boards
				// show the mana and golem costs against the amounts owned.
				if( data[ type ].IsMaxLevel ){
					m_UnitBoardDict[ type ].SetLevelMaxCost();
				}
				else{
					// (現在のゆにっトの強化出費分)
					m_UnitBoardDict[ type ].SetManaCost( data[ type ].UpgradeMana , mana );
					// (現在のゆにっトの強化出費分)
					int unitType = (int)type;
					int ownNum = (int)strGo.GetField( unitType.ToString() ).n;
					m_UnitBoardDict[ type ].SetGolemCost( data[ type ].UpgradeGolem ,ownNum );
				}
			}
			m_GolemCount.SetData(strGo);
		}


		public void UpdateUnitData( JSONObject my )
		{
			// Reuses LabView's current unit data with new player data, e.g. after mana or owned
			// counts change.
			SetData( m_LabView.UnitDataDict , my );
		}


		#region カーソル
		public void OnTouchUnitBoardStart( LabView.UnitType type )
		{
			// Records which board the touch began on and restarts the drag total that OnMove
			// builds up.
			m_TouchUnitType = type;

			m_TouchMove = Vector2.zero;
		}

		public void OnTouchUnitBoardEnd( LabView.UnitType type )
		{	
			// タッチタイプと一致しなければ飛ばす
			if( m_TouchUnitType != type )
			{
				m_TouchUnitType = LabView.UnitType.None;
				m_TouchMove = Vector2.zero;
				return;
			}
			
			m_TouchUnitType = LabView.UnitType.None;
			
			// スライド中ならキャンセル
			if( m_TouchMove.x + m_TouchMove.y > 50 )
			{
				m_TouchMove = Vector2.zero;
				return;
			}
			m_TouchMove = Vector2.zero;
			
			// ゴーレム強化チュートリアル中なら
			if (m_LabView.FarmController.IsGolemUpgradeTutorial)
			{
				// ゴーレムフェンサー以外ならキャンセル
				if (type != LabView.UnitType.Fencer)
				{
					return;
				}
				
				// チュートリアル用の状態を変更する
				if (!m_LabView.FarmController.OnChangeGolemUpgradeState(TutorialController.GolemUpgradeState.OnTouchGolem))
				{
					return;
				}
			}
			
			m_UnitBoardDict[ type ].PlayTouchAnim();
			// After 0.1 seconds the current slide position is saved, so Show can restore it when
			// the screen returns, and LabView then switches to that unit.
			Util.SetTimeout( ()=>{
				
				m_SlidePos = m_SlideFrame.GetPosition();
				m_LabView.OnTouchUnitBoard( type );
			}, 0.1f );
		}

		//---------------------------------------------------------------------------
		// スライド移動
		//---------------------------------------------------------------------------
		public void OnMove( Vector2 move )
		{			
			// The drag total grows only while a board is touched. In the tutorial it still grows,
			// but the list does not scroll.
			if( m_TouchUnitType != LabView.UnitType.None )
			{
				m_TouchMove += new Vector2( Mathf.Abs( move.x ) , Mathf.Abs(move.y ) );
			}
			
			// ゴーレム強化チュートリアルならスキップ
			if (m_LabView.FarmController.IsGolemUpgradeTutorial)
			{
				return;
			}
			
			m_SlideFrame.Move(move.y);
		}
		#endregion


		public void ResetSlidePos()
		{
			// Only the stored value changes; the list moves to it on the next Show.
			m_SlidePos = SLIDE_ORIGIN;
		}



		#region ゴーレム強化チュートリアル
		public Transform UnitBoardTrans(LabView.UnitType type)
		{
			return m_UnitBoardDict[type].transform;
		}
		#endregion
	}
}
