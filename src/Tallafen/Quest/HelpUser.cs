/*
 * Shows a panel with the selected helper friend's name, leader character, level, HP and attack,
 * read from the quest context each time Show runs. Init and Hide only toggle the panel. The
 * portrait is instantiated once from the prefab under its wrapper and refreshed on later calls.
 */
using Tallafen.Common;
using UnityEngine;

namespace Tallafen.Quest
{
	//クエスト-ステージリスト画面-シーン外パーツ
	public class HelpUser : MonoBehaviour
	{
		[SerializeField] private Prefab m_prefab;
		[SerializeField] private AutoResizeTextMesh m_PlayerName;
		[SerializeField] private AutoResizeTextMesh m_CharaName;
		[SerializeField] private TextMesh m_Lv;
		[SerializeField] private TextMesh m_Hp;
		[SerializeField] private TextMesh m_Atk;
		[SerializeField] private Transform m_CharaImageWrap;
		private CharaBigThumb m_CharaImage = null;
		
		[System.Serializable]
		private class Prefab
		{
			public CharaImage charaImage;
			public CharaBigThumb charaBigThumb;
		}
		
		public void Init()
		{
			this.gameObject.SetActive (false);
		}
		
		public void Show()
		{
			this.gameObject.SetActive (true);
			
			var frinedInfo = QuestManager.I.GetContextByType().SelectedFriendUser;
			// With no selected friend, the panel is still shown, but its texts and portrait keep
			// their previous or prefab values.
			if(frinedInfo == null) {return;}
			
			m_PlayerName.SetText(frinedInfo.name);
			m_CharaName.SetText(frinedInfo.leaderCharaName);
			
			m_Lv.text = System.Convert.ToString(frinedInfo.charaLv);
			m_Hp.text = System.Convert.ToString(frinedInfo.hp);
			m_Atk.text = System.Convert.ToString(frinedInfo.atk);
			// Created on the first Show that has a friend and kept for reuse, so repeated calls do
			// not stack portraits.
			if (m_CharaImage == null)
			{
				m_CharaImage = (CharaBigThumb)GameObject.Instantiate(m_prefab.charaBigThumb, Vector3.zero, Quaternion.Euler(0, 0, 0));
				m_CharaImage.transform.parent = m_CharaImageWrap;
				m_CharaImage.transform.localPosition = Vector3.zero;
			}
			m_CharaImage.Show(new CharaBigThumb.CharaBigThumbInfo(){ cIId = frinedInfo.leaderCharaImageId, type = frinedInfo.type, rarity = frinedInfo.rarity, evo = frinedInfo.evo});
		}
		
		public void Hide()
		{
			this.gameObject.SetActive (false);	
		}
		
	}
}
