/*
 * Builds model GameObjects and encodes a combined model's part layout as a hex combine id. The
 * plain path instantiates a whole prefab for one level and type, attaches the Base animator and
 * applies side materials. The combined path instantiates a skeleton for the bone type and loads
 * one part per UnitModelPartsInfo. It packs their textures into one atlas, remaps each part's UVs
 * into its atlas rect, merges the meshes into one SkinnedMeshRenderer on the root and binds bones
 * by name. The id holds two hex digits of bone type, then two of level and two of type for head,
 * body, right arm, left arm and foot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Tallafen.Battle
{
	public class UnitModelParameter
	{
		public BattleSide side;

		public int level;

		public Unit.Type baseType;
	}

	public class CombineUnitModelParameter : UnitModelParameter
	{
		/// <summary>
		/// Must hold at least one entry, because the combined model takes its material from the
		/// first part.
		/// </summary>
		public UnitModelPartsInfo[] unitModelPartsInfos;

		public UnitModelBoneType bone;

		public CombineSkill.CombineSkillType type;
        
        public int combineNum = 1;

	}
	[Serializable]
	public partial class UnitModelPartsInfo
	{
		public int level;

		public Unit.Type type;

		public UnitModelParts parts;
	}

	public class UnitModelGenerator : Singleton<UnitModelGenerator>
	{
		public GameObject Generate(UnitModelParameter parameter)
		{
			GameObject prefab = AstHelper.LoadGolemAll(Ast.GolemModel, parameter.level, parameter.baseType) as GameObject;
			GameObject model = UnityEngine.Object.Instantiate(prefab) as GameObject;
			model.transform.parent = base.transform;
			Animator animator = model.GetComponent<Animator>();
			if (animator != null)
			{
				animator.runtimeAnimatorController = (AstHelper.LoadGolemAnimation(Ast.GolemAnimation, "Base", UnitModelBoneType.None, parameter.baseType) as RuntimeAnimatorController);
				if (parameter.baseType == Unit.Type.Dragon)
				{
					// AlwaysAnimate keeps the Animator updating while the model is off screen.
					animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
				}
			}
			UnitModelPartsMaterial[] partsMaterials = model.GetComponentsInChildren<UnitModelPartsMaterial>();
			foreach (UnitModelPartsMaterial partsMaterial in partsMaterials)
			{
				partsMaterial.Init(parameter.side);
			}
			Util.ResetShader(model);
			return model;
		}

		public GameObject Generate(CombineUnitModelParameter parameter)
		{
			// ルートを生成
			GameObject prefab = AstHelper.LoadGolemSkeleton(Ast.GolemModel, parameter.bone) as GameObject;
			GameObject root = UnityEngine.Object.Instantiate(prefab) as GameObject;
			// Returning null lets UnitModel.CreateModel fall back to an empty model.
			if (root == null) {
				return null;
			}
			Animator animator = root.GetComponent<Animator>();
			if (animator != null)
			{
				animator.runtimeAnimatorController = (AstHelper.LoadGolemAnimation(Ast.GolemAnimation, "Combine", parameter.bone, parameter.baseType) as RuntimeAnimatorController);
				// Unlike the plain path, this requires both a Dragon base type and a Dragon
				// skeleton.
				if (parameter.baseType == Unit.Type.Dragon && parameter.bone == UnitModelBoneType.Dragon)
				{
					animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
				}
			}
			
			// SkinnedMeshRendererコンポーネントを追加
			SkinnedMeshRenderer skinnedMeshRenderer = root.AddComponent<SkinnedMeshRenderer>();
			
			// ルート以下のボーンを取得しておく
			Transform[] rootBones = root.GetComponentsInChildren<Transform>();
			
			// 合成条件の部分からUnitModelElementを作る
			UnitModelElement[] elements = new UnitModelElement[parameter.unitModelPartsInfos.Length];
			for (int i = 0; i < parameter.unitModelPartsInfos.Length; i++)
			{
				UnitModelPartsInfo unitModelPartsInfo = parameter.unitModelPartsInfos[i];
				// One element per info, in the same order, so the index lines up in the loops
				// below.
				elements[i] = new UnitModelElement(parameter.bone, unitModelPartsInfo.level, unitModelPartsInfo.type, unitModelPartsInfo.GetPartsName(), parameter.side);
			}
			
			// テクスチャーをパッキング
			UnitPackTexturesManager unitPackTexturesManager = new UnitPackTexturesManager();
			for (int j = 0; j < parameter.unitModelPartsInfos.Length; j++)
			{
				// Keys are clone names, so parts whose clones share a name collapse into one atlas
				// entry holding the last texture.
				unitPackTexturesManager.PrepareTexture(elements[j].GetObjName(), elements[j].GetSkinnedMeshRenderer().material.mainTexture as Texture2D);
			}
			// Must run before SetMeshUv, which reads the rects filled here; until then every rect
			// is zero and all UVs would collapse to the origin.
			unitPackTexturesManager.PackTextures();
			
			// メッシュにテクスチャーをセット
			for (int k = 0; k < parameter.unitModelPartsInfos.Length; k++)
			{
				// Each part's material now samples the shared atlas.
				unitPackTexturesManager.SetTexture(elements[k].GetObjName(), elements[k].GetSkinnedMeshRenderer());
			}
			
			// ## 以下、メッシュ結合
			List<CombineInstance> combineInstances = new List<CombineInstance>();
			List<Transform> boneList = new List<Transform>();

			// 合成にかかわる部分名から、合成したメッシュ生成
			for (int l = 0; l < elements.Length; l++)
			{
				UnitModelElement unitModelElement = elements[l];
				SkinnedMeshRenderer partsRenderer = unitModelElement.GetSkinnedMeshRenderer();
				// Copying every array into a new Mesh keeps the part's shared mesh untouched when
				// its UVs are rewritten below.
				Mesh mesh = new Mesh();
				Vector3[] vertices = new Vector3[partsRenderer.sharedMesh.vertices.Length];
				Array.Copy(partsRenderer.sharedMesh.vertices, vertices, vertices.Length);
				mesh.vertices = vertices;
				Vector3[] normals = new Vector3[partsRenderer.sharedMesh.normals.Length];
				Array.Copy(partsRenderer.sharedMesh.normals, normals, normals.Length);
				mesh.normals = normals;
				int[] triangles = new int[partsRenderer.sharedMesh.triangles.Length];
				Array.Copy(partsRenderer.sharedMesh.triangles, triangles, triangles.Length);
				mesh.triangles = triangles;
				Vector4[] tangents = new Vector4[partsRenderer.sharedMesh.tangents.Length];
				Array.Copy(partsRenderer.sharedMesh.tangents, tangents, tangents.Length);
				mesh.tangents = tangents;
				Vector2[] uv = new Vector2[partsRenderer.sharedMesh.uv.Length];
				Array.Copy(partsRenderer.sharedMesh.uv, uv, uv.Length);
				mesh.uv = uv;
				Matrix4x4[] bindposes = new Matrix4x4[partsRenderer.sharedMesh.bindposes.Length];
				Array.Copy(partsRenderer.sharedMesh.bindposes, bindposes, bindposes.Length);
				mesh.bindposes = bindposes;
				BoneWeight[] boneWeights = new BoneWeight[partsRenderer.sharedMesh.boneWeights.Length];
				Array.Copy(partsRenderer.sharedMesh.boneWeights, boneWeights, boneWeights.Length);
				mesh.boneWeights = boneWeights;
				unitPackTexturesManager.SetMeshUv(elements[l].GetObjName(), ref mesh);
				// Each submesh adds one CombineInstance and appends the part's bones, each
				// resolved to the first skeleton transform of the same name; names with no match
				// add nothing.
				for (int m = 0; m < partsRenderer.sharedMesh.subMeshCount; m++)
				{
					CombineInstance combineInstance = default(CombineInstance);
					combineInstance.mesh = mesh;
					combineInstance.subMeshIndex = m;
					combineInstances.Add(combineInstance);
					string[] boneNames = unitModelElement.GetBoneNames();
					for (int n = 0; n < boneNames.Length; n++)
					{
						string boneName = boneNames[n];
						for (int b = 0; b < rootBones.Length; b++)
						{
							Transform bone = rootBones[b];
							if (!(bone.name != boneName))
							{
								boneList.Add(bone);
								break;
							}
						}
					}
				}
				// Object.Destroy is deferred to the end of the frame, so the first element's
				// renderer is still readable below.
				unitModelElement.DestroyObj();
			}
			skinnedMeshRenderer.sharedMesh = new Mesh();
			// Passing true for mergeSubMeshes puts all parts into one submesh; passing false for
			// useMatrices keeps vertices in their own space.
			skinnedMeshRenderer.sharedMesh.CombineMeshes(combineInstances.ToArray(), true, false);
			skinnedMeshRenderer.bones = boneList.ToArray();
			// One material serves the whole mesh; after SetTexture its main texture is the atlas.
			skinnedMeshRenderer.sharedMaterial = elements[0].GetSkinnedMeshRenderer().sharedMaterial;
			Util.ResetShader(root);
			return root;
		}

		public UnitModelBoneType GetBoneType4CombineId(string combineId)
		{
			// Reads the first two characters as hex, e.g. "03..." gives bone type value 3.
			return (UnitModelBoneType)Convert.ToInt32(combineId.Substring(0, 2), 16);
		}

		public List<UnitModelPartsInfo> GetUnitModelPartsInfos4CombineId(string combineId)
		{
			// The level and type set here are overwritten from the id below.
			UnitModelPartsInfo head = new UnitModelPartsInfo
			{
				level = 1,
				type = Unit.Type.Fencer
			};
			UnitModelPartsInfo body = new UnitModelPartsInfo
			{
				level = 1,
				type = Unit.Type.Fencer,
				parts = UnitModelParts.Body
			};
			UnitModelPartsInfo rightArm = new UnitModelPartsInfo
			{
				level = 1,
				type = Unit.Type.Fencer,
				parts = UnitModelParts.RightArm
			};
			UnitModelPartsInfo leftArm = new UnitModelPartsInfo
			{
				level = 1,
				type = Unit.Type.Fencer,
				parts = UnitModelParts.LeftArm
			};
			UnitModelPartsInfo foot = new UnitModelPartsInfo
			{
				level = 1,
				type = Unit.Type.Fencer,
				parts = UnitModelParts.Foot
			};
			List<UnitModelPartsInfo> infos = new List<UnitModelPartsInfo>
			{
				head,
				body,
				rightArm,
				leftArm,
				foot
			};
			foreach (UnitModelPartsInfo info in infos)
			{
				string levelText = string.Empty;
				string typeText = string.Empty;
				switch (info.parts)
				{
				case UnitModelParts.Head:
					// Each part takes four characters, e.g. the head at index 2: "0A03" gives
					// level 10 and type 3. An id shorter than 22 characters makes Substring throw.
					levelText = combineId.Substring(2, 2);
					typeText = combineId.Substring(4, 2);
					break;
				case UnitModelParts.Body:
					levelText = combineId.Substring(6, 2);
					typeText = combineId.Substring(8, 2);
					break;
				case UnitModelParts.RightArm:
					levelText = combineId.Substring(10, 2);
					typeText = combineId.Substring(12, 2);
					break;
				case UnitModelParts.LeftArm:
					levelText = combineId.Substring(14, 2);
					typeText = combineId.Substring(16, 2);
					break;
				case UnitModelParts.Foot:
					levelText = combineId.Substring(18, 2);
					typeText = combineId.Substring(20, 2);
					break;
				}
				// Text that is not hex makes Convert.ToInt32 throw FormatException.
				info.type = (Unit.Type)Convert.ToInt32(typeText, 16);
				info.level = Convert.ToInt32(levelText, 16);
			}
			return infos;
		}

		public string ExportCombineId(UnitModelBoneType boneType, List<UnitModelPartsInfo> infos)
		{
			// X2 writes two uppercase hex digits, so the bone type, levels and types must stay
			// within 0 to 255 to keep the fixed layout that is read back above.
			string boneText = ((int)boneType).ToString("X2");
			string headText = string.Empty;
			string bodyText = string.Empty;
			string rightArmText = string.Empty;
			string leftArmText = string.Empty;
			string footText = string.Empty;
			foreach (UnitModelPartsInfo info in infos)
			{
				string partsText = info.level.ToString("X2") + ((int)info.type).ToString("X2");
				switch (info.parts)
				{
				case UnitModelParts.Head:
					headText = partsText;
					break;
				case UnitModelParts.Body:
					bodyText = partsText;
					break;
				case UnitModelParts.RightArm:
					rightArmText = partsText;
					break;
				case UnitModelParts.LeftArm:
					leftArmText = partsText;
					break;
				case UnitModelParts.Foot:
					footText = partsText;
					break;
				}
			}
			// Example: bone type 2 with every part at level 1, type 3 gives "02" followed by
			// "0103" five times.
			return boneText + headText + bodyText + rightArmText + leftArmText + footText;
		}
	}
}
