/*
 * Shows the user's name, level and a rate gauge in a header, where the gauge is a shutter sprite
 * whose vertical scale shrinks as the rate goes from 0 to 100. SetRate treats a value lower than
 * the current one as a wrap past full: for 80 then 30, the gauge runs 80 to 100, then 0 to 30.
 * Each gauge step lasts one second.
 */
using UnityEngine;

namespace Tallafen.Common {
/**
 * ヘッダーのユーザ情報用スクリプト.
 */
public class UiHeaderUser : MonoBehaviour {

    // レベル部分
    [SerializeField]
    private exSpriteFont m_LevelFont;

    // ユーザ名表示テキスト
    [SerializeField]
    private AutoResizeTextMesh m_UserName;

    // シャッター本体
    [SerializeField]
    private exSprite m_Shutter;

    // 現在のレベル
    private int m_CurrentLevel;

    // 現在のゲージ割合
    private int m_CurrentRate;

    // メーター最小幅
    private readonly float METER_MIN_WIDTH = 20f;

    // ゲージ最大値
    private readonly float METER_MAX_VALUE = 130f;

    /**
     * 初期化処理.
     */
    public void Init()
    {
        m_CurrentLevel = 0;
        m_CurrentRate = 0;
        m_UserName.SetText(string.Empty);
        MeterAnim(0,0);
    }

    /**
     * ユーザ名更新.
     */
    public void UpdateName()
    {
        SetName(m_UserName.Text);
    }

    /**
     * ユーザ名セット.
     */
    public void SetName(string name)
    {
        m_UserName.SetText(name);
    }

    /**
     * レベルセット.
     */
    public void SetLevel(int level)
    {
        m_CurrentLevel = level;
        m_LevelFont.text = level.ToString();
    }

    /**
     * ゲージ量セット.
     */
    public void SetRate(int value)
    {
        // マックス値を越えているかチェック
        if (m_CurrentRate > value) {
            // マックス以上を超えているから、マックスまで移動
            MeterAnim(m_CurrentRate,100,() =>
            {
                // マックスに移動したらリセット処理
                MeterAnim(0,value);
            });
        } else {
            // マックス値を越えていないから、代入(アニメあり)
            MeterAnim(m_CurrentRate,value);
        }
        // The new rate is stored at once, before the animation ends, so the next call starts from
        // this target.
        m_CurrentRate = value;
    }
    // ゲージアニメーション
    private void MeterAnim(int before,int after,System.Action callback = null)
    {
        float fromValue = (float)before/100f;
        float toValue = (float)after/100f;
        // Stopping here also drops a wrap's pending second step if SetRate is called again
        // mid-animation.
        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject,iTween.Hash(
            "from",fromValue,
            "to",toValue,
            "time",1f,
            "easetype",iTween.EaseType.linear,
            "onupdate",(System.Action<float>)((n) =>
            {
                // Rate 0 gives a y scale of 1.3 and rate 100 gives 0. For example, rate 50 gives n
                // = 0.5 and a y scale of 0.65.
                float offSetsize = 1.3f*n;
                m_Shutter.scale = new Vector2(1.3f,1.3f - offSetsize);
            }),"oncomplete",(System.Action)(() =>
            {
                if(callback != null)callback();
            }
        )
        )); 
    }
}
}
