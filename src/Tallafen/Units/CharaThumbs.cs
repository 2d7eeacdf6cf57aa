/*
 * Fits an orthographic background camera so that 640 world units always span the screen width,
 * whatever the aspect ratio. Refresh stores the height-to-width ratio and derives the unit grid
 * from it: x, y, unit, width and height. AdjustPosition then uses that grid to place this object
 * at the top list origin and to compute a bottom list origin. In the editor, gizmo outlines show
 * the frame at three reference ratios next to the current one, so Refresh must run before the
 * current outline has real height.
 */
using UnityEngine;

namespace Tallafen.Units
{
	/// 共通テンプレート
	[ExecuteInEditMode()]
	public class CharaThumbs : MonoBehaviour
	{
		/// 基準横幅
		private const float WIDTH = 640f;
		/// 基準アス比（iPad）
		private const float ASPECT_IPAD = 1.3333334f;
		/// 基準アス比（iPhone4）
		private const float ASPECT_IPHONE = 1.5f;
		/// 基準アス比（iPhone5）
		private const float ASPECT_IPHONE5 = 1.7777778f;

		/// BG専用カメラ
		[SerializeField] private Camera m_camera;

		/// キャラクター一覧（生成されたキャラをこの例で設定したポジションに配置する）
		private Vector3 m_listPositionTop;
		private Vector3 m_listPositionBottom;

		/// カメラのアス比
		private float m_aspect;
		/// キャラ一覧開始（左上）位置
		[SerializeField]public Vector2 m_originPositionTop = new Vector2(0, 50);
		[SerializeField]public Vector2 m_originPositionBottom = new Vector2(0, 23);

		[SerializeField]public Origin origin = new Origin();

		[System.Serializable]
		public class Origin
		{
			public OriginY y;
			public OriginX x = OriginX.Center;
		}

		public enum OriginX
		{
            /// 左
            Left,
            /// 中
            Center,
            /// 右
            Right
		}

		public enum OriginY
		{
            /// 上
            Top,
            /// 中
            Center,
            /// 下
            Bottom,
		}

		/// <summary> x表示方向Unit数 </summary>
		public float x { get; private set; }
		/// <summary> y表示方向Unit数（中央配置される列の端から端までのUnit数） </summary>
		public float y { get; private set; }
		/// <summary> 1Unit数 </summary>
		public float unit { get; private set; }
		/// <summary> x表示方向描画幅 </summary>
		public float width { get { return x * unit; } }
		/// <summary> y表示方向描画上限 </summary>
		public float height { get { return y * unit; } }

		/// 画面更新
		public void Refresh()
		{
			// This stores height over width. For example, a 9:16 portrait camera (aspect 0.5625)
			// gives 1.7778.
			m_aspect = 1f / m_camera.aspect;

			// The orthographic size is half the visible height. With 640 × 1.7778 / 2 ≈ 568.9, the
			// visible width is 2 × 568.9 × 0.5625 = 640 units.
			m_camera.orthographicSize = WIDTH * m_aspect / 2f;
			m_camera.transform.localPosition = Vector3.back * 500f;

			// 1要素数調整
			x = 100;
			// With x = 100 and unit = 6.4, width is 640 to match WIDTH. y scales with the ratio,
			// so height equals the full visible height, for example 150 units (960) at a ratio of
			// 1.5.
			y = x * m_aspect;
			unit = 6.4f;
			AdjustPosition();
		}

		/// Adjust the position.
		private void AdjustPosition()
		{
			// ポジション調整
			m_listPositionTop = Vector3.zero;

			m_listPositionTop.x = m_originPositionTop.x;
			// Origins are measured down from the top edge in units. At a ratio of 1.5, y/2 = 75,
			// so the top list sits at (75 − 50) × 6.4 = 160.
			m_listPositionTop.y = y/2-m_originPositionTop.y;

			// Unit
			m_listPositionTop *= unit;
			// z is set after scaling by unit so the object keeps its existing depth unscaled.
			m_listPositionTop.z = transform.localPosition.z;

			transform.localPosition= m_listPositionTop;

			m_listPositionBottom = Vector3.zero;
			m_listPositionBottom.x = m_originPositionBottom.x;
			// The bottom origin is measured up from the lower edge. At a ratio of 1.5 this gives
			// (−75 + 23) × 6.4 = −332.8.
			m_listPositionBottom.y = -y/2+m_originPositionBottom.y;
			// Unit
			m_listPositionBottom *= unit;
			m_listPositionBottom.z = transform.localPosition.z;

		}

		void OnDrawGizmos()
		{
			// iPad
			Gizmos.color = Color.cyan;
			DrawRect(ASPECT_IPAD);
			// iPhone4
			DrawRect(ASPECT_IPHONE);
			// iPhone5
			DrawRect(ASPECT_IPHONE5);
			// 実動作
			Gizmos.color = Color.magenta;
			// m_aspect is 0 until Refresh has run, so this outline collapses to a horizontal line.
			DrawRect(m_aspect);
		}

		private void DrawRect(float aspect)
		{
			var v = new Vector2[]{
				new Vector2(-1, 1),
				new Vector2(1, 1),
				new Vector2(1, -1),
				new Vector2(-1, -1)
			};

			var pos = transform.position;
			// Lines are drawn at the camera's depth, centred on this object.
			float z = m_camera.transform.position.z;
			for (int i = 0; i < v.Length; i++)
			{
				var v1 = v[i];
				// The modulo wraps the last corner back to the first so the rectangle closes. Each
				// outline has a half-width of 320 (half of WIDTH) and a half-height of 640 ×
				// aspect / 2.
				var v2 = v[(i + 1) % v.Length];
				// 基準横幅320px（いじると死ねる）
				Vector3 p1 = new Vector3(pos.x + 320 * v1.x, pos.y + WIDTH * aspect / 2 * v1.y, z);
				Vector3 p2 = new Vector3(pos.x + 320 * v2.x, pos.y + WIDTH * aspect / 2 * v2.y, z);
				Gizmos.DrawLine(p1, p2);
			}
		}
		
		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
		}
	}
}
