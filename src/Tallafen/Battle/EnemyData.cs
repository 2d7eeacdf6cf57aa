/*
 * Holds one enemy golem's id, combine id, combine count, HP, attack and speed, filled from a JSON
 * object by SetJsonData.
 */
using UnityEngine;

namespace Tallafen.Battle
{
  /// <summary>
  /// 敵ゴーレム個別のパラメータ.
  /// </summary>
  [System.Serializable]
  public class EnemyData
  {
    /// <summary>ゴーレムID</summary>
    public int m_id;
    /// <summary>合体分離ID</summary>
    public string m_combineId;
    /// <summary>合体分離回数</summary>
    public int m_combineCount;
    /// <summary>HP</summary>
    public int m_hp;
    /// <summary>AT</summary>
    public int m_attack;
    /// <summary>スピード</summary>
    public float m_speed;

    /// <summary>
    /// JSONから敵設定データを取得する.
    /// </summary>
    /// <param name="inStream">インスタンス</param>
    public void SetJsonData(JSONInStream inStream)
    {
      // Keys map one to one onto the fields in this order; hp and attack are read as ints and
      // speed as a float.
      inStream
       .Content("id", out m_id)
       .Content("combineId", out m_combineId)
       .Content("combineCount", out m_combineCount)
       .Content("hp", out m_hp)
       .Content("attack", out m_attack)
       .Content("speed", out m_speed);
    }
  }
}
