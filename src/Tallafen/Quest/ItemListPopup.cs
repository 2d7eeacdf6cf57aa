/*
 * Builds the item selection popup from the user's items in the current quest context: one "no
 * item" button plus a fixed column of seven ItemSelectButton slots, where slot i shows the item
 * whose iId is i+1, or a blank. Everything is built in Init, which also registers the popup as a
 * slide receiver so OnMove scrolls the list. OnDestory destroys all the buttons and unregisters
 * the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using exCSV;
using Tallafen.Common;


namespace Tallafen.Quest
{
	public class ItemListPopup : MonoBehaviour, ISlideEventReceiver
	{
		[SerializeField]
		private Prefab m_prefab;
		[SerializeField]
		private Transform m_ItemNoneWrap;
		[SerializeField]
		private Transform m_ItemWrap;
		[SerializeField]
		private SlideFrame m_SlideFrame;
		private ItemSelectNoneButton m_ItemSelectNoneButton;
		private List<ItemSelectButton> m_ItemSelectButtons = new List<ItemSelectButton>();
		private ViewBase<QuestController> m_View;


		public void Init( ViewBase<QuestController> view )
		{
			m_SlideFrame.Init( 0f );
			m_SlideFrame.SetEnable( false );
			m_SlideFrame.gameObject.SetActive( false );
			m_View = view;
			m_View.Controller.UiController.AddSlideEventReceiver( this );

			QuestContext context = QuestManager.I.GetContextByType();
			m_SlideFrame.ResetPosition();
			m_SlideFrame.SetEnable( true );
			m_SlideFrame.gameObject.SetActive( true );
			// A fixed range is used because the slot count is always seven.
			m_SlideFrame.SetSlideRange( 700f );


			//アイテムを使用しないを追加
			m_ItemSelectNoneButton = Instantiate( m_prefab.itemSelectNoneButton, Vector3.zero, Quaternion.Euler( 0,0,0 ) ) as ItemSelectNoneButton;
			m_ItemSelectNoneButton.transform.parent = m_ItemNoneWrap;
			m_ItemSelectNoneButton.transform.localPosition = Vector3.zero;
			m_ItemSelectNoneButton.Init( m_View );


			//現在保持しているアイテム情報
			JSONObject data0 = (JSONObject)context.UserItems.list[0];



			//所持1アイテムを順に表示
			for ( int i = 0; i < 7; i++ )
			{
				//アイテムインスタンス作成
				ItemSelectButton itemSelectButton = Instantiate( m_prefab.itemSelectButton, Vector3.zero, Quaternion.Euler( 0,0,0 ) ) as ItemSelectButton;
				itemSelectButton.transform.parent = m_ItemWrap;
				// Slots are placed 200 units apart from y 0, so slot 6 sits at -1200.
				itemSelectButton.transform.localPosition = new Vector3( 0, i * -200 ,0 );
				itemSelectButton.Init( m_View );


				//表示
				if ( data0.type == JSONObject.Type.NULL )
				{
					//アイテムを所持していない場合
					itemSelectButton.ShowBlank( i+1 );

				}
				else
				{
					//アイテムを所持している場合
					Func<object, bool> func =
										( ( object item ) =>
										 {
												 // Matching is by item id, so slot 0 takes iId 1 and
												 // slot 6 takes iId 7; items with any other id never
												 // appear.
												 return ( ( JSONObject )item ).GetField( "iId" ).n == i + 1;
										 }

					);
					// The query is enumerated by Count and First within this iteration, so the
					// lambda sees the current i; when several entries share an iId, only the first
					// is shown.
					var itemInfoData = context.UserItems.list.ToArray().Where( func );


					if ( itemInfoData.Count() > 0 )
					{
						JSONObject itemInfo = ( JSONObject )itemInfoData.First();

						ItemSelectButton.ItemInfo row = new ItemSelectButton.ItemInfo();
						row.userItemId = System.Convert.ToInt32( itemInfo.GetField( "id" ).n );
						row.itemId = System.Convert.ToInt32( itemInfo.GetField( "iId" ).n );
						row.itemNum = System.Convert.ToInt32( itemInfo.GetField( "num" ).n );
						row.itemName = itemInfo.GetField( "item" ).GetField( "nm" ).str;
						row.itemDesc = itemInfo.GetField( "item" ).GetField( "desc" ).str;

						itemSelectButton.Show( row );
					}
					else
					{
						// Blank slots still receive their 1-based slot number.
						itemSelectButton.ShowBlank( i+1 );
					}
				}

				m_ItemSelectButtons.Add( itemSelectButton );
			}
		}


		public void OnDestory()
		{
			m_SlideFrame.SetEnable( false );
			m_SlideFrame.gameObject.SetActive( false );


			// The none button is created in Init, so this expects Init to have run.
			GameObject.DestroyObject( m_ItemSelectNoneButton.gameObject );
			m_ItemSelectNoneButton = null;

			foreach ( ItemSelectButton itemSelectButton in m_ItemSelectButtons )
			{
				GameObject.DestroyObject( itemSelectButton.gameObject );
			}
			m_ItemSelectButtons.Clear();
			m_View.Controller.UiController.RemoveSlideEventReceiver( this );
		}


		#region ISlideEventReceiver
		public void OnMove( Vector2 move )
		{
			m_SlideFrame.Move( move.y );
		}


		public UnityEngine.Object GetObject()
		{
			return this;
		}
		#endregion ISlideEventReceiver


		[Serializable]
		private class Prefab
		{
			public ItemSelectButton itemSelectButton;
			public ItemSelectNoneButton itemSelectNoneButton;
		}
	}
}
