/*
 * Renders one character tile (portrait, unit-type icon, rarity stars, evolution mark and level
 * digits) from data that may come from server JSON, a gacha Chara, a battle Unit or friend info.
 * Each route first copies its source into the shared CharaThumbInfo and then draws from it through
 * CommonShow and, on some routes, EvolutionShow. When built for a UnitController list,
 * SetThumbnailFlg works out leader, deck, same-character and same-skill flags, and
 * _SetCompoBaseFlag adds composition-base flags. CheckEnableSelect turns these flags into the fade
 * overlay, and _ShowErrorPopup turns them into a message when a faded tile is tapped. OnSelect
 * routes a tap to the controller according to its list state, so the flags must be computed before
 * a tap arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Gacha.Data;
using System.Linq;
using Tallafen.Units;
using Tallafen.Status;
using Tallafen.Quest;
using Chara = Tallafen.Gacha.Data.Chara;

namespace Tallafen.Common
{
    /// <summary>
    /// A slide-list tile component. OnSelect overrides the listener's selection hook, and the
    /// private flag fields carry state from SetThumbnailFlg and setCharaThumbInfo to
    /// CheckEnableSelect and _ShowErrorPopup.
    /// </summary>
    public class CharaThumbCommon : SlideListEventListener
    {
        /// <summary>
        /// Every Init, Show and setCharaThumbInfo path writes into this one instance, so fields a
        /// path does not set keep whatever an earlier call left. InitCompoTutorialInfo replaces it
        /// with the caller's object.
        /// </summary>
        [SerializeField]
        CharaThumbInfo m_charaThumbInfo = new CharaThumbInfo();
        /// <summary>
        /// Returns the live instance rather than a copy, so callers such as the collection detail
        /// view see later edits made by this tile.
        /// </summary>
        public CharaThumbInfo charaThumbInfo {
            get {
                return m_charaThumbInfo;
            }
        }
        /// <summary>
        /// Set by CommonShow from the final sprite's texture width; it stays zero until CommonShow
        /// has run at least once.
        /// </summary>
        public float imageWidth { get; private set; }
        /// <summary>
        /// Reset and recomputed on each SetThumbnailFlg call: leader is a match against the "lUCI"
        /// value, the two Include flags cover this exact copy, and the two SameChara flags cover
        /// any copy with the same character id.
        /// </summary>
        private bool leaderIncludeFlg = false;
        private bool nowDeckIncludeFlg = false;
        private bool allDeckIncludeFlg = false;
        private bool nowSameCharaFlg = false;
        private bool allSameCharaFlg = false;
        /// <summary>
        /// selectUserCharaFlg means this tile is the current base itself; selectCharaFlg means it
        /// shares the base's character id.
        /// </summary>
        private bool selectUserCharaFlg = false;
        private bool selectCharaFlg = false;
        /// <summary>
        /// These three start true and change only when _SetCompoBaseFlag runs in SELECT with the
        /// COMPO field, so in any other state their last values are kept.
        /// </summary>
        private bool compoBaseSameChara = true;
        private bool compoBaseSameSkill = true;
        private bool compoBaseSameRarityLvMax = true;
        /// <summary>
        /// Set when the skill id equals the base's skill id, and also for special-head characters
        /// whenever a base is chosen.
        /// </summary>
        private bool sameSkillFlg = false;
        /// <summary>
        /// The four full-mode flags are computed only by the two-argument setCharaThumbInfo; the
        /// other overloads leave their previous values in place.
        /// </summary>
        private bool fullCompoMode = false;
        private bool fullLevelMode = false;
        private bool fullLevelCompMode = false;
        private bool fullSkillLevelMode = false;
        /// <summary>
        /// Set to true only in CheckEnableSelect, for special-head characters; _ShowErrorPopup
        /// checks it first in CHANGE, ADD and SELECT.
        /// </summary>
        private bool skillCharaFlg = false;
        /// <summary>
        /// Set by _SetCompoBaseFlag when some other copy that matches this tile is the leader, is
        /// locked or sits in a deck; _ShowErrorPopup uses them to explain a COMPO fade.
        /// </summary>
        private bool compoCoopLeader = false;
        private bool compoCoopLock = false;
        private bool compoCoopDeck = false;
        /// <summary>
        /// True only in MATERIAL state when the base's skill is already at max and this tile is a
        /// special-head character; it fades the tile.
        /// </summary>
        private bool compoCoopBaseSkillLevelMax = false;
		/// <summary>
		/// The "uNo" slot number of this copy in the currently selected deck, or 0 when it is not
		/// there. OnSelect passes it on as convertDeckUnitNumber.
		/// </summary>
		private int m_DeckNo = 0;

		[SerializeField]
        GameObject m_bg;
        [SerializeField]
        GameObject m_checkIcon;
        /// <summary>
        /// Fallback portrait for tiles with no image id. Its texture width also sizes the evolution
        /// particles in SetScale.
        /// </summary>
        [SerializeField]
        Sprite m_blankIcon;
        [SerializeField]
        GameObject m_Fade;
        [SerializeField]
        GameObject m_lockIcon;
        [SerializeField]
        GameObject m_newIcon;
        [SerializeField]
        GameObject m_partyIcon;
        [SerializeField]
        GameObject m_sameCharaIcon;
        /// <summary>
        /// Star objects in order. SetVisualRarityVal activates the first N of them.
        /// </summary>
        [SerializeField]
        List<GameObject> m_rarityIcons;
        [SerializeField]
        TextMesh m_param;
        [SerializeField]
        GameObject m_level;
        [SerializeField]
        GameObject m_atk;
        [SerializeField]
        GameObject m_hp;
        [SerializeField]
        SpriteRenderer m_unitIcon;
        [SerializeField]
        SpriteRenderer m_evoIcon;
        /// <summary>
        /// Index i belongs to unit type i + 1. EvolutionShow turns on at most the matching one.
        /// </summary>
        [SerializeField]
        List<GameObject> m_evoEffects;
        [SerializeField]
        GameObject m_voice;
        [SerializeField]
        GameObject m_lv;
        /// <summary>
        /// Despite their names, ShowLevel fills these three slots with the level's first, second
        /// and third digit from the left.
        /// </summary>
        [SerializeField]
        SpriteRenderer m_lvNum100;
        [SerializeField]
        SpriteRenderer m_lvNum10;
        [SerializeField]
        SpriteRenderer m_lvNum1;
        /// <summary>
        /// Index 0 is the checked look and index 1 the unchecked look, as used by SelectShow and
        /// SelectHide.
        /// </summary>
        [SerializeField]
        List<Sprite> m_checkSprites;
        /// <summary>
        /// Indexed by evo - 1, so it needs at least as many entries as the highest evo value shown.
        /// </summary>
        [SerializeField]
        List<Sprite> m_evoSprites;
        /// <summary>
        /// Digit sprites indexed by the digit value 0–9, so all ten entries are needed.
        /// </summary>
        [SerializeField]
        public List<Sprite> m_lvNumSprites;



        /// <summary>
        /// Null unless a UnitController Init, InitAtCollection or InitCompoTutorialInfo assigned
        /// it. CheckEnableSelect, OnSelect and _ShowErrorPopup dereference it, while
        /// setCharaThumbInfo checks for null.
        /// </summary>
        UnitController m_controller = null;
        StatusController m_statusController = null;
        /// <summary>
        /// Snapshots passed in by the UnitController Init. SetThumbnailFlg and _SetCompoBaseFlag
        /// scan them, so they reflect the data at Init time, not later changes.
        /// </summary>
        JSONObject m_UserCharasJson;
        JSONObject m_UserDecksJson;
        JSONObject m_MyModelJson;

        /// <summary>
        /// When set, OnSelect calls only this and skips the fade check and all controller routing.
        /// </summary>
        public System.Action OnTouchCallback = null;

        /// <summary>
        /// Display-only setup: draws the portrait and level digits, hides lock, party and
        /// parameters, and turns off this tile's collider so that touches go to the voice child.
        /// That child's SlideListEventHandler is pointed back at this object.
        /// </summary>
        public void Init(JSONObject userChara, bool packingFlg = false)
        {
            JSONObject chara = userChara.GetField("chara");

            setCharaThumbInfo(userChara, chara);
            CommonShow(packingFlg);
            // ShowLevel runs after CommonShow and hides the evolution icon, so on this route the
            // level digits take the evolution mark's place.
            ShowLevel();
            m_lockIcon.SetActive(false);
            m_partyIcon.SetActive(false);
            hideParam();
            
            GetComponent<BoxCollider2D>().enabled = false;
            SlideListEventHandler sleh = m_voice.GetComponent<SlideListEventHandler>();
            sleh.controller = this.gameObject;
        }

        /// <summary>
        /// m_controller is assigned before setCharaThumbInfo because that method reads the
        /// controller's list state to compute compoCoopBaseSkillLevelMax. The JSON snapshots must
        /// be in place before SetThumbnailFlg, which reads all three.
        /// </summary>
        public void Init(UnitController controller, JSONObject userChara, JSONObject userCharas, JSONObject userDecks, JSONObject my)
        {
            m_controller = controller;
            JSONObject chara = userChara.GetField("chara");
            m_UserCharasJson = userCharas;
            m_UserDecksJson = userDecks;
            m_MyModelJson = my;

            setCharaThumbInfo(userChara, chara);
            CommonShow(true);
            EvolutionShow();
            if (m_charaThumbInfo.locked)
            {
                m_lockIcon.gameObject.SetActive(true);
            }
            else
            {
                m_lockIcon.SetActive(false);
            }
            // Writes the numbers into each parameter's child named "Value" now. showParam later
            // only switches which of these objects is visible.
            m_level.transform.FindChild("Value").GetComponent<TextMesh>().text = m_charaThumbInfo.level.ToString();
            m_atk.transform.FindChild("Value").GetComponent<TextMesh>().text = m_charaThumbInfo.atk.ToString();
            m_hp.transform.FindChild("Value").GetComponent<TextMesh>().text = m_charaThumbInfo.hp.ToString();
            // Computes the flags, places the party icon and applies the fade. Without it,
            // CheckEnableSelect and the error popups would work from stale or default flags.
            SetThumbnailFlg();

        }

        /// <summary>
        /// Status-screen setup. It keeps m_controller as it was, so compoCoopBaseSkillLevelMax is
        /// computed only if a UnitController was assigned earlier.
        /// </summary>
        public void Init(StatusController controller, JSONObject userChara, JSONObject userDecks)
        {
            m_statusController = controller;
            m_UserDecksJson = userDecks;
            JSONObject chara = userChara.GetField("chara");

            setCharaThumbInfo(userChara, chara);
            CommonShow(true);
            EvolutionShow();
            if (m_charaThumbInfo.locked)
            {
                m_lockIcon.gameObject.SetActive(true);
            }
            else
            {
                m_lockIcon.SetActive(false);
            }
            m_level.transform.FindChild("Value").GetComponent<TextMesh>().text = m_charaThumbInfo.level.ToString();
            m_atk.transform.FindChild("Value").GetComponent<TextMesh>().text = m_charaThumbInfo.atk.ToString();
            m_hp.transform.FindChild("Value").GetComponent<TextMesh>().text = m_charaThumbInfo.hp.ToString();
            // Takes the first deck whose "id" equals the controller's userDeckNumber. ElementAt(0)
            // requires such a deck to exist.
            JSONObject thisUserDeck = (JSONObject)m_UserDecksJson.list.ToArray().Where(j => ((JSONObject)j).GetField("id").n == controller.userDeckNumber).ElementAt(0);
            JSONObject deckUnits = thisUserDeck.GetField("units");
            // Counts the slots in that deck holding this copy. Only a count of exactly 1 shows the
            // party badge; 0 hides it, and so would any larger count.
            int includeCounter = deckUnits.list.ToArray().Where(j => ((JSONObject)j).GetField("ucId").n == m_charaThumbInfo.ucId).Count();
            if (includeCounter == 1)
            {
                m_partyIcon.SetActive(true);
                if (m_charaThumbInfo.locked)
                {
                    // Locked tiles move the badge to the lower spot (37, -12, -15) that
                    // SetThumbnailFlg also uses. Unlocked tiles keep whatever position the badge
                    // already had.
                    m_partyIcon.transform.localPosition = new Vector3(37.0f, -12.0f, -15.0f);
                }
            }
            else
            {
                m_partyIcon.SetActive(false);
            }
            // Applies the status-screen fade rule; the UnitController fade logic is not used on
            // this route.
            _CheckEnableSelectInStatus();
        }

        /// <summary>
        /// Builds a collection cell. An entry with an "id" field is drawn and made tappable;
        /// anything else, null included, becomes a blank cell with image id 0 and its collider off,
        /// so it cannot be tapped.
        /// </summary>
        public void InitAtCollection(UnitController controller, JSONObject collections, int cId)
        {
            m_controller = controller;

            hideParam();
            if (collections != null && collections.HasField("id"))
            {
                JSONObject chara = collections.GetField("chara");
                // The chara-only overload leaves level, evo and maxEvoLevel as they were, and
                // EvolutionShow then draws from those earlier values.
                setCharaThumbInfo(chara);
                CommonShow(true);
                EvolutionShow();
                if (collections.HasField("cv"))
                {
                    // The voice actor comes from the collection entry's own "cv" field, not from
                    // the chara object.
                    m_charaThumbInfo.voiceActor = collections.GetField("cv").str;
                }
                m_lockIcon.SetActive(false);
                m_partyIcon.SetActive(false);

                // With the collider on, a tap reaches OnSelect, which in the Collection list state
                // opens the detail view for this tile's info.
                GetComponent<BoxCollider2D>().enabled = true;
            }
            else
            {
                m_charaThumbInfo.cIId = 0;
                // Sets the blank sprite directly without CommonShow, so imageWidth is not updated
                // on this path.
                GetComponent<SpriteRenderer>().sprite = m_blankIcon;
                m_unitIcon.gameObject.SetActive(false);
                // Zero hides every star.
                SetVisualRarityVal(0);
                m_lockIcon.SetActive(false);
                m_partyIcon.SetActive(false);
                GetComponent<BoxCollider2D>().enabled = false;
            }
        }

        /// <summary>
        /// Scales the tile uniformly and grows every evolution particle to match the blank icon's
        /// width plus 5. For example, a 100-pixel blank icon at scale 0.8 gives a start size of
        /// (100 + 5) × 0.8 = 84.
        /// </summary>
        public void SetScale(float scale)
        {
            this.transform.localScale = Vector3.one * scale;
            float size = (m_blankIcon.textureRect.width + 5) * scale;
            for (var i=0; i<m_evoEffects.Count; i++)
            {
                ParticleSystem ps = m_evoEffects[i].GetComponent<ParticleSystem>();
                ps.startSize = size;
            }
            
        }

        /// <summary>
        /// Shows master data only. No user copy, level or evolution is involved, and the parameter
        /// panel is hidden.
        /// </summary>
        public void ShowChara(JSONObject chara)
        {
            setCharaThumbInfo(chara);
            CommonShow(true);
            m_lockIcon.SetActive(false);
            m_partyIcon.SetActive(false);
            hideParam();
        }

        /// <summary>
        /// Same as ShowChara(int, int, int) except that CommonShow gets true here, which picks
        /// GetCharaThumbSprite instead of GetCharaThumbSpriteFromCharacters as the sprite source.
        /// </summary>
        public void ShowPresentChara(int charaImageId, int charaType, int charaRarity)
        {
            m_charaThumbInfo.cIId = charaImageId;
            m_charaThumbInfo.type = charaType;
            m_charaThumbInfo.rarity = charaRarity;
            CommonShow(true);
            m_lockIcon.SetActive(false);
            m_partyIcon.SetActive(false);
            hideParam();

        }

        /// <summary>
        /// The image id, type and rarity are written straight into the info object, and its other
        /// fields keep their earlier values.
        /// </summary>
        public void ShowChara(int charaImageId, int charaType, int charaRarity)
        {
            m_charaThumbInfo.cIId = charaImageId;
            m_charaThumbInfo.type = charaType;
            m_charaThumbInfo.rarity = charaRarity;
            CommonShow(false);

            m_lockIcon.SetActive(false);
            m_partyIcon.SetActive(false);
            hideParam();
        }

        /// <summary>
        /// Battle-preparation tile: after drawing, the object and all of its children move to the
        /// "BattleUI" layer and the collider is disabled, so the tile itself takes no touches.
        /// </summary>
        public void ShowReadyChara(Unit unit)
        {
            setCharaThumbInfo(unit);
            CommonShow(false);

            m_lockIcon.SetActive(false);
            m_partyIcon.SetActive(false);
            hideParam();


            gameObject.layer = LayerMask.NameToLayer("BattleUI");
            Util.ChangeLayersRecursively(gameObject.transform, "BattleUI");
            GetComponent<BoxCollider2D>().enabled = false;
        }

        /// <summary>
        /// Gacha result tile: the voice button is shown, the whole hierarchy moves to the "Gacha2D"
        /// layer, and the scale is fixed at 0.8, replacing any earlier SetScale.
        /// </summary>
        public void ShowGachaChara(Chara chara)
        {
            setCharaThumbInfo(chara);
            CommonShow(true);

            m_lockIcon.SetActive(false);
            m_partyIcon.SetActive(false);
            hideParam();
            m_voice.SetActive(true);

            gameObject.layer = LayerMask.NameToLayer("Gacha2D");
            Util.ChangeLayersRecursively(gameObject.transform, "Gacha2D");
            GetComponent<BoxCollider2D>().enabled = false;
            // Only the transform is scaled here; the particle sizes that SetScale adjusts are left
            // as they were.
            gameObject.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
        }

        /// <summary>
        /// Friend leader tile. The caller's packingData flag decides which sprite source CommonShow
        /// uses, and EvolutionShow draws the friend's evo and max-evolution-level effects.
        /// </summary>
        public void ShowChara(QuestController.FriendInfo friendInfo, bool packingData)
        {
            setCharaThumbInfo(friendInfo);
            CommonShow(packingData);
            EvolutionShow();
            m_lockIcon.SetActive(false);
            m_partyIcon.SetActive(false);
            hideParam();

        }

        /// <summary>
        /// Draws the portrait, type icon and stars from the info object. packingFlg chooses between
        /// the two CharaManager sprite lookups. An image id of 0 or below falls back to the blank
        /// icon. A type of 0 or below hides the type icon and leaves the stars exactly as they
        /// were.
        /// </summary>
        private void CommonShow(bool packingFlg)
        {
            GetComponent<SpriteRenderer>().sprite = m_blankIcon;
            if (m_charaThumbInfo.cIId > 0)
            {
                if (packingFlg)
                {
                    GetComponent<SpriteRenderer>().sprite = CharaManager.I.GetCharaThumbSprite(m_charaThumbInfo.cIId);
                }
                else
                {
                    GetComponent<SpriteRenderer>().sprite = CharaManager.I.GetCharaThumbSpriteFromCharacters(m_charaThumbInfo.cIId);
                }
            }
            else
            {
                GetComponent<SpriteRenderer>().sprite = m_blankIcon;
            }
            // Measured after the sprite is chosen, so for a blank tile it is the blank icon's
            // width.
            imageWidth = GetComponent<SpriteRenderer>().sprite.textureRect.width;
            if (m_charaThumbInfo.type > 0)
            {
                UnitType unitType = UnitType.GetInstance();
                m_unitIcon.sprite = unitType.GetSprite(m_charaThumbInfo.type, m_charaThumbInfo.rarity);
                m_unitIcon.gameObject.SetActive(true);
            }
            else
            {
                m_unitIcon.gameObject.SetActive(false);
            }
            if (m_charaThumbInfo.type > 0)
            {
                // Integer division turns the stored rarity into a star count. For example, rarity
                // 45 gives 4 stars, and any rarity below 10 gives none.
                int rarityVal = m_charaThumbInfo.rarity / 10;
                SetVisualRarityVal(rarityVal);
            }
        }

        /// <summary>
        /// m_evoIcon may be unassigned, so it is null-checked. When evo is above 0, the sprite at
        /// index evo - 1 is shown, so evo 3 uses m_evoSprites[2]. The particle effects are handled
        /// separately below.
        /// </summary>
        private void EvolutionShow()
        {
            if ( m_evoIcon != null)
            {
                if (m_charaThumbInfo.evo > 0)
                {
                    Sprite evoImage = m_evoSprites[m_charaThumbInfo.evo - 1];
                    m_evoIcon.sprite = evoImage;
                    m_evoIcon.gameObject.SetActive(true);
                }
                else
                {
                    m_evoIcon.gameObject.SetActive(false);
                }
            }

            if (m_evoEffects.Count>0)
            {
                // Only an exact match between level and maxEvoLevel lights an effect. A level
                // above maxEvoLevel turns all of them off, just as a lower one does.
                if (m_charaThumbInfo.maxEvoLevel == m_charaThumbInfo.level)
                {
                    for (var i = 0; i < m_evoEffects.Count; i++)
                    {
                        // Enables only the effect whose position matches the unit type. For
                        // example, type 2 lights m_evoEffects[1] and turns off every other one.
                        m_evoEffects[i].SetActive(m_charaThumbInfo.type == (i + 1));
                    }
                }
                else
                {
                    for (var i = 0; i < m_evoEffects.Count; i++)
                    {
                        m_evoEffects[i].SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the level as sprite digits read from the left. For example, 7 shows only the first
        /// slot; 85 shows 8 and 5; 120 shows 1, 2 and 0. Level 0 returns at once and leaves every
        /// digit and the m_lv object unchanged.
        /// </summary>
        public void ShowLevel()
        {
            if (m_charaThumbInfo.level == 0) return;
            string level = m_charaThumbInfo.level.ToString();
            if (level.Length >= 1)
            {
                // Slot m_lvNum100 always receives the first digit and is never hidden here, even
                // for a one-digit level.
                m_lvNum100.sprite = m_lvNumSprites[int.Parse(level.Substring(0, 1))];
            }
            if (level.Length >= 2)
            {
                m_lvNum10.gameObject.SetActive(true);
                m_lvNum10.sprite = m_lvNumSprites[int.Parse(level.Substring(1, 1))];
            }
            else
            {
                m_lvNum10.gameObject.SetActive(false);
            }
            if (level.Length >= 3)
            {
                m_lvNum1.gameObject.SetActive(true);
                m_lvNum1.sprite = m_lvNumSprites[int.Parse(level.Substring(2, 1))];
            }
            else
            {
                m_lvNum1.gameObject.SetActive(false);
            }
            m_lv.SetActive(true);
            // The level display replaces the evolution mark, so the icon is hidden once the digits
            // are on.
            m_evoIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// Turns the badge on; nothing in this component turns it off again.
        /// </summary>
        public void ShowNewIcon()
        {
            m_newIcon.SetActive(true);
        }

        /// <summary>
        /// Recomputes the per-copy flags from the stored JSON and the controller's chosen base
        /// (beforeUserCharaId) and selected deck. It then places the party badge, refreshes the
        /// composition flags and applies the fade. _SetCompoBaseFlag must run before
        /// CheckEnableSelect, which reads its results.
        /// </summary>
        public void SetThumbnailFlg()
        {
            JSONObject userCharas = m_UserCharasJson;
            JSONObject userDecks = m_UserDecksJson;
            JSONObject my = m_MyModelJson;
            // The "lUCI" value is compared with this tile's ucId to detect the leader copy.
            int leaderUserId = (int)my.GetField("lUCI").n;

            // Only these flags are cleared here. The compoBase and compoCoop flags are reset
            // inside _SetCompoBaseFlag, and only in the SELECT/COMPO case.
            leaderIncludeFlg = false;
            nowDeckIncludeFlg = false;
            allDeckIncludeFlg = false;
            nowSameCharaFlg = false;
            allSameCharaFlg = false;
            selectUserCharaFlg = false;
            selectCharaFlg = false;
            sameSkillFlg = false;
            m_DeckNo = 0;
            if (charaThumbInfo.ucId == leaderUserId)
            {
                leaderIncludeFlg = true;
            }

            // Placeholders for when no base is chosen (id 0 or below); in that case none of the
            // base comparisons run.
            JSONObject beforeUserCharaJson = new JSONObject();
            JSONObject beforeUserCharaCharaJson = new JSONObject();
            if (m_controller.beforeUserCharaId > 0)
            {
                // Finds the base entry by id in the stored user-chara list. ElementAt(0) requires
                // the base to be present in that snapshot.
                beforeUserCharaJson = (JSONObject)userCharas.list.ToArray().Where(j => ((JSONObject)j).GetField("id").n == m_controller.beforeUserCharaId).ElementAt(0);
                beforeUserCharaCharaJson = beforeUserCharaJson.GetField("chara");
                if ((int)beforeUserCharaJson.GetField("id").n == charaThumbInfo.ucId)
                {
                    selectUserCharaFlg = true;
                }
                if ((int)beforeUserCharaCharaJson.GetField("id").n == charaThumbInfo.cId)
                {
                    selectCharaFlg = true;
                }
                // The base entry must carry "skill" with an "id" here, unlike setCharaThumbInfo,
                // which tolerates a missing skill.
                if ((int)beforeUserCharaJson.GetField("skill").GetField("id").n == m_charaThumbInfo.skillId)
                {
                    sameSkillFlg = true;
                }

                // The head check uses integer division. For example, a cId of 3000105 gives 30,
                // which is compared with DefautlSpecialCharaHeadId. A matching tile counts as
                // same-skill whatever its skill id.
                if (m_charaThumbInfo.cId / 100000 == UnitController.DefautlSpecialCharaHeadId)
                {
                    sameSkillFlg = true;
                }
            }

            // Scans every slot of every deck, because one copy or character can sit in several
            // decks, and the any-deck and selected-deck flags need separate answers.
            foreach (JSONObject userDeck in userDecks.list)
            {
                JSONObject deckUnits = userDeck.GetField("units");
                foreach (JSONObject deckUnit in deckUnits.list)
                {
                    // A ucId of 0 marks an empty slot and is skipped.
                    if (deckUnit.GetField("ucId").n > 0)
                    {
                        // Resolves the slot's copy in the user-chara list by id. ElementAt(0)
                        // requires every deck member to be present in that list.
                        JSONObject userChara = (JSONObject)userCharas.list.ToArray().Where(j => ((JSONObject)j).GetField("id").n == deckUnit.GetField("ucId").n).ElementAt(0);
                        if ((int)userChara.GetField("id").n == m_charaThumbInfo.ucId)
                        {
                            allDeckIncludeFlg = true;
                            // selectUserDeckNumber, not userDeckNumber as used on the status
                            // route, picks the selected deck here.
                            if (userDeck.GetField("id").n == m_controller.selectUserDeckNumber)
                            {
                                nowDeckIncludeFlg = true;
								// "uNo" is optional. When it is missing, m_DeckNo stays 0 even
								// though this copy is in the selected deck.
								if (deckUnit.HasField("uNo")) {
									m_DeckNo = (int)deckUnit.GetField("uNo").n;
								}
                            }
                        }
                        // This matches any copy with the same character id, this tile's own copy
                        // included, so a tile that is itself in a deck also sets the same-chara
                        // flags.
                        if ((int)userChara.GetField("chara").GetField("id").n == m_charaThumbInfo.cId)
                        {
                            allSameCharaFlg = true;
                            if (userDeck.GetField("id").n == m_controller.selectUserDeckNumber)
                            {
                                nowSameCharaFlg = true;
                            }
                        }
                    }
                }
            }

            // In NORMAL, SELECT and MATERIAL the badge marks membership in any deck; in every
            // other list state it marks the selected deck only.
            if (m_controller.currentListState == UnitController.ListState.NORMAL || m_controller.currentListState == UnitController.ListState.SELECT || m_controller.currentListState == UnitController.ListState.MATERIAL)
            {
                m_partyIcon.SetActive(allDeckIncludeFlg);
                if (allDeckIncludeFlg)
                {
                    if (m_charaThumbInfo.locked)
                    {
                        // Locked tiles put the badge at the lower spot (y = -12); unlocked ones
                        // put it at the upper spot (y = 37). Both sit at x = 37 and z = -15.
                        m_partyIcon.transform.localPosition = new Vector3(37.0f, -12.0f, -15.0f);
                    }
                    else
                    {
                        m_partyIcon.transform.localPosition = new Vector3(37.0f, 37.0f, -15.0f);
                    }
                }
            }
            else
            {
                m_partyIcon.SetActive(nowDeckIncludeFlg);
                if (nowDeckIncludeFlg)
                {
                    if (m_charaThumbInfo.locked)
                    {
                        m_partyIcon.transform.localPosition = new Vector3(37.0f, -12.0f, -15.0f);
                    }
                    else
                    {
                        m_partyIcon.transform.localPosition = new Vector3(37.0f, 37.0f, -15.0f);
                    }
                }
            }

            _SetCompoBaseFlag();
            CheckEnableSelect();
        }

        /// <summary>
        /// Returns true when this tile's skill level is maxed, it is not at the level cap with the
        /// limit fully raised, and no free same-character copy exists. When any material mode is
        /// on, no free same-rarity max-level copy may exist either. CheckEnableSelect and
        /// _ShowErrorPopup test it at the same point in their SELECT/COMPO chains, so the fade and
        /// the message agree.
        /// </summary>
        private bool NotExistsCompoCoopCharaBaseSkillMax()
        {
            if (m_controller.IsAnyoneMaterial)
            {
                return (fullSkillLevelMode && !fullLevelCompMode && !compoBaseSameChara && !compoBaseSameRarityLvMax);
            }
            else
            {
                return (fullSkillLevelMode && !fullLevelCompMode && !compoBaseSameChara);
            }
        }

        /// <summary>
        /// Sets the fade overlay for the current list state and returns whether the tile may be
        /// picked. The return turns false only where retBool is assigned, so special-head fades in
        /// CHANGE, ADD and SELECT change only the overlay. OnSelect decides by the overlay, not by
        /// this result. States without a case leave the fade untouched and return true.
        /// </summary>
        public bool CheckEnableSelect()
        {
            bool retBool = true;
            switch (m_controller.currentListState)
            {
                case UnitController.ListState.NORMAL:
                    // Only multiple selection blocks locked, leader and any-deck copies. Single
                    // selection shows every tile unfaded.
                    if (m_controller.ListView.selectType == ListView.SelectType.MULTIPLE)
                    {
                        if (m_charaThumbInfo.locked || allDeckIncludeFlg || leaderIncludeFlg)
                        {
                            m_Fade.SetActive(true);
                            retBool = false;
                        }
                        else
                        {
                            m_Fade.SetActive(false);
                        }
                    }
                    else
                    {
                        m_Fade.SetActive(false);
                    }
                    break;
                case UnitController.ListState.CHANGE:
                    // Faded when this copy is the chosen base, or when another copy of the same
                    // character is already in the selected deck while this copy is not in it and
                    // the base is a different character.
                    if ((nowSameCharaFlg && !selectCharaFlg && !nowDeckIncludeFlg) || selectUserCharaFlg)
                    {
                        m_Fade.SetActive(true);
                        retBool = false;
                    }
                    else
                    {
                        m_Fade.SetActive(false);
                    }
                    // A special-head character is faded here whatever the flags above say, and the
                    // popup then reports the special-character reason.
                    if (charaThumbInfo.cId / 100000 == UnitController.DefautlSpecialCharaHeadId)
                    {
                        skillCharaFlg = true;
                        m_Fade.SetActive(true);
                    }
                    break;
                case UnitController.ListState.ADD:
                    // ADD fades any character already represented in the selected deck. That
                    // includes this very copy, because the same-chara scan also matches the tile
                    // itself.
                    if (nowSameCharaFlg || nowDeckIncludeFlg)
                    {
                        m_Fade.SetActive(true);
                        retBool = false;
                    }
                    else
                    {
                        m_Fade.SetActive(false);
                    }
                    if (charaThumbInfo.cId / 100000 == UnitController.DefautlSpecialCharaHeadId)
                    {
                        skillCharaFlg = true;
                        m_Fade.SetActive(true);
                    }
                    break;
                case UnitController.ListState.MATERIAL:
                    // Compares this tile against the base chosen for enhancement: the same rarity
                    // as the base, and a level at or above its own "ml" cap.
                    bool sameRarity = (m_charaThumbInfo.rarity == m_controller.EnhancementView.BaseCharaRarity);
                    bool maxLvChara = (m_charaThumbInfo.level >= m_charaThumbInfo.maxLevel);

                    // Reads the base from the global user-chara model, not from the snapshot
                    // stored at Init. ElementAt(0) requires selectUserCharaId to be present there.
                    var userCharaJ = ModelManager<UserCharaModelManager, UserCharaModel>.I.Json;
                    JSONObject thisUserChara = (JSONObject)userCharaJ.list.ToArray().Where(j => ((JSONObject)j).GetField("id").n == m_controller.selectUserCharaId).ElementAt(0);
                    JSONObject thisCharaInfo = thisUserChara.GetField("chara");
                    // True when the base's "evo" equals its chara's "me", the value
                    // setCharaThumbInfo stores as maxEvo.
                    bool BaseCharaEvoFlg =  thisUserChara.GetField("evo").i == thisCharaInfo.GetField("me").i ;

                    // Hard blocks come first: the base itself, a locked copy, any deck member, the
                    // leader, or a special character offered to a skill-maxed base.
                    if (selectUserCharaFlg || m_charaThumbInfo.locked || allDeckIncludeFlg || leaderIncludeFlg || compoCoopBaseSkillLevelMax)
                    {
                        m_Fade.SetActive(true);
                        retBool = false;
                    }
                    else
                    {
                        // While the base's skill can still grow, a material that shares its skill
                        // or its character is offered. The break leaves the fade off and the
                        // result true.
                        if (!m_controller.EnhancementView.isMaxBaseCharaSkillLevel())
                        {
                            // This empty branch lets tiles with neither a shared skill nor a
                            // shared character fall through to the checks below.
                            if (!sameSkillFlg && !selectCharaFlg)
                            {
                            }
                            else
                            {
                                m_Fade.SetActive(false);
                                break;
                            }
                        }
                        // A same-character material stays available while the base has not reached
                        // max evolution.
                        if (!BaseCharaEvoFlg && selectCharaFlg)
                        {
                            m_Fade.SetActive(false);
                            break;
                        }
                        // Otherwise a material is allowed only when some material mode is on and
                        // it has the base's rarity at its level cap; every other tile is blocked.
                        if (m_controller.IsAnyoneMaterial && sameRarity && maxLvChara)
                        {
                            m_Fade.SetActive(false);
                        }
                        else
                        {
                            m_Fade.SetActive(true);
                            retBool = false;
                        }
                    }
                    break;
                case UnitController.ListState.SELECT:
                    // Choosing a composition base: the checks run in the same order as the COMPO
                    // branch of _ShowErrorPopup, so the first reason to fade here is also the one
                    // shown in the message.
                    if (m_controller.EnhancementView.currentFieldState == EnhancementView.FieldState.COMPO)
                    {
                        if (fullCompoMode)
                        {
                            m_Fade.SetActive(true);
                        }
                        else
                        {
                            // Faded when no free copy exists to pair with this tile: none of the
                            // same character, none of the same skill, and, in material mode, none
                            // of the same rarity at max level.
                            if (!compoBaseSameChara && !compoBaseSameSkill && !(m_controller.IsAnyoneMaterial && compoBaseSameRarityLvMax))
                            {
                                m_Fade.SetActive(true);
                            }
                            else if (NotExistsCompoCoopCharaBaseSkillMax())
                            {
                                m_Fade.SetActive(true);
                            }
                            else if (m_charaThumbInfo.evo == m_charaThumbInfo.maxEvo && !fullSkillLevelMode && !compoBaseSameSkill)
                            {
                                m_Fade.SetActive(true);
                            }
                            else
                            {
                                m_Fade.SetActive(false);
                            }
                        }
                        if (charaThumbInfo.cId / 100000 == UnitController.DefautlSpecialCharaHeadId)
                        {
                            skillCharaFlg = true;
                            m_Fade.SetActive(true);
                        }
                    }
                    else if (m_controller.EnhancementView.currentFieldState == EnhancementView.FieldState.LEVELUP)
                    {
                        // In the level-up field, tiles that have hit their level cap are faded.
                        m_Fade.SetActive(fullLevelMode);
                        if (charaThumbInfo.cId / 100000 == UnitController.DefautlSpecialCharaHeadId)
                        {
                            skillCharaFlg = true;
                            m_Fade.SetActive(true);
                        }
                    }
                    else
                    {
                        // Any other field state shows every tile unfaded.
                        m_Fade.SetActive(false);
                    }
                    break;
            }
            return retBool;
        }

        /// <summary>
        /// Status-screen rule: in LEADER_LIST, special-head characters are faded. Every other
        /// status state leaves the fade as it was.
        /// </summary>
        private void _CheckEnableSelectInStatus()
        {
            StatusController.StatusState currentState = m_statusController.GetCurrentStateNo();
            switch (currentState)
            {
                case StatusController.StatusState.LEADER_LIST:
                    if (IsSpecialTypeChara())
                    {
                        m_Fade.SetActive(true);
                    }
                    else
                    {
                        m_Fade.SetActive(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies one owned copy from the server JSON. Required keys: chara "id", "ml", "me",
        /// "type", "r", "mel", "smaxLv" and user "id", "lv", "maxLv", "sLv", "atk", "hp", "evo".
        /// "cIId", skill id and "locked" fall back to 0 or false. Name, description and voice keep
        /// their old values when the key is missing. It also derives the full-mode flags.
        /// </summary>
        private void setCharaThumbInfo(JSONObject userChara, JSONObject chara)
        {
            if (chara.HasField("cIId"))
            {
                m_charaThumbInfo.cIId = (int)chara.GetField("cIId").n;
            }
            else
            {
                m_charaThumbInfo.cIId = 0;
            }
            m_charaThumbInfo.cId = (int)chara.GetField("id").n;
            m_charaThumbInfo.ucId = (int)userChara.GetField("id").n;
            m_charaThumbInfo.level = (int)userChara.GetField("lv").n;
            // maxLevel comes from the chara's "ml", while the full-mode checks below use the
            // copy's own "maxLv"; the two are separate caps.
            m_charaThumbInfo.maxLevel = (int)chara.GetField("ml").n;
            m_charaThumbInfo.atk = (int)userChara.GetField("atk").n;
            m_charaThumbInfo.hp = (int)userChara.GetField("hp").n;
            m_charaThumbInfo.evo = (int)userChara.GetField("evo").n;
            m_charaThumbInfo.maxEvo = (int)chara.GetField("me").n;
            if (userChara.HasField("skill") && userChara.GetField("skill").HasField("id"))
            {
                m_charaThumbInfo.skillId = userChara.GetField("skill").GetField("id").i;
            }
            else
            {
                m_charaThumbInfo.skillId = 0;
            }

            m_charaThumbInfo.type = (int)chara.GetField("type").n;
            m_charaThumbInfo.rarity = (int)chara.GetField("r").n;
            m_charaThumbInfo.maxEvoLevel = (int)chara.GetField("mel").n;
            if (userChara.HasField("locked"))
            {
                m_charaThumbInfo.locked = userChara.GetField("locked").b;
            }
            else
            {
                m_charaThumbInfo.locked = false;
            }
            if (chara.HasField("nm"))
            {
                m_charaThumbInfo.name = chara.GetField("nm").str;
            }
            if (chara.HasField("desc"))
            {
                m_charaThumbInfo.description = chara.GetField("desc").str;
            }
            if (userChara.HasField("cv"))
            {
                m_charaThumbInfo.voiceActor = userChara.GetField("cv").str;
            }

            int lv = (int)userChara.GetField("lv").n;
            int maxLv = (int)userChara.GetField("maxLv").n;
            int sLv = (int)userChara.GetField("sLv").n;
            int mel = (int)chara.GetField("mel").n;
            int smaxLv = (int)chara.GetField("smaxLv").n;

            // Fully composed means the copy's cap has reached "mel" and its skill level has
            // reached "smaxLv". For example, maxLv 80 with mel 80 and sLv 5 with smaxLv 5 gives
            // true, and sLv 4 gives false.
            if (maxLv >= mel && sLv >= smaxLv)
            {
                fullCompoMode = true;
            }
            else
            {
                fullCompoMode = false;
            }
            // For example, lv 60 with maxLv 60 and mel 80 sets fullLevelMode and clears
            // fullLevelCompMode; raising maxLv to 80 with lv 80 sets both.
            if (lv >= maxLv)
            {
                fullLevelMode = true;
                if (maxLv >= mel)
                {
                    fullLevelCompMode = true;
                }
                else
                {
                    fullLevelCompMode = false;
                }
            }
            else
            {
                fullLevelMode = false;
                fullLevelCompMode = false;
            }

            // Skill is maxed once sLv reaches the chara's "smaxLv"; this feeds
            // NotExistsCompoCoopCharaBaseSkillMax.
            if (sLv >= smaxLv)
            {
                fullSkillLevelMode = true;
            }
            else
            {
                fullSkillLevelMode = false;
            }

            // Needs m_controller already assigned, which is why the UnitController Init sets it
            // first. Without a controller, or outside MATERIAL with a skill-maxed base, the flag
            // is cleared.
            if (m_controller != null)
            {
                if (m_controller.currentListState == UnitController.ListState.MATERIAL && m_controller.EnhancementView.isMaxBaseCharaSkillLevel())
                {
                    if (IsSpecialTypeChara())
                    {
                        compoCoopBaseSkillLevelMax = true;
                    }
                    else
                    {
                        compoCoopBaseSkillLevelMax = false;
                    }
                }
                else
                {
                    compoCoopBaseSkillLevelMax = false;
                }
            }
            else
            {
                compoCoopBaseSkillLevelMax = false;
            }

        }

        /// <summary>
        /// Master-data copy: writes only the image id, character id, type, rarity and the optional
        /// name and description. The copy-level fields (ucId, level, evo, skill, locked) keep their
        /// earlier values.
        /// </summary>
        private void setCharaThumbInfo(JSONObject chara)
        {
            if (chara.HasField("cIId"))
            {
                m_charaThumbInfo.cIId = (int)chara.GetField("cIId").n;
            }
            else
            {
                m_charaThumbInfo.cIId = 0;
            }
            m_charaThumbInfo.cId = (int)chara.GetField("id").n;
            m_charaThumbInfo.type = (int)chara.GetField("type").n;
            m_charaThumbInfo.rarity = (int)chara.GetField("r").n;
            if (chara.HasField("nm"))
            {
                m_charaThumbInfo.name = chara.GetField("nm").str;
            }
            if (chara.HasField("desc"))
            {
                m_charaThumbInfo.description = chara.GetField("desc").str;
            }
        }

        /// <summary>
        /// Friend leader data: maxEvoLevel comes from "melv", while maxEvo, ucId and locked are not
        /// touched.
        /// </summary>
        private void setCharaThumbInfo(QuestController.FriendInfo friendInfo)
        {
            m_charaThumbInfo.cIId = friendInfo.leaderCharaImageId;
            m_charaThumbInfo.cId = friendInfo.leaderCharaId;
            m_charaThumbInfo.level = friendInfo.charaLv;
            m_charaThumbInfo.type = friendInfo.type;
            m_charaThumbInfo.rarity = friendInfo.rarity;
            m_charaThumbInfo.evo = friendInfo.evo;
            m_charaThumbInfo.maxEvoLevel = friendInfo.melv;
        }

        /// <summary>
        /// Gacha characters have no copy data, so level, evo and maxEvoLevel are zeroed. Level 0
        /// also makes ShowLevel draw nothing.
        /// </summary>
        private void setCharaThumbInfo(Chara chara)
        {
            m_charaThumbInfo.cIId = chara.ImageId;
            m_charaThumbInfo.cId = chara.Id;
            m_charaThumbInfo.level = 0;
            m_charaThumbInfo.type = chara.UnitType;
            m_charaThumbInfo.rarity = chara.Rarity;
            m_charaThumbInfo.evo = 0;
            m_charaThumbInfo.maxEvoLevel = 0;
        }

        /// <summary>
        /// Battle units: type and rarity are cast from the unit's own types, and evolution data is
        /// zeroed.
        /// </summary>
        private void setCharaThumbInfo(Unit unit)
        {
            m_charaThumbInfo.cIId = unit.charaImageId;
            m_charaThumbInfo.cId = unit.charaId;
            m_charaThumbInfo.level = unit.charaLevel;
            m_charaThumbInfo.type = (int)unit.type;
            m_charaThumbInfo.rarity = (int)unit.rarity;
            m_charaThumbInfo.evo = 0;
            m_charaThumbInfo.maxEvoLevel = 0;
        }

        #region list

        /// <summary>
        /// Does nothing; all setup comes from the Init and Show methods.
        /// </summary>
        void Start()
        {

        }

        /// <summary>
        /// Also records the selection in the info object; OnSelect reads that flag to toggle
        /// between SelectShow and SelectHide.
        /// </summary>
        public void SelectShow()
        {
            m_charaThumbInfo.selected = true;
            m_checkIcon.GetComponent<SpriteRenderer>().sprite = m_checkSprites[0];
        }

        public void SelectHide()
        {
            m_charaThumbInfo.selected = false;
            m_checkIcon.GetComponent<SpriteRenderer>().sprite = m_checkSprites[1];
        }

        /// <summary>
        /// Shows the background, hides all three values, and then reveals the one matching the sort
        /// order. An order without a case leaves only the background visible.
        /// </summary>
        public void showParam(ListView.OrderState m_orderState)
        {
            m_bg.SetActive(true);
            m_level.SetActive(false);
            m_atk.SetActive(false);
            m_hp.SetActive(false);
            switch (m_orderState)
            {
                case ListView.OrderState.LEVEL:
                    m_level.SetActive(true);
                    break;
                case ListView.OrderState.ATK:
                    m_atk.SetActive(true);
                    break;
                case ListView.OrderState.HP:
                    m_hp.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Same behaviour for the leader list's own sort-order enum.
        /// </summary>
        public void showParam(LeaderListView.OrderState m_orderState)
        {
            m_bg.SetActive(true);
            m_level.SetActive(false);
            m_atk.SetActive(false);
            m_hp.SetActive(false);
            switch (m_orderState)
            {
                case LeaderListView.OrderState.LEVEL:
                    m_level.SetActive(true);
                    break;
                case LeaderListView.OrderState.ATK:
                    m_atk.SetActive(true);
                    break;
                case LeaderListView.OrderState.HP:
                    m_hp.SetActive(true);
                    break;
            }
        }

        public void hideParam()
        {
            m_bg.SetActive(false);
        }

        /// <summary>
        /// Always runs CheckEnableSelect, so the fade is refreshed even when hiding. When showing,
        /// the check mark appears only on a selectable tile.
        /// </summary>
        public void setCheckIconActive(bool boolean)
        {
            bool enableSelect = CheckEnableSelect();
            if (boolean)
            {
                m_checkIcon.SetActive(enableSelect);
            }
            else
            {
                m_checkIcon.SetActive(boolean);
            }
        }


        /// <summary>
        /// Tap handling order: an assigned callback wins, then a visible fade opens the explanation
        /// popup instead of selecting, and only after that does the controller's list state decide
        /// the action.
        /// </summary>
        protected override void OnSelect()
        {
			if (OnTouchCallback != null) {
				OnTouchCallback ();
				return;
			}
			if (m_Fade.activeInHierarchy) {
				_ShowErrorPopup ();
				return;
			}

			// Tapping in SELECT makes this copy the enhancement base; the other tiles read
			// beforeUserCharaId on their next SetThumbnailFlg call.
			if (m_controller.currentListState == UnitController.ListState.SELECT) {
				m_controller.beforeUserCharaId = m_charaThumbInfo.ucId;
				m_controller.beforeUserCharaName = m_charaThumbInfo.name;
				m_controller.selectUserCharaId = m_charaThumbInfo.ucId;
				m_controller.UiController.SetTitle (m_charaThumbInfo.name);
				m_controller.ChangeState (UnitController.UnitState.ENHANCEMENT);
			} else if (m_controller.currentListState == UnitController.ListState.MATERIAL) {
				// In MATERIAL the title goes back to the base's name saved when the base was
				// chosen, not to this material's name.
				m_controller.EnhancementView.materialUserId = m_charaThumbInfo.ucId;
				m_controller.UiController.SetTitle (m_controller.beforeUserCharaName);
				m_controller.ChangeState (UnitController.UnitState.ENHANCEMENT);

			} else if (m_controller.currentListState == UnitController.ListState.Collection) {
				// Passes the live info object, not a copy, to the detail view.
				m_controller.CorrectionDetailView.selectedUnit = m_charaThumbInfo;
				m_controller.ChangeState (UnitController.UnitState.CorrectionDetail);

			} else if (m_controller.ListView.selectType == ListView.SelectType.SINGLE) {
				m_controller.selectUserCharaId = m_charaThumbInfo.ucId;
				m_controller.DetailView.setUserChara (m_charaThumbInfo.ucId);
				if(m_DeckNo>0){
					m_controller.convertDeckUnitNumber = m_DeckNo;
				} else {
					m_controller.convertDeckUnitNumber = 0;
				}
				m_controller.ChangeState (UnitController.UnitState.DETAIL);
				
			} else if (m_controller.ListView.selectType == ListView.SelectType.MULTIPLE) {
				if (m_charaThumbInfo.selected) {
					SelectHide ();
				} else {
					SelectShow ();
				}
			}

		}

        /// <summary>
        /// Draws the type icon from explicit values; the second argument goes to GetSprite
        /// unchanged, without the divide-by-ten step used for stars.
        /// </summary>
        public void SetVisualUnitType(int type, int rarityVal)
        {
            UnitType unitType = UnitType.GetInstance();
            m_unitIcon.sprite = unitType.GetSprite(type, rarityVal);
            m_unitIcon.gameObject.SetActive(true);

        }

        /// <summary>
        /// Activates the first `rarity` stars and hides the rest. For example, 3 with five icons
        /// shows indices 0–2; values of 0 or below hide all, and values above the count show all.
        /// </summary>
        public void SetVisualRarityVal(int rarity)
        {
            for (var i = 0; i < m_rarityIcons.Count; i++)
            {
                bool active = i < rarity ? true : false;
                m_rarityIcons[i].SetActive(active);
            }
        }

        /// <summary>
        /// Explains why a faded tile cannot be picked, testing reasons in a fixed order so that the
        /// first match gives the message. Each dialog's callback does nothing beyond closing. A
        /// faded level-up tile with none of the listed reasons gets no popup.
        /// </summary>
        private void _ShowErrorPopup()
        {
            switch (m_controller.currentListState)
            {
                // CHANGE and ADD share one chain: special character, then the base itself, then
                // this copy already in the selected deck, and finally another copy of the same
                // character in that deck.
                case UnitController.ListState.CHANGE:
                case UnitController.ListState.ADD:
                    if (skillCharaFlg)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_SPECIAL_CHARA"), delegate (PopupDialog.ButtonType bType)
                        {
                            return;
                        });
                    }
                    else if (selectUserCharaFlg)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_BASE"), delegate (PopupDialog.ButtonType bType)
                        {
                            return;
                        });
                    }
                    else if (nowDeckIncludeFlg)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_PARTY"), delegate (PopupDialog.ButtonType bType)
                        {
                            return;
                        });
                    }
                    else
                    {
                        PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_CHANGE_PARTY"), delegate (PopupDialog.ButtonType bType)
                        {
                            return;
                        });
                    }
                    break;
                // MATERIAL checks leader, deck, lock and the skill-maxed-base case in that order.
                // Every other fade, including the base tile itself, falls to the final experience
                // message.
                case UnitController.ListState.MATERIAL:
                    if (leaderIncludeFlg)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_LEADER"), delegate (PopupDialog.ButtonType bType)
                        {
                            return;
                        });
                    }
                    else if (allDeckIncludeFlg)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_PARTY"), delegate (PopupDialog.ButtonType bType)
                        {
                            return;
                        });
                    }
                    else if (m_charaThumbInfo.locked)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_LOCK"), delegate (PopupDialog.ButtonType bType)
                        {
                            return;
                        });
                    }
                    else if (compoCoopBaseSkillLevelMax)
                    {
                        PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_MAX_SKILL_LEVEL_COMP"), delegate (PopupDialog.ButtonType bType)
                        {
                            return;
                        });
                    }
                    else
                    {
                        string str;
                        if (m_controller.IsAnyoneMaterial)
                        {
                            str = Util.Translate("UNIT_SELECT_ERROR_EXP_MATERIAL");
                        }
                        else
                        {
                            str = Util.Translate("UNIT_SELECT_ERROR_EXP");
                        }
                        PopupBase<PopupDialog>.I.OpenOk(str, delegate (PopupDialog.ButtonType bType)
                        {
                            return;
                        });
                    }

                    break;
                case UnitController.ListState.SELECT:
                    // In COMPO, fullCompoMode and the compoCoop flags are reported before the
                    // pairing reasons, so a leader, locked or deck copy explains why no partner
                    // was counted.
                    if (m_controller.EnhancementView.currentFieldState == EnhancementView.FieldState.COMPO)
                    {
                        if (skillCharaFlg)
                        {
                            PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_SPECIAL_CHARA"), delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                        else if (fullCompoMode)
                        {
                            PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_COMP"), delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                        else if (compoCoopLeader)
                        {
                            PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_COMP_BASE_LEADER"), delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                        else if (compoCoopLock)
                        {
                            PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_COMP_BASE_LOCK"), delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                        else if (compoCoopDeck)
                        {
                            PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_COMP_BASE_PARTY"), delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                        else if (NotExistsCompoCoopCharaBaseSkillMax())
                        {
                            string str;
                            if (m_controller.IsAnyoneMaterial)
                            {
                                str = Util.Translate("UNIT_SELECT_ERROR_COMP_BASE_OTHER_SKILL_LEVEL_COMP_MATERIAL");
                            }
                            else
                            {
                                str = Util.Translate("UNIT_SELECT_ERROR_COMP_BASE_OTHER_SKILL_LEVEL_COMP");
                            }
                            PopupBase<PopupDialog>.I.OpenOk(str, delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                        else if (m_charaThumbInfo.evo == m_charaThumbInfo.maxEvo && !fullSkillLevelMode && !compoBaseSameSkill)
                        {
                            string str;
                            if (m_controller.IsAnyoneMaterial)
                            {
                                str = Util.Translate("UNIT_SELECT_ERROR_COMP_BASE_OTHER_MATERIAL");
                            }
                            else
                            {
                                str = Util.Translate("UNIT_SELECT_ERROR_COMP_BASE_OTHER");
                            }
                            PopupBase<PopupDialog>.I.OpenOk(str, delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                        else
                        {
                            string str;
                            if (m_controller.IsAnyoneMaterial)
                            {
                                str = Util.Translate("UNIT_SELECT_ERROR_COMP_BASE_OTHER_MATERIAL");
                            }
                            else
                            {
                                str = Util.Translate("UNIT_SELECT_ERROR_COMP_BASE_OTHER");
                            }
                            PopupBase<PopupDialog>.I.OpenOk(str, delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                    }
                    else if (m_controller.EnhancementView.currentFieldState == EnhancementView.FieldState.LEVELUP)
                    {
                        if (skillCharaFlg)
                        {
                            PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_SPECIAL_CHARA"), delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                        else if (fullLevelCompMode)
                        {
                            PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_MAX_LEVEL_COMP"), delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                        else if (fullLevelMode)
                        {
                            PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_MAX_LEVEL"), delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                    }
                    break;
                // The remaining states report only in multiple selection, checking leader, deck
                // membership and lock in that order.
                default:
                    if (m_controller.ListView.selectType == ListView.SelectType.MULTIPLE)
                    {
                        if (leaderIncludeFlg)
                        {
                            PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_LEADER"), delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                        else if (allDeckIncludeFlg)
                        {
                            PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_PARTY"), delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                        else if (m_charaThumbInfo.locked)
                        {
                            PopupBase<PopupDialog>.I.OpenOk(Util.Translate("UNIT_SELECT_ERROR_LOCK"), delegate (PopupDialog.ButtonType bType)
                            {
                                return;
                            });
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Sets the overlay directly, ignoring the flags; the next CheckEnableSelect or
        /// setCheckIconActive call overwrites it.
        /// </summary>
        public void SetFadeOnOff(bool bActive)
        {
            m_Fade.SetActive(bActive);
        }

        #endregion

        #region tutorial

        /// <summary>
        /// Tutorial setup: the caller's info object becomes this tile's info, and its level is
        /// forced to 1, which the caller also sees. No deck or composition flags are computed on
        /// this route.
        /// </summary>
        public void InitCompoTutorialInfo(UnitController controller, CharaThumbInfo charaInfo)
        {
            m_controller = controller;
            m_charaThumbInfo = charaInfo;
            m_charaThumbInfo.level = 1;

            m_level.transform.FindChild("Value").GetComponent<TextMesh>().text = m_charaThumbInfo.level.ToString();

            // Goes through ShowChara(int, int, int), so the sprite comes from the non-packing
            // source and parameters, lock and party icons are hidden.
            ShowChara(m_charaThumbInfo.cIId, m_charaThumbInfo.type, m_charaThumbInfo.rarity);
        }

        #endregion

        public void OnTouchCharaVoice()
        {
            // The voice is looked up by image id, not by character id.
            CharaManager.I.PlayCharaVoiceGacha(m_charaThumbInfo.cIId);
        }


        /// <summary>
        /// Integer division by 100000 isolates the id's head. For example, 3000105 gives 30, which
        /// is compared with DefautlSpecialCharaHeadId.
        /// </summary>
        public bool IsSpecialTypeChara()
        {
            return m_charaThumbInfo.cId / 100000 == UnitController.DefautlSpecialCharaHeadId;
        }

        public bool IsFadeActive()
        {
            // activeInHierarchy is false whenever the tile or a parent is inactive, even if the
            // overlay object itself is switched on.
            return m_Fade.activeInHierarchy;
        }

        /// <summary>
        /// Runs only in SELECT with the COMPO field; in all other cases every compoBase and
        /// compoCoop flag keeps its previous value. During the unfinished tutorial step 503,
        /// tutorial characters get fixed values. Otherwise three scans of the other owned copies
        /// decide whether a free partner exists by character, by skill and, in material mode, by
        /// rarity at max level.
        /// </summary>
        private void _SetCompoBaseFlag()
        {
            if (m_controller.EnhancementView.currentFieldState == EnhancementView.FieldState.COMPO && m_controller.currentListState == UnitController.ListState.SELECT)
            {
                if (m_controller.UiController.NativeSceneManager.TutorialManager.IsTutorialEnd(503) == false && m_controller.EnhancementView.IsTutorialCompoCharaID(m_charaThumbInfo.cId))
                {
                    compoBaseSameChara = true;
                    compoBaseSameSkill = true;
                    compoBaseSameRarityLvMax = false;
                }
                else
                {
                    JSONObject userCharas = m_UserCharasJson;
                    JSONObject userDecks = m_UserDecksJson;
                    JSONObject my = m_MyModelJson;
                    // The leader copy is identified by "lUCI", the same value SetThumbnailFlg
                    // uses.
                    int leaderUserId = (int)my.GetField("lUCI").n;

                    // 合成相手のベースキャラが同一キャラ判定処理
                    {
                        // The compoCoop flags are cleared once here and then accumulate over all
                        // three scans, so a leader found in any scan sets compoCoopLeader.
                        compoCoopLeader = false;
                        compoCoopLock = false;
                        compoCoopDeck = false;
                        // キャラIDが同じキャラを重複で選択していないか
                        List<object> sameCharaJsons = userCharas.list.Where(j => ((JSONObject)j).GetField("id").n != m_charaThumbInfo.ucId)
                                                    .Where(j => ((JSONObject)j).GetField("chara").GetField("id").n == m_charaThumbInfo.cId).ToList();
                        // Counts the other copies of this character, then subtracts each one that
                        // is the leader, locked or in a deck. For example, two copies with one
                        // locked leave 2 - 1 = 1, so a free partner exists.
                        int cnt = (int)sameCharaJsons.Count();
                        if (cnt > 0)
                        {
                            foreach (JSONObject json in sameCharaJsons)
                            {
                                int usrId = (int)json.GetField("id").n;
                                bool leader = (usrId == leaderUserId) ? true : false;
                                // "locked" is read without a HasField check, so every matching
                                // entry is expected to carry it.
                                bool lockFlag = json.GetField("locked").b;
                                bool deckFlag = false;
                                // リーダーフラグは有効か
                                if (leader)
                                {
                                    compoCoopLeader = true;
                                }
                                // ロック状態は無効か
                                if (lockFlag)
                                {
                                    compoCoopLock = true;
                                }

                                // Deck membership is looked up only for copies not already
                                // excluded, so each copy lowers the count at most once.
                                if (!leader && !lockFlag)
                                {
                                    foreach (JSONObject userDeck in userDecks.list)
                                    {
                                        JSONObject deckUnits = userDeck.GetField("units");
                                        foreach (JSONObject deckUnit in deckUnits.list)
                                        {
                                            int tmpId = (int)deckUnit.GetField("ucId").n;
                                            if (tmpId > 0)
                                            {
                                                if (usrId == tmpId)
                                                {
                                                    deckFlag = true;
                                                    compoCoopDeck = true;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (leader || lockFlag || deckFlag)
                                {
                                    cnt--;
                                }
                            }
                        }
                        //重複したキャラがリーダー、パーティ、ロック以外なら合成ベースとして選択不可
                        if (cnt > 0)
                        {
                            compoBaseSameChara = true;
                        }
                        else
                        {
                            compoBaseSameChara = false;
                        }
                    }

                    // 合成相手のベースキャラがスキル共通化判定処理
                    {
                        // スキルIDが同じキャラを重複で選択していないか
                        List<object> sameSkillJsons = userCharas.list.Where(j => ((JSONObject)j).GetField("id").n != m_charaThumbInfo.ucId)
                                                    .Where(j => ((JSONObject)j).GetField("skill").GetField("id").n == m_charaThumbInfo.skillId).ToList();
                        // Same counting as the character scan, applied to the other copies that
                        // share this tile's skill id.
                        int cnt = (int)sameSkillJsons.Count();
                        if (cnt > 0)
                        {
                            foreach (JSONObject json in sameSkillJsons)
                            {
                                int usrId = (int)json.GetField("id").n;
                                bool leader = (usrId == leaderUserId) ? true : false;
                                bool lockFlag = json.GetField("locked").b;
                                bool deckFlag = false;

                                // リーダーフラグは有効か
                                if (leader)
                                {
                                    compoCoopLeader = true;
                                }
                                // ロック状態は無効か
                                if (lockFlag)
                                {
                                    compoCoopLock = true;
                                }

                                if (!leader && !lockFlag)
                                {
                                    foreach (JSONObject userDeck in userDecks.list)
                                    {
                                        JSONObject deckUnits = userDeck.GetField("units");
                                        foreach (JSONObject deckUnit in deckUnits.list)
                                        {
                                            int tmpId = (int)deckUnit.GetField("ucId").n;
                                            if (tmpId > 0)
                                            {
                                                if (usrId == tmpId)
                                                {
                                                    deckFlag = true;
                                                    compoCoopDeck = true;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (leader || lockFlag || deckFlag)
                                {
                                    cnt--;
                                }
                            }
                        }
                        //重複したスキルIDしかリーダー、パーティ、ロック以外にキャラがいなければリーダースキル合成ベースとして選択不可
                        //（スキル共通化キャラの場合を除く）
                        int count = userCharas.list.Where(j => ((JSONObject)j).GetField("chara").GetField("id").i / 100000 == UnitController.DefautlSpecialCharaHeadId).Count();
                        if (cnt > 0 || count > 0)
                        {
                            compoBaseSameSkill = true;
                        }
                        else
                        {
                            compoBaseSameSkill = false;
                        }
                    }

                    if (m_controller.IsAnyoneMaterial)
                    {
                        // 同じレアリティかつ、MAXレベル判定処理
                        {

                            // 同じレアリティかつ、MAXレベルキャラを重複で選択していないか
                            List<object> sameRarityJsons = userCharas.list.Where(j => ((JSONObject)j).GetField("id").i != m_charaThumbInfo.ucId).Where(j => ((JSONObject)j).GetField("chara").GetField("r").i == m_charaThumbInfo.rarity).Where(j => ((JSONObject)j).GetField("lv").i >= ((JSONObject)j).GetField("chara").GetField("ml").i).ToList();
                            int cnt = (int)sameRarityJsons.Count();
                            if (cnt > 0)
                            {
                                foreach (JSONObject json in sameRarityJsons)
                                {
                                    int usrId = (int)json.GetField("id").n;
                                    bool leader = (usrId == leaderUserId) ? true : false;
                                    bool lockFlag = json.GetField("locked").b;
                                    bool deckFlag = false;
                                    // リーダーフラグは有効か
                                    if (leader)
                                    {
                                        compoCoopLeader = true;
                                    }
                                    // ロック状態は無効か
                                    if (lockFlag)
                                    {
                                        compoCoopLock = true;
                                    }

                                    if (!leader && !lockFlag)
                                    {
                                        foreach (JSONObject userDeck in userDecks.list)
                                        {
                                            JSONObject deckUnits = userDeck.GetField("units");
                                            foreach (JSONObject deckUnit in deckUnits.list)
                                            {
                                                int tmpId = (int)deckUnit.GetField("ucId").n;
                                                if (tmpId > 0)
                                                {
                                                    if (usrId == tmpId)
                                                    {
                                                        deckFlag = true;
                                                        compoCoopDeck = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (leader || lockFlag || deckFlag)
                                    {
                                        cnt--;
                                    }
                                }
                            }
                            //重複したレアリティ、MAXレベルしかリーダー、パーティ、ロック以外にキャラがいなければリーダースキル合成ベースとして選択不可
                            if (cnt > 0)
                            {
                                compoBaseSameRarityLvMax = true;
                            }
                            else
                            {
                                compoBaseSameRarityLvMax = false;
                            }
                        }
                    }
                    else
                    {
                        // Without a material mode the rarity path is not used, and the flag is
                        // cleared.
                        compoBaseSameRarityLvMax = false;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Plain serializable data for one tile. Each setCharaThumbInfo overload fills a different
        /// subset of the fields, so the values persist between calls until overwritten. The
        /// "selected" field is UI state kept by SelectShow and SelectHide.
        /// </summary>
        [System.Serializable]
        public class CharaThumbInfo
        {
            /// <summary>
            /// Character id from the chara "id"; its value divided by 100000 is the head compared
            /// with DefautlSpecialCharaHeadId.
            /// </summary>
            public int cId;
            /// <summary>
            /// Image id used for sprites and voice playback. A value of 0 or below draws the blank
            /// icon.
            /// </summary>
            public int cIId;
            /// <summary>
            /// Id of the owned copy, matched against deck slots' "ucId", the leader id and the base
            /// id.
            /// </summary>
            public int ucId;
            public int level;
            /// <summary>
            /// The chara's "ml" level cap, used by the MATERIAL rule; this is distinct from
            /// maxEvoLevel.
            /// </summary>
            public int maxLevel;
            public int atk;
            public int hp;
            public int type;
            /// <summary>
            /// Raw rarity; CommonShow divides it by 10 to get the star count.
            /// </summary>
            public int rarity;
            /// <summary>
            /// Evolution stage, 0 for none; the sprite used is at index evo - 1.
            /// </summary>
            public int evo;
            public int maxEvo;
            /// <summary>
            /// Level at which EvolutionShow lights the type's particle effect (exact match only).
            /// </summary>
            public int maxEvoLevel;
            public int skillId;
            public bool locked;
            public bool selected;
            public string name;
            public string description;
            public string voiceActor;
        }

    }
}
