/*
 * Wraps one instantiated golem part clone, loaded through AstHelper by bone type, level, unit type
 * and part name, and can apply the side's material to it. The combined-model generator reads its
 * renderer, name and bone names, then calls DestroyObj once the part's mesh has been copied.
 */
using System;
using UnityEngine;
namespace Tallafen.Battle
{
	[Serializable]
	public class UnitModelElement
	{
		GameObject m_Clone;

		public UnitModelElement(UnitModelBoneType boneType, int lv, Unit.Type unitType, string value)
		{
			GameObject prefab = AstHelper.LoadGolemParts(Ast.GolemModel, boneType, lv, unitType, value) as GameObject;
			this.m_Clone = UnityEngine.Object.Instantiate(prefab) as GameObject;
		}

		public UnitModelElement(UnitModelBoneType boneType, int lv, Unit.Type unitType, string value, BattleSide side) : this(boneType, lv, unitType, value)
		{
			// A part without a UnitModelPartsMaterial component throws here.
			if (this.m_Clone != null)
			{
				this.m_Clone.GetComponent<UnitModelPartsMaterial>().Init(side);
			}
		}

		public void DestroyObj()
		{
			UnityEngine.Object.Destroy(this.m_Clone);
		}

		public SkinnedMeshRenderer GetSkinnedMeshRenderer()
		{
			return this.m_Clone.GetComponentInChildren<SkinnedMeshRenderer>();
		}

		/// <summary>
		/// Names come in the renderer's bone order, which the generator matches against the
		/// skeleton's transforms.
		/// </summary>
		public string[] GetBoneNames()
		{
			SkinnedMeshRenderer skinnedMeshRenderer = this.GetSkinnedMeshRenderer();
			Transform[] bones = skinnedMeshRenderer.bones;
			string[] names = new string[bones.Length];
			for (int i = 0; i < bones.Length; i++)
			{
				names[i] = bones[i].name;
			}
			return names;
		}

		public string GetObjName()
		{
			return this.m_Clone.name;
		}

		public GameObject GetObj()
		{
			return this.m_Clone;
		}

		public bool IsObj()
		{
			return this.m_Clone != null;
		}
	}
}
