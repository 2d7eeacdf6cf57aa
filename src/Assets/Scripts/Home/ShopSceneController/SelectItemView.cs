/*
 * Holds the shop's scrolling item list: one list root and one id-sorted set of SelectItem rows per
 * item type, all under a SlideFrame's scrolling origin. After Init, SetItemList or SetItem create
 * and refresh rows from FarmItem data, and UpdateList restacks a type's rows by id. Show and Hide
 * act only on the controller's current type. As a slide event receiver the view gets OnMove drags.
 * These scroll the frame and add to a pending touch's distance, which OnTouchItemEnd uses to tell
 * a tap from a drag before asking the controller to select the item.
 */
using System.Collections.Generic;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
	public class SelectItemView : MonoBehaviour, ISlideEventReceiver
	{
		[SerializeField] private GameObject m_SlideFramePrefab;
		private SlideFrame m_SlideFrame;

		[SerializeField] private GameObject m_ListRootPrefab;
		private Dictionary< FarmItem.ItemType, GameObject > m_ItemListRootDict;

		[SerializeField] private GameObject m_SelectItemPrefab;
		/// <summary>
		/// Rows are keyed by item id, and this sorted order is the order UpdateList stacks them in.
		/// </summary>
		private Dictionary< FarmItem.ItemType, SortedDictionary< int, SelectItem > > m_SelectItemListDict;

		/// <summary>
		/// Row n sits n*200 below its list root.
		/// </summary>
		private readonly float ITEM_HEIGHT = 200;
		private readonly float SLIDE_ORIGIN = -300;
		/// <summary>
		/// Slide position that Show restores. It is saved on each selection and set by
		/// ResetSlidePos.
		/// </summary>
		private float m_SlidePos;

		// TouchEvent
		private readonly int DEFAULT_TOUCH_ID = -1;
		/// <summary>
		/// Id of the row whose touch is in progress, or DEFAULT_TOUCH_ID when there is none.
		/// </summary>
		private int m_TouchItemId;
		/// <summary>
		/// Sum of the absolute drag distances on both axes since the current touch began.
		/// </summary>
		private Vector2 m_TouchMove = Vector2.zero;

		private ShopController m_Controller;
		public ShopController ShopController { get { return m_Controller; } }

		/// <summary>
		/// Registers the three types SOIL, WATER and FERTILIZER. An item of any other type makes
		/// the dictionary lookups throw KeyNotFoundException.
		/// </summary>
		public SelectItemView()
		{
			m_ItemListRootDict = new Dictionary<FarmItem.ItemType, GameObject>();

			Dictionary< FarmItem.ItemType, SortedDictionary< int, SelectItem > > tmpDict = new Dictionary< FarmItem.ItemType, SortedDictionary< int, SelectItem > >();
			tmpDict.Add( FarmItem.ItemType.SOIL, new SortedDictionary<int, SelectItem>() );
			tmpDict.Add( FarmItem.ItemType.WATER, new SortedDictionary<int, SelectItem>() );
			tmpDict.Add( FarmItem.ItemType.FERTILIZER, new SortedDictionary<int, SelectItem>() );

			m_SelectItemListDict = tmpDict;
		}


		/// <summary>
		/// Creates the slide frame and one list root per type on its scrolling origin; the rows
		/// are added under those roots by SetItem.
		/// </summary>
		public void Init( ShopController controller )
		{
			m_Controller = controller;

			GameObject slideFrame = Object.Instantiate( m_SlideFramePrefab ) as GameObject;
			slideFrame.transform.parent = transform;
			slideFrame.transform.localPosition = Vector3.zero;
			m_SlideFrame = slideFrame.GetComponent<SlideFrame>();
			// The frame starts disabled and only becomes interactive in Show.
			m_SlideFrame.Init( SLIDE_ORIGIN );
			m_SlideFrame.SetEnable( false );
			m_SlideFrame.setArrowUpPosition( -200f );
			m_SlideFrame.setArrowDownPosition( -1095f );

			foreach ( FarmItem.ItemType type in m_SelectItemListDict.Keys )
			{
				GameObject root = Object.Instantiate( m_ListRootPrefab ) as GameObject;
				root.transform.parent = m_SlideFrame.OriginTrans;
				root.transform.localPosition = Vector3.zero;
				root.name = type.ToString();
				m_ItemListRootDict.Add( type, root );
			}

			// Subscribes for OnMove; OnDestroy unsubscribes.
			m_Controller.ShopView.FarmController.UiController.AddSlideEventReceiver( this );

			m_SlidePos = SLIDE_ORIGIN;
			m_TouchItemId = DEFAULT_TOUCH_ID;
		}

		/// <summary>
		/// Throws KeyNotFoundException for an id that SetItem has not added yet.
		/// </summary>
		public SelectItem GetItem( FarmItem.ItemType type, int itemId )
		{
			return m_SelectItemListDict[type][itemId];
		}

		void OnDestroy()
		{
			UiController ui = UiController.GetInstanceIfPossible();
			if ( ui != null )
			{
				ui.RemoveSlideEventReceiver( this );
			}
		}

		public Transform SelectItemTrans( FarmItem.ItemType type, int id )
		{
			return m_SelectItemListDict[type][id].transform;
		}

		/// <summary>
		/// Each type is restacked once after all its rows are set, so rows end up ordered by id
		/// whatever order they arrive in.
		/// </summary>
		public void SetItemList( Dictionary< FarmItem.ItemType, Dictionary< int, FarmItem > > itemDataDict )
		{
			foreach ( FarmItem.ItemType itemType in itemDataDict.Keys )
			{
				foreach ( FarmItem data in itemDataDict[itemType].Values )
					SetItem( data, false );

				UpdateList( itemType );
			}
		}
		
		/// <summary>
		/// A new row is placed count*ITEM_HEIGHT below the root, i.e. appended at the end until
		/// UpdateList sorts it. An existing row is only refreshed. The new badge is requested only
		/// when a row is created with IsNeedNewCheck set.
		/// </summary>
		public void SetItem( FarmItem item, bool IsNeedNewCheck )
		{
			FarmItem.ItemType type = item.HomeItemType;
			int itemId         = item.ItemId;
			if ( !m_SelectItemListDict[type].ContainsKey( itemId ) )
			{
				int count = m_SelectItemListDict[type].Count;
				GameObject itemObj = Object.Instantiate( m_SelectItemPrefab ) as GameObject;
				itemObj.transform.parent = m_ItemListRootDict[type].transform;
				itemObj.name = type.ToString() + "_" + itemId.ToString();

				SelectItem tmpItem = itemObj.GetComponent<SelectItem>();
				tmpItem.Init( this, itemId, type, Vector3.down * count * ITEM_HEIGHT );

				if ( IsNeedNewCheck )
				{
					tmpItem.ShowNewIcon();
				}

				m_SelectItemListDict[type].Add( itemId, tmpItem );
			}

			m_SelectItemListDict[type][itemId].SetItem( item.ItemName, item.AtlasId, item.TextureName, item.ShortDesc );

			// Owned items show freshness and the in-use highlight; others show the price.
			if ( item.IsPurchased )
			{
				m_SelectItemListDict[type][itemId].SetFreshness( item.Condition );
				{
					m_SelectItemListDict[type][itemId].SetCurrentItem( item.IsInUse );
				}
			}
			else
			{
				m_SelectItemListDict[type][itemId].SetManaCost( item.Price );
			}
		}

		/// <summary>
		/// Example: ids 3, 7 and 12 get y of 0, -200 and -400, whatever their creation order.
		/// </summary>
		public void UpdateList( FarmItem.ItemType type )
		{
			int idx = 0;
			foreach ( var item in m_SelectItemListDict[type].Values )
			{
				item.SetOrigin( Vector3.down*idx*ITEM_HEIGHT );
				idx ++;
			}
		}

		/// <summary>
		/// Offsets the saved position from SLIDE_ORIGIN by the in-use row's depth: a row at y -400
		/// gives -300 - (-400) = 100.
		/// </summary>
		public void ResetSlidePos( FarmItem.ItemType type )
		{
			FarmItem item = m_Controller.ShopView.FarmController.GetInUseFarmItem( type );

			SelectItem targetItem = m_SelectItemListDict[type][item.ItemId];
			m_SlidePos = SLIDE_ORIGIN-targetItem.transform.localPosition.y;
		}

		public void Show()
		{
			FarmItem.ItemType type = m_Controller.CurrentItemType;
			int count = m_SelectItemListDict[type].Count;

			// Up to four rows need no scrolling. Beyond that the range grows by 200 per extra row
			// minus 100, e.g. 6 rows give 300. A saved position past SLIDE_ORIGIN + range (0 here)
			// is clamped to it.
			if ( count > 4 )
			{
				float range = ( count - 4 )*ITEM_HEIGHT-100;
				m_SlideFrame.SetSlideRange( range );

				if ( SLIDE_ORIGIN + range < m_SlidePos )
					m_SlideFrame.SetPosition( SLIDE_ORIGIN + range );
				else
					m_SlideFrame.SetPosition( m_SlidePos );
			}
			else
			{
				m_SlideFrame.SetSlideRange( 0 );
				m_SlideFrame.ResetPosition();
			}

			m_SlideFrame.SetEnable( true );

			App.PlaySound( "PAGE" );

			foreach ( var item in m_SelectItemListDict[type].Values )
			{
				item.Show( true );
			}
		}

		public void Hide( bool isAnim )
		{
			// Sliding is disabled before hiding, and only the current type's rows are hidden.
			m_SlideFrame.SetEnable( false );

			FarmItem.ItemType type = m_Controller.CurrentItemType;
			Hide( isAnim, type );
		}

		private void Hide( bool isAnim, FarmItem.ItemType type )
		{
			foreach ( var item in m_SelectItemListDict[type].Values )
			{
				item.Hide( isAnim );
			}
		}

		public void OnTouchItemStart( int id )
		{
			m_TouchItemId = id;
			m_TouchMove = Vector2.zero;
		}

		/// <summary>
		/// A release on a different row than the one pressed cancels the tap. Otherwise a drag of
		/// over 50 units (x plus y) counts as a scroll, not a tap.
		/// </summary>
		public void OnTouchItemEnd( int id )
		{
			if ( m_TouchItemId != id )
			{
				m_TouchItemId = DEFAULT_TOUCH_ID;
				m_TouchMove = Vector2.zero;
				return;
			}
			m_TouchItemId = DEFAULT_TOUCH_ID;

			if ( m_TouchMove.x + m_TouchMove.y > 50 )
			{
				m_TouchMove = Vector2.zero;
				return;
			}
			m_TouchMove = Vector2.zero;

			FarmItem.ItemType type = m_Controller.CurrentItemType;

			// The touch feedback plays even in the tutorial, where only
			// TutorialController.SOIL_ITEM_ID goes on to be selected.
			m_SelectItemListDict[type][id].PlayTouchAnim();

			if ( m_Controller.ShopView.FarmController.IsHarvestAndPurchaseTutorial &&
				 id != TutorialController.SOIL_ITEM_ID )
			{
				return;
			}

			// Selection runs 0.1 s later. The slide position is saved at that moment so Show can
			// restore it.
			Util.SetTimeout( () =>
			{
				m_SlidePos = m_SlideFrame.GetPosition();
				m_Controller.SelectItem( id );
			}, 0.1f );
		}


		/// <summary>
		/// Drag distance is tracked even during the tutorial, but the frame scrolls only outside
		/// it, and only by the y component.
		/// </summary>
		public void OnMove( Vector2 move )
		{
			if ( m_TouchItemId != DEFAULT_TOUCH_ID )
			{
				m_TouchMove += new Vector2( Mathf.Abs(move.x), Mathf.Abs(move.y) );
			}

			if ( m_Controller.ShopView.FarmController.IsHarvestAndPurchaseTutorial ) { return; }

			m_SlideFrame.Move( move.y );
		}

		public Object GetObject()
		{
			return this;
		}
	}
}
