/*
 * Holds fixed values for the game: battle tuning numbers and tables, string keys for stored
 * settings, and path templates for golem resources. Every member is static, so callers read it as
 * Const.Name without an instance. Each table is a dictionary keyed by a size grade, a count, a
 * unit type or a player grade. Reading a key that is not listed with the indexer throws
 * KeyNotFoundException, so each table also sets the range of keys its callers may use.
 */
using UnityEngine;
using System.Collections.Generic;

using Tallafen;
using Tallafen.Common;

/// <summary>
/// CharaCollisionBaseSize is the only static field here that is not readonly or const, so it can be
/// changed at runtime. It starts at BattleCombineEffectBaseScale, 0.4, and a const supplies that
/// value even though it is declared further down.
/// </summary>
public class Const {
  /// <summary>
  /// The heights differ only by hundredths: River sits lowest at 0.01, SkillRange highest at 0.03,
  /// and the CrystalCircle and Chara entries share 0.02.
  /// </summary>
  public static readonly Dictionary<string, float> BattleObjectHeight = new Dictionary<string, float>() {
    {"River", 0.01f},
    {"CrystalCircle", 0.02f},
    {"SkillRange", 0.03f},
    {"CharaShadow", 0.02f},
    {"CharaFollow", 0.02f},
    {"CharaTarget", 0.02f},
    {"CharaTargetLine", 0.02f},
  };

  /// <summary>
  /// The keys are dotted by area. If a key's text changes, a value stored under the old text is no
  /// longer found through it.
  /// </summary>
  public const string PLAYER_PREFS_KEY_ALREADY_PLAY_MOVIE       = "opening.alreadyPlayMovie";
  public const string PLAYER_PREFS_KEY_BATTLE_SCROLL_SPEED      = "battle.scrollSpeed";
  public const string PLAYER_PREFS_KEY_BATTLE_USER_HASH         = "user.hashkey";
  public const string PLAYER_PREFS_KEY_GAMECENTER_SIGNEDIN      = "ios.gamecentersignedin";

  // キャラの当たり判定範囲
  public static float CharaCollisionBaseSize = BattleCombineEffectBaseScale;

  // キャラの大きさ
  public static readonly Dictionary<int, CharaSize> BattleCharaSize = new Dictionary<int, CharaSize>() {
    {1, new CharaSize() {scale = 1f, followScale = 1.0f, height = 1f}},
    {2, new CharaSize() {scale = 1.5f, followScale = 1.25f, height = 1.5f}},
    {3, new CharaSize() {scale = 1.8f, followScale = 1.50f, height = 1.8f}},
    {4, new CharaSize() {scale = 2.1f, followScale = 1.75f, height = 2.1f}},
    {5, new CharaSize() {scale = 2.6f, followScale = 1.975f, height = 2.6f}},
  };

  public const int ItemCount                                    = 7;

  // 攻撃速度
  public static readonly Dictionary<string, float> AttackSpeed = new Dictionary<string, float>() {
    {"p01",   1},
    {"p02",   1},
    {"p03",   1},
    {"p04",   1},
    {"p05",   0.6f},
    {"p06",   1},
    {"p07",   1},
    {"p08",   1},
    {"p09",   1f},
    {"p10",   1f},
    {"p11",   1f},
    {"p12",   0.6f},
    {"p13",   0.6f},
    {"p14",   0.6f},
    {"p15",   0.3f},
  };

  // ユニットの当たり判定の高さ
  public static readonly Dictionary<Unit.Type, TypeSize> BattleTypeSize = new Dictionary<Unit.Type, TypeSize>() {
    { Unit.Type.Fencer,    new TypeSize() { range = 0.65f, height = 1.9f, radius = 0.4f } },
    { Unit.Type.Magician,  new TypeSize() { range = 3.00f, height = 2.4f, radius = 0.4f } },
    { Unit.Type.Angel,     new TypeSize() { range = 1.30f, height = 2.9f, radius = 0.5f } },
    { Unit.Type.Devil,     new TypeSize() { range = 0.65f, height = 2.0f, radius = 0.5f } },
    { Unit.Type.Dragon,    new TypeSize() { range = 1.575f, height = 2.5f, radius = 0.7f } },
  };

  // 合体スキルの浸食、通常のスピードマップ
  // 浸食のテーブルがレベルが増えても遅くならない
  public static readonly Dictionary<int, float> BattleSupremacySpeedMap = new Dictionary<int, float>() {
    { 0, 0.0f },
    { 1, 1.0f },
    { 2, 1.5f },
    { 3, 2.0f },
    { 4, 2.5f },
    { 5, 3.0f },
  };

  /// <summary>
  /// Sortie caps and player counts by mode: normal battle allows 5 units, multi battle allows 6
  /// units and at most 3 players, and PvP allows 3 units and 2 players.
  /// </summary>
  public const int BattleSortieUnitMaxNum                       = 5;

  public const int MultiBattleSortieUnitMaxNum                  = 6;
  public const int MultiBattleMaxPlayerNum                      = 3;

  public const int PvpBattleSortieUnitMaxNum                    = 3;
  public const int PvPMaxPlayerNum                              = 2;

  /// <summary>
  /// Mana is kept as floats. With these numbers, the combine incentive equals the cost of three
  /// sorties.
  /// </summary>
  public const float BattleDefaultMana                          = 1.0f;
  public const float BattleUseManaSortie                        = 1.0f;
  public const float BattleIncentiveManaCombined                = 3.0f;

  /// <summary>
  /// The combine count runs from 2 up to 5, which is the same as BattleSortieUnitMaxNum.
  /// </summary>
  public const int BattleCombineUnitNum                         = 2;
  public const int BattleCombineUnitMaxNum                      = 5;

  // 合体時と合体スキル発動時にユニットのパラメータを 20% 上げる
  public const float BattleCombineParamRate                     = 0.2f;

  public const float BattleTurnInterval                         = 0.2f;
  // ゴーレムカウント
  public const int BattleGolemCost                              = 5;

  // 合体ゲージ
  public const float BattleCombineGaugeSpeed                    = 0.0f;
  /// <summary>
  /// Gauge points by enemy kind: the boss value of 1 equals ten wave points, or about three and a
  /// third regular points.
  /// </summary>
  public const float BattleCombineGaugePoint_Zako               = 0.3f;
  public const float BattleCombineGaugePoint_Zako_Wave          = 0.1f;
  public const float BattleCombineGaugePoint_Boss               = 1f;

  // エフェクトの大きさ
  public const float BattleCombineEffectBaseScale               = 0.4f;

  public const float BattlePvpSkillInterval                     = 10f;

  // ドラゴンの攻撃がクリスタルダメージ 1.2 倍
  public const float Dragon_To_Crystal_Damage_Rate              = 1.2f;
  // 天使の攻撃がクリスタルダメージ 0.7 倍
  public const float Angel_To_Crystal_Damage_Rate_PVP           = 0.7f;
  // 対人戦のダメージ 0.5 倍
  public const float Battle_Damage_Rate_PVP                     = 0.5f;

  /// <summary>
  /// In PvP, a hit on the crystal gives 0.05, half of the 0.1 for a regular attack.
  /// </summary>
  public const float BattleCombineGaugePoint_PvP_Attack         = 0.1f;
  public const float BattleCombineGaugePoint_PvP_Attack_Crystal = 0.05f;

  public const float BattleHpAlertRate                          = 0.2f;

  // 素材ユニットの大きさをへらす
  public const double MaterialUnitScaleReductionRate            = 0.8;
  // 素材ユニットのHPを減らす
  public const float MaterialUnitHpReductionRate               = 0.5f;

  public const string PLAYER_PREFS_KEY_LATEST_LOOK_NEWS_ID = "user.latestLookNewsId";
  public const string PLAYER_PREFS_KEY_LATEST_LOOK_NEWS_DATE_TIME = "user.latestLookNewsDateTime";
  public const string PLAYER_PREFS_KEY_LATEST_ADVANCED_PROMOTE_POPUP_DATE = "user.latestAdvancedPromotePopupDate";

  // 連戦時に見える敵の数
  public const int EVENT_DEFEAT_VISIBLE_COUNT = 25;

  public const string BattleRecover             = "BattleRecover";
  public const string BattleRecoverSetting      = "BattleRecover";
  public const string SkipEnemyEvent            = "SkipEnemyEvent";

  public const float BattleSortieTurm           = 15f;
  public const float BattleSortieTimer          = 10f;

  /// <summary>
  /// Key 0 maps to 0. From key 1 the value starts at 1 and rises by 0.2 per step, so 5
  /// (BattleCombineUnitMaxNum) gives 1.8 and 7 gives 2.2. Keys above 7 are absent.
  /// </summary>
  public static readonly Dictionary<int, float> BattleCombineSpeedMap = new Dictionary<int, float>() {
    { 0, 0 },
    { 1, 1 },
    { 2, 1.2f },
    { 3, 1.4f },
    { 4, 1.6f },
    { 5, 1.8f },
    { 6, 2f },
    { 7, 2.2f },
  };

  /// <summary>
  /// The multiplier rises 5% per key, from 1.0 at key 1 to 1.2 at key 5. Keys 0 and 6 are not
  /// listed.
  /// </summary>
  public static readonly Dictionary<int, float> GolemAttackRangeMap = new Dictionary<int, float>() {
    { 1, 1 },
    { 2, 1.05f },
    { 3, 1.1f },
    { 4, 1.15f },
    { 5, 1.2f },
  };

  /// <summary>
  /// Only three grades are listed, falling from 10 for Beginner to 5 for AdvancedLevel. Any other
  /// Grade value is absent.
  /// </summary>
  public static readonly Dictionary<Grade, int> EnemyResponeTimeMap = new Dictionary<Grade, int>() {
    { Grade.Beginner, 10 },
    { Grade.IntermediateLevel, 8 },
    { Grade.AdvancedLevel, 5 },
  };

  /// <summary>
  /// Every type is 1.0 except Dragon at 1.4. This table lists SpecialSkill and BattleTypeSize does
  /// not, so the two tables have different key sets.
  /// </summary>
  public static readonly Dictionary<Unit.Type, float> KnockBackRate = new Dictionary<Unit.Type, float>() {
    { Unit.Type.Fencer,    1.0f },
    { Unit.Type.Magician,  1.0f },
    { Unit.Type.Angel,     1.0f },
    { Unit.Type.Devil,     1.0f },
    { Unit.Type.Dragon,    1.4f },
    { Unit.Type.SpecialSkill,    1.0f },
  };

  /// <summary>
  /// These are templates for string.Format. For example, string.Format(ResourcePathParts, "a", 2,
  /// "b", "c") gives "Golems/Parts/a/Lv2/b/c". Leaving out a placeholder's argument makes Format
  /// throw FormatException.
  /// </summary>
  public const string ResourcePathAll       = "Golems/All/Lv{0}/{1}";
  public const string ResourcePathBone      = "Golems/Parts/{0}/skeleton";
  public const string ResourcePathParts     = "Golems/Parts/{0}/Lv{1}/{2}/{3}";
  public const string ResourcePathAnimation = "Golems/Animation/Combine/{0}";
}
