/*
 * Builds the battle field for the current map. It creates a root object, installs the map's far
 * lightmaps, and instantiates the map's models, colliders and navigation nodes as children of that
 * root. It then attaches and initialises a BattleField and draws the field frame. Every asset
 * lookup uses the map id from the battle controller's battle data. Lightmap placement comes from a
 * per-map text asset parsed into LightmapInfo entries, which CreateModels matches to model
 * instances by object name.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    public class FieldManager : MonoBehaviour
    {
        /// <summary>
        /// Number of far lightmap textures per map id: map 1 has two, each other listed id has one.
        /// SetLightmapFromAst indexes this table with the map id, so an id missing here throws
        /// KeyNotFoundException before any lightmap is loaded.
        /// </summary>
        private Dictionary<int, int> lightmapNum = new Dictionary<int, int>()
        {
            { 1, 2 },
            { 2, 1 },
            { 3, 1 },
            { 4, 1 },
            { 5, 1 },
            { 6, 1 },
            { 7, 1 },
            { 8, 1 },
            { 9, 1 },
            { 10,1 },
            { 22,1 },
            { 24,1 },
            { 25,1 },
        };

        /// <summary>
        /// Model keys that GetFieldModel creates only on map 1; on any other map it returns null
        /// for them and CreateModels skips the entry.
        /// </summary>
        private List<string> onlyM01 = new List<string>{"kusa4", "kusa5", "ki4", "ki5"};
        /// <summary>
        /// Frame made by the last Create call; it is null before Create and after
        /// DestroyFieldFrame.
        /// </summary>
        private FieldFrame m_FieldFrameObj = null;

        /// <summary>
        /// One line of the lightmap UV text: the name of the model instance it applies to, an index
        /// into LightmapSettings.lightmaps, and the tiling and offset as (x, y, width, height).
        /// </summary>
        private class LightmapInfo
        {
            public string name;
            public int    index;
            public Vector4 uv;

            public LightmapInfo(string txt)
            {
                string[] p = txt.Split(',');

                // A line with fewer than six fields, such as the empty string after a trailing
                // newline, leaves name null and never matches an instance name. For example
                // "m03_wall,0,0.5,0,0.25,0.25" gives index 0 and uv (0.5, 0, 0.25, 0.25). A
                // non-numeric field throws FormatException.
                if (p.Length < 6) return;

                name = p[0];
                index = int.Parse(p[1]);
                float x = float.Parse(p[2]);
                float y = float.Parse(p[3]);
                float width = float.Parse(p[4]);
                float height = float.Parse(p[5]);
                uv = new Vector4(x, y, width, height);
            }
        }
        

        public int currentFieldId
        {
            get;
            private set;
        }

        public BattleField currentField
        {
            get;
            private set;
        }

        /// <summary>
        /// BuildEdges.Run and BattleField.Init are called only after the models, colliders and
        /// nodes are children of the root and fieldX and fieldY are set.
        /// </summary>
        public void Create(FieldData fieldData, Transform parent)
        {
            GameObject fieldObj = new GameObject("Field");
            fieldObj.transform.parent = parent;
            fieldObj.transform.localPosition = Vector3.zero;
            fieldObj.layer = LayerMask.NameToLayer("BattleField");

            // The map id comes from battleData.mmId, not from fieldData, so fieldData must
            // describe the same map for model and lightmap names to match.
            int fieldId = Singleton<BattleController>.I.battleData.mmId;
            SetLightmapFromAst(fieldId);
            
            string uvTxt = GetLightmapUVTxt(fieldId);
            List<LightmapInfo> lightmapInfos = CreateLightmapInfos(uvTxt);

            CreateModels( fieldData, lightmapInfos, fieldObj.transform);
            CreateColliders(fieldData, fieldObj.transform);
            CreateNodes(fieldData, fieldObj.transform);
            currentField = fieldObj.AddComponent<BattleField>();
            currentField.fieldX = fieldData.fieldX;
            currentField.fieldY = fieldData.fieldY;
            BuildEdges.Run();
            currentField.Init();

            // fieldX and fieldY are half-extents, so fieldX 10 and fieldY 6 give a flat 20 by 12
            // collider centred on the root.
            BoxCollider bc = fieldObj.AddComponent<BoxCollider>();
            bc.size = new Vector3(fieldData.fieldX*2, 0, fieldData.fieldY*2);

            // The frame is parented to view3D rather than to the Field root, so destroying the
            // root leaves the frame in place; DestroyFieldFrame removes it.
            GameObject prefabFrame = Singleton<BattleController>.I.m_fieldFlamePrefab;
            m_FieldFrameObj = (Instantiate(prefabFrame, Vector3.zero, Quaternion.identity) as GameObject).GetComponent<FieldFrame>();
            m_FieldFrameObj.transform.parent = Singleton<BattleController>.I.view3D;
            m_FieldFrameObj.Init(fieldData.fieldX, fieldData.fieldY);
        }

        public void Create(FieldData fieldData)
        {
            Create(fieldData, Singleton<BattleController>.I.view3D.transform);
        }

        /// <summary>
        /// A second call finds the reference null and does nothing.
        /// </summary>
        public void DestroyFieldFrame()
        {
            if (m_FieldFrameObj != null)
            {
                Destroy(m_FieldFrameObj.gameObject);
                m_FieldFrameObj = null;
            }
        }

        /// <summary>
        /// Each instance gets the first LightmapInfo whose name equals the instance name; key
        /// "wall" on map 3 becomes "m03_wall" and needs a UV line starting with that name. Models
        /// without a matching line keep their renderer's lightmap settings. Position and rotation
        /// are set in world space, but scale is set as local scale under the root.
        /// </summary>
        void CreateModels(FieldData fieldData, List<LightmapInfo> lightmapInfos, Transform wrapper)
        {
            int fieldId = Singleton<BattleController>.I.battleData.mmId;
            foreach(var model in fieldData.models)
            {
                GameObject prefab = GetFieldModel(fieldId, model.name);
                if(prefab == null) continue;
                prefab.transform.parent        = wrapper;
                prefab.transform.position      = model.position;
                prefab.transform.eulerAngles   = model.eulerAngles;
                prefab.transform.localScale    = model.lossyScale;

                var hitInfos = lightmapInfos.Where(l => l.name == prefab.name);
                if(hitInfos.Count() > 0)
                {
                    prefab.renderer.lightmapIndex       = hitInfos.First().index;
                    prefab.renderer.lightmapTilingOffset= hitInfos.First().uv;
                }
                ResetShader(prefab);
            }
        }

        void ResetShader(GameObject go)
        {
            Util.ResetShader(go);
        }

        /// <summary>
        /// The wall type is water exactly when the data's layer name is "Water", and normal for
        /// every other layer name.
        /// </summary>
        void CreateColliders(FieldData fieldData, Transform wrapper)
        {
            foreach (var point in fieldData.boxColliders)
            {
                GameObject go = new GameObject("BoxCollider");
                go.transform.parent        = wrapper;
                go.transform.position      = point.position;
                go.transform.eulerAngles   = point.eulerAngles;
                go.transform.localScale    = point.lossyScale;
                go.layer                   = LayerMask.NameToLayer(point.layer);
                
                BoxCollider bc  = go.AddComponent<BoxCollider>();
                bc.center       = point.center;
                bc.size         = point.size;

                Wall wall       = go.AddComponent<Wall>() as Wall;
                if(point.layer == "Water")
                {
                    wall.type   = Wall.Type.water;
                }
                else
                {
                    wall.type   = Wall.Type.normal;
                }
            }

            foreach (var point in fieldData.capsuleColliders)
            {
                GameObject go = new GameObject("CapsuleCollider");
                go.transform.parent        = wrapper;
                go.transform.position      = point.position;
                go.transform.eulerAngles   = point.eulerAngles;
                go.transform.localScale    = point.lossyScale;
                go.layer                   = LayerMask.NameToLayer(point.layer);
                
                CapsuleCollider cc = go.AddComponent<CapsuleCollider>();
                cc.center = point.center;
                cc.direction = point.direction;
                cc.height = point.height;
                cc.radius = point.radius;

                Wall wall       = go.AddComponent<Wall>() as Wall;
                if (point.layer == "Water")
                {
                    wall.type   = Wall.Type.water;
                }
                else
                {
                    wall.type   = Wall.Type.normal;
                }
            }
        }

        /// <summary>
        /// Bounds are inclusive, so with fieldX 10 a node at x 10 is kept and one at x 10.5 is
        /// dropped. Unlike models and colliders, nodes are placed by local position under the root.
        /// </summary>
        void CreateNodes(FieldData fieldData, Transform wrapper)
        {
            foreach (var point in fieldData.nodes)
            {
                if(point.position.x < -fieldData.fieldX) continue;
                if(point.position.x >  fieldData.fieldX) continue;
                if(point.position.z < -fieldData.fieldY) continue;
                if (point.position.z > fieldData.fieldY) continue;

                GameObject go = new GameObject("Node");
                go.transform.parent        = wrapper;
                go.transform.localPosition = point.position;
                go.transform.eulerAngles   = point.eulerAngles;
                go.transform.localScale    = point.lossyScale;

                go.AddComponent<Node>();
            }
        }

        void RandomPlotNodes(BattleField field)
        {
            int createNum = 100;
            while (createNum > 0)
            {
                float x = UnityEngine.Random.Range(-field.fieldX, field.fieldX);
                float z = UnityEngine.Random.Range(-field.fieldY, field.fieldY);
                if (field.WallTest(new Vector3(x, 100, z), new Vector3(x, -100, z), 0.5f) ||
                   field.WaterTest(new Vector3(x, 100, z), new Vector3(x, -100, z), 0.5f))
                {
                }
                else
                {
                    GameObject go = new GameObject("node");
                    go.AddComponent<Node>();
                    go.transform.parent = field.transform;
                    go.transform.position = new Vector3(x, 0, z);
                    createNum--;
                }
            }
        }

        /// <summary>
        /// Slot i receives LightmapFar(i+1), so on map 1 indices 0 and 1 mean LightmapFar1 and
        /// LightmapFar2. The UV lines must use indices below the count from lightmapNum. Only the
        /// far texture of each LightmapData is set.
        /// </summary>
        void SetLightmapFromAst(int fieldId)
        {
            int num = lightmapNum[fieldId];
            string lmPath   = "LightmapFar";
            
            Texture2D[] lightmaps = new Texture2D[num];
            for (int i = 0; i < num; i++)
            {
                lightmaps[i] =(AstHelper.LoadBattleLightmap(Ast.BattleLightmap, fieldId, lmPath + (i + 1)) as Texture2D);
            }
            LightmapData[] newLightmapDatas = new LightmapData[num];

            for(int i = 0; i < lightmaps.Length; i++)
            {
                newLightmapDatas[i] = new LightmapData();
                newLightmapDatas[i].lightmapFar = lightmaps[i];
            }

            LightmapSettings.lightmaps = newLightmapDatas;
        }

        /// <summary>
        /// The asset must load as a TextAsset; a null result makes the .text access throw.
        /// </summary>
        string GetLightmapUVTxt(int fieldId)
        {
            string path   = "lightmap";
            TextAsset txt = AstHelper.LoadBattleLightmap(Ast.BattleLightmap, fieldId, path) as TextAsset;
            return txt.text;
        }

        List<LightmapInfo> CreateLightmapInfos(string uvTxt)
        {
            List<LightmapInfo> infos = new List<LightmapInfo>();
            string[] lines = uvTxt.Split('\n');
            for(int i=0; i<lines.Length; i++)
            {
                infos.Add(new LightmapInfo(lines[i]));
            }
            return infos;
        }

        /// <summary>
        /// The id is zero-padded to two digits, so map 3 and key "wall" give "m03_wall". The
        /// instance is given that same name so that lightmap lines can match it. It is returned
        /// unparented at the prefab's pose, and the caller places it.
        /// </summary>
        public GameObject GetFieldModel(int fieldId, string key)
        {
            // ステージ1以外はkusa4,kusa5,ki4,ki5を生成しない
            if (fieldId != 1 && onlyM01.IndexOf(key) != -1) return null;

            string astKey = string.Format("m{0:00}_", fieldId) + key;
            GameObject clip = AstHelper.LoadBattleField(Ast.BattleField, fieldId, astKey) as GameObject;
            GameObject go   = Instantiate(clip) as GameObject;
            go.name         = astKey;
            return go;
        }
    }
}
