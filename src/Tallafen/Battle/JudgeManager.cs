/*
 * Runs the judge chosen by a JudgeAction and returns its JudgeResult. Each judge is created on
 * first use as a component added to this GameObject by the class name in m_JudgeTypeInfos, then
 * cached in m_ActionMap. In multiplayer only the room owner, or a player alone in the battle,
 * judges; other clients get None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ex2D.UI;
using Tallafen.Coop;
using UnityEngine;

namespace Tallafen.Battle
{

public class JudgeManager : MonoBehaviour
{
	#region Serializeable
	
	[Serializable]
	protected class JudgeTypeInfo
	{
		public JudgeAction type;
		public string actionName;
	}

	#endregion

	#region Serialize

    [SerializeField] private List<JudgeTypeInfo> m_JudgeTypeInfos;

	#endregion

	#region Field

	protected Dictionary<JudgeAction, JudgeActionBase> m_ActionMap = new Dictionary<JudgeAction, JudgeActionBase>();

	#endregion

	#region MonoBehaviour

	#endregion

	#region Method

	public JudgeResult Execute(JudgeAction type)
	{
		if (Singleton<BattleController>.I.IsMulti &&
			!Singleton<CoopManager>.I.IsRoomOwner() && !Singleton<BattleController>.I.IsOnlyOneMember())
		{
			return JudgeResult.None;
		}
		if (!m_ActionMap.ContainsKey(type))
		{
			var judgeAction = LoadAction(type);
			if (judgeAction == null)
			{
				return JudgeResult.None;
			}
			m_ActionMap.Add(type, judgeAction);
		}
		var action = m_ActionMap[type];
		return action.Execute();
	}

	private JudgeActionBase LoadAction(JudgeAction type)
	{
		var judges = m_JudgeTypeInfos.Where(j => j.type == type);
		// A type with zero or several entries yields null, so Execute returns None and, since
		// nothing is cached, repeats the lookup on the next call.
		if (judges.Count() != 1)
		{
			return null;
		}
		var actionName = judges.First().actionName;
		return this.gameObject.AddComponent(actionName) as JudgeActionBase;
	}

	#endregion
}
}
