/*
 * Shows one result-screen reward described by a JSON object. Init first resets the previous
 * display: sprite, character thumbnail, count text, the x mark, the count and the campaign badge.
 * It then tests chara, item, charaExp, money, golemPoint and specialExp in that order, and shows
 * the first key that is present and not JSON null. The parsed amount is exposed through m_itemNum.
 * HideCloud and HideRadiation switch decorations off.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;
using Tallafen.Quest;

namespace Tallafen.Battle
{
	public class ResultClearIncentive : MonoBehaviour
	{
		[SerializeField]
		private SpriteRenderer	m_itemSpriteRenderer;
		[SerializeField]
		private List<Sprite>	m_itemSprites;			// アイテムのステータス画像
		[SerializeField]
		private List<Sprite> m_golemSprites;			// ゴーレム画像（キャンペーン報酬）
		[SerializeField]
		private Sprite			m_expSprites;			// 経験値のステータス画像
		[SerializeField]
		private Sprite			m_moneySprites;			// 魔力のステータス画像
		[SerializeField]
		private GameObject		m_itemTimesText;		// アイテムのステータスのｘ
		public	exSpriteFont		m_itemNumText;			// アイテムの個数	
		[SerializeField]
		private GameObject		m_campaignBonus;		// キャンペーン報酬
		[SerializeField]
		private GameObject		m_cloud;				// 雲
		[SerializeField]
		private GameObject		m_radiation;			// 輻射線
		[SerializeField]
		private CharaThumbCommon	m_charaThumbCommonPrefab;
		private CharaThumbCommon	m_charaThumbCommon;

		// チュートリアル報酬
		private enum IncentiveType
		{
			Chara	= 0,
			Item	= 1,
			Golem	= 2,
		}

		/// <summary>
		/// Readable by callers, set only by Init. It is 0 when no branch sets it.
		/// </summary>
		public int m_itemNum {get;private set;}

		public void Init( JSONObject incentiveJson , float offsetY=-40 )
		{
			// The reset lets Init be called again on the same object. It does not undo the y shift
			// applied in the specialExp branch.
			m_itemSpriteRenderer	.sprite = null;
			if (m_charaThumbCommon != null) {
				Destroy(m_charaThumbCommon.gameObject);
				m_charaThumbCommon = null;
			}
			m_itemNumText			.gameObject.SetActive(false);
			m_itemNumText.text = "";
			m_itemTimesText			.SetActive(false);
			m_itemNum = 0;
			m_campaignBonus.SetActive(false);

			// The thumbnail is instantiated under the sprite renderer's object at height offsetY
			// (default -40). That hierarchy is then moved to the BattleUI layer.
			if (incentiveJson.HasField("chara") && incentiveJson.GetField("chara").type != JSONObject.Type.NULL) {
				// キャラクター
				m_charaThumbCommon = Instantiate ( m_charaThumbCommonPrefab ) as CharaThumbCommon;
				m_charaThumbCommon.transform.parent = m_itemSpriteRenderer.gameObject.transform;
				m_charaThumbCommon.transform.localPosition = new Vector3(0,offsetY,0);
				m_charaThumbCommon.transform.localScale = new Vector3(1,1,1);
				m_charaThumbCommon.ShowChara ( incentiveJson.GetField("chara") );

				Util.ChangeLayersRecursively (m_itemSpriteRenderer.gameObject.transform, "BattleUI");

				if (incentiveJson.HasField("num") && incentiveJson.GetField("num").type != JSONObject.Type.NULL) {
					// 個数
					TransformWrapper.SetLocalPosition( m_itemNumText.transform, 100f, offsetY, -2 );
					m_itemNumText		.gameObject.SetActive(true);
					// The count text sits at x 100 and the x mark at x 80, both at offsetY.
					TransformWrapper.SetLocalPosition( m_itemTimesText.transform, 80f, offsetY , -2 );
					m_itemTimesText		.SetActive(true);

					m_itemNum = (int)incentiveJson.GetField("num").i;
					m_itemNumText.text = ""+m_itemNum;
				}
			} else if (incentiveJson.HasField("item") && incentiveJson.GetField("item").type != JSONObject.Type.NULL) {
				// アイテム
				m_itemSpriteRenderer.sprite = m_itemSprites[(int)incentiveJson.GetField("item").GetField("id").n-1];
			} else if (incentiveJson.HasField("charaExp") && incentiveJson.GetField("charaExp").type != JSONObject.Type.NULL) {
				// 経験値
				m_itemSpriteRenderer.sprite	 = m_expSprites;
				m_itemNumText		.gameObject.SetActive(true);
				m_itemTimesText		.SetActive(true);
				// Only the chara branch writes the count text. Here the text stays empty from the
				// reset, and the amount is available through m_itemNum.
				m_itemNum = (int)incentiveJson.GetField("charaExp").i;
			} else if (incentiveJson.HasField("money") && incentiveJson.GetField("money").type != JSONObject.Type.NULL) {
				// 魔力
				m_itemSpriteRenderer.sprite	 = m_moneySprites;
				m_itemNumText		.gameObject.SetActive(true);
				m_itemTimesText		.SetActive(true);
				m_itemNum = (int)incentiveJson.GetField("money").i;
			} else if( incentiveJson.HasField("golemPoint") && incentiveJson.GetField("golemPoint").type != JSONObject.Type.NULL ) {
				// ゴーレム経験値（キャンペーン報酬）
				m_itemNum = (int)incentiveJson.GetField("golemPoint").n;
				// At zero or below, nothing is shown beyond the reset state, but m_itemNum still
				// holds the value read.
				if( m_itemNum > 0 ) {
					m_itemNumText		.gameObject.SetActive(true);
					m_itemTimesText		.SetActive(true);
					m_itemSpriteRenderer.sprite	 = m_golemSprites[0];
					m_campaignBonus.SetActive(true);
				}
			} else if( incentiveJson.HasField("specialExp") && incentiveJson.GetField("specialExp").type != JSONObject.Type.NULL ) {
				// 特別報酬の場合
				m_itemNum = (int)incentiveJson.GetField("specialExp").n;
				// Same handling as golemPoint, except that it uses the experience sprite and
				// shifts the sprite's y to 10.
				if( m_itemNum > 0 ) {
					m_itemNumText		.gameObject.SetActive(true);
					m_itemTimesText		.SetActive(true);
					m_itemSpriteRenderer.sprite	 = m_expSprites;
					TransformWrapper.SetLocalPosition(m_itemSpriteRenderer.transform, float.NaN, 10f, float.NaN);	// 現状他の画像とズレるため、ここで修正
					m_campaignBonus		.SetActive(true);
				}
			}
		}

		// 雲を非表示にする
		public void HideCloud()
		{
			m_cloud.SetActive(false);
		}

		// 輻射線を非表示にする
		public void HideRadiation()
		{
			m_radiation.SetActive(false);
		}
	}
}
