////////////////////////////////////////
///
/// 基準位置
/// 
////////////////////////////////////////
using UnityEngine;

/// <summary>
/// Runs in edit mode too, so placement updates in the editor when FlexibleScreen refreshes.
/// </summary>
[ExecuteInEditMode]
public class FlexibleOrigin : MonoBehaviour
{
    /*!
    * @brief	展開する基準位置
    */
    [System.Serializable]
    public enum OriginY
    {
        Top,
        Center,
        Bottom,
    }
    /*!
    * @brief	展開する基準位置
    */
    [System.Serializable]
    public enum OriginX
    {
        Left,
        Center,
        Right,
    }

    /*!
    * @brief	展開する基準位置
    */
    [System.Serializable]
    public class Origin
    {
        public OriginX x = FlexibleOrigin.OriginX.Center;
        public OriginY y = FlexibleOrigin.OriginY.Center;
    }

    [SerializeField]
    public Vector2 position = Vector2.zero;

    [SerializeField]
    public Origin origin = new Origin();

    /*!
    * @brief	リフレッシュ
    * @param[in]	flexibleScreen	親となるFlexibleScreenScript
    */
    public void Refresh( FlexibleScreen flexibleScreen )
    {
        // Must be called by FlexibleScreen after it has set x, y and unit.
        AdjustPosition(flexibleScreen);
    }

    /*!
	* @brief	オブジェクトが表示されている中で、基準位置にあわせてポジションを調整する
    * @param[in]	flexibleScreen	親となるFlexibleScreenScript
	*/
    private void AdjustPosition( FlexibleScreen flexibleScreen )
    {
        Vector3 pos = Vector3.zero;
        switch( origin.x )
        {
        // position is an offset inward from the chosen edge, in the screen's 100-wide units; Left
        // with x 10 gives -50 + 10 = -40 before scaling.
        case OriginX.Left:	pos.x = -flexibleScreen.x/2.0f +position.x;		break;
        case OriginX.Center:pos.x =  position.x;					            break;
        case OriginX.Right:	pos.x =  flexibleScreen.x/2.0f -position.x;		break;
        }

        switch( origin.y )
        {
        // y grows upward, so Top subtracts the offset: screen y 150, offset 20 gives 75 - 20 = 55.
        case OriginY.Top:	pos.y =  flexibleScreen.y/2.0f -position.y;		break;
        case OriginY.Center:pos.y =  position.y;					            break;
        case OriginY.Bottom:pos.y = -flexibleScreen.y/2.0f +position.y;		break;
        }
        // Converts from layout units to world units, scaling z as well, which is why z is reset
        // below.
        pos *= flexibleScreen.unit;

        // 重なりのために設定していた前後位置はそのまま適用したいので取得しておく
        pos.z = transform.localPosition.z;

        transform.localPosition = pos;
    }
}
