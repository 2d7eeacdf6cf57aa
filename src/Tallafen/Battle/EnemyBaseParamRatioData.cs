/*
 * Turns a golem's base HP or attack into a scaled stat. It multiplies the base by a type ratio, a
 * per-rarity factor, a level growth term and an optional per-golem factor, then rounds. The rarity
 * factors live in rarityCorrectValuesDic. That dictionary is filled either by SetJsonData from
 * JSON or lazily by Init from the serialized rarityCorrectValues list, whichever runs first while
 * it is null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Battle
{
  /// <summary>
  /// 敵ゴーレムのベースパラメータを算出するための倍率データ.
  /// </summary>
  [System.Serializable]
  public class EnemyBaseParamRatioData
  {
    /// <summary>どのタイプの敵か</summary>
    public Unit.Type m_golemType;
    /// <summary>HP倍率</summary>
    public float m_ratioHp;
    /// <summary>AT倍率</summary>
    public float m_ratioAtk;
    /// <summary>スピード値</summary>
    public float m_speed;
    /// <summary>Lv1ごとのパラメータ補正</summary>
    public float m_levelUpCorrectedValue;
    /// <summary>レアリティごとに補正するパラメータ</summary>
    public List<EnemyRarityCorrectedValue> rarityCorrectValues;
    /// <summary>レアリティ補正はditctで管理したいのでリストで管理していた値を移す.</summary>
    public Dictionary<UnitRarity, float> rarityCorrectValuesDic;

    /// <summary>
    /// void constructor.
    /// </summary>
    public EnemyBaseParamRatioData()
    {
    }

    /// <summary>
    /// レアリティ補正のDCITを初期化する.
    /// </summary>
    private void Init()
    {
      // Runs only while the dictionary is null. Once it exists, whether built here or by
      // SetJsonData, the list is ignored. A repeated rarity in the list makes Dictionary.Add
      // throw.
      if (rarityCorrectValuesDic == null)
      {
        rarityCorrectValuesDic = new Dictionary<UnitRarity, float>();

        foreach (var correctValues in this.rarityCorrectValues)
        {
          rarityCorrectValuesDic.Add(correctValues.m_rarity, correctValues.m_correctedValue);
        }
      }
    }
    
    /// <summary>
    /// HPを算出する.
    /// </summary>
    /// <param name="baseParam">基礎パラメータ</param>
    /// <param name="rarity">レアリティ</param>
    /// <param name="level">レベル</param>
    /// <param name="golemCorrectedValue">ゴーレムごとの補正値</param>
    /// <returns>算出したパラメータ</returns>
    public int GetCorrectedHp(int baseParam, int rarity, int level, float golemCorrectedValue = 1f)
    {
      Init();
      // Example: baseParam 100, m_ratioHp 1.5, rarity factor 1.2, m_levelUpCorrectedValue 0.05 and
      // level 10 give 100*1.5*1.2*(1+0.5) = 270. Level 0 leaves the growth term at 1. A rarity
      // absent from the dictionary throws KeyNotFoundException.
      return (int)Mathf.Round(
        baseParam * this.m_ratioHp * this.rarityCorrectValuesDic[(UnitRarity)rarity] 
        * (1.0f + this.m_levelUpCorrectedValue * level) 
        * golemCorrectedValue
      );
    }

    /// <summary>
    /// AtKを算出する.
    /// </summary>
    /// <param name="baseParam">基礎パラメータ</param>
    /// <param name="rarity">レアリティ</param>
    /// <param name="level">レベル</param>
    /// <param name="golemCorrectedValue">ゴーレムごとの補正値</param>
    /// <returns>算出したパラメータ</returns>
    public int GetCorrectedAtk(int baseParam, int rarity, int level, float golemCorrectedValue = 1f)
    {
      Init();
      // Same formula as GetCorrectedHp, with m_ratioAtk in place of m_ratioHp.
      return (int)Mathf.Round(
        baseParam * this.m_ratioAtk * this.rarityCorrectValuesDic[(UnitRarity)rarity] 
        * (1.0f + this.m_levelUpCorrectedValue * level)
        * golemCorrectedValue
      );
    }

    /// <summary>
    /// JSONから基礎パラメータ倍率データを取得する.
    /// </summary>
    /// <param name="inStream">インスタンス</param>
    public void SetJsonData(JSONInStream inStream)
    {
      // The golem type arrives as an int and is cast to Unit.Type.
      int golemType = 0;
      inStream
        .Content("golemType", out golemType);
      m_golemType = (Unit.Type)golemType;
      inStream
        .Content("hp", out m_ratioHp)
        .Content("atk", out m_ratioAtk)
        .Content("speed", out m_speed)
        .Content("levelUpCorrectedValue", out m_levelUpCorrectedValue);

      if (rarityCorrectValuesDic == null)
      {
        rarityCorrectValuesDic = new Dictionary<UnitRarity, float>();
      }
      else
      {
        // Clearing before the list is read makes a reload replace the previous rarity factors
        // instead of merging. A rarity repeated in the JSON makes Add throw.
        rarityCorrectValuesDic.Clear();
      }

      inStream.List("rarityCorrectedValues", (i, s) => {
        int rarity = 0;
        float correctedValue = 0.0f;
        s.Content("rarity", out rarity)
          .Content("correctedValue", out correctedValue);
        rarityCorrectValuesDic.Add((UnitRarity)rarity, correctedValue);
      });
    }
  }
}
