/*
 * Shows the remaining seconds as three-digit, zero-padded text. Under 10 seconds the text turns
 * red, and its animation restarts each time the value drops. m_BeforeTime holds the previous
 * value, so an equal or rising value replays nothing; it starts at 0. SecondInt parses the
 * displayed text back into a number.
 */
using System;
using UnityEngine;

namespace Tallafen.Battle
{
	public class BattleUIMain_TimeBox : MonoBehaviour
	{
    const int ALERT_TIME = 10;
    [SerializeField] exSpriteFont m_TimeText_Second; // 秒数を表示テキスト
    [SerializeField] SpriteRenderer m_TimeText_Message; // 「秒」のスプライト

    int m_BeforeTime; // 前回秒数

    /// <summary>
    /// This parses the current text, so "007" gives 7.
    /// </summary>
    public int SecondInt { get { return Convert.ToInt32(m_TimeText_Second.text); } }
    
    // 時間が更新されたとき
    public void OnUpdateRemainTime(int time)
    {
      // タイムアウト
      if (time == 0)
      {
        // At zero the color is not changed, so it stays as the previous call left it.
        m_TimeText_Second.text = "000";
        // アニメーション
        if (m_BeforeTime > time)
        {
          // Stopping before playing makes the animation restart from its beginning.
          if (m_TimeText_Second.animation.isPlaying)
            m_TimeText_Second.animation.Stop();
          m_TimeText_Second.animation.Play();
        }
        // 前回秒数
        m_BeforeTime = time;
        return;
      }

      // 秒数設定
      m_TimeText_Second.text = Convert.ToString(time);
      // Examples: 42 becomes "042", 7 becomes "007", and values of 100 or more are shown unpadded.
      if (ALERT_TIME <= time && time < 100)
        m_TimeText_Second.text = "0" + m_TimeText_Second.text;
      else if (time < ALERT_TIME)
        m_TimeText_Second.text = "00" + m_TimeText_Second.text;

      // 秒数により色を変更
      if (time < ALERT_TIME)
      {
        SetColor(Color.red);
        // アニメーション
        if (m_BeforeTime > time)
        {
          if (m_TimeText_Second.animation.isPlaying)
            m_TimeText_Second.animation.Stop();
          m_TimeText_Second.animation.Play();
        }
      }
      else
      {
        SetColor(Color.white);
      }

      // 前回秒数
      m_BeforeTime = time;
    }

    public void Hide()
    {
      m_TimeText_Second.gameObject.SetActive(false);
    }

    // 色設定
    private void SetColor(Color color)
    {
      // Both gradient ends get the same color so the digits are uniform, and the seconds label
      // sprite matches them.
      m_TimeText_Second.topColor = color;
      m_TimeText_Second.botColor = color;
      m_TimeText_Message.color = color;
    }
	}
}
