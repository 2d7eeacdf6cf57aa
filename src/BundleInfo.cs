using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One asset bundle: its path (as AstKv.ToName gives it), the server's version and where it is
/// downloaded from.
/// </summary>
public class BundleInfo
{
	/// <summary>バンドルのパス 例: Farm/FarmItem</summary>
	public string escapedName;
	/// <summary>パスの最後の部分 例: fp0000000001 (単一アセットのバンドルではアセット名)</summary>
	public string key;
	public int version;
	public string url;

	public BundleInfo(string escapedName, int version)
	{
		this.escapedName = escapedName;
		this.key = escapedName.Substring(escapedName.LastIndexOf('/') + 1);
		this.version = version;
		this.url = Setting.GetImgHostURL() + "bundle/" + escapedName;
	}
}

/// <summary>
/// Bundle lists: bundle/list replies with {"bundles":[{"name":"Farm/FarmItem","version":1},…]};
/// those versions are kept for every later BundleInfo of the same name. A bundle the server did
/// not list gets version 0.
/// </summary>
public static class BundleInfoUtil
{
	private static Dictionary<string, int> s_ServerVersions = new Dictionary<string, int>();

	public static IEnumerable<BundleInfo> ServerBundles
	{
		get
		{
			foreach (KeyValuePair<string, int> pair in s_ServerVersions)
			{
				yield return new BundleInfo(pair.Key, pair.Value);
			}
		}
	}

	public static BundleInfo Create(string name)
	{
		int version;
		s_ServerVersions.TryGetValue(name, out version);
		return new BundleInfo(name, version);
	}

	/// <summary>
	/// Keeps the listed versions and gives back the listed bundles.
	/// </summary>
	public static void ParseBundleInfo(JSONObject json, Action<List<BundleInfo>> callback)
	{
		List<BundleInfo> bundleInfos = new List<BundleInfo>();
		JSONObject bundles = json.GetField("bundles");
		if (bundles != null && bundles.list != null)
		{
			foreach (JSONObject bundle in bundles.list)
			{
				string name = bundle.GetField("name").str;
				int version = bundle.GetField("version").i;
				s_ServerVersions[name] = version;
				bundleInfos.Add(new BundleInfo(name, version));
			}
		}
		callback(bundleInfos);
	}

	/// <summary>
	/// One BundleInfo per distinct bundle path; kinds without a path (AstKv.ToName null) are left
	/// out.
	/// </summary>
	public static void CreateBundleInfos(List<AstKv> astKvs, Action<List<BundleInfo>> callback)
	{
		List<BundleInfo> bundleInfos = new List<BundleInfo>();
		HashSet<string> names = new HashSet<string>();
		foreach (AstKv kv in astKvs)
		{
			string name = kv.ToName();
			if (name != null && names.Add(name))
			{
				bundleInfos.Add(Create(name));
			}
		}
		callback(bundleInfos);
	}

	/// <summary>
	/// Adds the battle field's position data to a battle reply: the text of the
	/// BattleFieldPosData bundle of userBattleCurrent.mmId goes into userBattleCurrent as "field".
	/// A reply without userBattleCurrent or mmId is passed on unchanged.
	/// </summary>
	public static void AddFieldData(string jsonString, Action<string> callback)
	{
		JSONObject json = new JSONObject(jsonString);
		JSONObject battle = json.GetField("userBattleCurrent");
		if (battle == null || battle.GetField("mmId") == null)
		{
			callback(jsonString);
			return;
		}

		int mapId = battle.GetField("mmId").i;
		BundleInfo bundleInfo = Create(Ast.BattleFieldPosData.Create(mapId).ToName());
		Ast.BattleFieldPosData.LoadFromBattleFieldPositionAsTextAssetAsync(bundleInfo, (TextAsset textAsset) => {
			if (textAsset != null && !string.IsNullOrEmpty(textAsset.text))
			{
				battle.SetField("field", new JSONObject(textAsset.text));
			}
			callback(json.ToString());
		});
	}
}
