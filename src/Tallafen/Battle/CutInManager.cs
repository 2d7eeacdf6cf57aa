/*
 * Plays battle cut-in animations for a skill or a combined attack, each as its own state class
 * registered with a StateManager keyed by CutInState. Callers must call Init once, add the acting
 * units with AddUnit, then call Play, which stores a completion callback and switches to the
 * matching state. Each state loads its CutInEffect prefab, puts the units' character textures on
 * named child planes, turns the shared camera on, and when the effect or a timer ends runs
 * Owner.callback and returns to None. The Units list and the callback live on the manager and are
 * shared by every state; the callback clears Units and resets isPlaying before running the
 * caller's action.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Battle
{
    /// <summary>
    /// 演出用CutIn管理クラス
    /// </summary>
    public class CutInManager : MonoBehaviour
    {
        /// <summary>
        /// Keys for the state machine; None has no state class registered in Init, and every
        /// finishing path changes to it.
        /// </summary>
        public enum CutInState
        {
            None,
            Skill,
            Combine2,
            Combine3,
            Combine4,
            Combine5,
            CombineMulti,
        }

        /// <summary>
        /// Created at field initialisation, but it holds no states until Init registers one class
        /// per non-None value, each owned by this manager.
        /// </summary>
        protected StateManager<CutInState, CutInManager> m_StateManager = new StateManager<CutInState, CutInManager>();

        [SerializeField]
        private Camera m_camera;
        public Camera camera { get { return m_camera; } }
        /// <summary>
        /// Set true by Play and reset to false only inside the stored callback, so a cut-in ended
        /// through Cancel leaves it true.
        /// </summary>
        public bool isPlaying { get; set; }
        /// <summary>
        /// Built by Play and read by each state when its cut-in ends; it stays null until the first
        /// Play.
        /// </summary>
        public System.Action callback { get; private set; }

        /// <summary>
        /// Read by SkipCombineCutIn to decide whether a skip applies; the callback resets it to
        /// None.
        /// </summary>
        public CutInState PlayingCutInState { get; set; }
        /// <summary>
        /// Must run before AddUnit or Play, since it creates the Units list and registers the state
        /// classes; returns this so the call can be chained.
        /// </summary>
        public CutInManager Init()
        {
            isPlaying = false;
            m_StateManager.AddState(CutInState.Combine2, typeof(CutInManager_State_Combine2), this);
            m_StateManager.AddState(CutInState.Combine3, typeof(CutInManager_State_Combine3), this);
            m_StateManager.AddState(CutInState.Combine4, typeof(CutInManager_State_Combine4), this);
            m_StateManager.AddState(CutInState.Combine5, typeof(CutInManager_State_Combine5), this);
            m_StateManager.AddState(CutInState.Skill, typeof(CutInManager_State_Skill), this);
            m_StateManager.AddState(CutInState.CombineMulti, typeof(CutInManager_State_CombineMulti), this);
            Units = new List<Unit>();
            return this;
        }

        /// <summary>
        /// The order inside matters: the callback is stored and isPlaying set before Change,
        /// because the entered state's OnEnter reads Units and hands Owner.callback to its effect.
        /// </summary>
        public void Play(CutInState state, System.Action skillFunc)
        {
            PlayingCutInState = state;

            App.PlaySound("BATTLE_SKILL_CUTIN");
            // Clears Units before skillFunc runs, so skillFunc can no longer read the units that
            // were shown, and a new Play can start with an empty list.
            callback = () =>
            {
                PlayingCutInState = CutInState.None;
                isPlaying = false;
                Units.Clear();
                if (skillFunc != null)
                {
                    skillFunc();
                }
            };
            isPlaying = true;

            m_StateManager.Change(state);
        }

        /// <summary>
        /// Hides the camera and moves to None without running the callback, so skillFunc is not run
        /// and Units is not cleared here.
        /// </summary>
        public void Cancel()
        {
            camera.enabled = false;
            ChangeState(CutInState.None);
        }

        /// <summary>
        /// Filled through AddUnit before Play; the states read it by index, Units[0] being the
        /// acting unit for Skill and CombineMulti.
        /// </summary>
        [SerializeField]
        public List<Unit> Units;

        public void AddUnit(Unit u)
        {
            Units.Add(u);
        }

        public void ChangeState(CutInState state)
        {
            m_StateManager.Change(state);
        }

        /// <summary>
        /// Works only for Combine2, Combine3 and Combine4; during Skill, Combine5 or CombineMulti
        /// it does nothing. It ends the cut-in at once by running the same steps as the effect's
        /// end handler: camera off, callback, then None.
        /// </summary>
        public void SkipCombineCutIn()
        {
            if (PlayingCutInState == CutInState.Combine2 || PlayingCutInState == CutInState.Combine3 || PlayingCutInState == CutInState.Combine4)
            {
                camera.enabled = false;
                if (callback != null)
                {
                    callback();
                }
                ChangeState(CutInState.None);
            }
        }
    }

    /// <summary>
    /// Two-unit combined cut-in; Units must hold at least two entries, since InitImages indexes 0
    /// and 1 without a count check.
    /// </summary>
    public class CutInManager_State_Combine2 : State<CutInManager>
    {
        private CutInEffect m_combine2Effect;
        public CutInEffect combine2Effect //The CutIn effect
        {
            get
            {
                // Passes the backing field by ref to the resource helper, which is given the
                // prefab path and this state's transform.
                return Util.GetResourceObject<CutInEffect>(ref m_combine2Effect, "CutInEffect/CutInCombine2", transform);
            }
        }

        /// <summary>
        /// InitImages runs first and is the first to read combine2Effect, so the effect prefab is
        /// loaded before Init receives the end handler.
        /// </summary>
        public override void OnEnter()
        {
            InitImages();

            // End handler: hides the camera, runs the manager callback, goes to None, then
            // destroys the effect through the same field that OnExit also destroys.
            combine2Effect.Init(() =>
            {
                Owner.camera.enabled = false;
                if (Owner.callback != null)
                {
                    Owner.callback();
                }
                Owner.ChangeState(CutInManager.CutInState.None);
                Util.DestroyResourceObject<CutInEffect>(ref m_combine2Effect);
            });
            Owner.camera.enabled = true;
            combine2Effect.gameObject.SetActive(true);
        }

        public override void OnExit()
        {
            Util.DestroyResourceObject<CutInEffect>(ref m_combine2Effect);
        }

        /// <summary>
        /// Fills the devil and fencer planes under cut_in_object with the first two units'
        /// textures, keyed as "bu:" plus charaImageId; for id 12 the key is "bu:12".
        /// </summary>
        private void InitImages()
        {
            GameObject _devilPlane = combine2Effect.gameObject.transform.FindChild("cut_in_object/devil").gameObject;
            GameObject _fencerPlane = combine2Effect.gameObject.transform.FindChild("cut_in_object/fencer").gameObject;

            Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[0].charaImageId), _devilPlane);
            Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[1].charaImageId), _fencerPlane);
        }
    }

    /// <summary>
    /// Three-unit combined cut-in with the same flow as Combine2; Units needs at least three
    /// entries.
    /// </summary>
    public class CutInManager_State_Combine3 : State<CutInManager>
    {
        private CutInEffect m_combine3Effect;
        public CutInEffect combine3Effect //The CutIn effect
        {
            get
            {
                return Util.GetResourceObject<CutInEffect>(ref m_combine3Effect, "CutInEffect/CutInCombine3", transform);
            }
        }

        public override void OnEnter()
        {
            InitImages();

            combine3Effect.Init(() =>
            {
                Owner.camera.enabled = false;
                if (Owner.callback != null)
                {
                    Owner.callback();
                }
                Owner.ChangeState(CutInManager.CutInState.None);
                Util.DestroyResourceObject<CutInEffect>(ref m_combine3Effect);
            });
            Owner.camera.enabled = true;
            combine3Effect.gameObject.SetActive(true);
        }

        public override void OnExit()
        {
            Util.DestroyResourceObject<CutInEffect>(ref m_combine3Effect);
        }

        /// <summary>
        /// Unlike Combine2, the child planes sit directly under the effect root, and Units[0..2]
        /// map to engel, fencer and magician in that order.
        /// </summary>
        private void InitImages()
        {
            GameObject _engelPlane = combine3Effect.gameObject.transform.FindChild("engel").gameObject;
            GameObject _fencerPlane = combine3Effect.gameObject.transform.FindChild("fencer").gameObject;
            GameObject _magicianPlane = combine3Effect.gameObject.transform.FindChild("magician").gameObject;

            Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[0].charaImageId), _engelPlane);
            Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[1].charaImageId), _fencerPlane);
            Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[2].charaImageId), _magicianPlane);
        }
    }

    /// <summary>
    /// Four-unit combined cut-in with the same flow as Combine2; Units needs at least four entries.
    /// </summary>
    public class CutInManager_State_Combine4 : State<CutInManager>
    {
        private CutInEffect m_combine4Effect;
        public CutInEffect combine4Effect //The CutIn effect
        {
            get
            {
                return Util.GetResourceObject<CutInEffect>(ref m_combine4Effect, "CutInEffect/CutInCombine4", transform);
            }
        }

        public override void OnEnter()
        {
            InitImages();

            combine4Effect.Init(() =>
            {
                Owner.camera.enabled = false;
                if (Owner.callback != null)
                {
                    Owner.callback();
                }
                Owner.ChangeState(CutInManager.CutInState.None);
                Util.DestroyResourceObject<CutInEffect>(ref m_combine4Effect);
            });
            Owner.camera.enabled = true;
            combine4Effect.gameObject.SetActive(true);
        }

        public override void OnExit()
        {
            Util.DestroyResourceObject<CutInEffect>(ref m_combine4Effect);
        }

        /// <summary>
        /// Units[0..3] map to the devil, magician, fencer and dragon planes in that order.
        /// </summary>
        private void InitImages()
        {
            GameObject _devilPlane = combine4Effect.gameObject.transform.FindChild("devil").gameObject;
            GameObject _magicianPlane = combine4Effect.gameObject.transform.FindChild("magician").gameObject;
            GameObject _fencerPlane = combine4Effect.gameObject.transform.FindChild("fencer").gameObject;
            GameObject _dragomPlane = combine4Effect.gameObject.transform.FindChild("dragon").gameObject;

            Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[0].charaImageId), _devilPlane);
            Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[1].charaImageId), _magicianPlane);
            Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[2].charaImageId), _fencerPlane);
            Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[3].charaImageId), _dragomPlane);
        }
    }

    /// <summary>
    /// Five-slot combined cut-in that, unlike Combine2 to Combine4, copes with fewer units and
    /// turns the camera off in OnExit instead of in the end handler.
    /// </summary>
    public class CutInManager_State_Combine5 : State<CutInManager>
    {
        private CutInEffect m_combine5Effect;
        public CutInEffect combine5Effect //The CutIn effect
        {
            get
            {
                return Util.GetResourceObject<CutInEffect>(ref m_combine5Effect, "CutInEffect/CutInCombine5", transform);
            }
        }

        public override void OnEnter()
        {
            InitImages();

            // This end handler leaves the camera and the effect alone; changing to None reaches
            // OnExit, which hides the camera and destroys the effect.
            combine5Effect.Init(() =>
            {
                if (Owner.callback != null)
                {
                    Owner.callback();
                }
                Owner.ChangeState(CutInManager.CutInState.None);
            });
            Owner.camera.enabled = true;
            combine5Effect.gameObject.SetActive(true);
        }

        /// <summary>
        /// Because the camera is hidden here, Cancel and any other move out of this state also hide
        /// it.
        /// </summary>
        public override void OnExit()
        {
            Owner.camera.enabled = false;
            Util.DestroyResourceObject<CutInEffect>(ref m_combine5Effect);
        }

        private void InitImages()
        {
            GameObject _devilPlane = combine5Effect.gameObject.transform.FindChild("devil").gameObject;
            GameObject _magicianPlane = combine5Effect.gameObject.transform.FindChild("magician").gameObject;
            GameObject _fencerPlane = combine5Effect.gameObject.transform.FindChild("fencer").gameObject;
            GameObject _dragomPlane = combine5Effect.gameObject.transform.FindChild("dragon").gameObject;
            GameObject _engelPlane = combine5Effect.gameObject.transform.FindChild("engel").gameObject;

            // Each slot is filled only when the list is long enough; with three units, devil,
            // magician and fencer get textures and dragon and engel keep what the prefab holds.
            if (Owner.Units.Count > 0)
            {
                Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[0].charaImageId), _devilPlane);
            }
            if (Owner.Units.Count > 1)
            {
                Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[1].charaImageId), _magicianPlane);
            }
            if (Owner.Units.Count > 2)
            {
                Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[2].charaImageId), _fencerPlane);
            }
            if (Owner.Units.Count > 3)
            {
                Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[3].charaImageId), _dragomPlane);
            }
            if (Owner.Units.Count > 4)
            {
                Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (Owner.Units[4].charaImageId), _engelPlane);
            }
        }
    }

    /// <summary>
    /// Combined cut-in for a single acting unit that uses an ally or enemy layout and ends on a 2.5
    /// second timer instead of on the effect's own end event.
    /// </summary>
    public class CutInManager_State_CombineMulti : State<CutInManager>
    {
        private CutInEffect m_combineEffect;
        private string effectBasePath = string.Empty;
        /// <summary>
        /// Token that ties each timer to one entry: OnEnter and OnExit both increment it, so a
        /// timer only acts when no exit or new entry has happened since it was set.
        /// </summary>
        private int m_entryCount;

        /// <summary>
        /// Each read loads or reuses m_combineEffect and moves and scales it again; the ally
        /// version is anchored at the X of the screen's left edge.
        /// </summary>
        private CutInEffect ownCombineEffect
        {
            get
            {
                // ScreenToWorldPoint at screen X 0 gives the world point of the left edge, and
                // scaling by (1,0,0) keeps only its X with Y and Z set to 0.
                Vector3 pos = Vector3.Scale(Owner.camera.ScreenToWorldPoint(new Vector3(0, 0, 0)), new Vector3(1, 0, 0));
                CutInEffect e = Util.GetResourceObject<CutInEffect>(ref m_combineEffect, "WholeEffect/mikata_CI_Combine", transform);
                e.transform.SetLocalPosition(pos);
                // Ratio of this camera's orthographic size to the UI camera's; with sizes 5 and 10
                // the effect is scaled to 0.5.
                float scale = Owner.camera.orthographicSize / BattleController.I.cameraUI.orthographicSize;
                e.transform.SetLocalScale(scale, scale);

                return e;
            }
        }
        /// <summary>
        /// Enemy version anchored at screen X Screen.width, the right edge, with the same scaling
        /// as the ally version.
        /// </summary>
        private CutInEffect enemyCombineEffect
        {
            get
            {
                Vector3 pos = Vector3.Scale(Owner.camera.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)), new Vector3(1, 0, 0));
                CutInEffect e = Util.GetResourceObject<CutInEffect>(ref m_combineEffect, "WholeEffect/enemy_CI_Combine", transform);
                e.transform.SetLocalPosition(pos);
                float scale = Owner.camera.orthographicSize / BattleController.I.cameraUI.orthographicSize;
                e.transform.SetLocalScale(scale, scale);

                return e;
            }
        }
        public CutInEffect combineEffect { get; private set; }

        /// <summary>
        /// Units[0] decides the side: units in Own_And_Partner get the ally prefab and the
        /// "mikata_CI" child path, all others the enemy ones.
        /// </summary>
        public override void OnEnter()
        {
            Unit u = Owner.Units[0];
            bool isMikata = BattleSideHelper.Contains(BattleSide.Own_And_Partner, u.battleSide);

            combineEffect = isMikata ? ownCombineEffect : enemyCombineEffect;
            effectBasePath = isMikata ? "mikata_CI" : "enemy_CI";

            int charaImageId = u.charaImageId;
            // The empty text makes initImages hide the boss text frame for this cut-in.
            string text = "";

            initImages(charaImageId, text, u.battleSide);
            // Passes no end handler, so the timer below is the only path in this state that runs
            // the callback.
            combineEffect.Init(null);
            Owner.camera.enabled = true;
            combineEffect.gameObject.SetActive(true);

            // Captures the new token value; after entering then exiting, the counter is 2, so a
            // timer that captured 1 returns without doing anything.
            int entry = ++m_entryCount;
            Util.SetTimeout(2.5f, () =>
            {
                if (entry != m_entryCount)
                {
                    return;
                }
                Owner.camera.enabled = false;
                if (Owner.callback != null)
                {
                    Owner.callback();
                }
                Owner.ChangeState(CutInManager.CutInState.None);
            });
        }

        /// <summary>
        /// Bumping the token here cancels any pending timer from this entry before the effect is
        /// destroyed.
        /// </summary>
        public override void OnExit()
        {
            m_entryCount++;
            Util.DestroyResourceObject<CutInEffect>(ref m_combineEffect);
        }

        /// <summary>
        /// side is not read; the planes and text are found under effectBasePath, so it must be set
        /// before this runs.
        /// </summary>
        private void initImages(int charaImageId, string text, BattleSide side)
        {
            GameObject plane1 = combineEffect.transform.Find(effectBasePath + "/chara_plane/polySurface1").gameObject;
            GameObject plane2 = combineEffect.transform.Find(effectBasePath + "/chara_plane/polySurface2").gameObject;
            Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (charaImageId), plane1);
            Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (charaImageId), plane2);

            Transform waku = combineEffect.transform.Find(effectBasePath + "/t_waku/BossText");
            if (waku != null)
            {
                SpriteRenderer parentSprite = waku.transform.parent.GetComponent<SpriteRenderer>();
                TextMesh t = waku.gameObject.GetComponent<TextMesh>();
                // A non-empty text shows the frame sprite at full alpha and sets the text; an
                // empty one sets alpha 0 and clears the text.
                if (text != string.Empty)
                {
                    parentSprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                    t.text = text;
                }
                else
                {
                    parentSprite.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                    t.text = "";
                }
            }
        }
    }

    /// <summary>
    /// Single-skill cut-in: shows the acting unit, or for enemies in non-PvP battles the boss image
    /// and skill text, with the skill's name image, and ends on the effect's end event.
    /// </summary>
    public class CutInManager_State_Skill : State<CutInManager>
    {
        private CutInEffect m_skillEffect;
        private string effectBasePath = string.Empty;

        /// <summary>
        /// Same placement and scaling as in CombineMulti, but loaded from the CutInEffect folder
        /// into m_skillEffect.
        /// </summary>
        private CutInEffect ownSkillEffect //The ownSkillCutIn effect
        {
            get
            {
                Vector3 pos = Vector3.Scale(Owner.camera.ScreenToWorldPoint(new Vector3(0, 0, 0)), new Vector3(1, 0, 0));
                CutInEffect e = Util.GetResourceObject<CutInEffect>(ref m_skillEffect, "CutInEffect/mikata_CI_Skill", transform);
                e.transform.SetLocalPosition(pos);
                float scale = Owner.camera.orthographicSize / BattleController.I.cameraUI.orthographicSize;
                e.transform.SetLocalScale(scale, scale);

                return e;
            }
        }
        private CutInEffect enemySkillEffect //The enemySkillCutIn effect
        {
            get
            {
                Vector3 pos = Vector3.Scale(Owner.camera.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)), new Vector3(1, 0, 0));
                CutInEffect e = Util.GetResourceObject<CutInEffect>(ref m_skillEffect, "CutInEffect/enemy_CI_Skill", transform);
                e.transform.SetLocalPosition(pos);
                float scale = Owner.camera.orthographicSize / BattleController.I.cameraUI.orthographicSize;
                e.transform.SetLocalScale(scale, scale);

                return e;
            }
        }
        public CutInEffect skillEffect { get; private set; }

        /// <summary>
        /// Units[0] is the skill user; its side picks the ally or enemy prefab and the child path
        /// used by initImages.
        /// </summary>
        public override void OnEnter()
        {
            Unit u = Owner.Units[0];
            bool isMikata = BattleSideHelper.Contains(BattleSide.Own_And_Partner, u.battleSide);

            skillEffect = isMikata ? ownSkillEffect : enemySkillEffect;
            effectBasePath = isMikata ? "mikata_CI" : "enemy_CI";

            // A boss is looked up only for an enemy unit outside PvP, first by the unit's id and
            // then falling back to mainBossData.
            BossData boss = null;
            if (!isMikata && !BattleController.I.IsPvp)
            {
                boss = BattleController.I.battleData.GetBossData(u.id);
                if (boss == null)
                {
                    boss = BattleController.I.battleData.mainBossData;
                }
            }
            // In PvP both sides show the unit's own image and no text; otherwise allies show their
            // own image, and enemies the boss image and the boss skill text.
            int charaImageId;
            string text;
            if (BattleController.I.IsPvp)
            {
                charaImageId = u.charaImageId;
                text = "";
            }
            else
            {
                charaImageId = isMikata ? u.charaImageId : boss.charaImageId;
                text = isMikata ? "" : boss.skillText;
            }

            // u.skill.id selects which skill name image is loaded for the name planes.
            initImages(charaImageId, text, u.skill.id, u.battleSide);
            skillEffect.Init(() =>
            {
                Owner.camera.enabled = false;
                if (Owner.callback != null)
                {
                    Owner.callback();
                }
                Owner.ChangeState(CutInManager.CutInState.None);
            });
            Owner.camera.enabled = true;
            skillEffect.gameObject.SetActive(true);
        }

        public override void OnExit()
        {
            Util.DestroyResourceObject<CutInEffect>(ref m_skillEffect);
        }

        /// <summary>
        /// Both name planes get the same skill texture, named "n" plus the skill id, so for skill
        /// 305 the name is "n305".
        /// </summary>
        private void initImages(int charaImageId, string text, int skillEffectId, BattleSide side)
        {
            GameObject skillPlane = skillEffect.transform.Find(effectBasePath + "/skill_name_plane/skill_name_plane").gameObject;
            GameObject skillPlaneAdd = skillEffect.transform.Find(effectBasePath + "/skill_name_plane_add/skill_name_plane_add").gameObject;
            skillPlane.GetComponent<MeshRenderer>().material.mainTexture = AstHelper.LoadFromSkill(Ast.Skill, skillEffectId, ("n" + skillEffectId));
            skillPlaneAdd.GetComponent<MeshRenderer>().material.mainTexture = AstHelper.LoadFromSkill(Ast.Skill, skillEffectId, ("n" + skillEffectId));

            // A hidden temporary object loads the same image as a sprite only to read its texture
            // rect width, and is destroyed right after.
            GameObject spriteTmp = new GameObject("spriteTmp");
            spriteTmp.SetActive(false);
            spriteTmp.AddComponent<SpriteRenderer>().sprite = AstHelper.LoadFromSkillAsSprite(Ast.Skill, skillEffectId, ("n" + skillEffectId));
            float width = spriteTmp.GetComponent<SpriteRenderer>().sprite.textureRect.width;
            Object.Destroy(spriteTmp);

            // The name planes sit at local X 70 for an ally and -70 for an enemy.
            bool isMikata = BattleSideHelper.Contains(BattleSide.Own_And_Partner, side);
            if (isMikata)
            {
                skillPlane.transform.SetLocalPosition(70, float.NaN, float.NaN);
                skillPlaneAdd.transform.SetLocalPosition(70, float.NaN, float.NaN);
            }
            else
            {
                skillPlane.transform.SetLocalPosition(-70, float.NaN, float.NaN);
                skillPlaneAdd.transform.SetLocalPosition(-70, float.NaN, float.NaN);
            }

            // X and Z scale vary inversely with the name image width: width 1000 gives 3000, width
            // 1500 gives 2000, and Y stays 1.
            float scaleForWidth3000px = 3000000.0f / (float)width;
            skillPlane.transform.localScale = new Vector3(
                scaleForWidth3000px,
                1,
                scaleForWidth3000px);
            skillPlaneAdd.transform.localScale = new Vector3(
                scaleForWidth3000px,
                1,
                scaleForWidth3000px);

            GameObject plane1 = skillEffect.transform.Find(effectBasePath + "/chara_plane/polySurface1").gameObject;
            GameObject plane2 = skillEffect.transform.Find(effectBasePath + "/chara_plane/polySurface2").gameObject;
            Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (charaImageId), plane1);
            Singleton<BattlePackTextureManager>.I.SetTexture("bu:" + (charaImageId), plane2);

            // BossText is optional in the prefab; without it nothing about the text is changed.
            Transform waku = skillEffect.transform.Find(effectBasePath + "/t_waku/BossText");
            if (waku != null)
            {
                SpriteRenderer parentSprite = waku.transform.parent.GetComponent<SpriteRenderer>();
                TextMesh t = waku.gameObject.GetComponent<TextMesh>();

                if (text != "")
                {
                    parentSprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                    t.text = text;
                }
                else
                {
                    parentSprite.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                    t.text =  "";
                }
            }
        }
    }
}
