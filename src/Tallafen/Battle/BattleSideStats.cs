/*
 * Records one battle side's results for a match: the side fixed at construction, the final combine
 * gauge, counts of crystals, combines, five-unit combines and golems used, the win/lose outcome
 * and the largest single damage value. Counters are held as XorInt and accept plain ints.
 * UpdateMaxDamage keeps a running peak, and Out turns the whole record into a JSONObject with each
 * XorInt cast to int.
 */
using UnityEngine;

namespace Tallafen.Battle
{
  /// <summary>
  /// 戦局サイドの戦績
  /// </summary>
  [System.Serializable]
  public class BattleSideStats
  {
    /// <summary>勝敗区分</summary>
    public enum Result
    {
      /// <summary>None</summary>
      None = 0,
      /// <summary>勝ち</summary>
      Win,
      /// <summary>負け</summary>
      Lose,
    }

    /// <summary>戦局のサイド</summary>
    [SerializeField]
    private BattleSide m_battleSide;
    /// <summary>戦局のサイド</summary>
    public BattleSide battleSide
    {
      get { return m_battleSide; }
      // The setter is private, so within this class only the constructor assigns the side.
      private set { m_battleSide = value; }
    }

    /// <summary>最終合体ゲージ</summary>
    [SerializeField]
    private float m_combineGauge;
    /// <summary>最終合体ゲージ</summary>
    public float combineGauge
    {
      get{ return m_combineGauge; }
      set{ m_combineGauge = value; }
    }

    /// <summary>クリスタル獲得数</summary>
    [SerializeField]
    private XorInt m_crystalNum = 0;
    /// <summary>クリスタル獲得数</summary>
    public XorInt crystalNum
    {
      get{ return m_crystalNum; }
      set{ m_crystalNum = value; }
    }

    /// <summary>合体した回数</summary>
    [SerializeField]
    private XorInt m_combineCount = 0;
    /// <summary>合体した回数</summary>
    public XorInt combineCount
    {
      get{ return m_combineCount; }
      set{ m_combineCount = value; }
    }

    /// <summary>五体合体した回数</summary>
    [SerializeField]
    private XorInt m_fiveCombineCount = 0;
    /// <summary>五体合体した回数</summary>
    public XorInt fiveCombineCount
    {
      get{ return m_fiveCombineCount; }
      set{ m_fiveCombineCount = value; }
    }

    /// <summary>戦局に参加させたゴーレムの数</summary>
    [SerializeField]
    private XorInt m_golemCount = 0;
    /// <summary>戦局に参加させたゴーレムの数</summary>
    public XorInt golemCount
    {
      get{ return m_golemCount; }
      set{ m_golemCount = value; }
    }

    /// <summary>勝敗</summary>
    [SerializeField]
    private Result m_result;
    /// <summary>勝敗</summary>
    public Result result
    {
      get{ return m_result; }
      set{ m_result = value; }
    }

    /// <summary>最大ダメージ</summary>
    [SerializeField]
    private XorInt m_maxDamage = 0;
    /// <summary>最大ダメージ</summary>
    public XorInt maxDamage
    {
      get{ return m_maxDamage; }
      set{ m_maxDamage = value; }
    }

    /// <summary>
    /// constructor.
    /// </summary>
    /// <param name="side">サイド</param>
    public BattleSideStats(BattleSide side)
    {
      // Every stat is reset explicitly, so a new instance starts at zero counts and Result.None.
      // Out writes the result enum as its int: None is 0, Win 1 and Lose 2.
      this.battleSide = side;
      this.combineGauge = 0;
      this.crystalNum = 0;
      this.combineCount = 0;
      this.fiveCombineCount = 0;
      this.golemCount = 0;
      this.result = Result.None;
      this.maxDamage = 0;
    }

    /// <summary>
    /// 最大ダメージを更新する
    /// </summary>
    /// <param name="damage">現在のダメージ</param>
    public void UpdateMaxDamage( int damage )
    {
      // Keeps the peak. With maxDamage at 120, damage 95 leaves it at 120 and damage 150 stores
      // 150. Since it starts at 0, a negative damage is never stored; an equal value just rewrites
      // the same number.
      if( (int)this.maxDamage <= damage )
      {
        this.maxDamage = damage;
      }
    }
    
    /// <summary>
    /// 戦局のサイドの戦績をJSONとして出力する
    /// </summary>
    /// <returns>JSON</returns>
    public JSONObject Out()
    {
      JSONObject json = new JSONObject();

      // The side and the result are written as their underlying ints, so readers of this JSON see
      // numbers rather than enum names.
      json.AddField( "side", (int)battleSide );
      json.AddField( "combineGauge", combineGauge );
      json.AddField( "crystalNum", (int)crystalNum );
      json.AddField( "combineCount", (int)combineCount );
      json.AddField( "fiveCombineCount", (int)fiveCombineCount );
      // The JSON key is useGolemCount, not golemCount, so readers of this output must use that
      // name.
      json.AddField( "useGolemCount", (int)golemCount );
      json.AddField( "result", (int)result );
      json.AddField( "maxDamage", (int)maxDamage );
      return json;
    }
  }
}
