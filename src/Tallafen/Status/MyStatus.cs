/*
 * Fills the player summary panel from the logged-in user's cached JSON: name, level, experience
 * toward the next level and a thumbnail of the leader character. Init creates the thumbnail once
 * under m_LeaderChara, and RefreshCharaImage reinitialises that same instance, so Init must run
 * first.
 */
using UnityEngine;
using System;
using Tallafen.Common;

namespace Tallafen.Status
{
	public class MyStatus : MonoBehaviour {

		[SerializeField] private AutoResizeTextMesh m_myName;
		[SerializeField] private exSpriteFont m_myLevel;
		[SerializeField] private Transform m_LeaderChara;
		[SerializeField] private CharaThumbCommon m_leaderThumbPrefab;
		private CharaThumbCommon m_leaderThumb;

		[SerializeField] private TextMesh m_expValue; 
		[SerializeField] private TextMesh m_nexExpValue; 
		[SerializeField] private exSpriteBorder m_expBlackBar;

		public void Init()
		{
			JSONObject json = MyModelManager.I.Json;
			m_myName.SetText( json.GetField( "nm" ).str );
			m_myLevel.text = json.GetField( "lv" ).n.ToString();
			int lChaImgId = (int)json.GetField( "lCIID" ).n;

			//経験値
			int exp = (int)json.GetField( "exp" ).n;
			int nexp = (int)json.GetField( "nExp" ).n;
			m_expValue.text = exp.ToString();
			m_nexExpValue.text = nexp.ToString();
			// The black bar covers the unearned part of a 300-wide gauge: exp 30 of nExp 120 gives
			// (1 - 0.25) * 300 = 225.
			m_expBlackBar.width = (1.0f - ((float)exp/(float)nexp)) * 300f;


			// リーダーキャラのサムネ表示 & セット
			m_leaderThumb = UnityEngine.Object.Instantiate( m_leaderThumbPrefab ) as CharaThumbCommon;
			m_leaderThumb.name = "LeaderThumb";
			m_leaderThumb.transform.parent = m_LeaderChara;
			m_leaderThumb.transform.localPosition = new Vector3( 0.0f, 0.0f, -1.0f );
			m_leaderThumb.Init( json.GetField( "lC" ) , false );
		}

		public void RefreshCharaImage()
		{
			JSONObject json = MyModelManager.I.Json;
			int lChaImgId = (int)json.GetField( "lCIID" ).n;
			m_leaderThumb.Init( json.GetField( "lC" ) , false );
		}
	}
}
