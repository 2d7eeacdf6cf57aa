/*
 * Plays battle voices by building a sound tag from speaker, scene and a random variant. Unit and
 * list overloads narrow down to a single unit, and from there either to the unit's own voice or to
 * its speaker type.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Battle;

/// <summary>
/// 戦闘中のボイス. 場面ごとに候補から1つを選んで鳴らす.
/// </summary>
public class BattleVoice : Singleton<BattleVoice>
{
	/// <summary>話し手.</summary>
	public enum VoiceType
	{
		None = 0,
		Nina,
		Chara,
	}

	/// <summary>場面.</summary>
	public enum ActionType
	{
		Start,
		Sortie,
		Walk,
		Attack,
		Leave,
		Skill,
		SkillHeal,
		Win,
		Lose,
	}

	/// <summary>
	/// 話し手と場面ごとのサウンドタグ. 場面名の後に 1 から数えた番号が付く.
	/// </summary>
	private const int VARIATION = 3;

	public void RandomPlay(VoiceType voiceType, ActionType actionType)
	{
		if (voiceType == VoiceType.None)
		{
			return;
		}
		// The int Random.Range excludes its upper bound, so the variant is 1 to VARIATION; for
		// example VOICE_NINA_ATTACK_2.
		var tag = string.Format("VOICE_{0}_{1}_{2}", voiceType.ToString().ToUpper(), actionType.ToString().ToUpper(), Random.Range(1, VARIATION + 1));
		App.PlaySound(tag);
	}

	/// <summary>
	/// ユニットのキャラクターのボイス. ボイスを持たないユニットは話し手の種類で鳴らす.
	/// </summary>
	public void RandomPlay(Unit unit, ActionType actionType)
	{
		if (unit == null)
		{
			return;
		}
		// Units with their own voice skip the tag path completely.
		if (unit.hasVoice)
		{
			unit.PlayVoice(actionType);
			return;
		}
		RandomPlay(unit.voiceType, actionType);
	}

	/// <summary>
	/// 何体かのうち1体のボイス.
	/// </summary>
	public void RandomPlay(List<Unit> units, ActionType actionType)
	{
		if (units == null || units.Count == 0)
		{
			return;
		}
		// Picks any index from 0 to Count - 1 with equal chance.
		RandomPlay(units[Random.Range(0, units.Count)], actionType);
	}
}
