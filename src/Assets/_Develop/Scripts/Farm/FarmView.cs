/*
 * The farm screen view. OnInit caches background sprites and the sky, then initializes each
 * serialized farm object with this view. Item, mole weapon and storage changes requested outside
 * the FARM state are kept in pending fields and applied once by the next OnShow. A registered
 * golem grow effect also plays on show, with its data applied after 1.7 s. Input dispatch methods
 * raycast from the view camera into CropGolem and FooterChara colliders. SetHomeImages picks
 * background, signboard and house sprites by atlas id and image id.
 */
using UnityEngine;
using System.Collections.Generic;

using Tallafen.Common;

namespace Tallafen.Farm
{
	// ゴーレムマスタ
	public class FarmView : ViewBase
	{
		[SerializeField]
		private GolemStorage m_GolemStorage;
		[SerializeField]
		private WitchHouse m_WitchHouse;
		[SerializeField]
		private Arugira m_Arugira;
		[SerializeField]
		private Fertilizer m_Fertilizer;
		[SerializeField]
		private Soil m_Soil;
		[SerializeField]
		private MoleWeapon	m_MoleWeapon;                //モグラ用
		[SerializeField]
		private WaterServer m_WaterServer;
		[SerializeField]
		private GolemController m_GolemController;
		[SerializeField]
		private CharaController m_CharaController;

		private Transform m_MountainTrans;
		
		private exSprite	m_Bushes;
		private exSprite	m_FarField;
		private exSprite	m_NearField;
		private exSprite	m_Mountain;

		// jsonから取得した背景のAtlas情報
		private exAtlas m_BgAtlas;

		// 山の背景
		private FarmSky m_Sky;

		/// <summary>
		/// null means no pending soil, fertilizer or water change. Only the latest request is kept.
		/// </summary>
		private FarmItem m_ChangeItem;
		private MoleItem m_ChangeMoleItem;
		/// <summary>
		/// This flag and m_GolemGrowData are set together by SetGolemGrowEffect and consumed once
		/// by OnShow.
		/// </summary>
		private bool m_IsNeedGolemGrowEffect;
		private JSONObject m_GolemGrowData;

		[SerializeField]
		private GameObject m_GolemGrowPreEffect;

		[SerializeField]
		private Banner m_FarmBanner;

		/// <summary>
		/// -1 means no pending change. Any other value is a GolemStorage.StorageType cast to int.
		/// </summary>
		private int m_ChangeGolemStorageType = -1;

		public GolemStorage GolemStorage { get {return m_GolemStorage; } }
		public WitchHouse WitchHouse { get {return m_WitchHouse; } }
		
		public Arugira Arugira { get {return m_Arugira; } }
		public GolemController GolemController { get {return m_GolemController; } }
		public CharaController CharaController { get {return m_CharaController; } }
		public Transform MountainTrans { get { return m_MountainTrans; } }
		public Banner FarmBanner { get { return m_FarmBanner; } }

		/// <summary>
		/// Sprites and the sky are cached before the objects' Init calls. The mole weapon stays
		/// inactive until a non-change SetMoleWeapon call activates it.
		/// </summary>
		protected override void OnInit()
		{
			m_Bushes = transform.FindChild ("Bushes").GetComponent<exSprite> ();
			m_FarField = transform.FindChild ("FarField").GetComponent<exSprite> ();
			m_NearField = transform.FindChild ("NearField").GetComponent<exSprite> ();
			m_Mountain = transform.FindChild ("TopOrigin/Mountain").GetComponent<exSprite> ();

			m_MountainTrans = m_Mountain.transform;
			m_Sky = m_MountainTrans.FindChild("Sky").GetComponent<FarmSky>();

			m_GolemStorage.Init(this);
			m_WitchHouse.Init(this);
			m_Fertilizer.Init(this);
			m_MoleWeapon.Init(this);
			m_WaterServer.Init(this);
			m_Arugira.Init(this);
			m_Soil.Init(this);
			m_GolemController.Init(this);
			m_CharaController.Init(this);
			m_FarmBanner.Init(this);
			RemoveMoleWeapon();
		}

		public override void OnShow()
		{
			// 登録している場合は道具を切り替える
			if ( m_ChangeItem != null )
			{
				// Each pending change is cleared after it is applied, so a later show does not
				// replay it.
				ChangeFarmItem(m_ChangeItem);
				m_ChangeItem = null;
			}

			// モグラ
			if ( m_ChangeMoleItem != null )
			{
				m_MoleWeapon.ChangeItem(m_ChangeMoleItem);
				m_ChangeMoleItem = null;
			}

			// ゴーレム倉庫状態切り替え
			if (m_ChangeGolemStorageType != -1)
			{
				m_GolemStorage.ChangeItem((GolemStorage.StorageType)m_ChangeGolemStorageType);
				m_ChangeGolemStorageType = -1;
			}

			// ゴーレム成長演出
			if ( m_IsNeedGolemGrowEffect )
			{
				m_IsNeedGolemGrowEffect = false;

				// The pre-effect is parented to the view at local z -500.
				GameObject growPreEffect = Instantiate(m_GolemGrowPreEffect) as GameObject;
				growPreEffect.transform.parent = transform;
				growPreEffect.transform.localPosition = Vector3.back * 500f;

				// After 1.7 s the stored grow data, if any, goes to the golem controller with the
				// flag true. The soil effect and the storage view's finish notice then run either
				// way.
				Util.SetTimeout(()=>
				{
					if ( m_GolemGrowData != null )
					{
						m_GolemController.UpdateGolemData(m_GolemGrowData,true);
						m_GolemGrowData = null;
					}
					m_Soil.GolemGrowEffect();
					m_FarmController.StorageView.OnFinishGrowEffect();

				},1.7f);
			}

			// Signboard balloon, house level and the reward-chest tutorial are refreshed only when
			// the farm state itself is current. The "lv" field is truncated to int.
			if ( m_FarmController.GetCurrentStateNo() == FarmController.FarmState.FARM )
			{
				m_Arugira.SetBalloonVisible( m_FarmController.ShopView.ShopController.ArugiraChallengeView.IsExistNotReceivedReword() );

				// ファームへの入り口
				m_WitchHouse.UserLevelUp((int)(ModelManager<MyModelManager,MyModel>.I.Json.GetField("lv").n));

				// アルギエサイドで目標達成して、ファームへ戻ったら宝箱を開けるチュートリアルをチェック
				m_FarmController.CheckArugiraChallengeTutorial();
			}
		}

		public override void OnHide()
		{
			m_Arugira.SetBalloonVisible(false);
		}

		public override void OnTouchBackButton()
		{
		}

		// ゴーレムタッチ判定
		public void GolemDispatchEvent()
		{
			// タッチされていないなら何もしない
			if (Input.GetMouseButton(0)==false)
			{
				return; 
			}

			// With the camera's object inactive there is no valid view to raycast from.
			if (m_Camera.gameObject.activeSelf == false)
			{
				return;
			}

			// ヒット判定
			Vector3 touchPosition = Input.mousePosition;
			touchPosition.z = 10f;
			Ray ray = m_Camera.ScreenPointToRay(touchPosition);

			RaycastHit[] hits;
			// RaycastAll returns every collider on the ray, so overlapping golems are all handled.
			hits =Physics.RaycastAll(ray);
			
			// なにもヒットしていないとき
			if ( hits.Length == 0 ) 
			{
				return;
			}

			// ヒットしたクリップの配列分繰り返し
			foreach( RaycastHit hit in hits )
			{
				// ヒットオブジェクトからクリップのコンポーネント取得して処理分岐
				GameObject gameObject = hit.collider.gameObject;
				CropGolem golem = gameObject.GetComponent<CropGolem>();
				if( golem != null ) 
				{
					// OnGolemTouch fires on every frame the button is held. OnGolemTouchDown fires
					// only on the press frame.
					golem.OnGolemTouch();

					if (Input.GetMouseButtonDown(0))
					{
						golem.OnGolemTouchDown();
					}
				}
			}
		}
		
		// フッターキャラタッチ判定
		public bool FooterCharaDispatchEvent()
		{
			// Release is checked before the held test, so the frame the button goes up sends
			// OnRelease and reports no touch.
			if (Input.GetMouseButtonUp(0))
			{
				m_CharaController.OnRelease();
				return false;
			}

			// タッチされていないなら何もしない
			if (Input.GetMouseButton(0)==false)
			{
				return false; 
			}

			if (m_Camera.gameObject.activeSelf == false)
			{
				return false;
			}
			
			// ヒット判定
			Vector3 touchPosition = Input.mousePosition;
			touchPosition.z = 10f;
			Ray ray = m_Camera.ScreenPointToRay(touchPosition);
			
			RaycastHit[] hits;
			hits =Physics.RaycastAll(ray);
			
			// なにもヒットしていないとき
			if ( hits.Length == 0 ) 
			{
				return false;
			}
			
			// ヒットしたキャラの配列分繰り返し
			bool isTouched = false;

			foreach( RaycastHit hit in hits )
			{
				// ヒットオブジェクトからキャラクラスコンポーネント取得
				GameObject gameObject = hit.collider.gameObject;
				FooterChara footerChara = gameObject.GetComponent<FooterChara>();
				if( footerChara != null ) 
				{
					// Every FooterChara on the ray gets OnTouch. The result is true if at least
					// one was hit.
					isTouched = true;
					footerChara.OnTouch();
				}
			}

			return isTouched;
		}
		
		// ゴーレム成長演出登録
		public void SetGolemGrowEffect(JSONObject data)
		{
			// This only registers the effect. It plays on the next OnShow.
			m_IsNeedGolemGrowEffect = true;
			m_GolemGrowData = data;
		}

		public void SetFarmItem(FarmItem item, bool isChange)
		{
			// A change request in the FARM state runs the object's ChangeItem now. Otherwise the
			// item is stored for OnShow, replacing any earlier pending item.
			if (isChange)
			{
				if (m_FarmController.GetCurrentStateNo() == FarmController.FarmState.FARM)
				{
					// ホーム表示なら切り替える
					ChangeFarmItem(item);
				}
				else
				{
					// ホーム表示以外なら切り替え対象として登録
					m_ChangeItem = item;
				}
				
				return;
			}

			// Without isChange the image and balloon title are set directly. Item types other than
			// these three are ignored.
			switch ( item.HomeItemType )
			{

			case FarmItem.ItemType.SOIL:
				m_Soil.SetSoilImage(item);

				m_Soil.Balloon.SetTitle(item.ItemName);
				
				break;
				
			case FarmItem.ItemType.FERTILIZER:
				m_Fertilizer.SetSprite( item.AtlasId, item.TextureName );
				
				m_Fertilizer.Balloon.SetTitle(item.ItemName);
				m_Fertilizer.ResetBalloonOrigin();

				break;
				
			case FarmItem.ItemType.WATER:
				m_WaterServer.SetSprite( item.AtlasId, item.TextureName );
				m_WaterServer.SetEffect(item.EffectType, item.EffectPos);

				m_WaterServer.Balloon.SetTitle(item.ItemName);
				m_WaterServer.ResetBalloonOrigin();

				break;
				
			default:
				break;
				
			}
		}

		private void ChangeFarmItem(FarmItem item)
		{
			switch (item.HomeItemType)
			{
			case FarmItem.ItemType.SOIL:
				m_Soil.ChangeItem(item);
				break;
				
			case FarmItem.ItemType.FERTILIZER:
				m_Fertilizer.ChangeItem(item);
				break;
				
			case FarmItem.ItemType.WATER:
				m_WaterServer.ChangeItem(item);
				break;
				
			default:
				break;
				
			}
		}

		public void FirstCheck()
		{
			// ゴーレム数制限チェック
			m_GolemStorage.CheckFullState();

			// CheckLocked returns true only when it leaves the house locked.
			if (m_WitchHouse.CheckLocked(false))
			{
				m_GolemController.SetCheckStrengthGolem(true);
			}

			// 土・肥料・水補充状態をチェック
			CheckCondition();
			
		}
		
		public void CheckCondition()
		{
			// 土・肥料・水補充状態をチェック
			m_Soil.CheckCondition();
			m_WaterServer.CheckCondition();
			m_Fertilizer.CheckCondition();
		}
		
		public void SetMoleWeapon(MoleItem item, bool isChange)
		{
			// Same deferral rule as SetFarmItem, using m_ChangeMoleItem.
			if (isChange)
			{
				if (m_FarmController.GetCurrentStateNo() == FarmController.FarmState.FARM)
				{
					// ホーム表示なら切り替える
					m_MoleWeapon.ChangeItem(item);
				}
				else
				{
					// ホーム表示以外なら切り替え対象として登録
					m_ChangeMoleItem = item;
				}
				
				return;
			}
			
			m_MoleWeapon.SetSprite( item.AtlasId, item.TextureName );
			m_MoleWeapon.SetEffect( item );
			m_MoleWeapon.Balloon.SetTitle(item.ItemName);
			m_MoleWeapon.ResetBalloonOrigin();
			
			// Only the direct path reactivates the weapon object after RemoveMoleWeapon.
			m_MoleWeapon.gameObject.SetActive(true);
		}
		
		public void RemoveMoleWeapon()
		{
			m_MoleWeapon.gameObject.SetActive(false);
		}
		
		public void SetMoleWeaponRemainingTime(System.TimeSpan time)
		{
			m_MoleWeapon.SetRemainingTime(time);
		}
		
		public void SetCharaData(Dictionary<int, JSONObject> data)
		{
			m_CharaController.SetCharaData( data );
		}
		
		public void HideChara()
		{
			m_CharaController.gameObject.SetActive(false);
		}
		
		public void ShowChara()
		{
			m_CharaController.gameObject.SetActive(true);
		}

		// 倉庫背景設定
		public void SetStorageType( GolemStorage.StorageType type, bool isChange )
		{
			if (isChange)
			{
				// Same deferral rule, with the type stored as an int so -1 can mark nothing
				// pending.
				if (m_FarmController.GetCurrentStateNo() == FarmController.FarmState.FARM)
				{
					// ホーム表示なら切り替える
					m_GolemStorage.ChangeItem(type);
				}
				else
				{
					// ホーム表示以外なら切り替え対象として登録
					m_ChangeGolemStorageType = (int)type;
				}
				
				return;
			}

			m_GolemStorage.SetType(type);
		}

		// 家、背景画像設定
		public void SetHomeImages(JSONObject data ) {
			// 背景BG
			JSONObject gardenJson = data.GetField("garden");
			// Each section's "atlas" and "imageId" are JSON numbers truncated to int.
			SetBg( (int)gardenJson.GetField("atlas").n, (int)gardenJson.GetField("imageId").n);
			// 看板
			JSONObject arguillaJson = data.GetField("arguilla");
			m_Arugira.SetImage( (int)arguillaJson.GetField("atlas").n, (int)arguillaJson.GetField("imageId").n);
			// 魔女の家
			JSONObject houseJson = data.GetField("house");
			// The current user level is passed so the house sprite matches the derived house
			// level.
			int userLevel = (int)ModelManager<MyModelManager,MyModel>.I.Json.GetField("lv").n;
			m_WitchHouse.SetImage( (int)houseJson.GetField("atlas").n, (int)houseJson.GetField("imageId").n, userLevel);
		}

		private void SetBg(int atlasId, int bgId ) {
			m_BgAtlas = m_FarmController.GetAtlas(Ast.FarmBgAtlas, atlasId);
			
			// The custom numeric format pads the id to three digits. bgId 3 gives "BUSHES_003",
			// and 1234 gives "BUSHES_1234".
			m_Bushes.SetSprite(m_BgAtlas, m_BgAtlas.GetIndexByName(bgId.ToString ("BUSHES_000")), false);
			m_FarField.SetSprite(m_BgAtlas, m_BgAtlas.GetIndexByName(bgId.ToString ("FAR_FIELD_000")), false);
			m_NearField.SetSprite(m_BgAtlas, m_BgAtlas.GetIndexByName(bgId.ToString ("NEAR_FIELD_000")), false);

			m_Mountain.SetSprite(m_BgAtlas, m_BgAtlas.GetIndexByName(bgId.ToString ("MOUNTAIN_000")), false);

			// The sky texture is looked up by the same padded pattern, for example "SKY_003".
			m_Sky.SetTexture(m_FarmController.GetTexture(bgId.ToString ("SKY_000")));
		}

		// チェックリストからの更新
		public void OnCloseAchievementList()
		{
			// ファームへの入り口
			m_WitchHouse.UserLevelUp((int)(ModelManager<MyModelManager,MyModel>.I.Json.GetField("lv").n));
		}

		public void SetBanner(JSONObject data)
		{
			m_FarmBanner.Set(data);
		}

		public void SetTutorialBanner()
		{
			m_FarmBanner.SetTutorial();
		}
	}
}
