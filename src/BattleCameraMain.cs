/*
 * Drives the battle's main camera as a singleton component, keeping its own rest position m_pos
 * and rotation m_rot apart from the live transform so shakes, tweens and zooms can always return
 * to them. Player input arrives through MovePosition, MoveByUnitSwipe and Zoom, which move within
 * limits set by BattleController's current field. The Focus, FocusByMiniMap and Follow methods
 * move the camera by the gap between a field point and the ground point under the screen centre
 * found by UpdateCenterFieldPos. Skill camera work runs as iTween tweens that save a revert pose
 * and hold State.SkillZoom until RevertSkillZoom finishes. BattleStartMove chains the opening pan
 * back to the start pose.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tallafen.Common;
using System;
using System.Linq;

/// <summary>
/// バトル用メインカメラ用コンポーネント
/// </summary>
public class BattleCameraMain : Singleton<BattleCameraMain> {

	// カメラが待機中かスキル中のいずれか
    private enum State
    {
        /// <summary>
        /// Default is the only state in which BackNormalPosition acts and in which a deferred Focus
        /// goes ahead. The three skill zoom methods enter SkillZoom, and only the completion of
        /// RevertSkillZoom's tween leaves it.
        /// </summary>
        Default,
        SkillZoom,
    }

	/// <summary>
	/// Base of moveRate: with a stored scroll speed s the rate is 0.35 + 0.15 * s, so the default s
	/// = 2 gives 0.65 and s = 0 gives 0.35.
	/// </summary>
	private const float SPEED_BASE_VALUE = 0.35f;
	private const float SPEED_ADDITION_VALUE = 0.15f;

	private State m_state = State.Default;
    private Vector3 m_posInit;
    /// <summary>
    /// Rest position: MovePosition clamps and applies it, Update writes it back when a shake ends,
    /// and ZoomOut tweens back to it.
    /// </summary>
    private Vector3 m_pos;  // カメラの位置情報、toとかmovetoが効かない為スクリプトで管理する
    private Quaternion m_rot; // カメラの位置情報、toとかmovetoが効かない為スクリプトで管理する
	[SerializeField] private Camera m_camera;	// 子に対して持たせとかないとiTweenでうまく動かない

	/// <summary>
	/// Written only by Zoom, as the z gap between the camera and the ground point it zoomed around.
	/// </summary>
	private float m_offsetZ;	// 座標(0,0)から高さm_pos.yの場所にある目標への移動に必要なz成分	

	[SerializeField]
	private Animation m_cameraAnimation;
	/// <summary>
	/// Init places the camera here, and m_BattleStartPos takes its y and z as the base height and
	/// depth.
	/// </summary>
	[SerializeField]
	public Vector3 m_ReadyPos;//カメラの待機ポジション
	[SerializeField]
	private float m_z0;
	[SerializeField]
	private float m_z1;
	[SerializeField]
	private float m_z2;//カメラの注目ポジション

	[SerializeField]
	private Vector2 m_centerFieldPos;//フィールド上のカメラが写している中心位置

	[SerializeField] private Vector3[] m_cameraRotations;	// カメラの初期角度とソードアートオンラインみたいなあれの角度
	/// <summary>
	/// Index into m_cameraRotations that SwitchCameraRotation advances and wraps. Zoom writes the
	/// new pitch back into the selected entry, so each preset keeps its own zoom.
	/// </summary>
	private int m_currentCameraRotationIndex;	// Such Magic Numberなやつ

	private float m_cameraHeight;
	[Serializable]
	public class ITweenMoveToParam
	{
		/// <summary>
		/// ITweenMoveTo scales these points per axis and offsets them before handing them to iTween
		/// as the path.
		/// </summary>
		public Vector3[] path;	// 元から下までの3行を追加する
		public Vector3 lookAtPos;	// 見てる位置(ローカル座標)
		public iTween.EaseType easeType;
		public float time = 1.0f;
	}
	[SerializeField]
	private ITweenMoveToParam[] m_iTweenMovetoParams;
	/// <summary>
	/// UpUnit sets this flag and BackNormalPosition clears it. While it is set, Update circles the
	/// camera around m_rotateCameraPos every frame.
	/// </summary>
	private bool m_isRotateCameara = false;
	private Vector3 m_rotateCameraPos;

	/// <summary>
	/// Orbit angle in radians, not a length: Update adds 0.1 per second and wraps it at 2π.
	/// </summary>
	private float m_rotateCameraRadius;

	[SerializeField]
	private Rect m_allowDrawRect;

	/// <summary>
	/// Ground hits of the four screen corners, filled once in Init; a corner whose ray hits nothing
	/// stays at zero.
	/// </summary>
	private Vector3[] m_drawAreaVertices = new Vector3[4];

	/// <summary>
	/// Pose saved by the skill zooms and ZoomTo, which RevertSkillZoom tweens back to.
	/// </summary>
	private Vector3 m_revertPos;
	private Quaternion m_revertRot;

	public Camera camera
	{
		get { return m_camera; }
	}

	public float fieldOfView
	{
		get { return m_camera.fieldOfView; }
	}

	public float zoomPercent
	{
		// Maps field of view 25..31 onto 0..1. Zoom adds 2 to its interpolated field of view, so
		// after a Zoom the value runs from (27-25)/6 ≈ 0.33 at the lowest pitch to (33-25)/6 ≈
		// 1.33 at the highest.
		get { return (fieldOfView - minFov) / (maxFov - minFov); }
	}

	public static float moveRate
	{
		get
		{
			// Used when no speed has been stored, which makes the default rate 0.65.
			int battleScrollSpeed = 2;	// Such Magic Number
			if(PlayerPrefs.HasKey("battle.scrollSpeed"))
			{
				battleScrollSpeed = PlayerPrefs.GetInt("battle.scrollSpeed");
			}

			return SPEED_BASE_VALUE + (battleScrollSpeed * SPEED_ADDITION_VALUE);
		}
	}

	// スタート時に見るパーティの先頭のポジション
	public Vector3 m_BattleStartPos
	{
		get
		{
			// Lowest positive start number among own-side units. LINQ Min throws on an empty
			// sequence, so at least one own unit with startNum > 0 must exist.
			var startNum = BattleController.I.units
				.Where(u => u.battleSide == BattleSide.Own)
				.Where(u => u.startNum > 0)
				.Select(u => u.startNum)
				.Min();
			// First own or partner unit holding that start number; First throws if there is none.
			// The unit's field (x, y) becomes world x and an offset on the ready z.
			var unit = BattleController.I.units
				.Where(u => BattleSideHelper.Contains(BattleSide.Own_And_Partner, u.battleSide))
				.Where(u => u.startNum == startNum)
				.First ();
			//暫定計算
			return new Vector3(unit.pos.x, m_ReadyPos.y, m_ReadyPos.z + unit.pos.y);
		}
	}

	public float pixelWidth
	{
		get { return m_camera.pixelWidth; }
	}

	public float pixelHeight
	{
		get { return m_camera.pixelHeight; }
	}

	// 表示可能領域の判定用
	public Vector3[] drawAreaVertices
	{
		get { return m_drawAreaVertices; }
	}

	/// <summary>
	/// Zoom maps pitch linearly from minDeg..maxDeg onto field of view minFov..maxFov and onto
	/// distance minDist..maxDist.
	/// </summary>
	private float minDeg = 26.0f;
	private float maxDeg = 40.0f;
	private float minFov = 25.0f;
	private float maxFov = 31.0f;
	private float minDist = 18.0f;
	private float maxDist = 30.0f;

	private Vector3 m_forward;	// カメラが見る方向

	/// <summary>
	/// Start pose used together with m_BattleStartPos and m_startFieldOfView by
	/// MoveBattleStartPosition and by the last blend of BattleStartMove.
	/// </summary>
	[SerializeField] private Vector3 m_startEulerAngle;

	[SerializeField] private float m_readyFieldOfView;	// カメラAnimeでの視野角
	[SerializeField] private float m_startFieldOfView;	// バトル開始前の視野角

	private float m_fieldOfViewInit;	// 通常の視野角

	/// <summary>
	/// Set by ContinueCameraReset so that the next BattleStartMove reuses the saved centre
	/// m_ContinueCenterFieldPosNext instead of raycasting; it is cleared again inside that move.
	/// </summary>
	private bool m_ContinueCamera;
	private Vector2 m_ContinueCenterFieldPos;
	private Vector2 m_ContinueCenterFieldPosNext;
	private Vector3 m_ContinueTransformPos;

	[SerializeField] private BattleCameraSub m_subCamera;	// カメラをうまく使い分けるためのサブカメラ

	/// <summary>
	/// Records whether the last skill zoom or ZoomTo was given a completion callback.
	/// </summary>
	private bool isSetItweenCompleteCallback = false;
	/// <summary>
	/// カメラが移動するときのAnimation Curve
	/// 0.0が現在地と近いとき、1.0がカメラ端に近いとき
	/// </summary>
    [SerializeField]
    private AnimationCurve moveCurve;

	public BattleCameraSub subCamera
	{
		get { return m_subCamera; }
	}

	protected override void Init()
    {
		// The ready position seeds both the live and the initial rest position; rotation and
		// forward captured here feed GetCameraPosFromFieldPos, and the field of view is what
		// InitPos restores.
		m_posInit = m_pos = m_ReadyPos;
		transform.position = m_ReadyPos;
		m_rot = transform.rotation;
		m_forward = transform.forward;

		m_fieldOfViewInit = m_camera.fieldOfView;

		// Corner order is top-left, top-right, bottom-left, bottom-right, and index i keeps that
		// order in m_drawAreaVertices.
		var screenVertices = new Vector2[]{
			new Vector2(0, Screen.height),
			new Vector2(Screen.width, Screen.height),
			new Vector2(0, 0),
			new Vector2(Screen.width, 0)
		};

		// The offset is taken once from the ready position, so every corner is stored relative to
		// the centre of the allowed draw rect as it stands at this point.
		var offset = GetCameraPosOriginAllowDrawRectCenter();
		for (int i = 0; i < screenVertices.Length; i++) {
			var ray = m_camera.ScreenPointToRay((Vector3)screenVertices[i]);
			RaycastHit hit;
			// The layer mask argument limits the ray to the ground layer it names; a corner that
			// misses keeps its previous entry.
			if (!Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, 0x20000)) {
				continue;
			}

			// World x and z of the hit go into the vector's x and y, leaving z at 0.
			m_drawAreaVertices[i] = new Vector3(hit.point.x - offset.x, hit.point.z - offset.y);
		}
    }

	/// <summary>
	/// distance is height / tan(pitch), the horizontal gap between the point under the camera and
	/// the point it looks at. Stepping back by that distance along the flat forward direction gives
	/// the camera position that looks at pos. Example: height 20, pitch 45°, forward (0,0,1) gives
	/// distance 20, and field (0,0) becomes (0,-20).
	/// </summary>
	private Vector2 GetCameraPosFromFieldPos(Vector2 pos)
	{
		// カメラの高さとカメラが見ている平面の法線によって変化するはず
		// 『平面上の(x, z)から,カメラtransformから見て(0, 0)』である位置
		// cameraPosNormal.y * cameraPos.y / sin(cameraRotXRad + Pi/2) -> spin(rotXRad)
		float distance = m_pos.y/Mathf.Tan(m_rot.eulerAngles.x*Mathf.Deg2Rad);	// カメラが平面上に触れる位置からの距離
		Vector2 normal = new Vector2(m_forward.x, m_forward.z).normalized;
		pos -= normal * distance;
		return pos;
	}

	/// <summary>
	/// カメラが写している表示可能範囲(m_allowDrawRect)の、中心点を原点とした時のカメラ座標を返します
	/// </summary>
	/// <returns>The camera position offset.</returns>
	public Vector2 GetCameraPosOriginAllowDrawRectCenter()
	{
		// Uses m_pos rather than the transform, so it ignores shake jitter and any running tween.
		return new Vector2(
			m_pos.x - m_allowDrawRect.center.x,
			m_pos.z - m_allowDrawRect.center.y);
	}

	/// <summary>
	/// フィールドの大きさを -1.0～1.0 で表現して返します
	/// 表示領域の大きさを考慮していないので、max/minを超える値が入ることがあります
	/// </summary>
	/// <returns>The normarize position.</returns>
	public Vector2 GetNormarizePos()
	{
		// Each axis is divided by half the rect size, so with a rect of width 40 centred on 0, a
		// camera x of 10 gives 0.5 and x = 30 gives 1.5.
		return new Vector2(
		   (transform.position.x - m_allowDrawRect.center.x) / (m_allowDrawRect.width / 2.0f),
		   (transform.position.z - m_allowDrawRect.center.y) / (m_allowDrawRect.height / 2.0f)
		);
	}

	/// <summary>
	/// カメラ位置の初期化
	/// </summary>
	public void InitPos()
	{
		var battleController = BattleController.I;
		// The rect spans twice the field's half extents. Setting center afterwards moves it
		// without changing its size.
		m_allowDrawRect = new Rect(0, 0, battleController.currentField.fieldX * 2, battleController.currentField.fieldY * 2);
		// The centre goes to the camera position that looks at field origin, so the rect is laid
		// out in camera-position space and not in field space.
		m_allowDrawRect.center = GetCameraPosFromFieldPos(Vector2.zero);
		// Needs BattleController's units to be loaded, because m_BattleStartPos queries them.
		m_pos = m_posInit = m_BattleStartPos;
        transform.position = m_pos;
		m_camera.fieldOfView = m_fieldOfViewInit;
	}

	/// <summary>
	/// スキルなどで注視した場所から通常位置に戻ります
	/// </summary>
	public void BackNormalPosition()
	{
		// Ignored during a skill zoom so it cannot override the skill camera; only
		// RevertSkillZoom's completion makes it usable again.
		if(m_state != State.Default)
		{
			return;
		}
		// Stops running tweens, then MovePosition with zero movement only re-clamps m_pos and
		// applies it before the preset rotation is restored.
		iTween.Stop(this.gameObject);
		MovePosition(0,0);
		m_rot = Quaternion.Euler(m_cameraRotations[m_currentCameraRotationIndex]);
		transform.rotation = m_rot;

		m_isRotateCameara = false;
	}

	/// <summary>
	/// 上がるユニットに合わせてカメラを回転
	/// </summary>
	public void UpUnit(Vector2 pos)
	{
		// The orbit starts at angle 0, which puts the camera 5 units along +x from the point and
		// 0.5 above it.
		m_isRotateCameara = true;
		m_rotateCameraPos = new Vector3(pos.x, 0.5f, pos.y);
		m_rotateCameraRadius = 0;
	}

	// スタートポジションへ移動
	public void MoveBattleStartPosition()
	{
		// Snaps straight to the start pose without a tween; BattleStartMove's last blend and
		// BattleStartMoveEnd both finish here.
		transform.eulerAngles = m_startEulerAngle;
		transform.position = m_BattleStartPos;
		m_camera.fieldOfView = m_startFieldOfView;
	}

	/// <summary>
	/// 画面上の移動量(px)をカメラ座標に変換して適用
	/// </summary>
	/// <param name="screenX">Screen x.</param>
	/// <param name="screenY">Screen y.</param>
	public void MovePosition(float screenX, float screenY)
	{
		// 座標X/Yプラスの方向に移動キーを押したときに移動量がプラスになるようにする
		var normalizeQuaternion = m_cameraRotations[m_currentCameraRotationIndex];
		// Rotates the screen delta by the preset's yaw so drag directions match the view; with a
		// yaw of 90°, cx = screenY and cy = -screenX.
		float cx = screenX * Mathf.Cos(normalizeQuaternion.y * Mathf.Deg2Rad) + screenY * Mathf.Sin(normalizeQuaternion.y * Mathf.Deg2Rad);
		float cy = -screenX * Mathf.Sin(normalizeQuaternion.y * Mathf.Deg2Rad) + screenY * Mathf.Cos(normalizeQuaternion.y * Mathf.Deg2Rad);

		// 画面上の移動量pxを座標系に移す
		// カメラ座標で画面を表示するときの比率
		var screenRatio = m_camera.pixelWidth/m_camera.pixelHeight;

		// ステージ左が-19とかになるように(カメラ位置がステージ中心になるように)
		m_pos.x -= cx / m_camera.pixelWidth * m_pos.y * 4.5f;
		// Movement grows with camera height: a drag of one full pixel width at height 10 moves x
		// by 10 * 4.5 = 45 units.
		m_pos.z -= cy / m_camera.pixelHeight * m_pos.y * 4.5f;

		// 奥の壁判定の計算
		// 見てる距離が必要。距離 = (現在地の高さ)/tan(カメラ角度（ラジアン）)
		// 注目を考える場合は"カメラ角度"に現在の注目位置を使って計算する
		var distance = m_pos.y/Mathf.Tan(m_rot.eulerAngles.x*Mathf.Deg2Rad);	// カメラが平面上に触れる位置からの距離

		// ステージ定員
		var field = BattleController.I.currentField;
		// x stays within the field half width. z is shifted back by the look distance because the
		// camera sits that far behind the point it views; with fieldY 10 and distance 20 the range
		// is -30..-10.
		m_pos.x = Mathf.Clamp(m_pos.x, -field.fieldX, field.fieldX);
		m_pos.z = Mathf.Clamp(m_pos.z, -field.fieldY-distance, field.fieldY-distance);

		transform.position = m_pos;
	}

	/// <summary>
	/// ユニット移動、索敵での画面外表示を行うためのスワイプカメラ動作
	/// </summary>
	public void MoveByUnitSwipe(Vector3 mousePosition, bool isSlowAtTargetting) {
		// moveRateDelta is the pointer's distance from the centre over half the screen width: 0 at
		// the centre, 1 at a side edge and above 1 toward the corners. moveCurve turns it into
		// speed.
		var screenCenter = new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, 0);
		var swipeMoveValDistance = Vector3.Distance(mousePosition, screenCenter);
		var moveRateDelta = swipeMoveValDistance / (Screen.width / 2);

		// 画面中央（キャラの位置に相当するカーソル）が画面外に近づいているとき、
		// 移動スピードをぐいっと早くする
		var curvedMoveRate = moveCurve.Evaluate(moveRateDelta);
		// Halves the speed when the first followed unit has a target, but only if the caller asks
		// for slowing.
		if(isSlowAtTargetting && Unit.currentFollowUnits.Count > 0)
		{
			curvedMoveRate *= Unit.currentFollowUnits[0].targetObject == null ? 1.0f : 0.5f;
		}
		curvedMoveRate *= moveRate;
		// Per-frame movement in pixels: a unit direction times half the screen width times the
		// curved rate times deltaTime. A pointer exactly at the centre normalises to zero and
		// gives no movement.
		var moveVal = (mousePosition - screenCenter).normalized * (Screen.width / 2.0f) * curvedMoveRate * Time.deltaTime;

		// Negated because MovePosition subtracts, so the camera drifts toward the side the pointer
		// is on.
		MovePosition(-moveVal.x, -moveVal.y);
	}

	/// <summary>
	/// さくさく操作モードにおけるズーム処理  
	/// </summary>
	/// <param name="rate">1.1, 0.9 みたいな値</param>
	public void Zoom(Vector3 centerPos, float rate)
	{
		// 画面の中心点にレイをかまして平面上の座標を取得
		var cameraRay = m_camera.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));
		// With no ground hit at the screen centre the zoom is dropped and nothing changes.
		RaycastHit centerHit;
		if (!Physics.Raycast(cameraRay.origin, cameraRay.direction, out centerHit, Mathf.Infinity, 0x20000)) {
			return;
		}

		// The caller's centerPos is replaced by the ground point at the screen centre.
		centerPos = centerHit.point;
        float deg = m_cameraRotations[m_currentCameraRotationIndex].x;
		// Pitch is divided by rate and clamped: a pitch of 33° with rate 1.1 becomes 30°, and with
		// rate 0.5 it becomes 66° clamped to 40°.
		float newDeg = Mathf.Clamp(deg / rate, this.minDeg, this.maxDeg);
		var deltaRot = Mathf.DeltaAngle(deg, newDeg);
		// Once pitch sits at a limit, only change back toward the range is allowed.
		if (deg >= this.maxDeg) deltaRot = Mathf.Min(deltaRot, 0);
		if (deg <= this.minDeg) deltaRot = Mathf.Max(deltaRot, 0);
		// Rotating by -deltaRot about the world left axis equals rotating by deltaRot about +x, so
		// it orbits the hit point to the new pitch.
		transform.RotateAround(centerPos, Vector3.left, -deltaRot);
		// Writes the resulting pitch into the current preset so BackNormalPosition, ZoomOut and
		// later zooms start from it.
		m_cameraRotations[m_currentCameraRotationIndex].x = transform.eulerAngles.x;

        // ズーム後のカメラの位置情報を更新する
		m_rot = Quaternion.Euler( m_cameraRotations[m_currentCameraRotationIndex] );

        // Example: a pitch of 33° gives t = 0.5, field of view 6 * 0.5 + 25 + 2 = 30 and distance
        // 12 * 0.5 + 18 = 24.
        float t = (m_cameraRotations[m_currentCameraRotationIndex].x - this.minDeg) / (this.maxDeg - this.minDeg);

		// 視野角の調整用オフセット
		var offsetValue = 2.0f;
        m_camera.fieldOfView = (this.maxFov - this.minFov)*t + this.minFov + offsetValue;

        float distance = (this.maxDist - this.minDist)*t + this.minDist;

        // 注視点(RayCast)からのベクトルを求める.initPos=((x, 0, z)-(x, y, z).normalize*distance)
        transform.position = centerPos + (transform.position - centerPos).normalized * distance;
        m_pos = transform.position;

        // 自分は移動しないので、ズーム前と座標が違くてさらに自分は動けないとき（こっちの計算も間違ってるんだろう）
        if (m_pos.z != centerPos.z)
        {
			m_offsetZ = (m_pos.z - centerPos.z);
        }
	}

	public void ResetZoom(Vector3 centerPos, float newDeg)
	{
		// The rate is the old pitch over the new one: from 30° to 35° the rate is about 0.857, and
		// Zoom's 30 / 0.857 gives back 35 before clamping.
		float deg = m_cameraRotations[m_currentCameraRotationIndex].x;
		// The rate turns the current pitch into the new one, so Zoom rotates the camera there and
		// rebuilds field of view and distance from it.
		Zoom(centerPos, deg / newDeg);
	}

	/// <summary>
	/// カメラから指定の座標がどっち方向にあるか
	/// </summary>
	/// <param name="pos">Position.</param>
	public Vector3 ScreenToViewportPoint(Vector3 pos)
	{
		return m_camera.ScreenToViewportPoint(pos);
	}
	
	/// <summary>
	/// deprecated -> ScreenPointToRay
	/// カメラから指定の座標がどっち方向にあるか
	/// </summary>
	/// <param name="pos">Position.</param>
	public Vector3 ScreenToWorldPoint(Vector3 pos)
	{
		return m_camera.ScreenToWorldPoint(pos);
	}

	public Ray ScreenPointToRay(Vector3 pos) {
		return m_camera.ScreenPointToRay(pos);
	}

	public Vector3 WorldToScreenPoint(Vector3 pos)
	{
		return m_camera.WorldToScreenPoint(pos);
	}

	public Vector3 WorldToViewportPoint(Vector3 pos)
	{
		return m_camera.WorldToViewportPoint(pos);
	}

	/// <summary>
	/// 対象の座標が画面内に存在するか
	/// </summary>
	/// <returns><c>true</c>, if visible was ised, <c>false</c> otherwise.</returns>
	/// <param name="pos">Position.</param>
	public bool IsVisible(Vector3 pos)
	{
		// Bounds are strict, so a point exactly on a screen edge counts as not visible.
		Vector3 viewportPos = m_camera.WorldToViewportPoint(pos);
		return viewportPos.x > 0 && viewportPos.x < 1 && viewportPos.y > 0 && viewportPos.y < 1;
	}

	
    /// <summary>
    /// カメラの角度を切り替える
    /// </summary>
    public void SwitchCameraRotation()
    {
        // Cycles through the presets and wraps to 0 after the last one.
        ++m_currentCameraRotationIndex;
        if (m_currentCameraRotationIndex >= m_cameraRotations.Length)
        {
            m_currentCameraRotationIndex = 0;
        }
		// 回転は中心基準なのでデータ上の中心位置を更新しないといけない
		UpdateCenterFieldPos();
		// 回転中は位置がズレているので中心位置を保持
		var localFieldCenterPos = m_centerFieldPos;
        // The rotation tweens over 0.5 s, but m_rot takes the final preset at once so any shake
        // reset restores the new angle.
        iTween.RotateTo(this.gameObject, m_cameraRotations[m_currentCameraRotationIndex], 0.5f);
        m_rot = Quaternion.Euler( m_cameraRotations[m_currentCameraRotationIndex] );
    }


	/// <summary>
	/// ミニマップのフィールド上タップを受けて、カメラを移動
	/// </summary>
	public void FocusByMiniMap(Vector2 pos)
	{
		// Focus系は向いている方向から移動する座標及び移動量を決定
		UpdateCenterFieldPos();
		// Moves instantly by the gap between the tapped point and the current centre. If the
		// centre ray points upward, UpdateCenterFieldPos keeps the previous centre.
		var delta = pos -  m_centerFieldPos;
		var toTransformPos = transform.position + new Vector3(delta.x, 0, delta.y);
		transform.position = toTransformPos;
	
		m_pos = toTransformPos;
	}

	/// <summary>
	/// 指定したフィールド座標に注目する
	/// </summary>
	/// <param name="pos">Position.</param>
	public void Focus(Vector2 pos, bool waitSkillZoom = false)
	{
		if( waitSkillZoom )
		{
			// The coroutine holds the focus until any skill zoom has been reverted.
			StartCoroutine( _Focus(pos) );
		}
		else
		{
			__Focus(pos);
		}
	}

	private IEnumerator _Focus(Vector2 pos)
	{
		while (m_state != State.Default)
		{
			// Checks the state once per frame.
			yield return 0;
		}

		__Focus(pos);
	}
	
	private void __Focus(Vector2 pos)
	{
		// Focus系は向いている方向から移動する座標及び移動量を決定
		UpdateCenterFieldPos();
		var delta = pos -  m_centerFieldPos;
		var toTransformPos = transform.position + new Vector3(delta.x, 0, delta.y);
		// Tweens over 0.5 s while m_pos takes the destination immediately, so a shake or ZoomOut
		// started meanwhile aims at the destination.
		iTween.MoveTo(this.gameObject, toTransformPos, 0.5f);

		m_pos = toTransformPos;
	}

	/// <summary>
	/// Works out the screen-centre ground point from height, pitch and yaw, without a raycast, and
	/// only returns the target position. Example: camera at (0,20,0), pitch 45°, yaw 0 looks at
	/// (0,20); fpos (5,5) gives delta (5,-15) and a result of (5,20,-15).
	/// </summary>
	public Vector3 FocusPosition(Vector2 fpos)
	{
		var currentPos = this.transform.position;
		var localRot = this.transform.localEulerAngles;
		var tmp = currentPos.y / Mathf.Tan(localRot.x * Mathf.Deg2Rad);
		var angle_y = localRot.y * Mathf.Deg2Rad;
		var offsetX = Mathf.Sin(angle_y) * tmp;
		var offsetZ = Mathf.Cos(angle_y) * tmp;
		var cameraPos = new Vector2(offsetX + currentPos.x, offsetZ + currentPos.z);
		var delta = fpos -  cameraPos;
		var toTransformPos = transform.position + new Vector3(delta.x, 0, delta.y);

		return toTransformPos;
	}
	
	private Vector2 GetCameraPosFromFieldCenterPos(Vector2 pos)
	{
		var localRot = transform.localEulerAngles;
		var tmp = pos.y / Mathf.Tan(localRot.x * Mathf.Deg2Rad);
		var angle_y = localRot.y * Mathf.Deg2Rad;	// カメラのY軸周りの回転
		var x = pos.x - Mathf.Sin(angle_y) * tmp;
		var z = pos.y - Mathf.Cos(angle_y) * tmp;
		
		return new Vector2(x, z);
	}

	/// <summary>
	/// Intersects the screen-centre ray with the y = 0 plane. Example: origin y 20 and direction y
	/// -0.5 give length 40.
	/// </summary>
	private void UpdateCenterFieldPos()
	{
		var cameraRay = Singleton<BattleCameraMain>.I.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));

		// 画面外
		if (cameraRay.direction.y >= 0) {
			return;
		}

		float length = -cameraRay.origin.y / cameraRay.direction.y;
		var pos = cameraRay.origin + length * cameraRay.direction;

		m_centerFieldPos = new Vector2(pos.x, pos.z);
	}

	public void ITweenMoveTo(int index)
	{
		// index must be within m_iTweenMovetoParams.
		var param = m_iTweenMovetoParams[index];

		var targetPos = new Vector3(10, 0, -3);

		// targetPosから、pathで指定された通りに移動させたい
		// pathで指定した座標の始点と終点を targetPos で指定した座標と同じになるように移動する

		// 画面奥側をZが大きいとして考えたほうが良い
		// とりあえず移動した差を取る
		// 始点と終点の差
		var fromPos = param.path[0];	// 始点
		// Path endpoints: the end point plus targetPos sets the required offset from the camera,
		// and the start point's sign on each axis picks the scale sign.
		var toPos = param.path[param.path.Length - 1];	// 終点

		// 移動すべき画面位置
		var basePos = this.transform.position;
		var shouldPos = toPos + targetPos;

		var movedPos = shouldPos - basePos;	// 移動すべき方向

		// 移動してる差の値だけ足してあげる
		var newPathList = new Vector3[param.path.Length];

		// 指定された箇所から最小値と最大値を取る
		var minPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		var maxPos = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		// Axis-aligned bounds of the path points; their extent is the span each scale is measured
		// against.
		foreach(var path in param.path)
		{
			if(path.x < minPos.x) minPos.x = path.x;
			if(path.y < minPos.y) minPos.y = path.y;
			if(path.z < minPos.z) minPos.z = path.z;

			if(path.x > maxPos.x) maxPos.x = path.x;
			if(path.y > maxPos.y) maxPos.y = path.y;
			if(path.z > maxPos.z) maxPos.z = path.z;
		}

		// 通るであろう差分
		var relativePos = maxPos - minPos; 

		// y軸は回転しないので始点 終点を同じ符号にした座標を
		// 目的の座標に代入する
		// 絶対値でズレた分を計算してそれをかけてやればいいんだろ
		var moveX = Mathf.Abs(movedPos.x / relativePos.x) * ((basePos.x > 0.0f) == (fromPos.x > 0.0f) ? 1 : -1);
		var moveY = Mathf.Abs(movedPos.y / relativePos.y) * ((basePos.y > 0.0f) == (fromPos.y > 0.0f) ? 1 : -1);
		var moveZ = Mathf.Abs(movedPos.z / relativePos.z) * ((basePos.z > 0.0f) == (fromPos.z > 0.0f) ? 1 : -1);

		for(int i=0;i<newPathList.Length;++i)
		{
			// The scaled path is shifted by targetPos so it runs around that point.
			newPathList[i] = new Vector3(param.path[i].x * moveX,
			                             param.path[i].y * moveY,
			                             param.path[i].z * moveZ) + targetPos;
		}

		iTween.MoveTo(this.gameObject, iTween.Hash("time", param.time,
		                                           "easetype", param.easeType,
		                                           "path", newPathList,
		                                           "onupdate", (Action<float>)((float nowValue) => {
			// Re-aims the camera at the look point, offset the same way, on every tween update.
			transform.LookAt(param.lookAtPos + targetPos);	// ワールド座標で指定してるはずなのにこれでうまくいくのは意味分からんけど
		})));
	}
	
	private float m_shake_intensity = 0.0f;
	private float m_shake_decay = 0.0f;

	/// <summary>
	/// A shake lowers intensity by decay per second; when it reaches zero the rest pose is written
	/// back and the frame ends, skipping the orbit.
	/// </summary>
	private void Update()
	{
		if(m_shake_intensity > 0)
		{
			m_shake_intensity -= m_shake_decay * Time.deltaTime;
			if(m_shake_intensity <= 0)
			{
				transform.position = m_pos;
				transform.rotation = m_rot;
				return;
			}
			else // 揺れる強さの処理本体
			{
				// While shaking, the camera jitters around m_pos inside a sphere whose radius is
				// the remaining intensity.
				transform.position = m_pos + UnityEngine.Random.insideUnitSphere * m_shake_intensity;
			}
		}
		else
		{
			// The helper transform follows the view only when no shake is running.
			UpdateAudioListener();
		}
		if(m_isRotateCameara)
		{
			// 0.1 radians per second, so one full orbit takes about 63 s.
			m_rotateCameraRadius += Time.deltaTime / 10;
			if(m_rotateCameraRadius > Mathf.PI * 2)
			{
				m_rotateCameraRadius = m_rotateCameraRadius % (Mathf.PI * 2);
			}

			// A circle of radius 5, 0.5 above the point; the point itself sits at y 0.5, so the
			// camera runs at y 1.0.
			var circlePos = new Vector3(5 * Mathf.Cos(m_rotateCameraRadius),
			                            0.5f,
			                            5 * Mathf.Sin(m_rotateCameraRadius));
			transform.position = circlePos + m_rotateCameraPos;
			transform.LookAt(m_rotateCameraPos);
		}
	}

	/// <summary>
	/// 与えられたユニットを追う
	/// 徐々に追う
	/// </summary>
	public void Follow(Unit unit)
	{
		UpdateCenterFieldPos();
		var delta = new Vector2(unit.transform.position.x, unit.transform.position.z) - m_centerFieldPos;
		// Closes 10 * deltaTime of the gap per call: at 60 fps about one sixth of the remaining
		// distance each frame.
		var toTransformPos = transform.position + new Vector3(delta.x, 0, delta.y) * Time.deltaTime * 10;
		m_pos = toTransformPos;
		transform.position = toTransformPos;
	}
	
	public void Shake()
	{
		// Intensity 0.8 with decay 1 lasts 0.8 s in Update.
		m_shake_intensity = 0.8f;
		m_shake_decay = 1.0f;
	}

	public void ShakeByType(BattleSkillCamera.ShakeType shakeType)
	{
		if(shakeType == BattleSkillCamera.ShakeType.None)	// ShakeNone時は早々に抜ける
		{
			return;
		}
		// The animation clip must be named exactly like the enum member.
		var animationName = shakeType.ToString();
		m_cameraAnimation.Play(animationName);
	}

	public void BattleStartMove()
	{
		// Saves the centre and position so ContinueCameraReset can restore them for a replay.
		m_ContinueCenterFieldPos = new Vector2(m_centerFieldPos.x, m_centerFieldPos.y);
		m_ContinueTransformPos = new Vector3(transform.position.x,transform.position.y,transform.position.z);
		transform.eulerAngles = new Vector3(40, 90, 0);
		// Scales local height by fieldX / 24 * 2, so fieldX 12 keeps the height and fieldX 24
		// doubles it.
		TransformWrapper.SetLocalPositionY(transform, transform.localPosition.y * BattleController.I.currentField.fieldX / 24f * 2);
		m_camera.fieldOfView = m_readyFieldOfView;

		//視点先をシンボルの位置から変更
		var startFocusPos = BattleController.I.crystals.OrderByDescending(c => {return c.pos.x;}).First().pos;
		var startPos = new Vector2(startFocusPos.x, 0);
		var endFocusPos = new Vector2(-BattleController.I.currentField.fieldX+3, 0);
		var diffPos = startPos - m_centerFieldPos;
		var tmpPos = transform.position;
		var newPos = tmpPos + new Vector3(diffPos.x, 0, diffPos.y);
		// z is forced to 0 after the shift.
		newPos.z = 0;
		transform.position = newPos;

		// それが終わったら目線を左端にするように
		Util.SetTimeout(0.0f, () => {
			// A replay reuses the centre saved by the previous run, otherwise the centre is
			// raycast from the new pose.
			if(m_ContinueCamera){
				m_centerFieldPos = m_ContinueCenterFieldPosNext;
			}
			else{
				UpdateCenterFieldPos();
			}
			var endDiffPos = endFocusPos - m_centerFieldPos;
			var oldPos = transform.position;
			var newTargetPos = oldPos + new Vector3(endDiffPos.x, 0, endDiffPos.y);
			// Saves the centre at the start of the pan for a later replay.
			m_ContinueCenterFieldPosNext = new Vector2(m_centerFieldPos.x,m_centerFieldPos.y);
			m_ContinueCamera = false;
			// A 2.5 s linear pan from the current position to one that centres on (-fieldX + 3,
			// 0); the white-out is removed when it starts.
			iTween.ValueTo(this.gameObject, iTween.Hash(
				"from", 0.0f,
				"to", 1.0f,
				"time", 2.5f,
				"onstart", (Action)(() => {
					BattleController.I.RemoveWhiteOut();
				}),
				"onupdate", (Action<float>)((val) => {
					transform.position = (newTargetPos - oldPos) * val + oldPos;
				}),
				"oncomplete", (Action)(() => {
							//最後に待機ポジションへ
					Util.SetTimeout(0.0f, () => {
						var oldPos2 = transform.position;
						var newPos2 = m_BattleStartPos;
						var oldRot = transform.rotation.eulerAngles;
						var newRot = m_startEulerAngle;
						var oldFov = m_camera.fieldOfView;
						var newFov = m_startFieldOfView;

						iTween.ValueTo(this.gameObject, iTween.Hash(
							"from", 0.0f,
							"to", 1.0f,
							"time", 0.4f,
							"onupdate", (Action<float>)((val) => {
								transform.position = (newPos2 - oldPos2) * val + oldPos2;
								// Position, Euler angles and field of view are blended together
								// over 0.4 s toward the start pose, then MoveBattleStartPosition
								// snaps to it exactly.
								transform.eulerAngles = (newRot - oldRot) * val + oldRot;
								m_camera.fieldOfView = (newFov - oldFov) * val + oldFov;
							}),
							"oncomplete", (Action)(() => {
								MoveBattleStartPosition();
							})
						));
				});
			}
			)
			));
		});
	}

	public void BattleStartMoveEnd()
	{
		// Cuts the opening sequence short: the tween is stopped and the camera jumps to the start
		// pose.
		iTween.Stop(this.gameObject);
		MoveBattleStartPosition();
	}

	#region スキル発動時のカメラ演出

	/// <summary>
	/// カメラワーク用オブジェクトを読み込んで処理を返します
	/// </summary>
	/// <param name="battleSkill">Battle skill.</param>
	public BattleSkillCameraWork GetBattleSkillCameraWork(BattleSkill battleSkill)
	{
		// カメラワーク用オブジェクトを取得(名称: スキルID_Lv + level)
		// パス: Ast.Skill + スキルID(1000 => 1, 10000 => 10)
		var cameraWorkObject = AstHelper.LoadFromSkillEffect(
			Ast.Skill,
			battleSkill.effectId,
			battleSkill.effectId + "_level" + battleSkill.effectLevel);

		// カメラワークを取得
		return cameraWorkObject.GetComponent<BattleSkillCameraWork>();
	}
	
	/// <summary>
	/// スキルの影響を受けるユニットにカメラをスキル用に寄る
	/// カメラがある場所から-z方向へ25ズレたところに向きベクトルが存在する
	/// </summary>
	/// <param name="targetUnits">Target units.</param>
	private void SkillZoomA(BattleSkill battleSkill, BattleSkillCameraWork cameraWork, Unit me, List<Unit> targetUnits, Action callback = null)
	{
		// ズーム状態に
		m_state = State.SkillZoom;

		// Any running tween is stopped first so its update can't fight this one.
		iTween.Stop(this.gameObject);
		var rotation = cameraWork.action.rotation;
		var distanceScale = cameraWork.action.distanceScale;
		var focusFieldPos = new Vector2();
		// fpx and mpx track the lowest and highest target x; the focus takes the mean z but the x
		// midpoint. For x values 2, 4 and 9 the mean x is 5 but focus x becomes 5.5.
		var fpx = float.MaxValue;
		var mpx = float.MinValue;
		foreach (var unit in targetUnits)
		{
			focusFieldPos += unit.pos;
			if(unit.pos.x < fpx)
			{
				fpx = unit.pos.x;
			}
			if(unit.pos.x > mpx)
			{
				mpx = unit.pos.x;
			}
		}
		focusFieldPos /= targetUnits.Count;
		focusFieldPos.x = (mpx + fpx) / 2;

		// カメラの移動先、注視点となるように座標を変換する
		// [From]
		// _/\\
		// ↑ (ｘｘｘｘｘ)カメラ
		// 　駒１駒２駒3駒４の位置が注視点
		// [To]
		// _/\\
		//    カメラ ←奥
		//    駒1(
		//    　(←ここが注視点)
		//    駒4(
		//
		// そして注視点を画面の中心より少しずらして、画面領域との兼ね合いで位置が決まるように設計する

		var mpxspfx = mpx - fpx + 4;	// 4は固定のオフセット

		// mpxspfx	// X側
		// mx += mpxspxsfx * distanceScaleにMathf.Tan(カメラの画角(ラジアン)/2);

		// これは絶対数値に変更しても良いのかもしれんが(そっちの方が分かりやすければ)
		var z = mpxspfx / 2 / Mathf.Tan((m_camera.fieldOfView / 2) * Mathf.Deg2Rad);
	
		// -zの方向ベクトル((0, 0, -1)にz分の手前、回転させる
		var tarCameraRot = new Vector3(Mathf.Sin(45f * Mathf.Deg2Rad), 0, 0);

		// ズームの移動前と目的位置を計算
		var startPos = transform.position;
		var toPos = tarCameraRot * z * distanceScale;
		toPos.x += focusFieldPos.x;	// ここだけなくてもいいけど一応
		toPos.z += focusFieldPos.y;
		var diffPos = toPos - startPos;
		m_revertPos = startPos;

		var startRot = transform.rotation;
		var endRot = Quaternion.Euler(rotation, startRot.y, startRot.z);
		endRot = Quaternion.Euler(40, 45, 0);
		m_revertRot = startRot;

  		// Records whether a completion callback was supplied.
  		isSetItweenCompleteCallback = callback != null;
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", cameraWork.action.from,// iTweenで補間したいときはこっち指定
			"to", cameraWork.action.to,
			"time", cameraWork.action.time,
			"easetype", cameraWork.action.easeType,
			"onupdate", (Action<float>)((val) => {
			// Each tween update orbits the camera 3° around the acting unit, one way or the other
			// depending on the sign of its facing x.
			if(me.direction.x > 0){
				transform.RotateAround(me.transform.position, Vector3.up, 3);
			}else{
				transform.RotateAround(me.transform.position, Vector3.down, 3);
			}
		}),
			"oncomplete", (Action)(() => {
			if(callback != null)
			{
				callback();
			}
		})));
	}

	public void SkillZoom(BattleSkill battleSkill, Unit unit, List<Unit> targetUnits, Action callback = null)
	{
		// Skipped enemy actions run the callback at once and leave the camera and its state as
		// they are.
		if(BattleController.I.SkipEnemyEvent && unit.battleSide == BattleSide.Enemy)
		{
			if(callback != null)
			{
				callback();
			}
			return;
		}
		BattleSkillCameraWork battleSkillCamera = null;
		if(battleSkill != null)
		{
			battleSkillCamera = GetBattleSkillCameraWork(battleSkill);
		}
		else
		{
			// Without a skill, a default camera work object is built.
			battleSkillCamera = new BattleSkillCameraWork();
		}
		// Every non-skipped skill goes through SkillZoomUp.
		SkillZoomUp(battleSkill, battleSkillCamera, unit, targetUnits, callback);
	}

	private void SkillZoomForMoveDamage(BattleSkill battleSkill, BattleSkillCameraWork cameraWork, Unit me, List<Unit> targetUnits, Action callback = null)
	{
		// ズーム状態に
		m_state = State.SkillZoom;

		iTween.Stop(this.gameObject);
		var rotation = cameraWork.action.rotation;
		var distanceScale = cameraWork.action.distanceScale;
		var focusFieldPos = new Vector2();
		var fpx = float.MaxValue;
		var mpx = float.MinValue;
		foreach (var unit in targetUnits)
		{
			focusFieldPos += unit.pos;
			if(unit.pos.x < fpx)
			{
				fpx = unit.pos.x;
			}
			if(unit.pos.x > mpx)
			{
				mpx = unit.pos.x;
			}
		}
		// The acting unit joins the bounds and the average, so the shot frames both attacker and
		// targets.
		focusFieldPos += me.pos;
		if(me.pos.x < fpx)
		{
			fpx = me.pos.x;
		}
		if(me.pos.x > mpx)
		{
			mpx = me.pos.x;
		}
		var unitCount = targetUnits.Count + 1;
		focusFieldPos /= unitCount;
		focusFieldPos.x = (mpx + fpx) / 2;

		// The x spread plus 4 is the width to frame, and z is the distance at which that width
		// fits half the field of view: a spread of 6 at 30° gives 10 / 2 / tan 15° ≈ 18.7.
		var mpxspfx = mpx - fpx + 4;	// 4は固定のオフセット

		var z = mpxspfx / 2 / Mathf.Tan((m_camera.fieldOfView / 2) * Mathf.Deg2Rad);
		// Unit offset in the y-z plane at the skill's angle; 30° gives (0, 0.5, -0.866) before
		// scaling by z and distanceScale.
		var tarCameraRot = new Vector3(0f, Mathf.Sin(rotation * Mathf.Deg2Rad), -1f * Mathf.Cos(rotation * Mathf.Deg2Rad));
		var startPos = transform.position;
		var toPos = tarCameraRot * z * distanceScale;
		toPos.x += focusFieldPos.x;
		toPos.z += focusFieldPos.y;
		var diffPos = toPos - startPos;		
		var startRot = transform.rotation;
		var endRot = Quaternion.Euler(rotation, startRot.eulerAngles.y, startRot.eulerAngles.z);
		//戻り先の情報を重い効果になる
		var moveTime = BattleSkillCalc.StraightDistance(me);
		var euler = me.direction * moveTime;
		m_revertPos = startPos;
		m_revertPos.x += euler.x;
		m_revertPos.z += euler.y;
		m_revertRot = startRot;
		m_pos = m_revertPos;
		
  		isSetItweenCompleteCallback = callback != null;
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", cameraWork.action.from,// iTweenで補間したいときはこっち指定
			"to", cameraWork.action.to,
			"time", cameraWork.action.time,
			"easetype", cameraWork.action.easeType,
			"onupdate", (Action<float>)((val) => {
			transform.position = startPos + diffPos * val;
			transform.rotation = Quaternion.Slerp(startRot, endRot, val);
		}),
			"oncomplete", (Action)(() => {
			if(callback != null)
			{
				callback();
			}
		})));
	}

	/// <summary>
	/// 攻撃を喰らう側のカメラがアップになる演出(モーションのみ移動する)
	/// </summary>
	/// <param name="battleSkill">Battle skill.</param>
	/// <param name="cameraWork">Camera work.</param>
	/// <param name="me">Me.</param>
	/// <param name="targetUnits">Target units.</param>
	/// <param name="callback">Callback.</param>
	private void SkillZoomUp(BattleSkill battleSkill, BattleSkillCameraWork cameraWork, Unit me, List<Unit> targetUnits, Action callback = null)
	{
		// ズーム状態に
		m_state = State.SkillZoom;

		// Shares SkillZoomForMoveDamage's framing, but only the targets are framed and the revert
		// pose is the starting position.
		iTween.Stop(this.gameObject);
		var rotation = cameraWork.action.rotation;
		var distanceScale = cameraWork.action.distanceScale;
		var focusFieldPos = new Vector2();
		var fpx = float.MaxValue;
		var mpx = float.MinValue;
		foreach (var unit in targetUnits)
		{
			focusFieldPos += unit.pos;
			if(unit.pos.x < fpx)
			{
				fpx = unit.pos.x;
			}
			if(unit.pos.x > mpx)
			{
				mpx = unit.pos.x;
			}
		}
		// With no targets, focus stays at field origin and the spread is just the 4 offset.
		if(targetUnits.Count() > 0) {
			focusFieldPos /= targetUnits.Count;
			focusFieldPos.x = (mpx + fpx) / 2;
		} else {
			fpx = mpx = 0;
		}
		
		var mpxspfx = mpx - fpx + 4;	// 4は固定のオフセット

		var z = mpxspfx / 2 / Mathf.Tan((m_camera.fieldOfView / 2) * Mathf.Deg2Rad);
		var tarCameraRot = new Vector3(0f, Mathf.Sin(rotation * Mathf.Deg2Rad), -1f * Mathf.Cos(rotation * Mathf.Deg2Rad));
		var startPos = transform.position;
		var toPos = tarCameraRot * z * distanceScale;
		toPos.x += focusFieldPos.x;
		toPos.z += focusFieldPos.y;
		var diffPos = toPos - startPos;
		m_revertPos = startPos;
		var startRot = transform.rotation;
		var endRot = Quaternion.Euler(rotation, startRot.eulerAngles.y, startRot.eulerAngles.z);
		m_revertRot = startRot;

  		isSetItweenCompleteCallback = callback != null;
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", cameraWork.action.from,// iTweenで補間したいときはこっち指定
			"to", cameraWork.action.to,
			"time", cameraWork.action.time,
			"easetype", cameraWork.action.easeType,
			"onupdate", (Action<float>)((val) => {
			// Position and rotation are driven together by the tween value, using the camera
			// work's from and to range and its easing.
			transform.position = startPos + diffPos * val;
			transform.rotation = Quaternion.Slerp(startRot, endRot, val);
		}),
			"oncomplete", (Action)(() => {
			if(callback != null)
			{
				callback();
			}
		})));
	}

	/// <summary>
	/// バトルのイベントスキップで使う便利だな
	/// </summary>
	/// <param name="targetPos">Target position.</param>
	/// <param name="oncomplete">Oncomplete.</param>
	public void ZoomUp(Vector2 targetPos, Action oncomplete)
	{
		if(BattleController.I.IsSkipEnemyEvent())
		{
			// When enemy events are skipped, the battle state is set to InBattle and the
			// completion runs at once.
			BattleController.I.state = BattleController.State.InBattle;
			if(oncomplete != null){
				oncomplete();
			}
			return;
		}
		
		var startPos = this.transform.position;
		var endPos = new Vector3(targetPos.x, 0, targetPos.y);
		var diffPos = endPos - startPos;
		// Stops 20 units short of the target along the line toward it: a 50-unit gap is travelled
		// for 30.
		diffPos -= diffPos.normalized * 20;

		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from",0.0f,
			"to",1.0f,
			"time",2.0f,
			"easetype", "easeInOutBack",
			"onupdate", (Action<float>)((val) => {
			this.transform.position = startPos + diffPos*val;
			// Slerps from the current rotation each update, so the turn toward the target speeds
			// up more than val alone would.
			this.transform.rotation = Quaternion.Slerp(
				this.transform.rotation,
				Quaternion.LookRotation(endPos - this.transform.position),
				val
				);
		}),
			"oncomplete", (Action)(() => {
			if(oncomplete != null)
			{
				oncomplete();
			}
		})
			));
	}

	public void ZoomOut(float delay = 0.0f, Action callback = null)
	{
		if(BattleController.I.IsSkipEnemyEvent())
		{
			if(callback != null)
			{
				callback();
			}
			return;
		}

		// Returns to m_pos and the current preset rotation after the optional delay; when enemy
		// events are skipped, only the callback runs.
		iTween.Stop(this.gameObject);
		var startPos = this.transform.position;
		var toPos = this.m_pos;
		var diffPos = toPos - startPos;
		
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"delay", delay,
			"from",0.0f,
			"to",1.0f,
			"time",0.5f,
			"onupdate", (Action<float>)((val) => {
			this.transform.position = startPos + diffPos * val;
			this.transform.rotation = Quaternion.Slerp(
				this.transform.rotation,
				Quaternion.Euler( m_cameraRotations[m_currentCameraRotationIndex] ),
				val
				);
		}),
			"oncomplete", (Action)(() => {
			if(callback != null)
			{
				callback();
			}
		})));
	}

	public void RevertSkillZoom(Action callback = null)
	{
		iTween.Stop(this.gameObject);
		var startPos = this.transform.position;
		// Returns to the pose the last skill zoom or ZoomTo saved.
		var diffPos = m_revertPos - startPos;
		var startRot = this.transform.rotation;

  		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from",0.0f,// iTweenで補間したいときはこっち指定
			"to",1.0f,
			"time",0.5f,
			"easetype", iTween.EaseType.easeOutCubic,
			"onupdate", (Action<float>)((val) => {
			this.transform.position = startPos + diffPos * val;
			this.transform.rotation = Quaternion.Slerp(
				startRot,
				m_revertRot,
				val
				);
		}),
			"oncomplete", (Action)(() => {
			// Default is restored only when this tween completes; a Stop before then leaves the
			// state at SkillZoom.
			m_state = State.Default;
			if(callback != null)
			{
				callback();
			}
		})));
	}

	public void ZoomTo(Vector3 to, float endRotX, float time, Action callback = null)
	{
		iTween.Stop(this.gameObject);
		var startPos = this.transform.position;
		var toPos = to;
		var diffPos = toPos - startPos;
		// Saves the current pose so RevertSkillZoom can undo this zoom.
		m_revertPos = startPos;
		var startRot = this.transform.rotation;
		var endRot = Quaternion.Euler(endRotX, startRot.eulerAngles.y, startRot.eulerAngles.z);
		m_revertRot = startRot;

  		isSetItweenCompleteCallback = callback != null;
  		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", 0.0f,// iTweenで補間したいときはこっち指定
			"to", 1.0f,
			"time", time,
			"easetype", iTween.EaseType.easeOutCubic,
			"onupdate", (Action<float>)((val) => {
			this.transform.position = startPos + diffPos * val;
			this.transform.rotation = Quaternion.Slerp(
				startRot,
				endRot,
				val
				);
		}),
			"oncomplete", (Action)(() => {
			// On completion the reached position becomes the rest position and the screen centre
			// is refreshed.
			m_pos = this.transform.position;
				UpdateCenterFieldPos();
			if(callback != null)
			{
				callback();
			}
		})));
	}

	private void MoveTo(Vector3 toPos)
	{
		var fromPos = this.transform.position;
		var diffPos = toPos - fromPos;

		// Position-only 0.5 s tween with an easeInOutBack curve, which overshoots a little at both
		// ends.
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from",0.0f,
			"to",1.0f,
			"time",0.5f,
			"easetype", "easeInOutBack",
			"onupdate", (Action<float>)((val) => {
			this.transform.position = fromPos + diffPos * val;
		}))
			);
	}

	#endregion

	public bool isFadeVisible()
	{
		// Reads from the FadeCamera component on the child camera, as do the fade methods below.
		return this.m_camera.GetComponent<Tallafen.Battle.FadeCamera>().isVisible;
	}
	
	public void FadeIn(float duration, float delay, Action action)
	{
		this.m_camera.GetComponent<Tallafen.Battle.FadeCamera>().FadeIn(duration, delay, action);
	}

	public void FadeIn(float duration, float delay, float value, Action action)
	{
		this.m_camera.GetComponent<Tallafen.Battle.FadeCamera>().FadeIn(duration, delay, value, action);
	}

	public void FadeOut(float duration, float delay, Action action)
	{
		this.m_camera.GetComponent<Tallafen.Battle.FadeCamera>().FadeOut(duration, delay, action);
	}

	/// <summary>
	/// カメラの視界の中心にあるフィールド座標に移動
	/// </summary>
	private void UpdateAudioListener()
	{
		// Same intersection with the y = 0 plane as UpdateCenterFieldPos but without the
		// upward-ray check; the helper transform is placed 0.5 above the hit.
		var cameraRay = ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));

		float length = -cameraRay.origin.y / cameraRay.direction.y;
		var pos = cameraRay.origin + length * cameraRay.direction;
		App.helperTransform.position = pos + 0.5f * Vector3.up;
	}

	public void ContinueCameraReset()
	{
		// Restores the pose saved by BattleStartMove and sets the flag so the next BattleStartMove
		// uses m_ContinueCenterFieldPosNext.
		m_ContinueCamera = true;
		m_centerFieldPos = m_ContinueCenterFieldPos;
		transform.position = m_ContinueTransformPos;
	}

#region Timeline カメラデバッグ

	[SerializeField]
	private Vector3 m_SkillCameraPos;

	public void SaveCameraData()
	{
	}

	public void SaveDefaultCameraData()
	{
	}

#endregion
}
