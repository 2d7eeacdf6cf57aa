/*
 * Renders a large character thumbnail made of a main sprite, an attribute icon, a row of rarity
 * icons and an evolution badge, plus optional shadow, new, name and voice objects. Init (a
 * user-character JSON with a nested "chara" object), Show (a prepared record) and ShowGachaChara
 * (a gacha Chara) each fill the shared m_charaBigThumbInfo and then call CommonShow to draw the
 * common parts. The gacha path also moves the object tree onto the "Gacha2D" layer, scales it up,
 * shows a wrapped name, and gives the voice object's SlideListEventHandler this object as its
 * controller. Reset restores the blank sprite and hides the rarity, attribute and evolution icons
 * without clearing the stored record.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Gacha.Data;

namespace Tallafen.Common {
	public class CharaBigThumb : MonoBehaviour {

		[SerializeField]
		Sprite m_blankImage;
		[SerializeField]
		List<GameObject> m_rarityIcons;
		[SerializeField]
		SpriteRenderer m_unitIcon;
		[SerializeField]
		GameObject m_shadow;
		[SerializeField]
		SpriteRenderer m_evoIcon;
		[SerializeField]
		List<Sprite> m_evoSprites;
		[SerializeField]
		GameObject m_newIcon;
		[SerializeField]
		GameObject m_name;
		[SerializeField]
		GameObject m_voice;

		[System.Serializable]
		public class CharaBigThumbInfo {
			public int cId;
			public int cIId;//キャラのimageId
			public int ucId;//userCharacteのID
			public string nm;
			public int level;
			public int atk;
			public int hp;
			public int type;
			public int rarity;
			public int evo;
			public bool locked;
			public bool selected;
			public string name;
			public string description;
		}
		/// <summary>
		/// One instance serves every path, and the setters assign fields in place, so fields a path
		/// skips keep earlier values: the JSON path never sets nm, and the gacha path leaves ucId,
		/// atk, hp, locked, name and description as they were.
		/// </summary>
		CharaBigThumbInfo m_charaBigThumbInfo = new CharaBigThumbInfo();
		public CharaBigThumbInfo charaBigThumbInfo {
			get {
				return m_charaBigThumbInfo;
			}
		}
		/// <summary>
		/// Image id, type and rarity come from the nested "chara" object, while the ids, level,
		/// stats and evo come from userChara itself.
		/// </summary>
		public void Init( JSONObject userChara ) {
			JSONObject chara = userChara.GetField("chara");
			setCharaBigThumbInfo(userChara, chara);
			CommonShow();
			// 進化画像
			if ( m_evoIcon != null ) {
				if ( m_charaBigThumbInfo.evo > 0 ) {
					// Badges are indexed from evo 1, so evo 2 picks m_evoSprites[1], and evo must
					// not exceed the sprite count.
					Sprite sprite = m_evoSprites[m_charaBigThumbInfo.evo - 1];
					m_evoIcon.sprite = sprite;
					m_evoIcon.gameObject.SetActive(true);
				} else {
					m_evoIcon.gameObject.SetActive(false);
				}
			}
		}
		/// <summary>
		/// Same drawing as Init, but from a record built elsewhere.
		/// </summary>
		public void Show( CharaBigThumbInfo charaBigThumbInfo) {
			m_charaBigThumbInfo = charaBigThumbInfo;
			CommonShow();
			if ( m_evoIcon != null ) {
				if ( m_charaBigThumbInfo.evo > 0 ) {
					Sprite sprite = m_evoSprites[m_charaBigThumbInfo.evo - 1];
					m_evoIcon.sprite = sprite;
					m_evoIcon.gameObject.SetActive(true);
				} else {
					m_evoIcon.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Level and evo are forced to 0 here, and the evolution badge is not touched.
		/// </summary>
		public void ShowGachaChara(Chara chara){
			setCharaBigThumbInfo(chara);
			CommonShow();
			gameObject.layer = LayerMask.NameToLayer("Gacha2D");
			Util.ChangeLayersRecursively(gameObject.transform,"Gacha2D");
			gameObject.transform.localScale = new Vector3(1.2f,1.2f,1.0f);
			m_name.SetActive(true);
			TextMesh text = m_name.transform.FindChild("Value").GetComponent<TextMesh>();
			// Six characters per line, so a nine-character name becomes two lines of six and
			// three.
			text.text = WordWrap( m_charaBigThumbInfo.nm, 6);

			SlideListEventHandler handler = m_voice.GetComponent<SlideListEventHandler>();
			handler.controller = gameObject;
			m_voice.SetActive(true);
		}

		 /// <summary>
		 /// An image id of 0 or below falls back to the blank sprite.
		 /// </summary>
		 void CommonShow() {
			// キャラ画像
			if (m_charaBigThumbInfo.cIId > 0) {
				Sprite spri = CharaManager.I.GetCharaThumbBigSpriteFromCharacters(m_charaBigThumbInfo.cIId);
				gameObject.GetComponent<SpriteRenderer>().sprite = spri;
			} else {
				gameObject.GetComponent<SpriteRenderer>().sprite = m_blankImage;
			}
			// 属性アイコン
			if (m_charaBigThumbInfo.type > 0) {
				UnitType unitType = UnitType.GetInstance();
				m_unitIcon.sprite = unitType.GetSprite(m_charaBigThumbInfo.type, m_charaBigThumbInfo.rarity);
				m_unitIcon.gameObject.SetActive(true);
			} else {
				m_unitIcon.gameObject.SetActive(false);
			}
			// レア度
			if ( m_charaBigThumbInfo.type > 0 ) {
				// Integer division by ten, so a stored rarity of 35 lights three icons; with type
				// 0 or below the rarity icons keep their previous state.
				int visualRarity = m_charaBigThumbInfo.rarity / 10;
				SetVisualRarityVal(visualRarity);
			}
		}

		public void ShowNewIcon() {
			m_newIcon.SetActive(true);
		}
		public void Reset() {
			gameObject.GetComponent<SpriteRenderer>().sprite = m_blankImage;
			// Only the first six icons are hidden, so the list needs at least six entries.
			for (int i = 0; i < 6; ++i) {
				m_rarityIcons[i].SetActive(false);
			}
			m_unitIcon.gameObject.SetActive(false);
			if ( m_evoIcon != null ) {
				m_evoIcon.gameObject.SetActive(false);
			}
		}
		public void ShowBlank() {
			Reset();
		}

		void setCharaBigThumbInfo( JSONObject userChara, JSONObject chara) {
			// A missing cIId becomes 0, which CommonShow draws as blank; id, lv, atk, hp, type, r
			// and evo are read without a presence check.
			if(chara.HasField("cIId")){
				m_charaBigThumbInfo.cIId = (int)chara.GetField("cIId").n;
			}else{
				m_charaBigThumbInfo.cIId = 0;
			}
			m_charaBigThumbInfo.cId = (int)chara.GetField("id").n;
			m_charaBigThumbInfo.ucId = (int)userChara.GetField("id").n;
			m_charaBigThumbInfo.level = (int)userChara.GetField("lv").n;
			m_charaBigThumbInfo.atk = (int)userChara.GetField("atk").n;
			m_charaBigThumbInfo.hp = (int)userChara.GetField("hp").n;
			m_charaBigThumbInfo.type = (int)chara.GetField("type").n;
			m_charaBigThumbInfo.rarity = (int)chara.GetField("r").n;
			m_charaBigThumbInfo.evo = (int)userChara.GetField("evo").n;
			if (userChara.HasField("locked")) {
				m_charaBigThumbInfo.locked = userChara.GetField("locked").b;
			}else{
				m_charaBigThumbInfo.locked = false;
			}
			// Absent nm or desc leaves the previous name and description in place.
			if (chara.HasField("nm")) {
				m_charaBigThumbInfo.name = chara.GetField("nm").str;
			}
			if (chara.HasField("desc")) {
				m_charaBigThumbInfo.description = chara.GetField("desc").str;
			}
		}

		void setCharaBigThumbInfo( Chara chara)
		{
			m_charaBigThumbInfo.cIId = chara.ImageId;
			m_charaBigThumbInfo.cId = chara.Id;
			//借り物だから自分のユニットみたいに扱うのか・・・！
			m_charaBigThumbInfo.level = 0;
			m_charaBigThumbInfo.type = chara.UnitType;
			m_charaBigThumbInfo.rarity = chara.Rarity;
			m_charaBigThumbInfo.evo = 0;
			m_charaBigThumbInfo.nm = chara.Name;
			return;
		}

		public void ShowShadow() {
			m_shadow.SetActive(true);
		}
		public void HideShadow() {
			m_shadow.SetActive(false);
		}

		#region 非表示しているアイコンを直接表示させる処理
		/// <summary>
		/// レアリティアイコンを直ぐに表示させます。
		/// 6個分のアイコンを表示です
		/// </summary>
		public void ActiveAllRarity()
		{
			// Lights exactly six icons regardless of the list length.
			for (int i = 0; i < 6; ++i)
			{
				m_rarityIcons [i].SetActive(true);
			}
		}


		/// <summary>
		/// 属性アイコンを直ぐに表示させます。
		/// </summary>
		public void ActiveUnitIcon()
		{
			m_unitIcon.gameObject.SetActive(true);
		}


		/// <summary>
		/// エボルブアイコンを直ぐに表示させます。
		/// </summary>
		public void ActiveEvoIcon()
		{
			if ( m_evoIcon != null ) {
				m_evoIcon.gameObject.SetActive(true);
			}
		}
		#endregion
		/// <summary>
		/// レアリティアイコンをrarityの数まで表示させる
		/// </summary>
		public void SetVisualRarityVal(int rarity)
		{
			// Walks the whole list: with rarity 3 and six icons, indices 0-2 show and 3-5 hide.
			for(int i = 0 ; i < m_rarityIcons.Count;i++){
				bool active = i < rarity ? true : false;
				m_rarityIcons[i].SetActive(active);
			}
		}

		/// <summary>
		/// ガチャ詳細。キャラボイス再生用のスライドリストの状態が変わるEventに登録されるメソッド
		/// ここから再生を行う方針です。
		/// どのキャラのボイスを再生するのかを知るために、このメソッドをコールされたキャラは自分のIIDを
		/// いじれるようになっています。
		/// どのキャラにも使うように
		/// </summary>
		public void OnTouchCharaVoice()
		{
			// The voice is chosen by image id, not character id.
			CharaManager.I.PlayCharaVoiceGacha(m_charaBigThumbInfo.cIId);
		}
		private string WordWrap(string text, int wantedLength)
		{
			List<string> strList = new List<string>();
			// Text shorter than the chunk size is returned unchanged.
			if (text.Length < wantedLength)
			{
				return text;
			}
			// Loops ceil(length / wantedLength) times; 13 characters at 6 gives three chunks.
			for (int i = 0; i < Mathf.Ceil((float)text.Length / (float)wantedLength); ++i)
			{
				int offsetIndex = wantedLength * i;

				if (offsetIndex >= text.Length)
				{
					break;
				}
				if (offsetIndex + wantedLength > text.Length)
				{
					strList.Add(text.Substring(offsetIndex));
				}
				else
				{
					strList.Add(text.Substring(offsetIndex, wantedLength));
				}
			}

			return string.Join("\n", strList.ToArray());
		}
	}
}
