/*
 * Parameter objects for loading a unit model: side, level and base type, plus a combined variant
 * adding parts info, combine count and bone.
 */
using UnityEngine;

//読み込むーモデルモデルの番号をセットできる
namespace Tallafen.Battle
{
	public class UnitModelParamater
	{
		public BattleSide side;
		public int level;
		public Unit.Type baseType;
	}

	public class CombineUnitModelParamater : UnitModelParamater
	{
		public UnitModelPartsInfo[] unitModelPartsInfos;
		public int combineNum = 1; //いくつ合成したか。サブパーツを何個つけるか <-(サブパーツを生成する)
		public UnitModelBoneType bone;  //左右の武器の装備位置など
	}
}
