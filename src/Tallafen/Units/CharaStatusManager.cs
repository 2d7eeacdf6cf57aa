/*
 * Shows type, rarity stars, level, HP and attack for the CharaBody handed to Show. It remembers
 * the last shown cId and whether the panel is visible. This lets the per-frame calls from
 * CharaBodyManager refresh only when the front body changes or the panel was hidden. Hide turns
 * the visuals off but keeps that remembered selection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Units
{
	public class CharaStatusManager : MonoBehaviour
	{
		[SerializeField]SpriteRenderer m_typeIcon;
		[SerializeField]SpriteRenderer m_typeTextImg;
		[SerializeField]List<SpriteRenderer> m_rarityStars;
		[SerializeField]SpriteRenderer m_levelIcon;
		[SerializeField]TextMesh m_levelText;
		[SerializeField]SpriteRenderer m_hpIcon;
		[SerializeField]TextMesh m_hpText;
		[SerializeField]SpriteRenderer m_atkIcon;
		[SerializeField]TextMesh m_atkText;

		int m_SelectCharaID;
		CharaBody m_SelectCharaBody;
		bool m_Visible;

		public void Show(CharaBody body)
		{
			// Nothing is shown yet. A body with cId 0 is ignored here.
			if( m_SelectCharaID==0 )
			{
				if( body.partyThumbInfo.cId>0 )
				{
					SetActive(true);
					m_SelectCharaBody = body;
					m_SelectCharaID = body.partyThumbInfo.cId;

					_SetCharaStatusInfo();
				}
			}
			else if( m_SelectCharaID!=body.partyThumbInfo.cId )
			{
					// Runs even when the new cId is 0. _SetCharaStatusInfo then hides the panel,
					// so turning to an empty slot clears the display.
					SetActive(true);

					m_SelectCharaBody = body;
					m_SelectCharaID = body.partyThumbInfo.cId;

					_SetCharaStatusInfo();
			}
			else
			{
				// 選んだキャラが同じ場合 表示切替状態の時は描画
				if( body.partyThumbInfo.cId>0 && !m_Visible )
				{
					SetActive(true);
					m_SelectCharaBody = body;
					m_SelectCharaID = body.partyThumbInfo.cId;

					_SetCharaStatusInfo();
				}
			}
		}

		// 隠す
		public void Hide(){
			SetActive(false);
		}

		void SetActive(bool flg)
		{
			m_Visible = flg;
			m_typeIcon.gameObject.SetActive(flg);
			m_typeTextImg.gameObject.SetActive(flg);
			foreach(SpriteRenderer star in m_rarityStars){
				star.gameObject.SetActive(flg);
			}
			m_levelIcon.gameObject.SetActive(flg);
			m_levelText.gameObject.SetActive(flg);
			m_hpIcon.gameObject.SetActive(flg);
			m_hpText.gameObject.SetActive(flg);
			m_atkIcon.gameObject.SetActive(flg);
			m_atkText.gameObject.SetActive(flg);
		}

		void _SetCharaStatusInfo()
		{
			CharaBody.PartyThumbInfo thumbInfo = m_SelectCharaBody.partyThumbInfo;
			if( thumbInfo.cId>0 && thumbInfo.ucId>0 )
			{
				Common.UnitType unitType = Common.UnitType.GetInstance();
				m_typeIcon.sprite = unitType.GetSprite(thumbInfo.type, thumbInfo.rarity);
				m_typeTextImg.sprite = transform.parent.GetComponent<PartyView>().GetTypeSprite(thumbInfo.type);

				for(int i = 0; i < m_rarityStars.Count; ++i){
					// Star i is shown when (i+1)*10 ≤ rarity. For example, rarity 30 lights the
					// first three stars.
					var rarity = (i+1)*10 <= thumbInfo.rarity;
					m_rarityStars[i].gameObject.SetActive(rarity);
				}
				
				m_levelText.GetComponent<TextMesh>().text = thumbInfo.level + "/<color=#fe8422>" + thumbInfo.maxlevel + "</color>";
				m_hpText.GetComponent<TextMesh>().text = thumbInfo.hp.ToString();
				m_atkText.GetComponent<TextMesh>().text = thumbInfo.atk.ToString();
			}
			else
			{
				// Empty or unset slots hide every element of the panel.
				SetActive(false);
			}
		}
	}
}
