/*
 * Shows one partner's deck on the co-op ready screen. Init hides everything. Show builds one
 * character view per configured slot on its first call, then fills each view from the model whose
 * posNo matches the view's Id. UpdateCharacter changes single slots after that. Waiting swaps the
 * deck for the placeholder panel, PrepareOk marks the deck ready and disables its views, and Hide
 * turns all of it off. Init has to run first, because it sets up the placeholder and the
 * preparation sprite. Prepared is read from whether that sprite's object is active.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Common;
using Tallafen.Coop;

namespace Tallafen.Quest.Coop {
    public class CoopCharaReadyView_PartnerDeck : MonoBehaviour {
        /// <summary>
        /// Wraps the character prefab in a serializable class. Show instantiates it once per entry
        /// in m_CharacterInfos.
        /// </summary>
        [System.Serializable]
        class Prefab {
            public CoopCharaReadyView_Character character;
        }
        [SerializeField]
        Prefab m_prefab;

        /// <summary>
        /// Settings for one slot: the transform a character view is parented to, and the State
        /// passed to that view's Init. The order of the list fixes the slot ids, starting at 1.
        /// </summary>
        [System.Serializable]
        class CharacterInfo {
            public Transform charaField;
            public CoopCharaReadyView_Character.State state;
        }

        [SerializeField]
        List<CharacterInfo> m_CharacterInfos;

        [SerializeField]
        CoopCharaReadyView_Prepare m_PreparationSprite;

        [SerializeField]
        Transform m_Deck;

        [SerializeField]
        CoopCharaReadyView_PartnerDeck_None m_None;

        /// <summary>
        /// Stays as it was when Show gets a non-positive id. Waiting sets it back to 0.
        /// </summary>
        [SerializeField]
        int m_UserId = 0;

        [SerializeField]
        int m_DeckNo = 0;

        public int UserId { get { return m_UserId; } }

        public int DeckNo { get { return m_DeckNo; } }

        public bool Prepared { get { return m_PreparationSprite.IsShowing; } }

        /// <summary>
        /// Rebuilt by each Show and holds only the slots that had a model. UpdateCharacter does not
        /// touch it.
        /// </summary>
        List<CoopUserChara> m_Characters;
        /// <summary>
        /// Filled only on the first Show and reused after that, so each slot's view is created
        /// once.
        /// </summary>
        List<CoopCharaReadyView_Character> m_CharacterViews = new List<CoopCharaReadyView_Character>();
        public List<CoopCharaReadyView_Character> CharacterViews { get { return m_CharacterViews; } }

        public void Init() {
            m_Deck.gameObject.SetActive(false);
            m_None.Init();
            m_PreparationSprite.Init();
            gameObject.SetActive(false);
        }

        public void Show(int userId, int deckNo, List<Coop_Model_Chara> charaModels) {
            // A non-positive id keeps the earlier one. For example, Show(0, ...) after Show(42,
            // ...) leaves UserId at 42.
            if( 0 < userId ) {
                m_UserId = userId;
            }

            m_DeckNo = deckNo;

            if( m_CharacterViews.Count == 0 ) {
                for( int i = 0; i < m_CharacterInfos.Count; i++ ) {
                    CoopCharaReadyView_Character t_chara = Instantiate( m_prefab.character ) as CoopCharaReadyView_Character;
                    t_chara.gameObject.name = string.Format( "Chara_{0}", i + 1 );
                    t_chara.transform.parent = m_CharacterInfos[i].charaField;
                    t_chara.transform.localPosition = Vector3.zero;
                    t_chara.transform.SetLocalPositionZ( -10 );
                    t_chara.transform.localScale = Vector3.one;

                    // Ids start at 1. The view under m_CharacterInfos[0] gets Id 1 and matches
                    // models with posNo 1.
                    t_chara.Init( ( i + 1 ), m_CharacterInfos[i].state );
                    m_CharacterViews.Add( t_chara );
                }
            }

            m_Characters = new List<CoopUserChara>();

            foreach( var view in m_CharacterViews ) {
                // When several models share a posNo, only the first is used. A slot with no model
                // is cleared with Show(null) and left out of m_Characters.
                var charas = charaModels.Where( c => c.posNo == view.Id );
                if( charas.Count() == 0 ) {
                    view.Show( null );
                    continue;
                }

                var t_chara = charas.First();

                // The view gets a new CoopUserChara with the model's fields copied into it, not
                // the model itself.
                CoopUserChara t_userChara = new CoopUserChara();
                t_userChara.ucId = t_chara.ucId;
                t_userChara.chara = new CoopChara();
                t_userChara.chara.id = t_chara.id;
                t_userChara.chara.cIId = t_chara.cIId;
                t_userChara.chara.type = t_chara.type;
                t_userChara.chara.r = t_chara.r;

                view.Show( t_userChara );
                m_Characters.Add( t_userChara );
            }

            gameObject.SetActive( true );
            m_Deck.gameObject.SetActive( true );
            m_None.Hide();

        }

        /// <summary>
        /// Walks the models, not the views. A model whose posNo has no view is ignored, a view with
        /// no model keeps what it showed, and a model with id 0 empties its slot.
        /// </summary>
        public void UpdateCharacter(List<Coop_Model_Chara> charaModels) {
            foreach( var model in charaModels ) {
                var charas = m_CharacterViews.Where( c => c.Id == model.posNo );
                if( 0 < charas.Count() ) {
                    var view = charas.First();

                    if( model.id == 0 ) {
                        view.Show( null );
                    } else {
                        CoopUserChara t_userChara = new CoopUserChara();
                        t_userChara.ucId = model.ucId;
                        t_userChara.chara = new CoopChara();
                        t_userChara.chara.id = model.id;
                        t_userChara.chara.cIId = model.cIId;
                        t_userChara.chara.type = model.type;
                        t_userChara.chara.r = model.r;

                        view.Show( t_userChara );
                    }
                }
            }
        }

        /// <summary>
        /// Puts the panel in its waiting form: the deck and the ready mark are hidden, the None
        /// panel is shown, and UserId is reset to 0.
        /// </summary>
        public void Waiting() {
            m_UserId = 0;
            gameObject.SetActive( true );
            m_Deck.gameObject.SetActive( false );
            m_PreparationSprite.Hide();
            m_None.Show();
        }
        /// <summary>
        /// Prepared turns true at once, because the sprite's object is activated before its fade
        /// begins. Every character view is then disabled.
        /// </summary>
        public void PrepareOk() {
            m_PreparationSprite.Show();
            m_CharacterViews.ForEach( delegate( CoopCharaReadyView_Character view ) {
                view.SetEnabled( false );
            } );
        }
        public void Hide() {
            m_Deck.gameObject.SetActive( false );
            m_None.Hide();
            gameObject.SetActive( false );
            m_PreparationSprite.Hide();
        }
    }
}
