using UnityEngine;
using System;
using Tallafen.Battle;

/// <summary>
/// Marking the class serializable lets Unity save and show its public fields, so the initial values
/// below serve as defaults for new instances.
/// </summary>
[System.Serializable]
public class UnitFolder
{

    public int number;

    public int huId;

    public int userCharaId;

    public int charaId;

    public int charaImageId;

    public int isFriend;

    public int startNum;

    public int bossStartNum;

    public XorInt hp = 100;

    public XorInt baseHp = 50;

    public XorInt ratioHp = 100;

    public XorInt attack = 50;

    public XorInt baseAttack = 25;

    public XorInt ratioAttack = 100;

    public int side = 1;

    public UnitModelBoneType boneType;

    public float speed = 1;

    public string name;

    public int typeLevel = 1;

    public int charaRarity = 10;

    public int charaType = 1;

    public int charaLevel = 1;

    public string combineId = string.Empty;

    public int combineNum = 1;

    public BattleVoice.VoiceType voiceType;

    public int eId;

    public bool boss = false;

    public string eText;

    public Unit.Type type = Unit.Type.Devil;

    public Vector2 pos = Vector2.zero;

    public Vector2 direction = Vector2.up;

    public BattleSkill skill;

    public CombineSkillData combineSkillData;

    public int userId;

    /// <summary>
    /// Field initializers run before this empty body, so a new instance starts with every default
    /// set above.
    /// </summary>
    public UnitFolder()
    {
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy: pos and direction are copied as values, but skill and
    /// combineSkillData still refer to the same objects as the original, so changing them through
    /// the clone also changes the source.
    /// </summary>
    public UnitFolder Clone()
    {
        return (UnitFolder)this.MemberwiseClone();
    }
}
