/*
 * Packs named textures into one atlas and redirects renderers and mesh UVs to it. Callers register
 * every texture with PrepareTexture, call PackTextures once, then use SetTexture and SetMeshUv.
 * Each name keeps its own rect inside the shared atlas.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// テクスチャをパッキングして一つのテクスチャにして管理するCLASS
/// </summary>
public class UnitPackTexturesManager
{
	/// <summary>
	/// パッキング用テクスチャ
	/// </summary>
	private Texture2D m_Atlas; // パッキング用テクスチャ
	
	/// <summary>
	/// テクスチャの最大サイズ
	/// </summary>
	private readonly int ATLAS_WIDTH = 1028; // 最大最大サイズ
	
	/// <summary>
	/// テクスチャの最大サイズ
	/// </summary>
	private readonly int ATLAS_HEIGHT = 1028; // 最大最大サイズ
	
	/// <summary>
	/// テクスチャ情報管理クラス
	/// </summary>
	public class Info
	{
		public string m_Name;
		public Texture2D m_Texture; // 登録テクスチャ
		public Rect m_Rect; // パッキング後の領域
	}
	
	/// <summary>
	/// テクスチャリストテーブル
	/// </summary>
	private Dictionary<string, Info> m_TextureInfoDict = new Dictionary<string, Info>();
	
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public UnitPackTexturesManager()
	{
		// Texture2D.PackTextures resizes the atlas to fit, so these dimensions only set its
		// starting size.
		m_Atlas = new Texture2D(ATLAS_WIDTH, ATLAS_HEIGHT, TextureFormat.RGB24, false, /* linear = */ true);
	}
	
	/// <summary>
	/// パッキングするテクスチャを登録する
	/// </summary>
	/// <param name="texture"></param>
	public void PrepareTexture(string name, Texture2D texture)
	{
		if (m_TextureInfoDict.ContainsKey(name)) { // 既に追加済みの場合はテクスチャを差し替えてreturn
			m_TextureInfoDict[name].m_Texture = texture;
			return;
		}
		
		Info info = new Info();
		info.m_Name = name;
		info.m_Texture = texture;
		m_TextureInfoDict.Add(name, info);
	}
	
	/// <summary>
	/// 対象のオブジェクト(メッシュ)にテクスチャをセットする
	/// </summary>
	/// <param name="name"></param>
	/// <param name="skinnedRenderer"></param>
	public void SetTexture(string name, SkinnedMeshRenderer skinnedRenderer)
	{
		if (!m_TextureInfoDict.ContainsKey(name)) { // 該当無し
			return;
		}
		
		Info info = m_TextureInfoDict[name];
		// Every registered name gets the same atlas; the rect only matters for the UVs.
		skinnedRenderer.renderer.material.mainTexture = m_Atlas;
	}
	
	/// <summary>
	/// 対象のメッシュに対応したUVをセットする
	/// </summary>
	/// <param name="name"></param>
	/// <param name="mesh"></param>
	public void SetMeshUv(string name, ref Mesh mesh)
	{
		if (!m_TextureInfoDict.ContainsKey(name)) { // 該当無し
			return;
		}

		mesh.MarkDynamic();
		
		Info info = m_TextureInfoDict[name];
		Vector2[] oldMeshUv = new Vector2[mesh.uv.Length]; // 複製作る
		System.Array.Copy(mesh.uv, oldMeshUv, oldMeshUv.Length);
		Vector2[] newMeshUv = new Vector2[oldMeshUv.Length];
		// Maps each UV into the rect, e.g. rect x 0.5, y 0, width 0.5, height 0.25 turns (0.2,
		// 0.4) into (0.6, 0.1).
		for (int i = 0; i < oldMeshUv.Length; ++i) {
			// Pack後のRectに合わせてUV調整
			newMeshUv[i].x = (oldMeshUv[i].x * info.m_Rect.width) + info.m_Rect.x;
			newMeshUv[i].y = (oldMeshUv[i].y * info.m_Rect.height) + info.m_Rect.y;
		}
		mesh.uv = newMeshUv;
	}
	
	/// <summary>
	/// テクスチャをパッキングする
	/// </summary>
	public void PackTextures()
	{
		// Textures and names are copied in one pass over the dictionary, so index i refers to the
		// same entry in both arrays.
		Texture2D[] textures = new Texture2D[m_TextureInfoDict.Count];
		string[] keys = new string[m_TextureInfoDict.Count];

		int index = 0;
		foreach (Info info in m_TextureInfoDict.Values) {
			textures[index] = info.m_Texture;
			keys[index] = info.m_Name;
			++index;
		}
		
		// PackTexturesはアルゴリズムが読み取り可能なテクスチャを要求しアルゴリズムを実行
		// 戻り値の座標はコレクション登録順に反映される
		Rect[] rectArray = m_Atlas.PackTextures(textures, 0, ATLAS_WIDTH, false);
		
		// 配列にそれぞれの座標が設定される
		index = 0; // keysのインデックスが指すキーへarrayの座標が挿入される
		// Rects come back in input order as UV fractions of the atlas, so each is stored under the
		// name at the same index; with padding 0, neighbouring textures touch.
		for (int i = 0; i < m_TextureInfoDict.Count; ++i) {
			m_TextureInfoDict[keys[index]].m_Rect = rectArray[index];
			++index;
		}
	}
}
