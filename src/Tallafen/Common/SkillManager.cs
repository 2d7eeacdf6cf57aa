/*
 * Turns a skill's range string and skill level into a resource path under SkillRange/, then loads
 * that prefab and places a copy of it at the origin. GetInstance creates the shared instance on
 * its first call and runs Init on it once.
 */
using System;

using UnityEngine;
using Tallafen;

namespace Tallafen.Common
{
	public class SkillManager : MonoBehaviour
	{
		private static SkillManager m_Instance;

		public static SkillManager GetInstance()
		{
			if(m_Instance != null)
			{
				return m_Instance;
			}
			// Later calls return the stored instance, so Init runs only on the call that creates
			// it.
			m_Instance = new SkillManager();
			m_Instance.Init();
			return m_Instance;
		}

		public static SkillManager I { get { return GetInstance(); } }

		protected void Init()
		{ 
		}

		/// <summary>
		/// スキル範囲のゲームオブジェクトを取得.
		/// </summary>
		/// <returns>スキル範囲のゲームオブジェクト.</returns>
		/// <param name="range">レンジ.</param>
		/// <param name="effectId">effectID.</param>
		/// <param name="skillLevel">スキルレベル.</param>
		public GameObject GetSkillRangeGameObject(string range, int effectId, int skillLevel)
		{
			GameObject obj;
			string c = "SkillRange/";
			// Only the first comma-separated field is read and parsed as an integer. For example,
			// "12,3" gives 12, and the text after the comma is ignored.
			var rs = range.Split(',');
			int skillRange = int.Parse(rs[0]);
			var dir = c + skillRange + "/";

			// The range chooses the path. A range of 0 gives "SkillRange/noRenge". A range below
			// 10, negatives included, gives "SkillRange/<range>/atk". A range of 10 or more adds a
			// level tier: levels up to 10 use 1, up to 20 use 2, and anything higher uses 3. For
			// example, range 12 at level 15 gives "SkillRange/12/2/atk".
			if (skillRange == 0) { dir = "SkillRange/noRenge"; }
			else if (skillRange < 10)
			{
				dir += "atk";
			}
			else
			{
				if (skillLevel <= 10) {
					dir += "1/";               
				} else if (skillLevel <= 20) {
					dir += "2/";
				} else {
					dir += "3/";
				}
				dir += "atk";
			}

			obj = UnityEngine.Resources.Load(dir) as GameObject;
			// The copy is placed at the origin with no rotation, and the caller receives the copy
			// rather than the loaded prefab.
			var go = UnityEngine.Object.Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;

			return go;
		}	
	}
}
