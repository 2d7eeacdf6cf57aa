using System;
using System.Collections.Generic;
using Tallafen.Common;

/// <summary>
/// The asset bundles a scene needs before it opens. Callers add their own keys (units, maps) to
/// the list they are given, so every call gets a new list.
/// </summary>
public static class AstBundles
{
	public static void Get(NativeSceneManager.Scene scene, Action<List<AstKv>> callback)
	{
		List<AstKv> astKeyList = new List<AstKv>();
		switch (scene)
		{
		case NativeSceneManager.Scene.TallafenFarm:
			// 農場のアトラス(各1パック)
			astKeyList.Add(Ast.FarmItemAtlas.Create(0));
			astKeyList.Add(Ast.FarmGolemAtlas.Create(0));
			astKeyList.Add(Ast.FarmBgAtlas.Create(0));
			break;
		}
		callback(astKeyList);
	}
}
