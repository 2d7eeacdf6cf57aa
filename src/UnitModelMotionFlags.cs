/*
 * Caches Animator parameter hashes, computed once when the class is first used, so states can set
 * flags and triggers on UnitModel by integer instead of by string.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Animatorのフラグ管理
/// </summary>
public static class UnitModelMotionFlags
{
	public static readonly int IsAppear = Animator.StringToHash("Appear");   // 登場
	public static readonly int IsWalk = Animator.StringToHash("Walk");       // 移動
	public static readonly int IsAttack = Animator.StringToHash("Attack");   // 攻撃
	public static readonly int IsSkill = Animator.StringToHash("Skill");     // アーマーパージ
	public static readonly int IsDead = Animator.StringToHash("Dead");       // 死亡
	public static readonly int IsVictory = Animator.StringToHash("Victory"); // 勝利（生存）
	public static readonly int IsWish = Animator.StringToHash("Wish");       // 願い
	public static readonly int IsCombine = Animator.StringToHash("Combine"); // 合成
	public static readonly int IsIdle = Animator.StringToHash("Idle");       // 待機

    /// <summary>
    /// Animatorの全てのフラグを取得する
    /// </summary>
    /// <returns></returns>
    public static List<int> GetValues()
    {
        // Returns a new list on each call holding eight of the hashes; IsIdle is not among them.
        return new List<int>() { IsAppear, IsWalk, IsAttack, IsSkill, IsDead, IsVictory, IsWish, IsCombine };
    }
}
