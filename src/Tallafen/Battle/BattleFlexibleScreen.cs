/*
 * Fits an orthographic camera so the visible width is always 640 world units, and gives a logical
 * grid 100 units wide for child layout. Refresh resizes the camera, sets x, y and unit, then
 * repositions every BattleFlexibleOrigin below this object. A camera must be assigned, serialized
 * or through SetCamera, before Start runs Refresh. Editor gizmos outline the visible area for
 * three fixed height-to-width ratios and for the current one.
 */
using UnityEngine;

namespace Tallafen.Battle
{
    [ExecuteInEditMode]
    public class BattleFlexibleScreen : MonoBehaviour
    {
        public float x { get; private set; }
        public float y { get; private set; }
		public float unit{ get; private set; }

		public float width{ get { return this.x * this.unit; } }
		public float height{ get { return this.y * this.unit; } }

        const float WIDTH = 640;
        /// <summary>
        /// These are height-to-width ratios, as DrawRect uses them: the half-height is WIDTH times
        /// the ratio over two.
        /// </summary>
        const float ASPECT_IPAD = 4.0f / 3.0f;
        const float ASPECT_IPHONE = 3.0f / 2.0f;
        const float ASPECT_IPHONE5 = 16.0f / 9.0f;

        [SerializeField] private Camera m_camera;
        private float m_aspect;

        public void SetCamera(Camera cam)
        {
            m_camera = cam;
        }
        
        private void Start()
        {
            Refresh();
        }

        public void Refresh()
        {
            // Height over width. Example: camera.aspect 0.5625 gives about 1.778 and
            // orthographicSize 640 * 1.778 / 2 ≈ 568.9, so the view is 640 wide and about 1137.8
            // tall.
            this.m_aspect = 1.0f / m_camera.aspect;
            m_camera.orthographicSize = WIDTH * this.m_aspect / 2;
            m_camera.transform.localPosition = Vector3.back * 500;
            
            // Width 100 times unit 6.4 gives 640, matching WIDTH, and y follows the same ratio,
            // about 177.8 in that example.
            this.x = 100f;
            this.y = this.x * this.m_aspect;
            this.unit = 6.4f;

            // Inactive children are included, so they are already placed when enabled.
            BattleFlexibleOrigin[] flexibleOriginList = GetComponentsInChildren<BattleFlexibleOrigin>(true);
            foreach (BattleFlexibleOrigin flexibleOrigin in flexibleOriginList)
            {
                flexibleOrigin.Refresh(this);
            }
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            DrawRect(ASPECT_IPAD);
            DrawRect(ASPECT_IPHONE);
            DrawRect(ASPECT_IPHONE5);

            Gizmos.color = Color.magenta;
            DrawRect(this.m_aspect);
        }

       private void DrawRect(float aspect)
       {
       		Vector2[] points = new Vector2[] {
       			new Vector2(-1,  1),
       			new Vector2( 1,  1),
       			new Vector2( 1, -1),
       			new Vector2(-1, -1),
       		};

       		Vector3 basePos = transform.position;
       		float z = m_camera.transform.position.z;

       		for (int i=0; i<points.Length; i++)
       		{
       			Vector2 p0 = points[i];
       			// The modulo wraps the last corner back to the first and closes the rectangle.
       			Vector2 p1 = points[(i +1) % points.Length];
       			// 320 is half of WIDTH.
       			Vector3 v0 = new Vector3(basePos.x + (320 * p0.x), basePos.y + (WIDTH * aspect / 2) * p0.y, z);
       			Vector3 v1 = new Vector3(basePos.x + (320 * p1.x), basePos.y + (WIDTH * aspect / 2) * p1.y, z);
       			Gizmos.DrawLine(v0, v1);
       		}
       }
    }
}
