/*
 * Parses gacha JSON into read-only data objects. Gacha holds a banner's id, type, costs and its
 * Chara entries, UserChara holds an owned character with its stats plus a nested Chara and Skill,
 * and Skill holds one skill. Each constructor reads its keys one by one and keeps a default when a
 * key is missing. It falls back to 0 when int.TryParse rejects the text from ToString(). Gacha
 * then filters its CharaList by rarity or scenario flag, and Chara and UserChara derive flags and
 * an experience percentage from the parsed numbers. All setters are private, so nothing changes
 * after construction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Gacha.Data
{
	/// <summary>
	/// ガチャデータ.
	/// </summary>
	public class Gacha
	{
		// コンストラクタ.
		public Gacha( JSONObject json )
		{
			// A missing "id" keeps 0, and a present value that int.TryParse can't read also gives
			// 0, because TryParse writes 0 to its out argument on failure; every int field below
			// follows this pattern.
			int id = 0;
			if( json.HasField( "id" ) ){
				int.TryParse( json.GetField( "id" ).ToString(), out id );
			}
			Id = id;

			int type = 0;
			if( json.HasField( "type" ) ){
				int.TryParse( json.GetField( "type" ).ToString(), out type );
			}
			Type = type;

			string name = string.Empty;
			if( json.HasField( "name" ) ){
				// Name is read with .str, so it holds the raw string value as Chara's name does.
				name = json.GetField( "name" ).str;
			}
			Name = name;

			int singleCost = 0;
			if( json.HasField( "singleCost" ) ){
				int.TryParse( json.GetField( "singleCost" ).ToString(), out singleCost );
			}
			SingleCost = singleCost;

			int packCost = 0;
			if( json.HasField( "packCost" ) ){
				int.TryParse( json.GetField( "packCost" ).ToString(), out packCost );
			}
			PackCost = packCost;

			int isNew = 0;
			if( json.HasField( "isNew" ) ){
				int.TryParse( json.GetField( "isNew" ).ToString(), out isNew );
			}
			// Only exactly 1 counts as new; 0, 2 or an unparsable value all give false.
			IsNew = ( isNew == 1 );

			// Each entry of the "charas" array becomes a Chara, in array order; with no "charas"
			// key the list is empty, never null.
			List<Chara> charaList = new List<Chara>();
			if( json.HasField( "charas" ) ){
				foreach( JSONObject charaItem in json.GetField( "charas" ).list ){
					Chara chara = new Chara( charaItem );
					charaList.Add( chara );
				}
			}
			CharaList = charaList;
		}
		
		/// <summary>
		/// ガチャID.
		/// </summary>
		public int Id { get; private set; }
		
		/// <summary>
		/// ガチャタイプ.
		/// </summary>
		public int Type { get; private set; }
		
		/// <summary>
		/// ガチャ名称.
		/// </summary>
		public string Name { get; private set; }
		
		/// <summary>
		/// ガチャキャラリスト.
		/// </summary>
		public List<Chara> CharaList { get; private set; }
		
		/// <summary>
		/// 一回引くのに必要な元気ビーンズの数.
		/// </summary>
		public int SingleCost { get; private set; }
		
		/// <summary>
		/// 11連を引くのに必要な元気ビーンズの数.
		/// </summary>
		public int PackCost { get; private set; }

		/// <summary>
		/// 新規ガチャかどうか.
		/// </summary>
		public bool IsNew{ get; private set;}
		
		/// <summary>
		/// おやつガチャか.
		/// </summary>
		public bool IsCookieGacha{
			// A Type other than 1 or 2, including the 0 fallback, makes both IsCookieGacha and
			// IsScenarioGacha false.
			get{
				return Type == 1;
			}
		}
		
		/// <summary>
		/// シナリオキャラ登場ガチャか.
		/// </summary>
		public bool IsScenarioGacha{
			get{
				return Type == 2;
			}
		}
		
		/// <summary>
		/// レアリティによってキャラクターリストを返す. シナリオキャラは返さないよ.
		/// </summary>
		private List<Chara> GetCharaListByRarity( int rarity )
		{
			// Scans CharaList in order and keeps entries whose Rarity equals the argument and
			// whose Scenario isn't 1. A new list is built on every call, so changing the returned
			// list leaves CharaList untouched. A Chara whose Rarity fell back to 0 matches none of
			// the three public lookups.
			List<Chara> returnCharaLst = new List<Chara>();
			for( int i = 0; i < CharaList.Count; i++ ){
				Chara chara = CharaList[i];
				if( chara.Rarity == rarity && !chara.IsScenario ){
					returnCharaLst.Add( chara );
				}
			}
			
			return returnCharaLst;
		}
		
		/// <summary>
		/// シナリオキャラのデータを返す.
		/// </summary>
		public List<Chara> GetScenarioCharaList()
		{
			// Returns scenario characters of any rarity, which the rarity lists leave out; for
			// example, a scenario Chara with Rarity 40 appears here and not in
			// GetSuperRareCharaList.
			List<Chara> returnCharaLst = new List<Chara>();
			for( int i = 0; i < CharaList.Count; i++ ){
				Chara chara = CharaList[i];
				if( chara.IsScenario ){
					returnCharaLst.Add( chara );
				}
			}
			return returnCharaLst;
		}
		
		/// <summary>
		/// ガチャの超激レアキャラリストを返す.
		/// </summary>
		/// <returns>The super rare chara list.</returns>
		public List<Chara> GetSuperRareCharaList()
		{
			// 40, 30 and 20 are the values listed on Chara.Rarity.
			return GetCharaListByRarity( 40 );
		}

		/// <summary>
		/// ガチャのレアキャラリストを返す.
		/// </summary>
		/// <returns>The rare chara list.</returns>
		public List<Chara> GetRareCharaList()
		{
			return GetCharaListByRarity( 30 );
		}

		/// <summary>
		/// ガチャのノーマルキャラリストを返す.
		/// </summary>
		/// <returns>The normal chara list.</returns>
		public List<Chara> GetNormalCharaList()
		{
			return GetCharaListByRarity( 20 );
		}
	}

	/// <summary>
	/// ガチャのキャラクタデータ
	/// </summary>
	public class Chara{
				
		public Chara( JSONObject json )
		{
			int id = 0;
			if( json.HasField( "id" ) ){
				int.TryParse( json.GetField( "id" ).ToString(), out id );
			}
			Id = id;
			
			int cssId = 0;
			if( json.HasField( "cIId" ) ){
				int.TryParse( json.GetField( "cIId" ).ToString(), out cssId );
			}
			ImageId = cssId;
			
			string name = string.Empty;
			if( json.HasField( "nm" ) ){
				// .str reads the raw string value, as Gacha.Name does.
				name = json.GetField( "nm" ).str;
			}
			Name = name;

			int rarity = 0;
			if( json.HasField( "r" ) ){
				int.TryParse( json.GetField( "r" ).ToString(), out rarity );
			}
			Rarity = rarity;
			
			int unitType = 0;
			if( json.HasField( "type" ) ){
				int.TryParse( json.GetField( "type" ).ToString(), out unitType );
			}
			UnitType = unitType;
			
			// Scenario and NewChara stay raw ints; IsScenario treats only 1 as true.
			int scenario = 0;
			if( json.HasField( "scenario" ) ){
				int.TryParse( json.GetField( "scenario" ).ToString(), out scenario );
			}
			Scenario = scenario;

			int newChara = 0;
			if( json.HasField( "isNew" ) ){
				int.TryParse( json.GetField( "isNew" ).ToString(), out newChara );
			}
			NewChara = newChara;

			// Only the presence of "csk" is checked, and its "nm", "id" and "desc" children are
			// then read directly from that same nested object.
			string gattaiName = string.Empty;
			if( json.HasField( "csk" ) ){
				gattaiName = json.GetField( "csk" ).GetField( "nm" ).str;
			}
			GattaiName = gattaiName;

			int gattaiID = 0;
			if( json.HasField( "csk" ) ){
				int.TryParse( json.GetField( "csk" ).GetField( "id" ).ToString(), out gattaiID );
			}
			GattaiID = gattaiID;

			string gattaiDesc = string.Empty;
			if( json.HasField( "csk" ) ){
				gattaiDesc = json.GetField( "csk" ).GetField( "desc" ).str;
			}
			GattaiDesc = gattaiDesc;
		}
		
		#region Field
		
		/// <summary>
		/// キャラid.
		/// </summary>
		public int Id{ get; private set; }
		
		/// <summary>
		/// cssId.
		/// </summary>
		public int ImageId{ get; private set; }
		
		/// <summary>
		/// キャラ名.
		/// </summary>
		public string Name{ get; private set; }
			   
		/// <summary>
		/// レアリティ.( 40: 超激レア   30: 激レア   20: ノーマル )
		/// </summary>
		public int Rarity{ get; private set; }

		/// <summary>
		/// キャラ属性.
		/// </summary>
		public int UnitType { get; private set; }

		/// <summary>
		/// シナリオキャラクターかどうかフラグ.
		/// </summary>
		public int Scenario{ get; private set; }

		/// <summary>
		/// NEWマーク表示のフラグ.
		/// </summary>
		public int NewChara { get; private set; }
		
		/// <summary>
		/// 終了日.
		/// </summary>
		public string EndDate{ get; private set; }
		
		/// <summary>
		/// 合体スキル名.
		/// </summary>
		public string GattaiName{ get; private set; }
		
		/// <summary>
		/// 合体スキルID.
		/// </summary>
		public int GattaiID{ get; private set; }
		
		/// <summary>
		/// 合体スキル説明文.
		/// </summary>
		public string GattaiDesc{ get; private set; }
		#endregion
		
		#region Property
		
		/// <summary>
		/// シナリオキャラクターかどうか.
		/// </summary>
		public bool IsScenario{
			get{ return Scenario == 1; }
		}
		
		/// <summary>
		/// 超激レアキャラかどうか.
		/// </summary>
		public bool IsSuperRare{
			get{ return Rarity == 40; }
		}
		
		/// <summary>
		/// 激レアキャラかどうか.
		/// </summary>
		public bool IsRare{
			get{ return Rarity == 30; }
		}

		/// <summary>
		/// ノーマルキャラクターかどうか.
		/// </summary>
		public bool IsNormal
		{
			get
			{
				return Rarity == 20;
			}
		}

		#endregion
	}
	
	/// <summary>
	/// ユーザーキャラクタのデータ
	/// </summary>
	public class UserChara{
		
		public UserChara( JSONObject json )
		{
			int id = 0;
			if( json.HasField( "id" ) ){
				int.TryParse( json.GetField( "id" ).ToString(), out id );
			}
			Id = id;
			
			int level = 0;
			if( json.HasField( "lv" ) ){
				int.TryParse( json.GetField( "lv" ).ToString(), out level );
			}
			Level = level;
			
			int maxLevel = 0;
			if( json.HasField( "maxLv" ) ){
				int.TryParse( json.GetField( "maxLv" ).ToString(), out maxLevel );
			}
			MaxLevel = maxLevel;
			
			int hp = 0;
			if( json.HasField( "hp" ) ){
				int.TryParse( json.GetField( "hp" ).ToString(), out hp );
			}
			Hp = hp;
			
			int attack = 0;
			if( json.HasField( "atk" ) ){
				int.TryParse( json.GetField( "atk" ).ToString(), out attack );
			}
			Attack = attack;
			
			int exp = 0;
			if( json.HasField( "exp" ) ){
				int.TryParse( json.GetField( "exp" ).ToString(), out exp );
			}
			Exp = exp;
			
			int nextExp = 0;
			if( json.HasField( "nExp" ) ){
				int.TryParse( json.GetField( "nExp" ).ToString(), out nextExp );
			}
			NextExp = nextExp;

			// Chara and Skill stay null when "chara" or "skill" is absent, so callers must check
			// them before use.
			if( json.HasField( "chara" ) ){
				Chara = new Chara( json.GetField( "chara" ) );
			}

			if( json.HasField( "skill" ) ){
				Skill = new Skill( json.GetField( "skill" ) );
			}

			// bool.TryParse accepts "true" or "false" text in any case; any other text, such as 1,
			// leaves false.
			bool isReceivePresent = false;
			if( json.HasField( "isReceivePresent" ) ){
				bool.TryParse( json.GetField( "isReceivePresent" ).ToString(), out isReceivePresent );
			}
			IsReceivePresent = isReceivePresent;
		}	
		
		#region Field
		
		/// <summary>
		/// キャラid.
		/// </summary>
		public int Id{ get; private set; }
		
		/// <summary>
		/// レベル.
		/// </summary>
		public int Level{ get; private set; }
		
		/// <summary>
		/// 最大レベル.
		/// </summary>
		public int MaxLevel{ get; private set; }
		
		/// <summary>
		/// HP.
		/// </summary>
		public int Hp{ get; private set; }
		
		/// <summary>
		/// 攻撃力.
		/// </summary>
		public int Attack{ get; private set; }
		
		/// <summary>
		/// 現在の経験値.
		/// </summary>
		public int Exp{ get; private set; }
		
		/// <summary>
		/// 次のレベルに必要な経験値全量.
		/// </summary>
		public int NextExp{ get; private set; }
		
		#endregion
		
		#region Property
		
		/// <summary>
		/// 次のレベルに上がるのに進捗のパーセント.
		/// 0から100のint型で返る.
		/// </summary>
		public int ExpPercent{
			get{ 
				// Exp is cast to float so the ratio isn't cut by integer division: Exp 45 and
				// NextExp 60 give 0.75 * 100 = 75. The clamp below then caps overshoot, so Exp 130
				// of 120 gives 100 rather than 108.
				int percent = Mathf.FloorToInt( (float)Exp / NextExp * 100f );
				if( percent > 100 ){
					percent = 100;
				} else if( percent < 0 ){
					percent = 0;
				}
				return percent;
			}
		}
		
		/// <summary>
		/// プレゼントを受け取ったかどうか.
		/// </summary>
		public bool IsReceivePresent{
			get;
			private set;
		}
		
		/// <summary>
		/// キャラクタ用のEntityクラス.
		/// </summary>
		public Chara Chara{
			get;
			private set;
		}
		
		/// <summary>
		/// キャラクタ用のスキルEntityクラス.
		/// </summary>
		public Skill Skill{
			get;
			private set;
		}
		#endregion
	}

	/// <summary>
	/// スキル用のEntityクラス.
	/// </summary>
	public class Skill{
		
		public Skill( JSONObject json )
		{
			int id = 0;
			if( json.HasField( "id" ) ){
				int.TryParse( json.GetField( "id" ).ToString(), out id );
			}
			Id = id;

			string name = string.Empty;
			if( json.HasField( "nm" ) ){
				name = json.GetField( "nm" ).str;
			}
			Name = name;

			string description = string.Empty;
			if( json.HasField( "desc" ) ){
				description = json.GetField( "desc" ).str;
			}
			Description = description;
			
			// Unlike Name and Description, Range has no empty-string default and stays null when
			// "range" is missing.
			if( json.HasField( "range" ) ){
				Range = json.GetField( "range" ).str;
			}

			int effectId = 0;
			if( json.HasField( "effectId" ) ){
				int.TryParse( json.GetField( "effectId" ).ToString(), out effectId );
			}
			EffectId = effectId;

			// Level defaults to 1 only when "lv" is absent; a present value that doesn't parse
			// becomes 0, because TryParse overwrites the default.
			int level = 1;
			if( json.HasField( "lv" ) ){
				int.TryParse( json.GetField( "lv" ).ToString(), out level );
			}
			Level = level;
		}
		
		/// <summary>
		/// スキルID.
		/// </summary>
		public int Id{ get; private set; }

		/// <summary>
		/// スキル名.
		/// </summary>
		public string Name{ get; private set; }

		/// <summary>
		/// スキル説明.
		/// </summary>
		public string Description{ get; private set; }

		/// <summary>
		/// スキル範囲.
		/// </summary>
		public string Range{ get; private set; }
		
		/// <summary>
		/// スキルエフェクトID.
		/// </summary>
		public int EffectId{ get; private set; }
		
		/// <summary>
		/// スキルレベル.
		/// </summary>
		public int Level{ get; private set; }
	}
}
