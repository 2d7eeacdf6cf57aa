/*
 * Acts as a single, lazily created holder that loads character thumbnails, full bodies and
 * bust-ups, and plays character voice lines. The Load* methods share _LoadCharaSpriteInternal,
 * which checks a set of character ids already fetched once. An id not in the set is loaded
 * asynchronously and then added. An id in the set is loaded synchronously and handed back within
 * the same call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Common
{
    public class CharaManager
    {
        private static CharaManager m_Instance;
        /// <summary>
        /// Keyed by character id alone, so a finished load of any sprite type sends later loads of
        /// every type for that id down the synchronous path.
        /// </summary>
        private HashSet<int> m_cashedCIIdSet = new HashSet<int>();

        private static string m_bodyUrl = "chara/only/";


        /// <summary>
        /// Creates and initialises the instance on the first call only. The id set therefore lasts
        /// until ClearCashedCIID.
        /// </summary>
        public static CharaManager GetInstance()
        {
            if (m_Instance == null)
            {
                m_Instance = new CharaManager();
                m_Instance.Init();

            }
            return m_Instance;
        }

        public static CharaManager I { get { return GetInstance(); } }

        protected void Init()
        {
            m_cashedCIIdSet.Clear();
        }

        public bool AddCashedCIId(int cIId)
        {
            return m_cashedCIIdSet.Add(cIId);
        }

        public bool ContainsCashedCIId(int cIId)
        {
            return m_cashedCIIdSet.Contains(cIId);
        }

        /// <summary>
        /// After clearing, the next load of each id goes asynchronous again.
        /// </summary>
        public void ClearCashedCIID()
        {
            m_cashedCIIdSet.Clear();
        }

        /// <summary>
        /// Unlike the other getters, this reads from Ast.CharaThumbs and casts the loaded object to
        /// Sprite, which throws if it is some other type.
        /// </summary>
        public Sprite GetCharaThumbSprite(int cIId)
        {
            return (Sprite)AstHelper.Load(Ast.CharaThumbs, cIId);
        }

        public Sprite GetCharaThumbSpriteFromCharacters(int cIId)
        {
            return AstHelper.LoadFromCharaAsSprite(Ast.Characters, cIId, AstHelper.CharactersType.Thumbnail);
        }

		public Sprite GetCharaThumbBigSpriteFromCharacters(int cIId)
		{
			return AstHelper.LoadFromCharaAsSprite(Ast.Characters, cIId, AstHelper.CharactersType.ThumbnailBig);
		}

        public Sprite GetCharaBodySprite(int cIId)
        {
            return AstHelper.LoadFromCharaAsSprite(Ast.Characters, cIId, AstHelper.CharactersType.Full);
        }

        public void LoadCharaThumbSprite(int cIId, SpriteRenderer sr, System.Action<Sprite> callback = null)
        {
            _LoadCharaSpriteInternal(cIId, sr, callback, AstHelper.CharactersType.Thumbnail);
        }

        public void LoadCharaThumbBigSprite(int cIId, SpriteRenderer sr, System.Action<Sprite> callback = null)
        {
            _LoadCharaSpriteInternal(cIId, sr, callback, AstHelper.CharactersType.ThumbnailBig);
        }

        public void LoadCharaBodySprite(int cIId, SpriteRenderer sr, System.Action<Sprite> callback = null)
        {
            _LoadCharaSpriteInternal(cIId, sr, callback, AstHelper.CharactersType.Full);
        }

        public void LoadCharaBustUpSprite(int cIId, SpriteRenderer sr, System.Action<Sprite> callback = null)
        {
            _LoadCharaSpriteInternal(cIId, sr, callback, AstHelper.CharactersType.BustUP);
        }

        /// <summary>
        /// Shared by the four Load* wrappers. In both branches sr.sprite is assigned before the
        /// callback runs, and the callback receives that same sprite.
        /// </summary>
        private void _LoadCharaSpriteInternal(int cIId, SpriteRenderer sr, System.Action<Sprite> callback, AstHelper.CharactersType astType)
        {

                if (ContainsCashedCIId(cIId))
                {
                    sr.sprite = AstHelper.LoadFromCharaAsSprite(Ast.Characters, cIId, astType);

                    if (callback != null)
                    {
                        callback(sr.sprite);
                    }
                }
                else
                {
                    // First load of this id: the renderer changes only when the async loader
                    // invokes the delegate. The id is marked inside it, so only calls made after
                    // completion take the synchronous path.
                    AstHelper.LoadFromCharaAsSpriteAsync(Ast.Characters, cIId, astType, delegate(Sprite sprite)
                    {
                        AddCashedCIId(cIId);
                        sr.sprite = sprite;

                        if (callback != null)
                        {
                            callback(sprite);
                        }
                    });
                }
            
        }


		public Sprite GetCharaBustUPSprite(int cIId)
		{
			return AstHelper.LoadFromCharaAsSprite(Ast.Characters, cIId, AstHelper.CharactersType.BustUP);
		}

        /// <summary>
        /// Reads the SpriteRenderer from gObj and always loads synchronously, without consulting or
        /// updating the id set.
        /// </summary>
        public void LoadCharaBodySprite(GameObject gObj, int cIId, System.Action<Sprite> callback)
        {
            SpriteRenderer sr = gObj.GetComponent<SpriteRenderer>();
            sr.sprite = AstHelper.LoadFromCharaAsSprite(Ast.Characters, cIId, AstHelper.CharactersType.Full);

            if (callback != null)
            {
                callback(sr.sprite);
            }
        }


        /// <summary>
        /// The voice methods differ only in the CharaVoiceType they pass, and each call loads its
        /// clip synchronously.
        /// </summary>
        public void PlayCharaVoiceGacha(int cIId)
        {

			App.PlayVoiceWithBgmVolumeDown(AstHelper.LoadFromCharaAsVoice(Ast.Characters, cIId, AstHelper.CharaVoiceType.Gacha));
        }

        public void PlayCharaVoiceGreeting(int cIId)
        {
			App.PlayVoiceWithBgmVolumeDown(AstHelper.LoadFromCharaAsVoice(Ast.Characters, cIId, AstHelper.CharaVoiceType.Greeting));
        }

        public void PlayCharaVoiceRetreat(int cIId)
        {
			App.PlayVoiceWithBgmVolumeDown(AstHelper.LoadFromCharaAsVoice(Ast.Characters, cIId, AstHelper.CharaVoiceType.Retreat));
        }

        public void PlayCharaVoiceSally(int cIId)
        {
			App.PlayVoiceWithBgmVolumeDown(AstHelper.LoadFromCharaAsVoice(Ast.Characters, cIId, AstHelper.CharaVoiceType.Sally));
        }

        public void PlayCharaVoiceSkill(int cIId)
        {
			App.PlayVoiceWithBgmVolumeDown(AstHelper.LoadFromCharaAsVoice(Ast.Characters, cIId, AstHelper.CharaVoiceType.Skill));
        }

        public void PlayCharaVoiceWin(int cIId)
        {
			App.PlayVoiceWithBgmVolumeDown(AstHelper.LoadFromCharaAsVoice(Ast.Characters, cIId, AstHelper.CharaVoiceType.Win));
        }
    }

}
