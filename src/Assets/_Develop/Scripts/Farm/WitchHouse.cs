/*
 * A farm object that shows a house sprite chosen by house level and that opens the lab when
 * touched. House level comes from user level through LEVEL_BOUNDARY. UserLevelUp redraws and plays
 * the upgrade effect only when that level changes. The lock state is simply whether the "Lock"
 * child is active. CheckLocked unlocks when any unit's level is not 1 or any listed strength golem
 * count is above 0, and locks otherwise. CheckIn while locked marks an unlock as pending, and
 * DoUnlock completes it and notifies the tutorial.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Farm
{
	// 魔女の家
	public class WitchHouse : FarmObjectBase
	{
		[SerializeField]
		private GameObject m_LevelUpEffectPrefab;
		/// <summary>
		/// At most one upgrade effect exists. A new one destroys the old, and OnCompleteLevelUpAnim
		/// removes it.
		/// </summary>
		private GameObject m_LevelUpEffect;			// 城アップグレードエフェクト

		[SerializeField]
		private GameObject m_StrengthGolemGetEffectPrefab;

		private GameObject m_Lock;					// 錠前
		/// <summary>
		/// Set by CheckIn while locked. Cleared by DoUnlock.
		/// </summary>
		private bool       m_IsWaitingUnlock;

		/// <summary>
		/// These defaults are used until SetImage supplies real values.
		/// </summary>
		private int m_AtlasId    = 1;			// アトラスID
		private int m_Level      = 1;			// 城レベルデフォルト
		private int m_HouseId    = 1;			// 城ID

		[SerializeField]
		private GameObject m_TutorialImgPrefab;	// チュートリアルの説明文prefab
		private Sprite m_TutorialImg;			// チュートリアルの画像

		// 城のアップグレードレベルの境目
		// 末尾に解放されていないゴーレムの同じレベルをいれる
		private readonly List<int> LEVEL_BOUNDARY = new List<int>()
		{
			1,7,13,20,30,40,50,60,75,90
		};

		// ラボから開放したか確認するストレングスゴーレム
		// curingに変更したらアップデート
		private List<string> m_StrGoIdList = new List<string>()
		{
			"1", // ギグドール
			"2", // ヤードドール
			"3", // フレイムドール
			"4", // ピックドール
			"5", // ランスドール
			"100", // オーガドール
		};

		protected override void OnInit()
		{
			m_Lock = transform.FindChild("Lock").gameObject;
			// The house starts unlocked, with no effect.
			SetLock(false, false);
		}

		protected override void OnSelect()
		{
			// Sound and touch animation play even when the house is locked.
			App.PlaySound("FARM_HOUSE");

			animation.Stop();
			animation.Play("FarmObjectTouch");

			// チュートリアル未進行ならメッセージを表示して終了する
			// チュートリアル未終了パターン
			if (IsLocked())
			{
				// While locked, the tutorial image appears only outside the farm tutorial. Either
				// way the lab is not opened.
				if (m_View.FarmController.IsFarmTutorial == false)
				{
					GameObject tutorialImg = Instantiate(m_TutorialImgPrefab) as GameObject;
					tutorialImg.transform.parent = m_View.transform;
					tutorialImg.transform.localPosition = Vector3.back * 500f;
					var img = tutorialImg.GetComponent<TutorialImg>();
					img.Init(m_TutorialImg, true);
				}
				return;
			}

			// ゴーレム強化チュートリアル中の家操作チェック
			if (m_View.FarmController.IsGolemUpgradeTutorial && m_View.FarmController.OnChangeGolemUpgradeState(TutorialController.GolemUpgradeState.OnTouchHouse) == false)
			{
				return;
			}

			m_View.FarmController.ChangeState(FarmController.FarmState.LAB);
		}

		// ユーザーレベルアップ時
		public void UserLevelUp(int userLevel)
		{
			int level = CalculateLevel(userLevel);
			// No redraw or effect happens when the derived level is unchanged.
			if (m_Level != level)
			{
				m_Level = level;
				SetSprite();
				LevelUpEffect(true);
			}
		}

		// ユーザのレベルとLEVEL_BOUNDARYから城のレベルを計算する
		private int CalculateLevel(int userLevel)
		{
			// At or above the last boundary (90) the result is the list count, 10.
			if (userLevel >= LEVEL_BOUNDARY[LEVEL_BOUNDARY.Count-1])
			{
				return LEVEL_BOUNDARY.Count;
			}

			var level = 1;
			// Otherwise the level is the index of the first boundary above the user level. User
			// level 15 hits 20 at index 3, giving 3. User level 7 hits 13 at index 2, giving 2. A
			// user level below 1 gives 0.
			for (int i = 0; i < LEVEL_BOUNDARY.Count; i++)
			{
				if (userLevel < LEVEL_BOUNDARY[i])
				{
					level = i;
					break;
				}
			}

			return level;
		}

		// ユーザーレベルアップ時に城のレベルがアップするかどうか
		public bool IsHouseLevelUp(int beforeUserLevel, int afterUserLevel)
		{
			// True only when the house level strictly rises. User level 19 to 20 gives 3 to 4, so
			// it returns true.
			if (CalculateLevel (beforeUserLevel) < CalculateLevel (afterUserLevel))
			{
				return true;
			}

			return false;
		}

		public void SetImage(int atlasId, int imgId, int userLevel ) {
			m_AtlasId = atlasId;
			m_HouseId = imgId;
			m_Level = CalculateLevel(userLevel);
			SetSprite();
		}

		private void SetSprite() {
			// House 2 at level 4 gives "HOUSE_002_04".
			SetSprite(m_AtlasId, string.Format("HOUSE_{0:000}_{1:00}", m_HouseId, m_Level));
		}

		// 城UpgradeEffect
		private void LevelUpEffect(bool withVoice)
		{
			// 演出中のタッチを防ぐ
			m_BoxCollider.enabled = false;

			if(m_LevelUpEffect != null) {
				Destroy(m_LevelUpEffect);
				m_LevelUpEffect = null;
			}
			m_LevelUpEffect = Instantiate(m_LevelUpEffectPrefab) as GameObject;
			m_LevelUpEffect.transform.parent = transform;
			m_LevelUpEffect.transform.localPosition = Vector3.back * 200f;

			animation.Stop();
			animation.Play("HouseLevelUp");

			App.PlaySound("FARM_HOUSE_UPGRADE");
			// The voice follows the sound by 0.2 s. The unlock path passes false and stays silent.
			if ( withVoice ) Util.SetTimeout(()=>{PlayVoice();},0.2f);
		}

		private void PlayVoice() {
			// Levels 1 to 4 use voice 1, 5 to 7 voice 2, 8 and 9 voice 3, and 10 or more voice 4.
			if ( m_Level < 5 ) {
				App.PlayVoice("HouseLevelup1");
			}
			else if ( m_Level < 8 ) {
				App.PlayVoice("HouseLevelup2");
			}
			else if ( m_Level < 10 ) {
				App.PlayVoice("HouseLevelup3");
			}
			else {
				App.PlayVoice("HouseLevelup4");
			}
		}

		public void OnCompleteLevelUpAnim()
		{
			m_BoxCollider.enabled = true;

			if(m_LevelUpEffect != null) {
				Destroy(m_LevelUpEffect);
				m_LevelUpEffect = null;
			}
		}

		public void CheckIn(LabView.UnitType type, int count)
		{
			animation.Stop();
			animation.Play("GolemStorageCheckIn");

			App.PlaySound("FARM_CHECK_IN_GOLEM");

			GameObject getGolemEffCampus = Instantiate(m_StrengthGolemGetEffectPrefab) as GameObject;
			getGolemEffCampus.transform.parent = transform;
			// The check-in effect sits 100 units above the house, slightly in front at z -1.
			getGolemEffCampus.transform.localPosition = new Vector3(0f, 100f, -1f);
			GetStrengthGolemEffect getStrengthGolemEffect = getGolemEffCampus.GetComponent<GetStrengthGolemEffect>();
			getStrengthGolemEffect.Init(type, count, m_View.Camera);
			getStrengthGolemEffect.Show();

			// チュートリアル中で錠が閉まっているときはメッセージを表示
			if (IsLocked())
			{
				// Harvesting while locked advances the tutorial and leaves the actual unlock to
				// DoUnlock.
				m_View.FarmController.OnChangeStrengthGolemHarvestState(TutorialController.StrengthGolemHarvestState.CompleteHarvest);
				m_IsWaitingUnlock = true;
			}
		}

		public void DoUnlock()
		{
			// チェックイン中に解錠フラグが立っていて、まだ鍵が閉まっているなら開ける
			if (m_IsWaitingUnlock == false)
			{
				return;
			}

			if (IsLocked() == false)
			{
				return;
			}

			// Unlocking with animation plays the upgrade effect without voice.
			SetLock(false, true);
			m_IsWaitingUnlock = false;
			m_View.FarmController.OnChangeStrengthGolemHarvestState(TutorialController.StrengthGolemHarvestState.UnlockGolemUpgrade);
		}

		// 家を初めてタップしたときにロック状態を管理する
		public bool CheckLocked(bool isAnim)
		{
			// ゴーレムラボの解除チェック
			if (LevelCheck())
			{
				// ①ゴーレムラボが解除されているが、家が錠で閉まっている・・・この場合はロックを解除する
				if (IsLocked())
				{
					// The animated effect plays only if the house was actually locked.
					SetLock(false, isAnim);
				}
				return false;
			}

			// ストレングスゴーレムを１体でも育てているか
			if (StrengthGolemCheck())
			{
				if (IsLocked())
				{
					SetLock(false, isAnim);
				}
				return false;
			}

			// Locking ignores isAnim and plays no effect.
			SetLock(true, false);
			return true;
		}

		// ゴーレムラボの解除チェック
		private bool LevelCheck()
		{
			JSONObject units = ModelManager<UserUnitModelManager,UserUnitModel>.I.Json;

			// Returns true at the first unit whose level is not 1. An empty unit list returns
			// false.
			foreach (JSONObject unit in units.list)
			{
				LabView.UnitType type = (LabView.UnitType)((int)unit.GetField("type").n);
				if ( unit.GetField("level").i != 1 )
				{
					return true;
				}
			}

			return false;
		}

		// 何かしらのストレングスゴーレムを育てているかチェック
		// 行中も含む
		private bool StrengthGolemCheck()
		{
			JSONObject strGo = ModelManager<MyModelManager,MyModel>.I.Json.GetField("strGo");
			foreach (string strGoId in m_StrGoIdList)
			{
				// Each listed id is read from the "strGo" object, and any count above 0 counts as
				// grown.
				if (strGo.GetField(strGoId).i > 0)
				{
					return true;
				}
			}

			return false;
		}

		// 錠前の切替
		public void SetLock(bool isLocked, bool isAnim)
		{
			if (isLocked)
			{
				// Locked houses are greyed to half RGB, keeping alpha.
				m_Sprite.color = new Color(0.5f, 0.5f, 0.5f, m_Sprite.color.a);
				// 読み込んでいなかったら読み込む
				if(m_TutorialImg == null)
				{
					// The tutorial sprite is loaded once. The temporary instance is destroyed
					// after its sprite is taken.
					GameObject tutorialImgOrg = Instantiate(Resources.Load("Tutorial/Tutorial02") as GameObject) as GameObject;
					m_TutorialImg = tutorialImgOrg.GetComponent<SpriteRenderer>().sprite;
					Destroy(tutorialImgOrg);
				}
			}
			else
			{
				// IsLocked is read before m_Lock changes, so the effect plays only on a real
				// locked-to-unlocked change.
				if (isAnim && IsLocked())
				{
					LevelUpEffect(false);
				}
				m_Sprite.color = new Color(1f, 1f, 1f, m_Sprite.color.a);
			}

			m_Lock.SetActive(isLocked);

		}

		public bool IsLocked()
		{
			return m_Lock.activeSelf;
		}

		// HPゲージ表示位置
		public Vector3 CenterPos()
		{
			// Returns the point half the sprite's height above the house's position.
			return transform.position + Vector3.up * m_Sprite.height* 0.5f;
		}
	}
}
