/*
 * Holds a battle field's layout: its x and y values and lists of placed models, crystals, sticks,
 * capsule colliders, box colliders and nodes. Each entry is a PointData subclass with position,
 * rotation and scale plus its own fields. SetJsonData walks the layout JSON and creates one point
 * per array element. SetData takes a stream from the caller, while SetDebugData parses the text of
 * the assigned TextAsset. Every subclass constructor first lets the PointData constructor read
 * pos, rot and sc, then reads its own keys from the same element.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Battle
{
  /// <summary>
  /// フィールドデータ.
  /// </summary>
  [System.Serializable]
  public class FieldData
  {
    /// <summary>
    /// ポイントデータ.
    /// </summary>
    [System.Serializable]
    public class PointData
    {
      /// <summary>位置</summary>
      public Vector3 position;
      /// <summary>回転</summary>
      public Vector3 eulerAngles;
      /// <summary>スケール</summary>
      public Vector3 lossyScale;

      /// <summary>
      /// constractor.
      /// </summary>
      /// <param name="inStream">インスタンス</param>
      public PointData(JSONInStream inStream)
      {
        // PointData.SetJsonData is not virtual, so this calls the base reader even while a
        // subclass with its own SetJsonData is being built.
        SetJsonData(inStream);
      }

      /// <summary>
      /// JSONからポジションデータを取得する.
      /// </summary>
      /// <param name="inStream">インスタンス</param>
      public void SetJsonData(JSONInStream inStream)
      {
        // Each of pos, rot and sc is optional. A missing block leaves that Vector3 unchanged,
        // which for a freshly built point is (0,0,0), so a point without sc has zero scale.
        if (inStream.Has("pos"))
        {
          inStream
            .Start("pos")
              .Content("x", out position.x)
              .Content("y", out position.y)
              .Content("z", out position.z)
            .End();
        }
        // Rotation is stored as Euler angles, using the same x/y/z layout as pos.
        if (inStream.Has("rot"))
        {
          inStream
            .Start("rot")
              .Content("x", out eulerAngles.x)
              .Content("y", out eulerAngles.y)
              .Content("z", out eulerAngles.z)
            .End();
        }
        if (inStream.Has("sc"))
        {
          inStream
            .Start("sc")
              .Content("x", out lossyScale.x)
              .Content("y", out lossyScale.y)
              .Content("z", out lossyScale.z)
            .End();
        }
      }
    }

    /// <summary>
    /// ゴーレムポイントデータ.
    /// </summary>
    public class UnitPoint : PointData
    {
      /// <summary>
      /// Read from key startNum by UnitPoint.SetJsonData.
      /// </summary>
      public int startNum;

      /// <summary>
      /// constructor.
      /// </summary>
      /// <param name="inStream">インスタンス</param>
      public UnitPoint(JSONInStream inStream)
        : base(inStream)
      {
        // Calls UnitPoint.SetJsonData, which hides the base method and reads only startNum. The
        // transform was already read by the base constructor.
        SetJsonData(inStream);
      }

      /// <summary>
      /// JSONからゴーレムポイントデータを取得する.
      /// </summary>
      /// <param name="inStream">インスタンス</param>
      public void SetJsonData(JSONInStream inStream)
      {
        inStream
          .Content("startNum", out startNum);
      }
    }

    /// <summary>
    /// スティックポイントデータ.
    /// </summary>
    public class StickPoint : PointData
    {
      public int id;

      /// <summary>
      /// constructor.
      /// </summary>
      /// <param name="inStream">インスタンス</param>
      public StickPoint(JSONInStream inStream)
        : base(inStream)
      {
        // Reads only the id; the base constructor has already filled the transform.
        SetJsonData(inStream);
      }

      /// <summary>
      /// JSONからスティックポイントデータを取得する.
      /// </summary>
      /// <param name="inStream">インスタンス</param>
      public void SetJsonData(JSONInStream inStream)
      {
        inStream
          .Content("id", out id);
      }
    }

    /// <summary>
    /// クリスタルポイントデータ.
    /// </summary>
    public class CrystalPoint : PointData
    {
      public int id;

      /// <summary>
      /// constructor.
      /// </summary>
      /// <param name="inStream">インスタンス</param>
      public CrystalPoint(JSONInStream inStream)
        : base(inStream)
      {
        // Same two-stage read as StickPoint: the transform comes from the base constructor, then
        // the id.
        SetJsonData(inStream);
      }

      /// <summary>
      /// JSONからクリスタルポイントデータを取得する.
      /// </summary>
      /// <param name="inStream">インスタンス</param>
      public void SetJsonData(JSONInStream inStream)
      {
        inStream
          .Content("id", out id);
      }
    }

    /// <summary>
    /// モデルポイントデータ.
    /// </summary>
    public class ModelPoint : PointData
    {
      public int mId;
      public string name;

      /// <summary>
      /// constructor.
      /// </summary>
      /// <param name="inStream">インスタンス</param>
      public ModelPoint(JSONInStream inStream)
        : base(inStream)
      {
        // Reads the name from key n after the base constructor has filled the transform.
        SetJsonData(inStream);
      }

      /// <summary>
      /// JSONからモデルポイントデータを取得する.
      /// </summary>
      /// <param name="inStream">インスタンス</param>
      public void SetJsonData(JSONInStream inStream)
      {
        inStream
          .Content("n", out name);
      }
    }

    /// <summary>
    /// カプセルコライダーポイントデータ.
    /// </summary>
    public class CapsuleColliderPoint : PointData
    {
      public string layer;
      public Vector3 center;
      public float radius;
      public float height;
      public int direction;

      /// <summary>
      /// constructor.
      /// </summary>
      /// <param name="inStream">インスタンス</param>
      public CapsuleColliderPoint(JSONInStream inStream)
        : base(inStream)
      {
        // Reads the layer from l, the center from the cr block, the radius from rad and the height
        // from ht. The direction from dir is kept as a raw int. All of this follows the base
        // transform read.
        inStream
          .Content("l", out layer)
          .Start("cr")
            .Content("x", out center.x)
            .Content("y", out center.y)
            .Content("z", out center.z)
          .End()
          .Content("rad", out radius)
          .Content("ht", out height)
          .Content("dir", out direction);
      }
    }

    /// <summary>
    /// ボックスコライダーポイントデータ.
    /// </summary>
    public class BoxColliderPoint : PointData
    {
      public string layer;
      public Vector3 center;
      public Vector3 size;

      /// <summary>
      /// constructor.
      /// </summary>
      /// <param name="inStream">インスタンス</param>
      public BoxColliderPoint(JSONInStream inStream)
        : base(inStream)
      {
        // Box colliders share the l and cr keys with capsules and add the sz block for size.
        inStream
          .Content("l", out layer)
          .Start("cr")
            .Content("x", out center.x)
            .Content("y", out center.y)
            .Content("z", out center.z)
          .End()
          .Start("sz")
            .Content("x", out size.x)
            .Content("y", out size.y)
            .Content("z", out size.z)
          .End();
      }
    }

    /// <summary>
    /// ノードポイントデータ.
    /// </summary>
    public class NodePoint : PointData
    {
      /// <summary>
      /// constructor.
      /// </summary>
      /// <param name="inStream">インスタンス</param>
      public NodePoint(JSONInStream inStream)
        : base(inStream)
      {
      }
    }

    /// <summary>フィールドテキスト</summary>
    [SerializeField]
    private TextAsset m_fieldTxt;
    public string fieldJson
    {
      // Needs m_fieldTxt assigned in the inspector; its text is the layout JSON that SetDebugData
      // parses.
      get{ return m_fieldTxt.text; }
    }
    /// <summary>フィールドのX座標</summary>
    [HideInInspector]
    public float fieldX;
    /// <summary>フィールドのY座標</summary>
    [HideInInspector]
    public float fieldY;
    /// <summary>ゴーレム配置リスト</summary>
    public List<UnitPoint> units = new List<UnitPoint>();
    /// <summary>スティック配置リスト</summary>
    public List<StickPoint> sticks = new List<StickPoint>();
    /// <summary>クリスタル配置リスト</summary>
    public List<CrystalPoint> crystals = new List<CrystalPoint>();
    /// <summary>モデル配置リスト</summary>
    public List<ModelPoint> models = new List<ModelPoint>();
    /// <summary>カプセルコライダー配置リスト</summary>
    public List<CapsuleColliderPoint> capsuleColliders = new List<CapsuleColliderPoint>();
    /// <summary>ボックスコライダー配置リスト</summary>
    public List<BoxColliderPoint> boxColliders = new List<BoxColliderPoint>();
    /// <summary>ノード配置リスト</summary>
    public List<NodePoint> nodes = new List<NodePoint>();

    /// <summary>
    /// JSONからフィールドデータを取得する.
    /// </summary>
    /// <param name="inStream">インスタンス</param>
    public void SetData(JSONInStream inStream)
    {
      // Only forwards to SetJsonData with the stream supplied by the caller.
      SetJsonData( inStream );
    }

    /// <summary>
    /// JSONからフィールドデータ(デバッグ用)を取得する.
    /// </summary>
    public void SetDebugData()
    {
      // Builds the stream from the serialized TextAsset instead of taking one from the caller.
      var inStream = new JSONInStream(this.fieldJson);
      SetJsonData(inStream);
    }

    /// <summary>
    /// JSONからフィールドデータを取得する.
    /// </summary>
    /// <param name="inStream">インスタンス</param>
    public void SetJsonData(JSONInStream inStream)
    {
      // Units are not in the field's layout (the level editor writes none), so that list stays as
      // it was; sticks come from the "rods" that it writes.
      inStream
        .Content("x", out fieldX)
        .Content("y", out fieldY)
        .List("m", (i, s) => {
          // Each call appends to the lists already held; nothing here clears them.
          models.Add(new ModelPoint(s));
        })
        .List("crystals", (i, s) => {
          crystals.Add(new CrystalPoint(s));
        })
        .List("rods", (i, s) => {
          sticks.Add(new StickPoint(s));
        })
        .List("coll", (i, s) => {
          string colliderType;
          // The t key picks the collider class. The same element s is then passed to the chosen
          // constructor, which reads the transform and shape keys from it.
          s.Content("t", out colliderType);
          switch (colliderType)
          {
            case "cap":
              capsuleColliders.Add(new CapsuleColliderPoint(s));
              break;
            case "box":
            // box and every unrecognized type share this branch, so any t other than cap produces
            // a BoxColliderPoint.
            default:
              boxColliders.Add(new BoxColliderPoint(s));
              break;
          }
        })
        .List("node", (i, s) => {
          // Nodes carry only the base transform.
          nodes.Add(new NodePoint(s));
        });
    }
  }
}
