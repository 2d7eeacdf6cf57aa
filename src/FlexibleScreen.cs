////////////////////////////////////////
///
/// フレキシブルスクリーン
/// @memo  正面にカメラを置く
/// 
////////////////////////////////////////
using UnityEngine;

[ExecuteInEditMode]
public class FlexibleScreen : MonoBehaviour
{
    /// <summary>
    /// Design resolution; the layout fits the height up to a 16:9 shape and fits the width on
    /// taller screens.
    /// </summary>
    private const float WIDTH  = 640.0f;
    private const float HEIGHT = 1136.0f;
    private const float ASPECT_IPAD     = 1.3333334f;
    private const float ASPECT_NEXUS9   = 1.27f;
    private const float ASPECT_IPHONE   = 1.5f;
    private const float ASPECT_IPHONE5   = 1.77777778f;

    // スクリーン
    public  float x    { get; private set; }  // x 横サイズ
    public float y    { get; private set; }  // y 縦サイズ
    public float unit { get; private set; } // １単位の長さ
    public float width  { get { return x * unit; } }  // 幅
    public float height { get { return y * unit; } }    // 高さ

    [SerializeField]
    private Camera m_camera;
    private float m_aspect;

    public void SetCamera( Camera cam )
    {
        m_camera = cam;
    }

    private void Start()
    {
        Refresh();
    }
    
    /*!
    * @brief  リフレッシュ
    * 
    */
    public void Refresh()
    {
        if( m_camera == null )
        {// カメラがない場合は何もしない
            return;
        }
        // Inverted to height over width, so a portrait 9:16 camera gives about 1.78.
        m_aspect = 1.0f / m_camera.aspect;

        // 白抜けを防止するために最低値は1.3333に固定している
        // この値は基本的にiPadを想定している
        if( m_aspect < ASPECT_IPAD )
        {
            m_aspect = ASPECT_IPAD;
        }

        // Layout width is always 100 units; y follows the clamped aspect, e.g. 100 * 1.5 = 150.
        x = 100.0f;
        y = x * m_aspect;

        // Up to 16:9 the full 1136 height is shown; unit at aspect 1.5 is 1136 / 1.5 / 100, about
        // 7.57.
        if (m_aspect <= ASPECT_IPHONE5)
        {
            m_camera.orthographicSize = HEIGHT/2;
            unit = HEIGHT / m_aspect / x;
        }
        else
        {
            // Taller than 16:9 the 640 width is kept and the view grows vertically; unit is always
            // 6.4 here.
            m_camera.orthographicSize = WIDTH * m_aspect / 2.0f;
            unit = WIDTH / x;
        }

        m_camera.transform.localPosition = Vector3.back * 800.0f;
        

        // 更新
        FlexibleOrigin[] origins = GetComponentsInChildren<FlexibleOrigin>(true);
        foreach( FlexibleOrigin origin in origins )
        {
            origin.Refresh( this );
        }
    }

    
	/*!
	 * gizmos用描画
	 */
	void OnDrawGizmos()
    {
        if( m_camera == null )
        {// カメラがない場合は何もしない
            return;
        }

        // 参考用
        Gizmos.color = Color.cyan;
        // Draws reference outlines for common device shapes, then the current one in magenta.
        DrawRect( ASPECT_IPAD );
        DrawRect( ASPECT_NEXUS9 );
        DrawRect( ASPECT_IPHONE );
        DrawRect( ASPECT_IPHONE5);

        Gizmos.color = Color.magenta;
        DrawRect( m_aspect );
    }

    // ギズモで描画
    private void DrawRect( float aspect )
    {
        Vector2[] rect = 
        {
            new Vector2( -1,  1 ),
            new Vector2(  1,  1 ),
            new Vector2(  1, -1 ),
            new Vector2( -1, -1 ),
        };

        Vector3 origin = transform.position;
        float z = m_camera.transform.position.z;

        for( int i = 0; i < rect.Length; i++ )
        {
            Vector2 start = rect[i];
            // Wraps to index 0 so the fourth edge closes the rectangle.
            Vector2 end   = rect[(i +1) % rect.Length];

            Vector3 startPos = ConvertPos( origin, start, z, aspect );
            Vector3 endPos   = ConvertPos( origin, end,   z, aspect );
            Gizmos.DrawLine( startPos, endPos );
        }
    }


    // 座標変換
    private Vector3 ConvertPos( Vector3 origin, Vector2 point, float z, float aspect )
    {
        if (aspect <= ASPECT_IPHONE5)
        {
            // Mirrors the two sizing cases in Refresh so the gizmo matches what the camera shows.
            return new Vector3(origin.x + (HEIGHT / aspect / 2) * point.x, origin.y + (HEIGHT / 2) * point.y, z);
        }

        return new Vector3( origin.x + (WIDTH/2) * point.x, origin.y + 
		                   (WIDTH * aspect / 2.0f ) * point.y, z );
    }
}
