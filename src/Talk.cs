/*
 * Holds the dialogue lines played at one point of a battle, such as the ready screen or a boss
 * appearing. ParseJsonTalks reads a "talks" array from JSON, turns each entry's playPlace number
 * into a PlayPlace, and fills a new Talk through Add with one Dataset per "list" item.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Talk
{

	public enum PlayPlace
	{
		/// <summary>
		/// Values start at 1 so they line up with the numbers used in the JSON.
		/// </summary>
		Ready	= 1,	//	準備画面
		BattleStart,	//	戦闘開始
		ApeearBoss,		//	ボス登場時
		DefeatBoss,		//	ボス撃破時
		Win,			//	勝利
	}

	public enum Effect
	{
		None = 0,
		Shake,	//	波紋
	}

	[System.Serializable]
	public class Dataset
	{
		public int charaId;
		public string name;
		public string desc;
		public Effect effect;
	}
	
	[SerializeField] private PlayPlace m_playPlace;
	[SerializeField] private List<Dataset> m_list = new List<Dataset>();

	//---------------------------------------------------------

    public Talk(PlayPlace playPlace)
    {
		this.m_playPlace = playPlace;
	}

	//---------------------------------------------------------

	public PlayPlace playPlace {
		get { return m_playPlace; }
	}
	/// <summary>
	/// Returns the live list, so changes made by callers alter this Talk.
	/// </summary>
	public List<Dataset> list {
		get { return m_list; }
	}

	//---------------------------------------------------------

	public void Add(int charaId, string name, string desc, Effect effect=Effect.None)
	{
		Dataset newDataset = new Dataset();

		newDataset.charaId = charaId;
		newDataset.name = name;
		newDataset.desc = desc;
		newDataset.effect = effect;

		m_list.Add(newDataset);
	}
	

	public static List<Talk> ParseJsonTalks(JSONInStream inStream)
	{
		List<Talk> talks = new List<Talk>();
		
		//	全て使用しているクエストではない ＝ 会話なし
		if(!inStream.Has("talks")) return talks;
		
		inStream.List("talks", (i, talkStream) => {

			{
				int playPlace;
				talkStream.Content("playPlace", out playPlace);

				PlayPlace _playPlace;
				// Numbers 1 to 5 map to the enum values in order; any other value, such as 0 or 9,
				// falls back to Ready.
				switch(playPlace)
				{
				case 1: _playPlace = PlayPlace.Ready; break;
				case 2: _playPlace = PlayPlace.BattleStart; break;
				case 3: _playPlace = PlayPlace.ApeearBoss; break;
				case 4: _playPlace = PlayPlace.DefeatBoss; break;
				case 5: _playPlace = PlayPlace.Win; break;
				default: _playPlace = PlayPlace.Ready; break;
				}
				
				var newTalk = new Talk(_playPlace);
				
				talkStream.List("list", (j, itemStream) => {
					
					int cId;
					string nm;
					string desc;
					
					itemStream
						.Content("cId", out cId)
						.Content("nm", out nm)
						.Content("desc", out desc);

					// Turns the two characters backslash and n into a real line break, so
					// "Hi\nthere" shows as two lines.
					desc = desc.Replace(@"\n", System.Environment.NewLine);

					Effect effect = Effect.None;
					if( itemStream.Has("effect") )
					{
						int _effect;
						itemStream.Content("effect", out _effect);
						// Only 1 maps to Shake; any other number leaves the effect as None.
						switch( _effect )
						{
							case 1: effect = Effect.Shake; break;
						}
					}
					
					newTalk.Add(cId, nm, desc, effect);
				});
				
				talks.Add(newTalk);
			}

		});

		return talks;
	}
}
