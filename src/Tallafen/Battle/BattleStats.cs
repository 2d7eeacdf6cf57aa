/*
 * Keeps the running record of one battle (timers, turn count, per-side, per-unit and per-crystal
 * stats, the in-battle episode and the wave counter) and drives the scripted events that depend on
 * it. Turn() is the per-turn entry point: on a solo game or a multiplayer owner it saves
 * periodically, checks whether the episode should play, spawns enemies by either the appearance
 * table or the wave table depending on the battle's win type, and then runs the beginner
 * tutorials. Spawns are not immediate. The units are created or picked first, and the placement,
 * camera zoom and music changes run inside WholeEffectManager effects queued here, with a Future
 * as the start hook. readyBossCount is shared between the boss intros and the wave logic so that a
 * new wave waits while a boss intro is still pending. Init() must run before the other methods,
 * because most of them read battleController, which only Init assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tallafen.Common;
using Tallafen.Episode;
using Tallafen.Coop;

namespace Tallafen.Battle{
    /// <summary>
    /// Marked Serializable so Unity stores the [SerializeField] fields below with whatever object
    /// holds this instance. Fields without that attribute, such as doneTutorial and the tip state,
    /// are not stored.
    /// </summary>
    [Serializable]
    public class BattleStats
    {
        /// <summary>
        /// Out() writes this as an int, so the member order fixes the exported values: None is 0,
        /// Ready 1, In 2, SendResult 3 and End 4. Reordering the members changes what is sent.
        /// </summary>
        public enum State
        {
            None,
            Ready,
            In,
            SendResult,
            End,
        }

        /// <summary>
        /// HandleEpisode maps each member except Nothing to one check against episode.parameter. A
        /// condition of Nothing therefore never plays the episode through Turn().
        /// </summary>
        public enum EpisodePlayCondition
        {
            Nothing,
            RemainTime,
            ConquerCrystals,
            FiveCombine,
            AppearBoss,
            SkillCount,
            EnemyDown,
            MemberDown,
        }

        /// <summary>
        /// Settings for the single in-battle episode. With the defaults, the condition is
        /// ConquerCrystals with parameter 2, so episode 1001 of section 1 plays once the own side
        /// holds two or more crystals. The played flag is shared with PlayTutorial, so whichever of
        /// the two plays first blocks the other.
        /// </summary>
        [Serializable]
        public class Episode
        {
            public bool played;
            public EpisodePlayCondition playCondition = EpisodePlayCondition.ConquerCrystals;
            /// <summary>
            /// These fields and the others below are assigned plain int values, which relies on
            /// XorInt accepting an implicit conversion from int.
            /// </summary>
            public XorInt sectionId = 1;
            public XorInt episodeNo = 1001;
            public XorInt parameter = 2;
        }

        /// <summary>
        /// Backing field for state. Init resets it to None, and Out() exports it as its int value.
        /// </summary>
        [SerializeField]
        State m_state;

        /// <summary>
        /// Raw remaining time. It may go below zero, but the remainTime getter reports anything
        /// negative as 0.
        /// </summary>
        [SerializeField]
        XorInt m_remainTime = 0;

        [SerializeField]
        XorInt m_restTurn = 0;

        /// <summary>
        /// Countdown started by the DominateCrystals appear-point case in Handle, using the entry's
        /// m_appearPointParam. The remainTime setter spends it and resets the enemy AI when it runs
        /// out.
        /// </summary>
        [SerializeField]
        XorInt m_remainingStateTime = 0;

        /// <summary>
        /// Running index of bosses brought in. AppearBoss and AppearBossForCoop advance it and
        /// match it against each boss unit's bossStartNum. HandleAppearBoss also compares it with
        /// the episode parameter.
        /// </summary>
        [SerializeField]
        XorInt m_bossAppearCount = 0;

        [SerializeField]
        List<BattleSideStats> m_battleSideStats = new List<BattleSideStats>();

        [SerializeField]
        List<UnitStats> m_unitStats = new List<UnitStats>();

        [SerializeField]
        List<CrystalStats> m_crystalStats = new List<CrystalStats>();

        [SerializeField]
        Episode m_episode = new Episode();

        /// <summary>
        /// Appearance table read by HandleEnemyAppearance, ForceEnemyAppearance, Appear and
        /// CoopAppear. It has no initializer, so it must be assigned before Turn runs for a Sweep
        /// or DefeatBoss battle. Each entry's m_appeard flag marks that it has already fired.
        /// </summary>
        [SerializeField]
        List<EnemyAppearanceData> m_enemyAppearances;

        /// <summary>
        /// Number of the current wave. HandleWaveEnemyAppearance looks for the lowest defined wave
        /// above this value and adds one to it after each spawn.
        /// </summary>
        [SerializeField]
        XorInt m_wave = 0;

        [SerializeField]
        XorInt m_defeatCount = 0;

        /// <summary>
        /// Exported by Out() under "tre", but only when the list is not empty.
        /// </summary>
        [SerializeField]
        List<XorInt> m_DropTreasureList = new List<XorInt>();

        /// <summary>
        /// Wave rows read by HandleWaveEnemyAppearance. A null value disables wave spawning
        /// altogether.
        /// </summary>
        [SerializeField]
        List<WaveEnemyAppearanceData> m_waveEnemyAppearances;

        /// <summary>
        /// Enemy sets looked up by m_enemySetId when a wave creates its regular units. The lookups
        /// here, and in the three tables below, use First(), so a missing id throws.
        /// </summary>
        [SerializeField]
        List<EnemySetData> m_enemySetDatas;

        [SerializeField]
        List<EnemyData> m_enemyDatas;

        [SerializeField]
        List<EnemyBaseParamRatioData> m_enemyBaseParamRatioDatas;

        [SerializeField]
        List<BattleSkill> m_skillDatas;

        /// <summary>
        /// Once true, HandleTutorial returns at once for the rest of this instance's life. It is
        /// never reset here.
        /// </summary>
        bool doneTutorial;

        /// <summary>
        /// Cached row for the next wave, so the wave number is resolved only once per wave. It is
        /// cleared after that wave spawns.
        /// </summary>
        WaveEnemyAppearanceData m_nextWaveCondition;

        public State state
        {
            get { return m_state; }
            set { m_state = value; }
        }

        /// <summary>
        /// Readers, including Out() and the remaining-time checks, see 0 in place of a negative raw
        /// value.
        /// </summary>
        public XorInt remainTime
        {
            get
            {
                if (m_remainTime < 0)
                {
                    return 0;
                }
                return m_remainTime;
            }
            set
            {
                // While a DominateCrystals countdown is active, the time that has just elapsed is
                // taken off it. For example, a raw time of 120 set to 117 with a countdown of 10
                // leaves 7. The raw field is used here, not the clamped getter. A value that
                // raises the time lengthens the countdown.
                if (m_remainingStateTime > 0)
                {
                    m_remainingStateTime -= (m_remainTime - value);
                    // When the countdown hits zero it is pinned at 0, so later updates skip this
                    // block. The first enemy-side AI is then reset. First() throws if there is no
                    // enemy-side AI.
                    if (m_remainingStateTime <= 0)
                    {
                        m_remainingStateTime = 0;
                        battleController.battleAIs.Where(b => b.Side == BattleSide.Enemy).First().Reset();
                    }
                }

                // Assigned last, because the countdown step above needs the old value to compute
                // the difference.
                m_remainTime = value;
            }
        }

        public XorInt restTurn
        {
            get { return m_restTurn; }
            set { m_restTurn = value; }
        }

        public XorInt remainingStateTime
        {
            get { return m_remainingStateTime; }
            set { m_remainingStateTime = value; }
        }

        public XorInt bossAppearCount
        {
            get { return m_bossAppearCount; }
            set { m_bossAppearCount = value; }
        }

        /// <summary>
        /// The list properties have private setters. Callers change the contents, never the list
        /// instance, which Init and Clear empty in place.
        /// </summary>
        public List<BattleSideStats> battleSideStats
        {
            get { return m_battleSideStats; }
            private set { m_battleSideStats = value; }
        }

        public List<UnitStats> unitStats
        {
            get { return m_unitStats; }
            private set { m_unitStats = value; }
        }

        public List<CrystalStats> crystalStats
        {
            get { return m_crystalStats; }
            private set { m_crystalStats = value; }
        }

        public Episode episode
        {
            get { return m_episode; }
            private set { m_episode = value; }
        }

        public List<EnemyAppearanceData> enemyAppearances
        {
            get { return m_enemyAppearances; }
            set { m_enemyAppearances = value; }
        }

        public XorInt wave
        {
            get { return m_wave; }
            set { m_wave = value; }
        }

        public XorInt defeatCount
        {
            get { return m_defeatCount; }
            set { m_defeatCount = value; }
        }

        public List<XorInt> dropTreasureList
        {
            get { return m_DropTreasureList; }
            set { m_DropTreasureList = value; }
        }

        public List<WaveEnemyAppearanceData> waveEnemyAppearances
        {
            get { return m_waveEnemyAppearances; }
            set { m_waveEnemyAppearances = value; }
        }

        public List<EnemySetData> enemySetDatas
        {
            get { return m_enemySetDatas; }
            set { m_enemySetDatas = value; }
        }

        public List<EnemyData> enemyDatas
        {
            get { return m_enemyDatas; }
            set { m_enemyDatas = value; }
        }

        public List<EnemyBaseParamRatioData> enemyBaseParamRatioDatas
        {
            get { return m_enemyBaseParamRatioDatas; }
            set { m_enemyBaseParamRatioDatas = value; }
        }

        public List<BattleSkill> skillDatas
        {
            get { return m_skillDatas; }
            set { m_skillDatas = value; }
        }

        /// <summary>
        /// Assigned only in Init from the BattleController singleton. Some methods use this field
        /// and others call the singleton directly, so both must refer to the same controller.
        /// </summary>
        public BattleController battleController;
        public XorInt remainBossCount = 0;
        public XorInt appearBossCount = 0;
        /// <summary>
        /// Counts boss intros that have been queued but have not finished zooming out. It goes up
        /// in AppearBoss, AppearBossForCoop and AppearEnemyWaveBoss and comes down in their
        /// oncomplete callbacks. HandleWaveEnemyAppearance does nothing while it is above zero.
        /// </summary>
        public XorInt readyBossCount = 0;

        /// <summary>
        /// Resets the turn, state and boss counters, empties the three stats lists and picks up the
        /// controller. It does not touch the remaining time, the wave, the episode, the appearance
        /// tables or readyBossCount.
        /// </summary>
        public void Init()
        {
            state = State.None;
            restTurn = 0;
            remainBossCount = 0;
            appearBossCount = 0;
            battleSideStats.Clear();
            unitStats.Clear();
            crystalStats.Clear();
            battleController = Singleton<BattleController>.I;
        }

        /// <summary>
        /// Get-or-create. If no entry exists for the side, a new one is added and returned. Simply
        /// reading a side's stats, as the crystal checks do, therefore adds it to the "bss" array
        /// in Out(). If there are duplicates, only the first is returned.
        /// </summary>
        public BattleSideStats GetBattleSideStats(BattleSide side) {
            var target = battleSideStats.Where(b => b.battleSide == side);
            if (target.Count() == 0)
            {
                // This local shadows the property of the same name, so the add has to go through
                // this.battleSideStats.
                var battleSideStats = new BattleSideStats(side);
                this.battleSideStats.Add(battleSideStats);
                return battleSideStats;
            }
            else
            {
                return target.First();
            }
        }

        /// <summary>
        /// Get-or-create by unit id, with the same shadowing pattern as GetBattleSideStats. A
        /// lookup always leaves an entry for that id in the list.
        /// </summary>
        public UnitStats GetUnitStats(int id) {
            var target = unitStats.Where(u => u.id == id);
            if (target.Count() == 0)
            {
                var unitStats = new UnitStats(id);
                this.unitStats.Add(unitStats);
                return unitStats;
            }
            else
            {
                return target.First();
            }
        }

        /// <summary>
        /// Removes by reference. A later GetUnitStats for the same id creates a new entry, and the
        /// disappear and skill counts of the removed entry no longer count toward the sums in
        /// HandleEnemyDown, HandleSkillCount or HandleMemberDown.
        /// </summary>
        public void RemoveUnitStats(UnitStats target) {
            unitStats.Remove(target);
        }

        /// <summary>
        /// Get-or-create for crystals, keyed by id in the same way as units.
        /// </summary>
        public CrystalStats GetCrystalStats(int id) {
            var target = crystalStats.Where(u => u.id == id);
            if (target.Count() == 0)
            {
                var crystalStats = new CrystalStats(id);
                this.crystalStats.Add(crystalStats);
                return crystalStats;
            }
            else
            {
                return target.First();
            }
        }

        /// <summary>
        /// Builds the result JSON for the battle. It always writes turn, remainTime (clamped to 0
        /// or more), state, the bss array, wave and defeatCount. It writes us, cs and tre only when
        /// they have content.
        /// </summary>
        public JSONObject Out()
        {
            JSONObject obj = new JSONObject();

            obj.AddField("turn", (int)restTurn);
            obj.AddField("remainTime", (int)remainTime);
            obj.AddField("state", (int)state);
            JSONObject bssObj = new JSONObject(JSONObject.Type.ARRAY);
            foreach (BattleSideStats bss in m_battleSideStats)
            {
                bssObj.Add(bss.Out());
            }
            obj.SetField("bss", bssObj);

            JSONObject unitObj = new JSONObject(JSONObject.Type.ARRAY);
            foreach (UnitStats us in m_unitStats) {
                // When the battle's winType is 3, only own-side unit stats are exported and all
                // other sides are skipped.
                if (battleController.battleData.winType == 3 &&
                    us.battleSide != BattleSide.Own
                   ) {
                    continue;
                }
                unitObj.Add(us.Out());
                // The key is set inside the loop, so "us" appears only when at least one unit was
                // written.
                obj.SetField("us", unitObj);
            }

            JSONObject crystalObj = new JSONObject(JSONObject.Type.ARRAY);
            foreach (CrystalStats cs in m_crystalStats)
            {
                crystalObj.Add(cs.Out());
            }
            if (crystalObj.list.Count > 0)
            {
                obj.SetField("cs", crystalObj);
            }
            obj.AddField("wave", (int)wave);
            obj.AddField("defeatCount", (int)defeatCount);

            JSONObject treasureObj = new JSONObject(JSONObject.Type.ARRAY);
            // Each XorInt is converted to int by the foreach's explicit element type before it is
            // added.
            foreach (int treaNum in m_DropTreasureList) {
                treasureObj.AddField(treaNum);
            }
            if (treasureObj.list.Count > 0)
            {
                obj.SetField("tre", treasureObj);
            }

            return obj;
        }

        /// <summary>
        /// Empties only the three stats lists. Unlike Init, it leaves the state, counters and
        /// controller reference as they are.
        /// </summary>
        public void Clear()
        {
            battleSideStats.Clear();
            unitStats.Clear();
            crystalStats.Clear();
        }

        /// <summary>
        /// Plays the battle episode once. If it has already played, or the battle is not InBattle,
        /// or a whole-screen effect is running, it returns without setting played, so the turn
        /// checks try again later. Otherwise it switches the battle to InEpisode, freezes the
        /// units, hides the UI and starts an EpisodeController from its prefab.
        /// </summary>
        void PlayEpisode()
        {
            if (episode.played)
            {
                return;
            }

            if (Singleton<BattleController>.I.state != BattleController.State.InBattle ||
                Singleton<BattleController>.I.wholeEffectManager.IsPlaying
            ) {
                return;
            }
            Singleton<BattleController>.I.state = BattleController.State.InEpisode;

            StopUnitMotion();

            Singleton<BattleController>.I.ShowUi(false, () => { });

            // The flag is set before playback starts, so checks on later turns cannot start a
            // second copy while this one is running.
            episode.played = true;

            GameObject prefab = Resources.Load("prefabs/EpisodeController") as GameObject;
            GameObject eObj = UnityEngine.Object.Instantiate(prefab) as GameObject;
            EpisodeController episodeController = eObj.GetComponent<EpisodeController>();

            UiController uiController = UiController.GetInstanceIfPossible();
            // Runs when the episode ends. It shows the UI again, and only once that has finished
            // does it resume the units and return the battle to InBattle, which reverses the steps
            // taken above.
            System.Action callback = () =>
            {
                Singleton<BattleController>.I.ShowUi (true, () => {
                    ResumeUnitMotion();
                    Singleton<BattleController>.I.state = BattleController.State.InBattle;
                });
            };

            // Episode data from the UI layer's game data is preferred when a UiController exists
            // and knows this section and episode. Otherwise the controller is asked to play by
            // section and episode number.
            if (uiController != null &&
                uiController.NativeSceneManager.GameData.getEpisodeInfo(episode.sectionId, episode.episodeNo) != null
            ) {
                episodeController.PlayWithEpisodeInfo(
                    uiController.NativeSceneManager.GameData.getEpisodeInfo(episode.sectionId, episode.episodeNo),
                    false, false, false, false,
                    callback
                );
            }
            else {
                episodeController.Play(episode.sectionId, episode.episodeNo,
                                       false, false, false, false,
                                       callback
                );
            }
        }

        /// <summary>
        /// Only units in the field are frozen. The filter is copied with ToList so that
        /// List.ForEach can be used.
        /// </summary>
        void StopUnitMotion()
        {
            Singleton<BattleController>.I.units.Where(u => u.inField).ToList().ForEach(
                u => u.StopMotion()
            );
        }

        void ResumeUnitMotion()
        {
            Singleton<BattleController>.I.units.Where(u => u.inField).ToList().ForEach(
                u => u.ResumeMotion()
            );
        }

        /// <summary>
        /// Clears the played flag and replays the episode. The state and effect guards in
        /// PlayEpisode still apply.
        /// </summary>
        public void DebugPlayEpisode()
        {
            episode.played = false;
            PlayEpisode();
        }

        int COPY_TIMING = 3;
        /// <summary>
        /// Turn saves whenever restTurn is a multiple of this value, for example at 0, 6 and 12 but
        /// not at 13.
        /// </summary>
        int SAVE_TIMING = 6;

        public void Save() {
            if (battleController.IsMulti) {
                return;
            }
        }

        /// <summary>
        /// In multiplayer, only the owner runs this, so only one client evaluates episodes, spawns
        /// and tutorials. The order is save, then episode, then spawns, then tutorial. Both the
        /// episode and the tutorial also wait for InBattle with no effect playing.
        /// </summary>
        public void Turn()
        {
            if (battleController.IsMulti &&
                !battleController.IsOwner
               ) {
                return;
            }

            if(restTurn % SAVE_TIMING == 0) {
                Serialize.Save();
            }

            HandleEpisode();
            // Sweep and DefeatBoss use the condition-based appearance table, and Wave uses the
            // wave table. Any other win type spawns nothing here.
            switch ((WinType)battleController.battleData.winType) {
            case WinType.Sweep:
            case WinType.DefeatBoss:
                HandleEnemyAppearance();
                break;
            case WinType.Wave:
                HandleWaveEnemyAppearance();
                break;
            }

            HandleTutorial();
        }

        /// <summary>
        /// Fires every appearance entry that has not yet appeared, whatever its condition, by
        /// passing Handle a judge that always returns true. It returns the number of entries handed
        /// to Handle, not the number of units. Siblings marked appeared by an earlier Appear call
        /// in the same pass are skipped and are not counted.
        /// </summary>
        public int ForceEnemyAppearance()
        {
            int processed = 0;

            foreach (var appear in enemyAppearances)
            {
                if(appear.m_appeard) {
                    continue;
                }
                Handle(appear, () => true);
                ++processed;
            }

            return processed;
        }

        /// <summary>
        /// Runs the check for each unfired entry's condition. Conditions not listed in the switch
        /// are ignored. A satisfied check spawns the entry's whole group through Handle and Appear.
        /// </summary>
        void HandleEnemyAppearance()
        {
            foreach (var appear in enemyAppearances)
            {
                if(appear.m_appeard) {
                    continue;
                }

                switch (appear.m_appearCond) {
                    case AppearCondition.ConquerCrystals:
                        HandleConquerCrystals (appear);
                        break;
                    case AppearCondition.RemainingEnemyCount:
                        HandleRemainingEnemyCount (appear);
                        break;
                    case AppearCondition.RemainingTime:
                        HandleRemainTime (appear);
                        break;
                    case AppearCondition.EnemyDown:
                        HandleEnemyDown (appear);
                        break;
                    case AppearCondition.CrystalHp:
                        HandleCrystalHp (appear);
                        break;
                    case AppearCondition.RemainingCrystals:
                        HandleRemainingCrystal (appear);
                        break;
                }
            }
        }

        /// <summary>
        /// Picks one of the unit offsets listed below at random. Callers add it to the appear point
        /// before asking FindAppearancePos for a free spot.
        /// </summary>
        Vector3 Pos() {
            List<Vector3> pos = new List<Vector3>();
            pos.Add(Vector3.up * 1f);
            pos.Add(Vector3.down * 1f);
            pos.Add(Vector3.left * 1f);
            pos.Add(Vector3.right * 1f);
            pos.Add(Vector3.one * 1f);
            return pos[UnityEngine.Random.Range(0, pos.Count() - 1)];
        }

        /// <summary>
        /// Creates units from one entry's point parameter and type, places them around appearPos
        /// and marks that entry appeared. The boss intro uses it for the regular units that come
        /// with a boss.
        /// </summary>
        public List<Unit> AppearEnemy(EnemyAppearanceData e, Vector2 appearPos) {
            var createdUnits = battleController.CreateExtraEnemyUnit(
                e.m_appearPointParam,
                e.m_appearType);
            AppearEnemy (createdUnits, appearPos);
            e.m_appeard = true;
            return createdUnits;
        }

        /// <summary>
        /// Places each unit near appearPos facing down the screen. nextPos and nextDirection are
        /// made equal to the new values, so each unit starts with no pending move. Each unit is
        /// then added to the minimap and shown. The combine-skill update runs once after the whole
        /// batch.
        /// </summary>
        public void AppearEnemy(List<Unit> enemies, Vector2 appearPos) {
            foreach (Unit u in enemies) {
                Vector3 pos = Pos ();
                u.pos = battleController.FindAppearancePos(new Vector2(appearPos.x + pos.x, appearPos.y + pos.y), false);
                u.nextPos = u.pos;
                u.direction = -Vector2.up;
                u.nextDirection = u.direction;
                battleController.uiMain.MiniMap.AddUnit(u);
                u.Appear(false);
            }
            battleController.updateCombineSkill();
        }

        /// <summary>
        /// Creates the units for every entry in the group and plays a single intro for them all.
        /// The units stay unplaced until that intro's start hook runs.
        /// </summary>
        public List<Unit> AssultEnemy(List<EnemyAppearanceData> zakoList, Vector2 appearPos) {
            List<Unit> enemies = new List<Unit>();
            foreach (EnemyAppearanceData e in zakoList) {
                enemies.AddRange(battleController.CreateExtraEnemyUnit(
                                    e.m_appearPointParam,
                                    e.m_appearType));
            }
            AssultEnemyProduction(enemies, appearPos);
            return enemies;
        }

        /// <summary>
        /// Coop counterpart of AssultEnemy. The units come from the ids and types received from the
        /// room owner instead of from the appearance entries.
        /// </summary>
        public List<Unit> AssultEnemyForCoop(int[] ids, int[] types, Vector2 appearPos) {
            List<Unit> enemies = new List<Unit>();
            enemies.AddRange(battleController.CreateExtraEnemyUnitForCoop(
                                ids, types));
            AssultEnemyProduction(enemies, appearPos);
            return enemies;
        }

        /// <summary>
        /// Queues the intro effect for a group without a boss. When the effect starts, the Future's
        /// action zooms the camera to appearPos. When the zoom ends, it pauses the music, freezes
        /// every other in-field unit, places and shows the new enemies, and marks the Future
        /// completed. The effect does not start once the battle has ended. When it completes, the
        /// camera zooms out and the frozen units and music resume.
        /// </summary>
        void AssultEnemyProduction(List<Unit> enemies, Vector2 appearPos) {
            Future appearFutare = new Future();
            appearFutare.action = () =>
            {
                Singleton<BattleCameraMain>.I.ZoomUp(appearPos, () =>
                {
                    App.PauseBgm();
                    App.PlaySound("BATTLE_BOSS_APPEAR_EFFECT");
                    battleController.units.Where(u => u.inField).Where (u => !enemies.Contains(u)).ToList().ForEach(
                        u => u.StopMotion()
                    );
                    AppearEnemy(enemies, appearPos);
                    App.PlaySound("BATTLE_BOSS_APPEAR");
                    appearFutare.completed = true;
                });
            };


            // The right edge of the screen converted to UI world space, with y and z zeroed by the
            // scale, so only the world x of that edge is kept as the character image offset.
            Vector3 charaImageAppearPos = Vector3.Scale(battleController.cameraUI.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)), new Vector3(1, 0, 0));
            WholeEffectManager.Parameter p = new WholeEffectManager.Parameter
            {
                type = WholeEffectManager.Type.EnemyKisyu,
                checkCanStart = () => !battleController.m_isBattleEnd,
                cIId = battleController.battleData.mainBossData.charaImageId,
                text = battleController.battleData.mainBossData.kisyuText,
                offset = charaImageAppearPos,
                onstart = appearFutare,
                oncomplete = () =>
                {
                    Singleton<BattleCameraMain>.I.ZoomOut(0.01f, () =>
                    {
                        battleController.units.Where(u => u.inField).Where (u => !enemies.Contains(u)).ToList().ForEach(
                            u => u.ResumeMotion()
                        );
                        App.ResumeBgm();
                    });
                }
            };

            battleController.wholeEffectManager.PlayQueue(p);
        }

        /// <summary>
        /// Brings in the next boss or bosses and queues their intro. The boss units already exist
        /// off the field. They are found by counting bossAppearCount upward and matching each
        /// unit's bossStartNum.
        /// </summary>
        public List<Unit> AppearBoss(EnemyAppearanceData e, Vector2 appearPos, List<EnemyAppearanceData> zakoList) {
            // Outside InBattle no boss is spawned. Appear leaves boss groups unmarked outside
            // InBattle, so they are retried on a later turn.
            if (battleController.state != BattleController.State.InBattle) {
                return new List<Unit> ();
            }
            List<Unit> targets = new List<Unit>();

            readyBossCount++;
            // Advances the boss index once per point parameter. For example, with bossAppearCount
            // at 2 and a parameter of 2, bosses numbered 3 and 4 are searched for. An index is
            // used only when exactly one off-field enemy boss carries it.
            for (var i = 0; i < e.m_appearPointParam; ++i)
            {
                bossAppearCount++;
                var boss =
                battleController.units.Where(u => !u.inField).Where(u => u.battleSide == BattleSide.Enemy).Where(u => u.boss).Where(u => u.bossStartNum == bossAppearCount).ToList();
                if (boss.Count() == 1)
                {
                    targets.Add(boss.First());
                }
            }

            if (targets.Count() == 0)
            {
                return new List<Unit>();
            }

            foreach (var u in targets)
            {
                // Bosses are restored to full hp and positioned immediately. Making them appear is
                // deferred to the effect start, after the camera has zoomed in.
                u.hp = u.maxHp;
                var pos = Pos();
                u.pos = battleController.FindAppearancePos(new Vector2(appearPos.x + pos.x, appearPos.y + pos.y), false);
                u.nextPos = u.pos;
                u.direction = -Vector2.up;
                u.nextDirection = u.direction;
            }

            // The first boss found anchors the camera zoom and supplies the character image and
            // boss data for the intro.
            var centerUnit = targets.First();

            Future appearFutare = new Future();
            appearFutare.action = () =>
            {
                Singleton<BattleCameraMain>.I.ZoomUp(centerUnit.pos, () =>
                {
                    App.PauseBgm();
                    App.PlaySound("BATTLE_BOSS_APPEAR_EFFECT");
                    battleController.units.Where(u => u.inField).Where(u => !u.boss).ToList().ForEach(
                        u => u.StopMotion()
                    );
                    // The accompanying regular entries are spawned during the intro. Their units
                    // are appended to targets so that they also receive the Appear and
                    // RecoverSkill calls below.
                    foreach (EnemyAppearanceData z in zakoList) {
                        targets.AddRange(AppearEnemy(z, appearPos));
                    }
                    App.PlaySound("BATTLE_BOSS_APPEAR");
                    foreach (var u in targets)
                    {
                        u.Appear(false);
                        u.RecoverSkill();
                    }
                    appearFutare.completed = true;
                });
            };

            WholeEffectManager.Parameter p = new WholeEffectManager.Parameter();
            p.type = WholeEffectManager.Type.BossAppear;
            // Neither intro starts after a loss or a retire. This check is made by the effect
            // manager when the queued effect reaches its turn, not when it is queued.
            p.checkCanStart = () =>
            {
                if (battleController.m_isLose)
                {
                    return false;
                }
                if (battleController.m_isRetire)
                {
                    return false;
                }
                return true;
            };
            p.onstart = appearFutare;
            p.unit = centerUnit;
            // Only after the zoom-out are the non-boss units resumed and readyBossCount lowered,
            // which lets the wave logic continue.
            p.oncomplete = () =>
            {
                Singleton<BattleCameraMain>.I.ZoomOut(0.01f, () =>
                {
                    battleController.units.Where(u => u.inField).Where(u => !u.boss).ToList().ForEach(
                        u => u.ResumeMotion()
                    );
                    readyBossCount--;
                    App.ResumeBgm();
                });
            };
            battleController.wholeEffectManager.PlayQueue(p);

            // A second effect is queued after the boss intro to show the boss's character image
            // and appear text at the right screen edge.
            Vector3 charaImageAppearPos = Vector3.Scale(Singleton<BattleController>.I.cameraUI.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)), new Vector3(1, 0, 0));
            WholeEffectManager.Parameter p2 = new WholeEffectManager.Parameter();
            p2.type = WholeEffectManager.Type.EnemyUnitAppear;
            p2.checkCanStart = () =>
            {
                if (battleController.m_isLose)
                {
                    return false;
                }
                if (battleController.m_isRetire)
                {
                    return false;
                }
                return true;
            };
            // The appear text comes from the center boss's own data when the battle has an entry
            // for its eId. Otherwise the main boss's data is used.
            BossData bossData = battleController.battleData.GetBossData(centerUnit.eId);
            if (bossData == null)
            {
                bossData = battleController.battleData.mainBossData;
            }
            p2.offset = charaImageAppearPos;
            p2.cIId = centerUnit.charaImageId;
            p2.text = bossData.appearText;
            p2.oncomplete = () =>
            {
            };
            battleController.wholeEffectManager.PlayQueue(p2);
            return targets;
        }

        /// <summary>
        /// Coop guest version of AppearBoss. It selects bosses from the shared boss index in the
        /// same way, but the accompanying units come from the received ids and types. It returns
        /// those created units and not the bosses. If no boss matches, nothing is created and an
        /// empty list is returned.
        /// </summary>
        List<Unit> AppearBossForCoop(EnemyAppearanceData e, int[] ids, int[] types, Vector2 appearPos) {
            List<Unit> enemies = new List<Unit>();
            if (battleController.state != BattleController.State.InBattle) {
                return enemies;
            }
            List<Unit> targets = new List<Unit>();

            readyBossCount++;
            for (var i = 0; i < e.m_appearPointParam; ++i)
            {
                bossAppearCount++;
                var boss =
                battleController.units.Where(u => !u.inField).Where(u => u.battleSide == BattleSide.Enemy).Where(u => u.boss).Where(u => u.bossStartNum == bossAppearCount).ToList();
                if (boss.Count() == 1)
                {
                    targets.Add(boss.First());
                }
            }

            if (targets.Count() == 0)
            {
                return enemies;
            }

            // The coop units are created only after at least one boss has been found. They are
            // placed by AppearEnemy during the intro.
            enemies.AddRange(battleController.CreateExtraEnemyUnitForCoop(
                                                    ids, types));
            foreach (var u in targets)
            {
                u.hp = u.maxHp;
                var pos = Pos();
                u.pos = battleController.FindAppearancePos(new Vector2(appearPos.x + pos.x, appearPos.y + pos.y), false);
                u.nextPos = u.pos;
                u.direction = -Vector2.up;
                u.nextDirection = u.direction;
            }

            var centerUnit = targets.First();

            Future appearFutare = new Future();
            appearFutare.action = () =>
            {
                Singleton<BattleCameraMain>.I.ZoomUp(centerUnit.pos, () =>
                {
                    App.PauseBgm();
                    App.PlaySound("BATTLE_BOSS_APPEAR_EFFECT");
                    battleController.units.Where(u => u.inField).Where(u => !u.boss).ToList().ForEach(
                        u => u.StopMotion()
                    );
                    AppearEnemy(enemies, appearPos);
                    App.PlaySound("BATTLE_BOSS_APPEAR");
                    foreach (var u in targets)
                    {
                        u.Appear(true);
                        u.RecoverSkill();
                    }
                    appearFutare.completed = true;
                });
            };

            WholeEffectManager.Parameter p = new WholeEffectManager.Parameter();
            p.type = WholeEffectManager.Type.BossAppear;
            p.checkCanStart = () =>
            {
                if (battleController.m_isLose)
                {
                    return false;
                }
                if (battleController.m_isRetire)
                {
                    return false;
                }
                return true;
            };
            p.onstart = appearFutare;
            p.unit = centerUnit;
            p.oncomplete = () =>
            {
                Singleton<BattleCameraMain>.I.ZoomOut(0.01f, () =>
                {
                    battleController.units.Where(u => u.inField).Where(u => !u.boss).ToList().ForEach(
                        u => u.ResumeMotion()
                    );
                    readyBossCount--;
                    App.ResumeBgm();
                });
            };
            battleController.wholeEffectManager.PlayQueue(p);

            Vector3 charaImageAppearPos = Vector3.Scale(Singleton<BattleController>.I.cameraUI.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)), new Vector3(1, 0, 0));
            WholeEffectManager.Parameter p2 = new WholeEffectManager.Parameter();
            p2.type = WholeEffectManager.Type.EnemyUnitAppear;
            p2.checkCanStart = () =>
            {
                if (battleController.m_isLose)
                {
                    return false;
                }
                if (battleController.m_isRetire)
                {
                    return false;
                }
                return true;
            };
            BossData bossData = battleController.battleData.GetBossData(centerUnit.eId);
            if (bossData == null)
            {
                bossData = battleController.battleData.mainBossData;
            }
            p2.offset = charaImageAppearPos;
            p2.cIId = centerUnit.charaImageId;
            p2.text = bossData.appearText;
            p2.oncomplete = () =>
            {
            };
            battleController.wholeEffectManager.PlayQueue(p2);
            return enemies;
        }

        /// <summary>
        /// Fires a whole group: every unfired entry with the same condition, condition parameter
        /// and appear-point condition as e. The group is sorted by m_appearType descending, and the
        /// first entry's type chooses between the group intro and the boss path. e must itself
        /// still be unfired, or the group may be empty and First() throws.
        /// </summary>
        void Appear(EnemyAppearanceData e, Vector2 appearPos) {
            var appears =  m_enemyAppearances.Where(en => en.m_appearCond == e.m_appearCond
                            && en.m_appearCondParam == e.m_appearCondParam
                            && en.m_appearPointCond == e.m_appearPointCond
                            && !en.m_appeard).OrderByDescending(en => en.m_appearType).ToList();
            // This check runs before any flag is set. A boss group that is held back therefore
            // stays unfired, and its condition is tested again next turn.
            if (appears.First().m_appearType == AppearType.Boss &&
                battleController.state != BattleController.State.InBattle) {
                return;
            }
            // All members of the group are flagged before spawning, so the per-entry loops skip
            // them from now on, including the rest of the current loop.
            foreach (EnemyAppearanceData appear in appears) {
                appear.m_appeard = true;
            }
            List<Unit> units = new List<Unit>();
            switch (appears.First().m_appearType) {
            case AppearType.Fencer:
            case AppearType.Magician:
            case AppearType.Angel:
            case AppearType.Devil:
            case AppearType.Dragon:
            case AppearType.Zako:
                units = AssultEnemy(appears, appearPos);
                break;
            case AppearType.Boss:
                // The non-boss members of the group are passed along and come on stage during the
                // boss intro.
                List<EnemyAppearanceData> zakoList = appears.Where(en => en.m_appearType != AppearType.Boss).ToList();
                units = AppearBoss(appears.First(), appearPos, zakoList);
                break;
            }

            // In coop, the room owner sends the triggering entry, the point and the spawned units,
            // so that guests can replay the same spawn through CoopAppear.
            if (battleController.IsCoop &&
                Singleton<CoopManager>.I.IsRoomOwner()) {
                battleController.SendEnemyAppearancePacket(e, appearPos, units);
            }
        }

        /// <summary>
        /// Runs only on coop guests, which skip their own condition checks through Turn's owner
        /// guard in multiplayer. It regroups and flags the matching entries in the same way as
        /// Appear, but builds its units from the owner's ids and types.
        /// </summary>
        public void CoopAppear(EnemyAppearanceData e, Vector2 appearPos, int[] ids, int[] types) {
            if (!battleController.IsCoop ||
                Singleton<CoopManager>.I.IsRoomOwner()
            ) {
                return;
            }
            var appears =  m_enemyAppearances.Where(en => en.m_appearCond == e.m_appearCond
                                                    && en.m_appearCondParam == e.m_appearCondParam
                                                    && en.m_appearPointCond == e.m_appearPointCond
                                                    && !en.m_appeard).OrderByDescending(en => en.m_appearType).ToList();
            foreach (EnemyAppearanceData appear in appears) {
                appear.m_appeard = true;
            }
            List<Unit> units = new List<Unit>();
            switch (appears.First().m_appearType) {
            case AppearType.Fencer:
            case AppearType.Magician:
            case AppearType.Angel:
            case AppearType.Devil:
            case AppearType.Dragon:
            case AppearType.Zako:
                units = AssultEnemyForCoop(ids, types, appearPos);
                break;
            case AppearType.Boss:
                List<EnemyAppearanceData> zakoList = appears.Where(en => en.m_appearType != AppearType.Boss).ToList();
                units = AppearBossForCoop(appears.First(), ids, types, appearPos);
                break;
            }
        }

        /// <summary>
        /// The condition holds once the own side's crystal count reaches the parameter. Reading the
        /// side's stats creates them if they do not exist yet.
        /// </summary>
        void HandleConquerCrystals(EnemyAppearanceData e) {
            Handle(e, () => {
                BattleSideStats b = GetBattleSideStats(BattleSide.Own);
                if (b.crystalNum >= e.m_appearCondParam) {
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Counts in-field enemy units. For example, a parameter of 3 fires once three or fewer are
        /// left.
        /// </summary>
        void HandleRemainingEnemyCount(EnemyAppearanceData e) {
            Handle(e, () => {
                int enemyCount = battleController.units.Where(u => u.battleSide == BattleSide.Enemy).Where(u => u.inField).Count();

                if (enemyCount <= e.m_appearCondParam) {
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Uses the clamped remaining time, so a parameter of 0 is also met once the raw time has
        /// gone negative.
        /// </summary>
        void HandleRemainTime(EnemyAppearanceData e) {
            Handle(e, () => {
                if ((int)remainTime <= e.m_appearCondParam) {
                    return true;
                }
                return false;
            });
        }

        void HandleCrystalHp(EnemyAppearanceData e) {
            Handle(e, () => {
                // There must be at least one enemy-side crystal, because First() throws on an
                // empty sequence.
                var crystal = battleController.crystals.Where(c => c.battleSide == BattleSide.Enemy).OrderByDescending(c => c.hp).First();
                // This is the strongest enemy crystal's hp as a whole percentage. For example, 450
                // of 1000 gives 45. The check passes once that percentage is at or below the parameter.
                float remainHp = (int)((float)(int)crystal.hp / (int)crystal.m_maxHp * 100);
                if (remainHp <= e.m_appearCondParam) {
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Uses equality, not "at most". A parameter of 2 fires only on a turn when exactly two
        /// enemy crystals are counted.
        /// </summary>
        void HandleRemainingCrystal(EnemyAppearanceData e) {
            Handle(e, () => {
                int crystalCount = battleController.crystals.Where(c => c.battleSide == BattleSide.Enemy).Count();

                if (crystalCount == e.m_appearCondParam) {
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Adds up disAppearCount over every enemy-side unit stats entry and fires once the total
        /// reaches the parameter.
        /// </summary>
        void HandleEnemyDown(EnemyAppearanceData e) {
            Handle(e, () => {
                int disappearCount = 0;
                foreach (UnitStats u in unitStats.Where(u => u.battleSide == BattleSide.Enemy)) {
                    disappearCount += u.disAppearCount;
                }
                if (disappearCount >= e.m_appearCondParam) {
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// If the judge passes, this chooses where the group appears and hands it to Appear. For
        /// the crystal-based choices, if no crystal of the wanted side exists, it falls back to the
        /// last crystal in the controller's list, whatever its side. HinshiMember uses the
        /// lowest-hp own unit in the field and throws if there is none.
        /// </summary>
        public void Handle(EnemyAppearanceData e, Func<bool> judgeFunc) {
            if (judgeFunc.Invoke()) {
                switch (e.m_appearPointCond) {
                case AppearPointCondition.HinshiCrystals:
                    var crystals1 = battleController.crystals.Where(c => c.battleSide == BattleSide.Enemy).OrderBy(c => c.hp);
                    BattleCrystal c1;
                    if (crystals1.Count() > 0) {
                        c1 = crystals1.First();
                    } else {
                        c1 = battleController.crystals[battleController.crystals.Count - 1];
                    }
                    Appear(e, c1.pos);
                    break;
                case AppearPointCondition.HinshiMember:
                    var units = battleController.units.Where(u => u.battleSide == BattleSide.Own).Where(u => u.inField).OrderBy(u => u.hp);
                    Unit u1 = units.First();
                    Appear(e, u1.pos);
                    break;
                case AppearPointCondition.FineCrystals:
                    var crystals4 = battleController.crystals.Where(c => c.battleSide == BattleSide.Enemy).OrderByDescending(c => c.hp);
                    BattleCrystal c4;
                    if (crystals4.Count() > 0) {
                        c4 = crystals4.First();
                    } else {
                        c4 = battleController.crystals[battleController.crystals.Count - 1];
                    }
                    Appear(e, c4.pos);
                    break;
                case AppearPointCondition.FineCounterCrystals:
                    var crystals5 = battleController.crystals.Where(c => c.battleSide == BattleSide.Own).OrderByDescending(c => c.hp);
                    BattleCrystal c5;
                    if (crystals5.Count() > 0) {
                        c5 = crystals5.First();
                    } else {
                        c5 = battleController.crystals[battleController.crystals.Count - 1];
                    }
                    Appear(e, c5.pos);
                    break;
                // This point condition spawns nothing. It flags the entry, starts the countdown
                // that the remainTime setter spends, resets the enemy AI at once and queues the
                // matching text effect. The flag check keeps it from starting twice.
                case AppearPointCondition.DominateCrystals:
                    if (!e.m_appeard) {
                        e.m_appeard = true;
                        m_remainingStateTime = e.m_appearPointParam;
                        battleController.battleAIs.Where(b => b.Side == BattleSide.Enemy).First().Reset();

                        Vector3 charaImageAppearPos = Vector3.Scale(battleController.cameraUI.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)), new Vector3(1, 0, 0));
                        WholeEffectManager.Parameter p = new WholeEffectManager.Parameter
                        {
                            type = WholeEffectManager.Type.EnemySokogeki,
                            checkCanStart = () => !battleController.m_isBattleEnd,
                            cIId = battleController.battleData.mainBossData.charaImageId,
                            text = battleController.battleData.mainBossData.sokogekiText,
                            offset = charaImageAppearPos
                        };
                        battleController.wholeEffectManager.PlayQueue(p);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Runs every turn. Once the episode has played, each check still runs, but PlayEpisode
        /// returns immediately.
        /// </summary>
        void HandleEpisode()
        {
            switch (episode.playCondition)
            {
                case EpisodePlayCondition.RemainTime:
                    HandleRemainTime();
                    break;
                case EpisodePlayCondition.ConquerCrystals:
                    HandleConquerCrystals();
                    break;
                case EpisodePlayCondition.FiveCombine:
                    HandleFiveCombine();
                    break;
                case EpisodePlayCondition.AppearBoss:
                    HandleAppearBoss();
                    break;
                case EpisodePlayCondition.SkillCount:
                    HandleSkillCount();
                    break;
                case EpisodePlayCondition.EnemyDown:
                    HandleEnemyDown();
                    break;
                case EpisodePlayCondition.MemberDown:
                    HandleMemberDown();
                    break;
            }
        }

        /// <summary>
        /// Plays the episode once the own side's crystal count reaches the parameter.
        /// </summary>
        void HandleConquerCrystals()
        {
            var battleSideStats = GetBattleSideStats(BattleSide.Own);
            if (battleSideStats.crystalNum >= episode.parameter) {
                PlayEpisode();
            }
        }

        /// <summary>
        /// Plays once the clamped remaining time is at or below the parameter. For example, a
        /// parameter of 60 triggers on the first turn with 60 or less left.
        /// </summary>
        void HandleRemainTime()
        {
            if (remainTime <= episode.parameter) {
                PlayEpisode();
            }
        }

        /// <summary>
        /// Compares the own side's fiveCombineCount with the parameter.
        /// </summary>
        void HandleFiveCombine()
        {
            var battleSideStats = GetBattleSideStats(BattleSide.Own);
            if (battleSideStats.fiveCombineCount >= episode.parameter) {
                PlayEpisode();
            }
        }

        /// <summary>
        /// bossAppearCount counts boss indices tried, including those that matched no unit.
        /// </summary>
        void HandleAppearBoss()
        {
            if (bossAppearCount >= episode.parameter) {
                PlayEpisode();
            }
        }

        /// <summary>
        /// Adds up skillCount over own-side unit stats.
        /// </summary>
        void HandleSkillCount()
        {
            int answer = 0;
            foreach (UnitStats u in unitStats.Where(u => u.battleSide == BattleSide.Own)) {
                answer += u.skillCount;
            }
            if (answer >= episode.parameter) {
                PlayEpisode();
            }
        }

        /// <summary>
        /// Adds up disAppearCount over enemy-side unit stats.
        /// </summary>
        void HandleEnemyDown()
        {
            int answer = 0;
            foreach (UnitStats u in unitStats.Where(u => u.battleSide == BattleSide.Enemy)) {
                answer += u.disAppearCount;
            }
            if (answer >= episode.parameter) {
                PlayEpisode();
            }
        }

        /// <summary>
        /// The same sum over own-side unit stats, compared with the same parameter.
        /// </summary>
        void HandleMemberDown()
        {
            int answer = 0;
            foreach (UnitStats u in unitStats.Where(u => u.battleSide == BattleSide.Own)) {
                answer += u.disAppearCount;
            }
            if (answer >= episode.parameter) {
                PlayEpisode();
            }
        }

        /// <summary>
        /// Runs the scripted help for early beginner stages. Any other grade, or a stage id of
        /// 10301 or higher, switches it off permanently. Otherwise it waits for InBattle with no
        /// effect playing, then checks the trigger for the current stage.
        /// </summary>
        void HandleTutorial()
        {
            if (doneTutorial) {
                return;
            }

            BattleData bd = Singleton<BattleController>.I.battleData;
            if (bd.grade != Grade.Beginner) {
                doneTutorial = true;
                return;
            }

            if (bd.stageId >= 10301) {
                doneTutorial = true;
                return;
            }

            if (Singleton<BattleController>.I.state != BattleController.State.InBattle ||
                Singleton<BattleController>.I.wholeEffectManager.IsPlaying
            ) {
                return;
            }


            switch (bd.stageId) {
            case 10102:
                // Waits until the start effect has finished and the battle is not being recovered.
                // The camera focuses on the second crystal for the episode and moves to the first
                // crystal, shifted one unit along x, when the episode ends.
                if (battleController.m_completeStartEffect && !battleController._IsRecoverBattle()) {
                    if (battleController.state == BattleController.State.InBattle ||
                        !Singleton<BattleController>.I.wholeEffectManager.IsPlaying) {
                        Singleton<BattleCameraMain>.I.Focus(battleController.crystals[1].pos, false);
                        PlayTutorial(99997, 2001, () => {
                            Singleton<BattleCameraMain>.I.Focus(battleController.crystals[0].pos + new Vector2(1, 0), false);
                        });
                        // doneTutorial is set right after the attempt, so each stage tries its
                        // tutorial once. PlayTutorial's own guards, including episode.played, can
                        // make that attempt show nothing.
                        doneTutorial = true;
                    }
                }
                break;
            case 10104:
                // This stage's tutorial waits until any boss is in the field.
                var bosses = battleController.units.Where(u => u.boss).Where(u => u.inField);
                if (bosses.Count() > 0) {
                    if (battleController.state == BattleController.State.InBattle ||
                        !Singleton<BattleController>.I.wholeEffectManager.IsPlaying) {
                        PlayTutorial(99997, 2002, () => {});
                        doneTutorial = true;
                    }
                }
                break;
            case 10202:
                if (battleController.m_completeStartEffect && !battleController._IsRecoverBattle()) {
                    if (battleController.state == BattleController.State.InBattle ||
                        !Singleton<BattleController>.I.wholeEffectManager.IsPlaying) {
                        // These stages show an image tip instead of an episode. The tip is closed
                        // by HandleTips.
                        PlayTutorialImage(10202);
                        doneTutorial = true;
                    }
                }
                break;
            case 10204:
                var tutorialBosses2 = battleController.units.Where(u => u.boss).Where(u => u.inField);
                if (tutorialBosses2.Count() > 0) {
                    if (battleController.state == BattleController.State.InBattle ||
                        !Singleton<BattleController>.I.wholeEffectManager.IsPlaying) {
                        PlayTutorialImage(10204);
                        doneTutorial = true;
                    }
                }
                break;
            case 10205:
                var boss = battleController.units.Where(u => u.boss).Where(u => u.inField);
                if (boss.Count() > 0) {
                    if (battleController.state == BattleController.State.InBattle ||
                        !Singleton<BattleController>.I.wholeEffectManager.IsPlaying) {
                        PlayTutorial(99997, 2003, () => {});
                        doneTutorial = true;
                    }
                }
                break;
            }
        }

        /// <summary>
        /// State for the open image tip. It holds the time since the tip opened, its Animator and
        /// the callback to run when it closes.
        /// </summary>
        float m_TipsDeltatime = 0f;
        Animator currentAnimator = null;
        Action currentAnimatorCallback = null;
        /// <summary>
        /// Must be called every frame, since it uses Time.deltaTime and the mouse-down of that
        /// frame. A tap more than one second after the tip opened closes it: it triggers the close
        /// animation, resumes the units, returns to InBattle, runs the callback and deactivates the
        /// object two seconds later.
        /// </summary>
        public void HandleTips()
        {
            m_TipsDeltatime += Time.deltaTime;
            if (currentAnimator != null &&
                Input.GetMouseButtonDown(0) &&
                m_TipsDeltatime > 1f
            ) {
                currentAnimator.SetTrigger("close");
                ResumeUnitMotion();
                Singleton<BattleController>.I.state = BattleController.State.InBattle;
                if (currentAnimatorCallback != null) {
                    currentAnimatorCallback();
                }
                Util.SetTimeout(2f, () => {
                    currentAnimator.gameObject.SetActive (false);
                });
            }
        }

        /// <summary>
        /// Opens an image tip from the resource at "Tutorial/Tutorial" plus the id, for example
        /// "Tutorial/Tutorial10202". The tip is parented under view2D and set to a local z of -300.
        /// The battle switches to InTips and the units freeze until HandleTips closes it.
        /// </summary>
        void PlayTutorialImage(int stageId, Action callback = null)
        {
            if (Singleton<BattleController>.I.state != BattleController.State.InBattle ||
                Singleton<BattleController>.I.wholeEffectManager.IsPlaying
            ) {
                return;
            }

            Singleton<BattleController>.I.state = BattleController.State.InTips;

            StopUnitMotion();
            GameObject prefab = Resources.Load("Tutorial/Tutorial" + stageId) as GameObject;
            var obj = UnityEngine.Object.Instantiate(prefab) as GameObject;
            obj.transform.parent = battleController.view2D;
            currentAnimator = obj.GetComponent<Animator>();
            currentAnimatorCallback = callback;
            TransformWrapper.SetLocalPositionZ (obj.transform, -300);
            obj.SetActive (true);

            // Resets the timer so HandleTips ignores taps during the first second.
            m_TipsDeltatime = 0f;
            App.PlaySound("PAGE");
        }

        /// <summary>
        /// Like PlayEpisode, but for an explicit section and episode, and the UI is not hidden. It
        /// shares episode.played, so it does nothing once any episode has played, and playing it
        /// blocks the stage episode. On finish, it resumes the units and InBattle before running
        /// the caller's callback.
        /// </summary>
        void PlayTutorial(int sectionId, int episodeNo, Action callback = null)
        {
            if (episode.played)
            {
                return;
            }

            if (Singleton<BattleController>.I.state != BattleController.State.InBattle ||
                Singleton<BattleController>.I.wholeEffectManager.IsPlaying
            ) {
                return;
            }
            Singleton<BattleController>.I.state = BattleController.State.InEpisode;

            StopUnitMotion();

            episode.played = true;

            GameObject prefab = Resources.Load("prefabs/EpisodeController") as GameObject;
            GameObject eObj = UnityEngine.Object.Instantiate(prefab) as GameObject;
            EpisodeController episodeController = eObj.GetComponent<EpisodeController>();

            UiController uiController = UiController.GetInstanceIfPossible();
            if (uiController != null &&
                uiController.NativeSceneManager.GameData.getEpisodeInfo(sectionId, episodeNo) != null
            ) {
                episodeController.PlayWithEpisodeInfo(
                    uiController.NativeSceneManager.GameData.getEpisodeInfo(sectionId, episodeNo),
                    false, false, false, false,
                    () => {
                        ResumeUnitMotion();
                        Singleton<BattleController>.I.state = BattleController.State.InBattle;
                        if (callback != null) {
                            callback();
                        }
                    }
                );
            }
            else {
                episodeController.Play (sectionId, episodeNo,
                                       false, false, false, false,
                                       () => {
                    ResumeUnitMotion();
                    Singleton<BattleController>.I.state = BattleController.State.InBattle;
                    if (callback != null) {
                        callback();
                    }
                }
                );
            }
            App.PlaySound("PAGE");
        }

        /// <summary>
        /// Spawns the next defined wave once few enough enemies remain. It does nothing while a
        /// boss intro is pending or when there is no wave table.
        /// </summary>
        public void HandleWaveEnemyAppearance()
        {
            if (waveEnemyAppearances == null ||
                readyBossCount > 0)
            {
                return;
            }

            if (m_nextWaveCondition == null)
            {
                // This looks up the lowest wave number above the current one. Once no later wave
                // is defined, nothing more spawns.
                m_nextWaveCondition = waveEnemyAppearances.Where(e => e.m_wave > wave).OrderBy(e => e.m_wave).FirstOrDefault();
                if (m_nextWaveCondition == null)
                {
                    return;
                }
            }

            int enemyCount = battleController.units.Where(u => u.battleSide == BattleSide.Enemy).Where(u => u.inField).Count();
            // The threshold is inclusive. For example, m_appearRestNumCond 2 spawns once two or
            // fewer enemies are in the field.
            if (m_nextWaveCondition.m_appearRestNumCond >= enemyCount)
            {
                // A wave can consist of several rows. Each row can add regular units from an enemy
                // set, a boss, or both.
                var nextWaveWaveEnemyAppearanceDatas = waveEnemyAppearances.Where(e => e.m_wave == m_nextWaveCondition.m_wave).ToList();
                var waveBossUnits = new List<Unit>();
                var waveZakoUnits = new List<Unit>();

                foreach(WaveEnemyAppearanceData nextWaveWaveEnemyAppearanceData in nextWaveWaveEnemyAppearanceDatas)
                {
                    if (nextWaveWaveEnemyAppearanceData.m_enemySetId > 0)
                    {
                        var enemySet = enemySetDatas.Where(es => es.m_id == nextWaveWaveEnemyAppearanceData.m_enemySetId).First();
                        waveZakoUnits.AddRange(CreateWaveEnemyUnit (nextWaveWaveEnemyAppearanceData, enemySet));
                    }
                    if (nextWaveWaveEnemyAppearanceData.m_bossId > 0)
                    {
                        waveBossUnits.AddRange(CreateWaveEnemyUnitBoss (nextWaveWaveEnemyAppearanceData));
                    }
                }

                // Regular units created at exactly a boss's position come on stage in that boss's
                // intro and are removed from the plain list. The rest appear at once without an
                // intro.
                foreach(Unit boss in waveBossUnits)
                {
                    var zakos = waveZakoUnits.Where(e => e.pos == boss.pos).ToList();
                    AppearEnemyWaveBoss(boss, zakos);
                    foreach(Unit zako in zakos){ waveZakoUnits.Remove(zako); }
                }
                AppearEnemyWave(waveZakoUnits);

                // Clearing the cache makes the next call look up the following wave from the new
                // wave number.
                m_nextWaveCondition = null;
                ++wave;
                Resources.UnloadUnusedAssets ();
            }
        }

        /// <summary>
        /// Unlike AppearEnemy, each unit is offset from its own current pos, which was set when it
        /// was created. Wave AI is applied before the unit appears.
        /// </summary>
        void AppearEnemyWave(List<Unit> enemies)
        {
            foreach (Unit u in enemies)
            {
                Vector3 pos = Pos();
                u.pos = battleController.FindAppearancePos(new Vector2(u.pos.x + pos.x, u.pos.y + pos.y), false);
                u.nextPos = u.pos;
                u.direction = -Vector2.up;
                u.nextDirection = u.direction;
                battleController.uiMain.MiniMap.AddUnit(u);
                u.SetWaveEnemyAi();
                u.Appear(false);
            }
        }

        /// <summary>
        /// Queues a boss intro for a wave boss and the regular units that share its spot.
        /// readyBossCount is raised first, which holds back further waves until the zoom-out lowers
        /// it again.
        /// </summary>
        public void AppearEnemyWaveBoss(Unit boss, List<Unit> zakos)
        {
            readyBossCount++;

            List<Unit> targets = new List<Unit>();
            targets.Add(boss);
            targets.AddRange(zakos);

            if (targets.Count == 0)
            {
                return;
            }

            Future appearFutare = new Future();
            appearFutare.action = () =>
            {
                Singleton<BattleCameraMain>.I.ZoomUp(boss.pos, () =>
                {
                    App.PauseBgm();
                    App.PlaySound("BATTLE_BOSS_APPEAR_EFFECT");
                    battleController.units.Where(u => u.inField).Where(u => !u.boss).ToList().ForEach(
                        u => u.StopMotion()
                    );
                    // The boss and its regular units are placed, given wave AI and shown only when
                    // the camera has zoomed in, and only then do their skills recover.
                    AppearEnemyWave(targets);
                    App.PlaySound("BATTLE_BOSS_APPEAR");
                    foreach (var u in targets)
                    {
                        u.RecoverSkill();
                    }
                    appearFutare.completed = true;
                });
            };

            WholeEffectManager.Parameter p = new WholeEffectManager.Parameter();
            p.type = WholeEffectManager.Type.BossAppear;
            p.checkCanStart = () =>
            {
                if (battleController.m_isLose)
                {
                    return false;
                }
                if (battleController.m_isRetire)
                {
                    return false;
                }
                return true;
            };
            p.onstart = appearFutare;
            p.unit = boss;
            p.oncomplete = () =>
            {
                Singleton<BattleCameraMain>.I.ZoomOut(0.01f, () =>
                {
                    battleController.units.Where(u => u.inField).Where(u => !u.boss).ToList().ForEach(
                        u => u.ResumeMotion()
                    );
                    // Wave AI is applied again once the intro is over, and the boss's character
                    // image is hidden before the wave logic is released.
                    targets.ForEach(u => u.SetWaveEnemyAi());
                    boss.ShowCharaImage(false);
                    readyBossCount--;
                    App.ResumeBgm();
                });
            };
            battleController.wholeEffectManager.PlayQueue(p);

            Vector3 charaImageAppearPos = Vector3.Scale(Singleton<BattleController>.I.cameraUI.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)), new Vector3(1, 0, 0));
            WholeEffectManager.Parameter p2 = new WholeEffectManager.Parameter();
            p2.type = WholeEffectManager.Type.EnemyUnitAppear;
            p2.checkCanStart = () =>
            {
                if (battleController.m_isLose)
                {
                    return false;
                }
                if (battleController.m_isRetire)
                {
                    return false;
                }
                return true;
            };
            BossData bossData = battleController.battleData.GetBossData(boss.eId);
            if (bossData == null)
            {
                bossData = battleController.battleData.mainBossData;
            }
            p2.offset = charaImageAppearPos;
            // Unlike AppearBoss, the image id here comes from the boss data rather than from the
            // unit.
            p2.cIId = bossData.charaImageId;
            p2.text = bossData.appearText;
            p2.oncomplete = () =>
            {
            };
            battleController.wholeEffectManager.PlayQueue(p2);
        }

        /// <summary>
        /// Builds regular units for one wave row. The pool holds each type-and-skill entry of the
        /// set repeated m_appearCount times, and m_enemyCount entries are drawn from it at random
        /// without replacement. For example, type A twice and type B once with an enemy count of 2
        /// yields two of those three. m_enemyCount must not exceed the pool size, or indexing the
        /// emptied pool throws.
        /// </summary>
        List<Unit> CreateWaveEnemyUnit(WaveEnemyAppearanceData appearanceData, EnemySetData enemySet)
        {
            // One position is drawn per row, so all units from this row start on the same spot
            // before AppearEnemyWave spreads them out.
            var pos = GetWaveAppearPos (appearanceData.m_appearPointCond);

            var appearUntiFolders = new List<UnitFolder> ();
            var appearUnitTypeSkillDatas = new List<EnemyTypeSkillData> ();
            foreach(EnemyTypeSkillData enemyTypeSkill in enemySet.m_EnemyTypeSkillDatas) {
                for(int i = 0; i < enemyTypeSkill.m_appearCount; ++i) {
                    appearUnitTypeSkillDatas.Add (enemyTypeSkill);
                }
            }

            for (int i = 0; i < appearanceData.m_enemyCount; ++i)
            {
                var index = UnityEngine.Random.Range (0, appearUnitTypeSkillDatas.Count);
                var appearUnitTypeSkillData = appearUnitTypeSkillDatas [index];
                appearUnitTypeSkillDatas.Remove (appearUnitTypeSkillData);

                // The stat ratios for the drawn type and the skill at the row's skill level must
                // both exist, because First() throws otherwise.
                var ratioData = enemyBaseParamRatioDatas.Where(e => e.m_golemType == appearUnitTypeSkillData.m_type).First();
				var skillData = skillDatas.Where(s => s.id == appearUnitTypeSkillData.m_skillId && s.level == appearanceData.m_enemySkillLevel).First();
                var appearUnitFolder = new UnitFolder ();
                appearUnitFolder.side = (int)BattleSide.Enemy;
                appearUnitFolder.name = appearUnitTypeSkillData.m_type.ToString ();
                appearUnitFolder.typeLevel = appearanceData.m_enemyGolemLevel;
                appearUnitFolder.charaLevel = appearanceData.m_enemyLevel;
				appearUnitFolder.charaRarity = 10;
                appearUnitFolder.type = appearUnitTypeSkillData.m_type;
                appearUnitFolder.pos = pos;
                appearUnitFolder.direction = -Vector2.up;
                appearUnitFolder.skill = skillData;
				appearUnitFolder.eId = 1000;
                appearUnitFolder.combineNum = 1;
                appearUnitFolder.speed = ratioData.m_speed;
                // Hp and attack are derived from the row's base parameter and enemy level through
                // the ratio data, and the base values are copied from the results.
                appearUnitFolder.hp = ratioData.GetCorrectedHp (appearanceData.m_enemyBaseParam, 10, appearanceData.m_enemyLevel);
                appearUnitFolder.attack = ratioData.GetCorrectedAtk (appearanceData.m_enemyBaseParam, 10, appearanceData.m_enemyLevel);
                appearUnitFolder.baseHp = appearUnitFolder.hp;
                appearUnitFolder.baseAttack = appearUnitFolder.attack;
                appearUntiFolders.Add(                    appearUnitFolder);
            }

            var targets = new List<Unit> ();
            foreach (var u in appearUntiFolders)
            {
                // Units are created now but not shown. They are added to statusEffectAddUnits and
                // wait for AppearEnemyWave or a boss intro.
                var unit = battleController.CreateUnit(u);

                unit.waveEnemyAi = appearanceData.m_enemyAi;
                targets.Add(unit);
                battleController.statusEffectAddUnits.Add(unit);

            }

            return targets;
        }

        /// <summary>
        /// Reuses the existing unit whose eId equals the row's boss id instead of creating one.
        /// That unit and the enemy data for the id must both exist.
        /// </summary>
        List<Unit> CreateWaveEnemyUnitBoss(WaveEnemyAppearanceData appearanceData)
        {
            var pos = GetWaveAppearPos (appearanceData.m_appearPointCond);

            var targets = new List<Unit> ();
            var unit = battleController.units.Where(b => b.eId == appearanceData.m_bossId).First();
            var enemyData = enemyDatas.Where(e => e.m_id == appearanceData.m_bossId).First();
            unit.ClearStatus();
            // Hp and attack are scaled from the enemy data and truncated to int. For example, a
            // base of 5000 with a ratio of 1.5 gives 7500.
            unit.NormalizeHp((int)(enemyData.m_hp * appearanceData.m_bossRatioHp));
            unit.baseAttack = (XorInt)(int)(enemyData.m_attack * appearanceData.m_bossRatioAtk);
            unit.pos = pos;
            unit.nextPos = pos;
            unit.waveEnemyAi = appearanceData.m_enemyAi;
            unit.treasureBoxNum = appearanceData.m_treasureBoxNum;
            targets.Add (unit);
            battleController.statusEffectAddUnits.Add(unit);

            return targets;
        }

        /// <summary>
        /// Returns a spawn point at an enemy crystal. Random picks any crystal currently on the
        /// enemy side, and there must be at least one. The other conditions use their numeric value
        /// N to pick the Nth crystal in the battle data, then return that crystal's current
        /// position.
        /// </summary>
        Vector2 GetWaveAppearPos(WaveAppearPointCondition appearPointCond)
        {
            var waveAppearPointCrystals = battleController.crystals.Where(c => c.battleSide == BattleSide.Enemy).ToArray ();
            Vector2 result = new Vector2 (0, 0);
            if (appearPointCond == WaveAppearPointCondition.Random)
            {
                result = waveAppearPointCrystals.ElementAt(UnityEngine.Random.Range(0, waveAppearPointCrystals.Count())).pos;
            }
            else
            {
                // Non-random conditions are taken as 1-based indexes into the crystals that started
                // on the enemy side, so a conquered crystal shifts none of them.
                var startCrystal = battleController.battleData.crystalDatas.Where(c => (BattleSide)c.side == BattleSide.Enemy).ElementAt((int)appearPointCond - 1);
                result = battleController.crystals.First(c => c.id == startCrystal.id).pos;
            }
            return result;
        }
    }
}
