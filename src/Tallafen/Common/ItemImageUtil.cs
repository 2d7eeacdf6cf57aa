/*
 * Singleton component that serves item sprites by integer id from a list set in the inspector,
 * with fixed ids for exp, mana and cookie, plus a separate "none" sprite. The id-to-sprite
 * dictionary is built from the list on first lookup and reused afterwards. GetInstance returns the
 * cached instance, or one found in the scene, or a copy of the "ItemImageUtil" prefab from
 * Resources.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Tallafen.Common
{
	// テクスチャ管理
	public class ItemImageUtil : MonoBehaviour
	{
		// 共通系
		private const int ITEM_IMAGE_ID_EXP = 10001;
		/// <summary>
		/// Fixed ids that must appear in m_ItemImageList for the matching getters to work.
		/// </summary>
		private const int ITEM_IMAGE_ID_MANA = 10002;
		private const int ITEM_IMAGE_ID_COOKIE = 10003;

		/*!
		* @breif	ItemImageInfo
		*/
		[System.Serializable]
		public class ItemImageInfo
		{
			public int id = 0;
			public Sprite sprite = null;
		}
	    //! シングルトンインスタンス
	    private static ItemImageUtil m_Instance;

		[SerializeField]
		private List<ItemImageInfo> m_ItemImageList;	// 予め取得しておくItem画像情報リスト
		[SerializeField]
		private Sprite m_ItemImageNone;

		private Dictionary<int, Sprite> m_ItemImageMap = null;
		private Dictionary<int, Sprite> ItemImageMap
		{
			get
			{
				// Built only once, so changes to the list after the first lookup are not seen. A
				// duplicate id in the list makes Dictionary.Add throw an ArgumentException.
				if ( m_ItemImageMap == null )
				{// 最初にリストから作る
					m_ItemImageMap = new Dictionary<int, Sprite>();
					foreach( ItemImageInfo info in m_ItemImageList )
					{
						m_ItemImageMap.Add( info.id, info.sprite );
					}
				}
				return m_ItemImageMap;
			}
		}
		
		public static ItemImageUtil I
		{
			// Shorthand for GetInstance.
			get { return GetInstance(); }
		}

	    public static ItemImageUtil GetInstance()
	    {
	        // Lookup order is the cached static field, then a scene search, then instantiating the
	        // prefab.
	        if (m_Instance != null)
	        {
	            return m_Instance;
	        }

	        m_Instance = FindObjectOfType<ItemImageUtil>();
	        if (m_Instance != null)
	        {
	            return m_Instance;
	        }

	        ItemImageUtil obj = Resources.Load<ItemImageUtil>("ItemImageUtil");
	        m_Instance = Instantiate(obj, Vector3.zero, Quaternion.identity) as ItemImageUtil;

	        return m_Instance;
	    }



		public static void Destroy()
		{
			if( m_Instance == null )
			{
				return;
			}
			Destroy( m_Instance.gameObject );
		}


		public Sprite GetSpriteNone()
		{
			return m_ItemImageNone;
		}

		public Sprite GetSprite( int id )
		{
			// The indexer throws KeyNotFoundException for an id missing from the list, and no
			// fallback to the "none" sprite happens here.
			return ItemImageMap[ id ];
		}

		public Sprite GetSpriteExp()
		{
			return ItemImageMap[ ITEM_IMAGE_ID_EXP ];
		}	

		public Sprite GetSpriteMana()
		{
			return ItemImageMap[ ITEM_IMAGE_ID_MANA ];
		}
		public Sprite GetSpriteCookie()
		{
			return ItemImageMap[ ITEM_IMAGE_ID_COOKIE ];
		}

	    /// <summary>
	    /// 終了時にシングルトンのインスタンスを破棄する
	    /// </summary>
	    void OnApplicationQuit()
	    {
	        // The static field is cleared so no reference to this instance is kept after quit.
	        m_Instance = null;
	        DestroyObject(gameObject);
	    }


	}
}
