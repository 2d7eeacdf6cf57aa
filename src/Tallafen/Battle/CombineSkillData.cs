using System.Collections.Generic;

namespace Tallafen.Battle
{
	/// <summary>
	/// 合体スキルデータ. 通信では RoomModel.CombineSkill (id, nm, desc, condition) の形.
	/// </summary>
	[System.Serializable]
	public class CombineSkillData
	{
		/// <summary>効果対象のゴーレム. 1から5は Unit.Type と同じ値.</summary>
		public enum ConditionGolemType
		{
			ALL = 0,
			Fencer = 1,
			Magician = 2,
			Angel = 3,
			Devil = 4,
			Dragon = 5,
		}

		/// <summary>
		/// 合体数ごとの効果値. values[0] が 2体合体, values[3] が 5体合体.
		/// </summary>
		[System.Serializable]
		public class CombineNumParamater
		{
			public List<float> values = new List<float>();

			public float GetValue(int combineNum)
			{
				if (values.Count == 0)
				{
					return 0f;
				}
				int i = UnityEngine.Mathf.Clamp(combineNum - 2, 0, values.Count - 1);
				return values[i];
			}
		}

		public int CombineSkillId;
		public string CombineSkillName = string.Empty;
		public string CombineSkillDesc = string.Empty;
		public CombineSkill.CombineSkillType CombineSkillType;
		public ConditionGolemType ConditionGolem;
		public List<CombineNumParamater> CombineNumParamaters = new List<CombineNumParamater>();

		/// <summary>
		/// csk (id, nm, desc, condition, type, p: 効果ごとの合体数別の値) を読む.
		/// </summary>
		public void SetJsonData(JSONInStream s)
		{
			int condition, type;
			s.Content("id", out CombineSkillId)
			 .Content("nm", out CombineSkillName)
			 .Content("desc", out CombineSkillDesc)
			 .Content("condition", out condition)
			 .Content("type", out type);
			ConditionGolem = (ConditionGolemType)condition;
			CombineSkillType = type != 0 ? (CombineSkill.CombineSkillType)type : (CombineSkill.CombineSkillType)CombineSkillId;
			s.List("p", (i, e) => {
				var p = new CombineNumParamater();
				float v;
				for (int n = 2; n <= 5; n++)
				{
					e.Content("n" + n, out v);
					p.values.Add(v);
				}
				CombineNumParamaters.Add(p);
			});
			// 効果値の参照は最大4つまで. 足りない分は 0 で埋める.
			while (CombineNumParamaters.Count < 4)
			{
				CombineNumParamaters.Add(new CombineNumParamater());
			}
		}
	}
}
