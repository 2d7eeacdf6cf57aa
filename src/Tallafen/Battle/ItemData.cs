/*
 * Holds one item's target side, id, type, effect value, duration, name and description. All of
 * these are loaded from JSON by the constructor through SetJsonData. Each load also calls
 * UserItemModelManager.I.ClearModel, so constructing or reloading an ItemData triggers that call.
 * The property setters change fields without making it.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Battle
{
  /// <summary>
  /// アイテムデータ.
  /// </summary>
  [System.Serializable]
  public class ItemData
  {
    /// <summary>アイテム効果効果対象陣営</summary>
    [SerializeField]
    private int m_side;
    /// <summary>ID</summary>
    [SerializeField]
    private int m_id;
    /// <summary>アイテムの種類</summary>
    [SerializeField]
    private int m_type;
    /// <summary>効果値</summary>
    [SerializeField]
    private float m_value;
    /// <summary>効果時間</summary>
    [SerializeField]
    private float m_time;
    /// <summary>名称</summary>
    [SerializeField]
    private string m_name;
    /// <summary>説明文</summary>
    [SerializeField]
    private string m_desc;

    /// <summary>
    /// constructor.
    /// </summary>
    /// <param name="inStream">インスタンス</param>
    public ItemData(JSONInStream inStream)
    {
      // The only constructor takes a stream, so code creating an ItemData with new must supply
      // JSON.
      SetJsonData(inStream);
    }

    /// <summary>駒サイド</summary>
    public BattleSide battleSide
    {
      // Derived on each read from the int side by a cast, so assigning side also changes
      // battleSide.
      get{ return (BattleSide)this.side; }
    }
    /// <summary>アイテム効果対象陣営</summary>
    public int side
    {
      get{ return m_side; } 
      set{ m_side = value; }
    }
    /// <summary>ID</summary>
    public int id
    {
      get{ return m_id; }
      set{ m_id = value; }
    }
    /// <summary>アイテムの種類</summary>
    public int type
    {
      get{ return m_type; }
      set{ m_type = value; }
    }
    /// <summary>効果値</summary>
    public float value
    {
      get{ return m_value; }
      set{ m_value = value; }
    }
    /// <summary>効果時間</summary>
    public float time
    {
      get{ return m_time; }
      set{ m_time = value; }
    }
    /// <summary>名称</summary>
    public string name
    {
      get{ return m_name; }
      set{ m_name = value; }
    }
    /// <summary>説明文</summary>
    public string desc
    {
      get{ return m_desc; }
      set{ m_desc = value; }
    }

    /// <summary>
    /// JSONからアイテムデータを取得する.
    /// </summary>
    /// <param name="inStream">インスタンス</param>
    public void SetJsonData(JSONInStream inStream)
    {
      string string1, string2;
      // The name arrives under key nm, not name, and both strings go through locals before being
      // stored.
      inStream
        .Content("side", out m_side)
        .Content("id", out m_id)
        .Content("type", out m_type)
        .Content("value", out m_value)
        .Content("time", out m_time)
        .Content("nm", out string1)
        .Content("desc", out string2);
      // Assigned after the read chain finishes and before ClearModel runs.
      m_name =        string1;
      m_desc =        string2;

      // sideに変更があるので、ClearModelでモデルを取得し直す
      UserItemModelManager.I.ClearModel();
    }
  }
}
