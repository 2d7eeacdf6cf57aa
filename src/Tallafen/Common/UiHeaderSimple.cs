/*
 * Shows a count in a sprite-font text and animates it from the last value to a new one over one
 * second.
 */
using UnityEngine;

namespace Tallafen.Common
{
/**
 * ヘッダーの数値表示部分の制御
 */
public class UiHeaderSimple : MonoBehaviour {

    // カウント数表示部分
    [SerializeField]
    private exSpriteFont m_Count;

    // カウント中の表示
    private int m_CurrentValue;

    /**
     * 初期化処理.
     */
    public void Init()
    {
        m_CurrentValue = 0;
        m_Count.text = m_CurrentValue.ToString();
    }

    /**
     * カウント数セット.
     */
    public void SetValue(int value)
    {
        int beforeValue = m_CurrentValue;
        m_CurrentValue = value;

        // Stops any running tween on this object first, so a quick second call does not leave two
        // animations writing the text.
        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject,iTween.Hash(
            "from",beforeValue,
            "to",value,
            "time",1f,
            "easetype",iTween.EaseType.linear,
            "onupdate",(System.Action<float>)((n) =>{
                m_Count.text = Mathf.FloorToInt(n).ToString();
            })
        ));
    }
}
}
