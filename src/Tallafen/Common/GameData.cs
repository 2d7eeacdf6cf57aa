/*
 * Plain in-memory holder for shared game state: per-kind caches of exAtlas keyed by int, JSON
 * objects for quest, battle, unit and push data, a registration-id request flag and the episode
 * list. When asset bundles are downloaded, OnChangeAssetBundle clears the atlas cache whose bundle
 * name matches, so later lookups do not reuse stale atlases.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Tallafen.Common
{
    public class GameData
    {
        /// <summary>
        /// Exactly three keys are created in the constructor, and the clear and match methods only
        /// go over these keys.
        /// </summary>
        private Dictionary<Ast, Dictionary<int, exAtlas>> m_FarmAtlasDict;

        private JSONObject m_QuestData;
        private JSONObject m_BattleData;
        private JSONObject m_UnitData;


        private JSONObject m_NativePushData;

        /// <summary>
        /// Starts true, so a registration id is requested until something sets this to false.
        /// </summary>
        private bool m_IsNeedRequestRegistrationId;


		/// <summary>
		/// Stays null until the setter is used, and getEpisodeInfo then returns null.
		/// </summary>
		private List<Tallafen.Episode.EpisodeInfo> m_episodeInfos;

        public GameData()
        {
            m_FarmAtlasDict = new Dictionary<Ast, Dictionary<int, exAtlas>>(){
                {Ast.FarmGolemAtlas, new Dictionary<int, exAtlas>()},
                {Ast.FarmItemAtlas, new Dictionary<int, exAtlas>()},
                {Ast.FarmBgAtlas, new Dictionary<int, exAtlas>()},
            };


            m_QuestData = new JSONObject();
            m_BattleData = new JSONObject();
            m_UnitData = new JSONObject();

            m_NativePushData = new JSONObject();

            m_IsNeedRequestRegistrationId = true;
        }

        public Dictionary<Ast, Dictionary<int, exAtlas>> FarmAtlasDict { get { return m_FarmAtlasDict; } }


        public void ReleaseFarmCache()
        {
            // Empties every per-kind cache before asking Unity to unload assets, so atlases held
            // only by these dictionaries become eligible for unloading.
            foreach(var info in m_FarmAtlasDict.Values)
            {
                info.Clear();
            }
			Resources.UnloadUnusedAssets();
        }


        public void OnChangeAssetBundle( List<BundleInfo> downloadList )
        {
            // Each downloaded bundle is checked on its own, so several atlas kinds can be cleared
            // in one call.
            foreach( var info in downloadList )
            {
                if( CheckFarmAtlas( info ) )
                {
					continue;
                }
            }
        }



        private bool CheckFarmAtlas( BundleInfo info )
        {
            foreach( var ast in m_FarmAtlasDict.Keys )
            {
                // A match is decided by comparing the bundle's escaped name with the name built
                // from the atlas key. The first match clears that cache and stops the search.
                if( info.escapedName == AstHelper.Create( ast ).ToName() )
                {
                    m_FarmAtlasDict[ ast ].Clear();
                    return true;
                }
            }
            return false;
        }

        public JSONObject QuestData { get { return m_QuestData; } }
        public JSONObject BattleData { get { return m_BattleData; } }
        public JSONObject UnitData { get { return m_UnitData; } }

        public JSONObject NativePushData { get { return m_NativePushData; } }

        public bool IsNeedRequestRegistrationId { get { return m_IsNeedRequestRegistrationId; } set { m_IsNeedRequestRegistrationId = value; } }

		public List<Tallafen.Episode.EpisodeInfo> episodeInfos { get{ return m_episodeInfos; } set{ m_episodeInfos = value; } }

		public Tallafen.Episode.EpisodeInfo getEpisodeInfo( int sectionId, int episodeNo )
		{
			if( m_episodeInfos == null )
			{
				return null;
			}
			
			// Linear search that returns the first entry with both the same section id and the
			// same episode number, or null if none matches.
			foreach( Tallafen.Episode.EpisodeInfo episodeInfo in m_episodeInfos )
			{
				if( episodeInfo.episode.sectionId == sectionId && episodeInfo.episode.episodeNo == episodeNo )
				{
					return episodeInfo;
				}
			}
			
			return null;
		}

        public void SetGameData(JSONObject data)
        {
           
        }

        public void SetNativePushData(JSONObject data)
        {
            // Stores the given object itself and replaces the empty object made in the
            // constructor.
            m_NativePushData = data;
        }

    }

}
