/*
 * Draws a battle mini map. Init scales the field to the map's border sprite, creates unit and
 * crystal markers, and loads terrain sprites from Resources. Every Update then moves unit markers
 * or portrait thumbnails to their units, recolors crystals by side, and casts four screen rays
 * onto the ground to size the camera view frame. Every position conversion uses the coefficients
 * set in InitRect, so Init must run first; before it, every map position collapses to the origin.
 * Show and Hide slide the map's own camera viewport with an iTween value animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tallafen.Common;

public partial class MiniMap : MonoBehaviour
{
    /// <summary>
    /// One map marker tied to a battle object. Crystal entries use only battleObject and obj. Unit
    /// entries may also carry a portrait thumbnail, a combine-count label, and an effect that
    /// ExecuteTurn places between an attacker and its target.
    /// </summary>
    private class Point
    {
        public BattleObject battleObject;   // Unit or BattleCrystal
        public SpriteRenderer obj;
        public SpriteRenderer effect;
        public Tallafen.Battle.MiniMap_CharaThumb charaThumb;
        public SpriteRenderer combineText;
    }

    /// <summary>
    /// Unit markers. List order sets draw depth in UpdateUnitsPoint, with each index adding -5 to
    /// z, and the selectedUnit setter reorders the list.
    /// </summary>
    private List<Point> m_points = new List<Point>();
    /// <summary>
    /// Crystal markers, rebuilt by Init; Update only swaps their sprite afterwards.
    /// </summary>
    private List<Point> m_crystalPoints = new List<Point>();
    [SerializeField]
    private Tallafen.Battle.MiniMap_CharaThumb m_prefabCharaThumb;
    [SerializeField]
    private SpriteRenderer m_prefabBattleIcon;
    [SerializeField]
    private SpriteRenderer m_prefabPointOwn;
    [SerializeField]
    private SpriteRenderer m_prefabPointEnemy;
    [SerializeField]
    private SpriteRenderer m_prefabCrystalPoint;
    [SerializeField]
    private Sprite m_CrystalPointDefaultSprite;
    [SerializeField]
    private Sprite m_CrystalPointOwnSprite;
    [SerializeField]
    private Sprite m_CrystalPointEnemySprite;
    [SerializeField]
    private SpriteRenderer m_prefabCombineText;

    /// <summary>
    /// Map units per world unit on x: half the border width divided by fieldX, so world x from
    /// -fieldX to fieldX spans the full border. For example, width 300 and fieldX 50 give 3, so
    /// world x 10 lands at 30.
    /// </summary>
    private float m_widthCoefficient = 0.0f;
    /// <summary>
    /// Same as the width coefficient, using the border height and fieldY.
    /// </summary>
    private float m_heightCoefficient = 0.0f;
    [SerializeField]
    private Material m_areaMaterial;
    private Unit m_selectedUnit;
    public Unit selectedUnit
    {
        private get
        {
            return m_selectedUnit;
        }
        set
        {
            // Returning early on the same unit keeps the list from being reshuffled every frame,
            // since UpdateUnitsPoint reassigns this each Update while a unit is tapped.
            if (m_selectedUnit == value)
            {
                return;
            }
            m_selectedUnit = value;
            // The cast assumes m_points holds only units; a unit with no marker gives -1 and
            // leaves the order unchanged.
            var nonSelectedIndex = m_points.FindIndex(p => (Unit)p.battleObject == m_selectedUnit);
            if (nonSelectedIndex == -1)
            {
                return;
            }
            // The target slot is the last point that has a thumbnail, not the end of the list, so
            // thumbnail-less markers after it keep their place.
            var lastUnitIndex = m_points.FindLastIndex(p => p.charaThumb != null);
            if (lastUnitIndex == -1)
            {
                return;
            }
            if (nonSelectedIndex == lastUnitIndex)
            {
                return;
            }
            // Removing first shifts later items down one. For [A,B,C], with B selected and C the
            // last thumbnail point, the list becomes [A,C], then inserting at 2 gives [A,C,B], so
            // B gets the largest negative z offset.
            var point = m_points[nonSelectedIndex];
            m_points.RemoveAt(nonSelectedIndex);
            m_points.Insert(lastUnitIndex, point);
        }
    }

    /// <summary>
    /// Rebuilds the whole map. InitRect runs first because every later conversion reads the
    /// coefficients it sets.
    /// </summary>
    public void Init(List<Unit> units, List<BattleCrystal> crystals, Tallafen.Battle.FieldData fieldData)
    {
        InitRect();
        //ミニマップ作成
        foreach (Point p in m_points)
        {
            Destroy(p.obj);
        }
        m_points.Clear();
        foreach (var u in units)
        {
            AddUnit(u);
        }

        foreach (Point p in m_crystalPoints)
        {
            Destroy(p.obj);
        }
        m_crystalPoints.Clear();
        foreach (var crystal in crystals)
        {
            var point = new Point();
            point.battleObject = crystal;
            // Crystal markers are parented to the map and placed once at z -5.
            SpriteRenderer obj = (SpriteRenderer)Instantiate(m_prefabCrystalPoint, Vector3.zero, Quaternion.identity);
            obj.transform.parent = this.transform;
            obj.transform.localPosition = WorldPosToMiniMapPoint(crystal.pos, -5);
            point.obj = obj;
            // The side sprite is set before activation so the first visible frame already shows
            // the right color.
            UpdateCrystalSprite(point);
            point.obj.gameObject.SetActive(true);
            m_crystalPoints.Add(point);
        }
        // These name sets pick special handling below: special_ike names get z 2 instead of 1, and
        // special_ki, special_hashi and special_hashi2 names get custom scales.
        var special_ike = new List<string> {"ike1", "ike2", "ike3", "kawa1", "kawa_big1"};
        var special_ki = new List<string> { "ki1", "ki2", "ki3", "ki4" };
        var special_hashi = new List<string> { "hasi_big" };
        var special_hashi2 = new List<string> { "hasi" };
        var special_iwa = new List<string> { "iwa1", "iwa2", "iwa3" };
        // Parent for terrain sprites. It sits at z 1, behind the negative-z markers, and its 0.6 y
        // scale squashes every child: a special_ki sprite ends up 0.8 by 0.8 overall,
        // special_hashi 1 by 0.8, and special_hashi2 1 by 0.675.
        var models = new GameObject();
        models.name = "Models";
        models.transform.parent = this.transform;
        models.transform.localPosition = new Vector3(0, 0, 1);
        models.transform.localScale = new Vector3(1, 0.6f, 1);
        var stageScenarioIndex = BattleController.I.battleData.mmId;
        //象徴石ステージ
        //sibero岩しかないステージで問題が発生するらしいので…
        //象徴石ステージは新マップ
        string stageMapPart01;
        // mmId picks the resource prefix: ids 5, 7, 9 and 25 use "05", 10 uses "10", and any other
        // id uses "01".
        switch (stageScenarioIndex)
        {
            case 5:
                stageMapPart01 = "05";
                break;
            case 10:
                stageMapPart01 = "10";
                break;
            case 9:    //⑨そろうロボ素材ステージは新マップ
                stageMapPart01 = "05";
                break;
            case 7:    //⑦ヒエルオロボ素材ステージは新マップ
                stageMapPart01 = "05";
                break;
            case 25:   //㉕べるくろロボ素材ステージは新マップ
                stageMapPart01 = "05";
                break;
            default:
                stageMapPart01 = "01";
                break;
        }

        foreach (var m in fieldData.models)
        {
            // Loads tmp/m<prefix>_<model name>; for example, prefix "05" and model "ki1" load
            // tmp/m05_ki1. Models with no matching resource are skipped.
            var obj = Resources.Load("tmp/m" + stageMapPart01 + "_" + m.name);

            if (obj != null)
            {
                bool isIke = special_ike.IndexOf(m.name) != -1;
                // With prefix "05", special_iwa names are handled like special_ki and take its
                // scale and zero rotation.
                bool isKi = special_ki.IndexOf(m.name) != -1 || (stageMapPart01 == "05" && special_iwa.IndexOf(m.name) != -1);
                bool isHashi = special_hashi.IndexOf(m.name) != -1;
                bool isHashi2 = special_hashi2.IndexOf(m.name) != -1;
                GameObject sprite = (GameObject)Instantiate(obj, Vector3.zero, Quaternion.identity);
                // The sprite is placed while parented to the map, then moved under models.
                // Reparenting keeps its world position, so it stays where WorldPosToMiniMapPoint
                // put it; for example, a map y of 30 becomes a local y of 50 under the 0.6-scaled
                // parent.
                sprite.transform.parent = this.transform;
                sprite.transform.localPosition = WorldPosToMiniMapPoint(m.position, isIke ? 2 : 1);
                sprite.transform.parent = models.transform;
                Vector3 scale = new Vector3(1, 1, 1);
                if (isKi)
                {
                    scale = new Vector3(0.8f, 1.3333334f, 1);
                }
                else if (isHashi)
                {
                    scale = new Vector3(1, 1.3333334f, 1);
                }
                else if (isHashi2)
                {
                    scale = new Vector3(1, 1.125f, 1);
                }
                sprite.transform.localScale = scale;
                // Other models keep world x rotation and turn their world y rotation into a
                // negated z rotation, since the map shows world z as its y.
                sprite.transform.eulerAngles = (isKi ? Vector3.zero : new Vector3(m.eulerAngles.x, 0, -m.eulerAngles.y));
            }
        }
    }

    private void InitRect()
    {
        var battleController = BattleController.I;
        m_baseBorder = GetComponent<exSpriteBorder>();
        // This local is not read later in this method.
        float uIAspect = Screen.height * 0.5633803f / Screen.width;
        m_widthCoefficient = m_baseBorder.width / battleController.currentField.fieldX / 2.0f;
        m_heightCoefficient = m_baseBorder.height / battleController.currentField.fieldY / 2.0f;
        float squareHeight = 6;
        // Clamp rectangle for the view frame: the border shrunk by 6 in each dimension and
        // centered on the origin. For example, a 300 by 200 border gives x -147..147 and y
        // -97..97.
        m_miniMapRect = new Rect(0, 0, m_baseBorder.width - squareHeight, m_baseBorder.height - squareHeight);
        m_miniMapRect.center = new Vector2(0, 0);

        InitRadarArea(BattleCameraMain.I.drawAreaVertices);
    }

    private void InitRadarArea(Vector3[] drawAreaVertices)
    {
        float distanceWidth = Vector3.Distance(drawAreaVertices[0], drawAreaVertices[1]); //左上-左下
        float distanceHeight = Vector3.Distance(drawAreaVertices[2], drawAreaVertices[3]);//右上-右下
        var mmWidth = distanceHeight + ((distanceWidth - distanceHeight) / 2);
        var mmHeight = mmWidth * Screen.height / Screen.width;
        m_radarFrameRect = new Rect(0, 0, 0, 0);
        m_radarFrameRect.center = Vector2.zero;
    }

    private void DrawRadarRect(float left, float top, float right, float bottom)
    {
        // MinMaxRect takes minimums first, so top is used as the smaller y. The frame is centered
        // on the rect at z -1 and stretched to its size.
        var radarRect = Rect.MinMaxRect(left, top, right, bottom);
        m_radarFrame.transform.localPosition = new Vector3(radarRect.center.x, radarRect.center.y, -1);
        m_radarFrame.width = radarRect.width;
        m_radarFrame.height = radarRect.height;
    }

    private exSpriteBorder m_baseBorder;
    [SerializeField]
    private exSpriteBorder m_radarFrame;
    private Rect m_radarFrameRect;
    [SerializeField]
    private RadarFrame m_radarRect2;

    /// <summary>
    /// Turns a screen pixel into map-local coordinates and passes them to MiniMapPoint2WorldPos.
    /// </summary>
    public Vector3 ScreenPoint2WorldPos(Vector3 screenPoint)
    {
        Vector2 miniMapLocalPos;
        {
            var aspect = m_baseBorder.height / m_baseBorder.width;
            float screenAspect = Screen.height * 0.5633803f / Screen.width;
            var forceSquarePosDown = 0.3f;
            // X becomes an offset from screen center, as a fraction of screen width, clamped to
            // plus or minus half of screenAspect.
            float localx = Mathf.Clamp(screenPoint.x / Screen.width - 0.5f, -screenAspect / 2, screenAspect / 2);
            // Y is measured from the screen top. The clamp range is shifted by forceSquarePosDown,
            // so after adding it back localy always lies in -0.5..0.5.
            float localy = forceSquarePosDown + Mathf.Clamp(0.5f - ((Screen.height - screenPoint.y) / (Screen.width * screenAspect * aspect)),
                -(0.5f) - forceSquarePosDown, 0.5f - forceSquarePosDown);

            miniMapLocalPos = new Vector2(localx * m_baseBorder.width, localy * m_baseBorder.height);
        }
        Vector3 worldPoint = MiniMapPoint2WorldPos(miniMapLocalPos);
        return worldPoint;
    }

    public Vector3 MiniMapPoint2WorldPos(Vector2 miniMapLocalPos)
    {
        var aspect = m_baseBorder.height / m_baseBorder.width;
        float screenAspect = Screen.height * 0.5633803f / Screen.width;
        float squareHeight = screenAspect * aspect;
        
        // Divides by the coefficients WorldPosToMiniMapPoint multiplies by, with x also divided by
        // screenAspect. The world depth axis comes back in the y component, and z is 0.
        return new Vector3(miniMapLocalPos.x / (m_widthCoefficient * screenAspect), miniMapLocalPos.y / m_heightCoefficient, 0);
    }

    public Vector3 WorldPosToMiniMapPoint(Vector3 worldPos, float z)
    {
        // Drops world height and uses world z as the map's y.
        var worldPos2d = new Vector2(worldPos.x, worldPos.z);
        return WorldPosToMiniMapPoint(worldPos2d, z);
    }

    public Vector3 WorldPosToMiniMapPoint(Vector2 worldPos, float z)
    {
        // z passes through unchanged and sets draw depth. For example, world (10, 4) with
        // coefficients 3 and 2 gives (30, 8, z).
        return new Vector3(worldPos.x * m_widthCoefficient, worldPos.y * m_heightCoefficient, z);
    }

    /// <summary>
    /// Shows an effect halfway between each own-side attacking unit and its Unit target. An
    /// attacker whose target is not a Unit keeps its effect's previous visibility.
    /// </summary>
    public void ExecuteTurn()
    {
        // World positions of effects already shown in this call, collected in m_points order, so
        // earlier points win overlaps.
        var otherPoints = new List<Vector3>();
        foreach (Point p in m_points.Where(p => p.effect != null))
        {
            var roundObj = (Unit)p.battleObject;
            if (!roundObj.inField)
            {
                p.effect.gameObject.SetActive(false);
                continue;
            }
            var currentSide = BattleController.I.battleData.ownSide;
            if (roundObj.battleSide != currentSide)
            {
                p.effect.gameObject.SetActive(false);
                continue;
            }
            if (roundObj.unitModel.CurrentState() != UnitModel.State.Attack)
            {
                p.effect.gameObject.SetActive(false);
                continue;
            }
            var targetUnit = roundObj.targetObject as Unit;
            if (targetUnit != null)
            {
                //ターゲットユニットを取得
                var points = m_points.Where(target => target.battleObject == targetUnit);
                // A target without a marker hides the effect.
                if (points.Count() == 0)
                {
                    p.effect.gameObject.SetActive(false);
                    continue;
                }
                var tp = points.First();
                //ターゲットと味方の中央に表示
                p.effect.transform.position = (p.obj.transform.position + tp.obj.transform.position) / 2;
                // This z is more negative than any z UpdateUnitsPoint assigns. With 4 points the
                // effect sits at -55, while the deepest label sits at -46.
                p.effect.transform.SetLocalPositionZ(-35 - m_points.Count * 5);

                // An effect less than about 14.1 units (squared distance 200) from one already
                // shown is hidden.
                var otherPoint = otherPoints.Where(i => (i - p.effect.transform.position).sqrMagnitude < 200);
                if (otherPoint.Count() > 0)
                {
                    p.effect.gameObject.SetActive(false);
                    continue;
                }

                p.effect.gameObject.SetActive(true);

                otherPoints.Add(p.effect.transform.position);
            }
        }
    }

    /// <summary>
    /// Editor spheres at the ground points found by the last Update's screen rays.
    /// </summary>
    void OnDrawGizmos()
    {
        if (m_worldPointList != null)
        {
            for (int i = 0; i < m_worldPointList.Count; i++)
            {
                Gizmos.DrawSphere(m_worldPointList[i], 0.2f);
            }
        }
    }

    /// <summary>
    /// Shows thumbnails for on-field units, sorted left to right by marker x, so the rightmost
    /// thumbnail gets the most negative z. The plain marker under each is hidden.
    /// </summary>
    public void ShowCharaThumb()
    {
        int i = 0;
        foreach (Point p in m_points
            .Where(p => p.charaThumb != null)
            .Where(p => p.obj != null)
            .Where(p => ((Unit)p.battleObject).inField)
            .OrderBy(p => p.obj.transform.localPosition.x))
        {
            p.charaThumb.transform.localPosition = p.obj.transform.localPosition;
            p.charaThumb.transform.SetLocalPositionZ(-20 + i * -5);

            p.charaThumb.Show();
            p.obj.gameObject.SetActive(false);
            i++;
        }
    }

    public void HideCharaThumb()
    {
        foreach (Point p in m_points)
        {
            Unit unit = (Unit)p.battleObject;
            if (unit.inField && p.obj != null && p.charaThumb != null)
            {
                p.charaThumb.Hide();
                p.obj.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Unlike HideCharaThumb, this ignores inField, so markers of off-field units are reactivated
    /// too.
    /// </summary>
    public void ForceHideCharaThumb()
    {
        foreach (Point p in m_points)
        {
            Unit unit = (Unit)p.battleObject;
            if (p.obj != null && p.charaThumb != null)
            {
                p.charaThumb.Hide();
                p.obj.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Fires the base trigger on the first matching point with a thumbnail; a unit without one is a
    /// no-op.
    /// </summary>
    public void FocusCharaThumb(Unit unit)
    {
        foreach (Point p in m_points) 
        {
            Unit unit2 = (Unit)p.battleObject;
            if (unit2 == unit && p.obj != null && p.charaThumb != null)
            {
                p.charaThumb.SetBase();
                break;
            }
        }
    }

    public void IdleCharaThumb(Unit unit)
    {
        foreach (Point p in m_points)
        {
            Unit unit2 = (Unit)p.battleObject;
            if (unit2 == unit && p.obj != null && p.charaThumb != null)
            {
                p.charaThumb.SetIdle();
                break;
            }
        }
    }

    public void IdleCharaThumbAll()
    {
        foreach (Point p in m_points)
        {
            Unit unit = (Unit)p.battleObject;
            // Only on-field thumbnails are set idle.
            if (unit.inField && p.obj != null && p.charaThumb != null)
            {
                p.charaThumb.SetIdle();
            }
        }
    }

    /// <summary>
    /// Runs every frame from Update. It syncs the selection from the tapped unit, then places every
    /// unit's marker from the local x and z of its transform.
    /// </summary>
    private void UpdateUnitsPoint()
    {
        // Selection is left as is when nothing is tapped or the combine popup is open, so
        // releasing a tap doesn't clear it.
        if (BattleController.I.tappedUnit != null && BattleController.I.state != BattleController.State.CombinePopup)
        {
            selectedUnit = BattleController.I.tappedUnit;
        }
        
        int i = 0;
        foreach (Point p in m_points)
        {
            Unit unit = (Unit)p.battleObject;

            if (p.charaThumb == null)
            {
                if (unit.inField)
                {
                    p.obj.transform.localPosition = this.WorldPosToMiniMapPoint(new Vector2(unit.gameObject.transform.localPosition.x,
                        unit.gameObject.transform.localPosition.z), -10);
                    {
                        // The marker turns by the negated y rotation of the child named Model,
                        // which this lookup needs under every on-field unit.
                        p.obj.transform.localRotation = Quaternion.Euler(0, 0,
                        unit.gameObject.transform.FindChild("Model").gameObject.transform.localEulerAngles.y * -1);
                    }    
                    // i counts every point, including off-field ones, so depth stays tied to list
                    // position: index 0 gets -20 and index 3 gets -35.
                    p.obj.transform.SetLocalPositionZ(-20 + i * -5);
                }
                p.obj.gameObject.SetActive(unit.inField);
            }
            else
            {
                if (unit.inField)
                { 
                    var pos = this.WorldPosToMiniMapPoint(new Vector2(unit.gameObject.transform.localPosition.x,
                        unit.gameObject.transform.localPosition.z), -10);

                    p.charaThumb.transform.localPosition = pos;
                    p.charaThumb.transform.SetLocalPositionZ(-20 + i * -5);
                    p.charaThumb.Show();

                    p.obj.transform.localPosition = pos;
                    {
                        p.obj.transform.localRotation = Quaternion.Euler(0, 0,
                        unit.gameObject.transform.FindChild("Model").gameObject.transform.localEulerAngles.y * -1);
                    }
                    p.obj.transform.SetLocalPositionZ(-25 + i * -5);
                    // After rotation, the up vector is the unit's facing, so the marker sits 20
                    // units from the thumbnail center in that direction.
                    var dist = p.obj.transform.up * 20;

                    p.obj.transform.AddLocalPositionX(dist.x);
                    p.obj.transform.AddLocalPositionY(dist.y);

                    // The label appears only for a combine count above 1, 22 above the thumbnail
                    // at -31 - 5i. For a count of 1, its active state is left as it was.
                    if (unit.combineUnitNum > 1)
                    {
                        p.combineText.transform.localPosition = pos;
                        p.combineText.transform.SetLocalPositionY(pos.y + 22);
                        p.combineText.transform.SetLocalPositionZ(-31 + i * -5);
                        p.combineText.gameObject.SetActive(unit.inField);
                    }

                }
                else
                {
                    p.charaThumb.Hide();
                    // inField is false here, so this deactivates the label.
                    p.combineText.gameObject.SetActive(unit.inField);
                }
                p.obj.gameObject.SetActive(unit.inField);
            }
            ++i;
        }
    }

    private void UpdateCrystalSprite(Point point)
    {
        var crystal = point.battleObject as BattleCrystal;
        // Any side other than Own or Enemy gets the default sprite.
        switch (crystal.battleSide)
        {
            case BattleSide.Own:
                point.obj.sprite = m_CrystalPointOwnSprite;
                break;
            case BattleSide.Enemy:
                point.obj.sprite = m_CrystalPointEnemySprite;
                break;
            default:
                point.obj.sprite = m_CrystalPointDefaultSprite;
                break;
        }
    }

    private List<Vector3> m_worldPointList = new List<Vector3>();
    private Rect m_miniMapRect;
    void Update()
    {
        UpdateUnitsPoint();
        foreach (Point p in m_crystalPoints)
        {
            UpdateCrystalSprite(p);
        }
        
        // Screen points on both edges at 8% and 85% of the height, ordered left-low, left-high,
        // right-high, right-low.
        List<Vector3> inScreenPoint = new List<Vector3>()
        {
            new Vector3(0, Screen.height * 0.08f, 0),
            new Vector3(0, Screen.height * 0.85f, 0),
            new Vector3(Screen.width, Screen.height * 0.85f, 0),
            new Vector3(Screen.width, Screen.height * 0.08f, 0)
        };

        var points = new List<Vector3>();

        m_worldPointList.Clear();
        for (int i = 0; i < inScreenPoint.Count; i++)
        {
            Ray ray = BattleCameraMain.I.ScreenPointToRay(inScreenPoint[i]);
            // A ray that is level or pointing up never meets the ground, so the frame keeps its
            // last drawn rect.
            if (ray.direction.y >= 0)
            {
                return;
            }
            // Ray length to reach y 0; for example, origin y 10 and direction y -0.5 give 20.
            var scale = -ray.origin.y / ray.direction.y;
            var worldPoint = ray.origin + scale * ray.direction;
            Vector2 point = new Vector2(worldPoint.x, worldPoint.z);
            
            Vector3 miniMapLocalInfo = WorldPosToMiniMapPoint(point, -1);
            m_worldPointList.Add(worldPoint);
            points.Add(miniMapLocalInfo);
        }
        // Left and right average the two points on each edge. Bottom lies 80% of the way from the
        // 8% point to the 85% point; for example, top 10 and far y 60 give 50.
        float left = (points[0] + points[1]).x / 2;
        float right = (points[2] + points[3]).x / 2;

        float top = points[0].y;
        float bottom = ((points[1].y - top) * 0.8f) + top;
        // Clamps the frame to the shrunk border rectangle from InitRect.
        left = Mathf.Max(left, m_miniMapRect.xMin);
        right = Mathf.Min(right, m_miniMapRect.xMax);
        top = Mathf.Max(top, m_miniMapRect.yMin);
        bottom = Mathf.Min(bottom, m_miniMapRect.yMax);
        DrawRadarRect(left, top, right, bottom);
    }

    public void Show(Action onComplete = null)
    {
        ShowInternal(true, onComplete);
    }
    public void Hide(Action onComplete = null)
    {
        ShowInternal(false, onComplete);
    }

    private void ShowInternal(bool active, Action onComplete = null)
    {
        // Show moves the viewport y down by 1.2 over 0.35 s, easing out; Hide moves it up by 1.2
        // over 1.45 s, easing in.
        float UDRange = 120f;
        UDRange = active ? -UDRange : UDRange;
        float time = active ? 0.35f : 1.45f;
        iTween.EaseType easeType = active ? iTween.EaseType.easeOutQuad : iTween.EaseType.easeInQuad;

        var minMapCamera = gameObject.transform.FindChild("CameraMiniMap").GetComponent<Camera>();
        // The rect is captured at call time, so each step sets y to that starting value plus
        // val/100.
        var minMapCameraRectOrig = minMapCamera.rect;

        iTween.ValueTo(gameObject, iTween.Hash(
            "from", 0.0f,
            "to", UDRange,
            "time", time,
            "easetype", easeType,
            "onupdate", (Action<float>)((val) =>
            {
                var r = minMapCamera.rect; r.y = minMapCameraRectOrig.y + val / 100; minMapCamera.rect = r;
            }),
            "oncomplete", (Action)(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            })
        ));
    }
}
