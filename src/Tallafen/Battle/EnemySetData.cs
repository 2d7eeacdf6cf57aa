/*
 * Describes an enemy set by id plus, for each of the five golem types, how many appear and which
 * skill they use. SetJsonData rebuilds m_EnemyTypeSkillDatas from flat numbered keys. The list
 * therefore ends with exactly five entries in the order Fencer, Magician, Angel, Dragon, Devil.
 */
using System.Collections.Generic;

namespace Tallafen.Battle
{
  /// <summary>
  /// タイプ毎の出場ゴーレム数とスキルID.
  /// </summary>
  [System.Serializable]
  public class EnemyTypeSkillData
  {
    /// <summary>タイプ</summary>
    public Unit.Type m_type;
    /// <summary>出場数</summary>
    public int m_appearCount;
    /// <summary>スキルID</summary>
    public int m_skillId;
  }

  /// <summary>
  /// 敵の設定データ.
  /// </summary>
  [System.Serializable]
  public class EnemySetData
  {
    /// <summary>敵設定ID</summary>
    public int m_id;
    /// <summary>タイプ/スキルIDリスト</summary>
    public List<EnemyTypeSkillData> m_EnemyTypeSkillDatas;

    public void SetJsonData(JSONInStream inStream)
    {
      // A new list on each call, so re-reading replaces the previous entries rather than appending
      // to them.
      m_EnemyTypeSkillDatas = new List<EnemyTypeSkillData>();
      inStream
        .Content("id", out m_id);

      // The type is set here, not read from JSON, and the key suffix fixes it: 1 is Fencer, 2
      // Magician, 3 Angel, 4 Dragon, 5 Devil. For example, golemNum3 = 2 with golemSkillId3 = 40
      // yields an Angel entry with m_appearCount 2 and m_skillId 40.
      var fencelSkill = new EnemyTypeSkillData();
      fencelSkill.m_type = Unit.Type.Fencer;
      inStream
        .Content("golemNum1", out fencelSkill.m_appearCount)
        .Content("golemSkillId1", out fencelSkill.m_skillId);
      m_EnemyTypeSkillDatas.Add(fencelSkill);

      var magicSkill = new EnemyTypeSkillData();
      magicSkill.m_type = Unit.Type.Magician;
      inStream
        .Content("golemNum2", out magicSkill.m_appearCount)
        .Content("golemSkillId2", out magicSkill.m_skillId);
      m_EnemyTypeSkillDatas.Add(magicSkill);

      var angelSkill = new EnemyTypeSkillData();
      angelSkill.m_type = Unit.Type.Angel;
      inStream
        .Content("golemNum3", out angelSkill.m_appearCount)
        .Content("golemSkillId3", out angelSkill.m_skillId);
      m_EnemyTypeSkillDatas.Add(angelSkill);

      var dragnSkill = new EnemyTypeSkillData();
      dragnSkill.m_type = Unit.Type.Dragon;
      inStream
        .Content("golemNum4", out dragnSkill.m_appearCount)
        .Content("golemSkillId4", out dragnSkill.m_skillId);
      m_EnemyTypeSkillDatas.Add(dragnSkill);

      var devilSkill = new EnemyTypeSkillData();
      devilSkill.m_type = Unit.Type.Devil;
      inStream
        .Content("golemNum5", out devilSkill.m_appearCount)
        .Content("golemSkillId5", out devilSkill.m_skillId);
      m_EnemyTypeSkillDatas.Add(devilSkill);
    }
  }
}
