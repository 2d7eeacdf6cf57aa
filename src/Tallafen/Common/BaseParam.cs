/*
 * Static helpers that turn raw numbers and strings into game values: a clamped 0..1 rate, a
 * Japanese relative-time label, ints and floats with fallbacks, Unity Colors from hex text and
 * vectors from delimited text. Each family of overloads fills in defaults and hands off to one
 * full-parameter version that holds the logic. Malformed input mostly yields the caller's default,
 * through TryParse or a catch, instead of an exception.
 */
using System;
using UnityEngine;

namespace Tallafen.Common
{
    public class BaseParam
    {
        /// <summary>
        /// Widens both ints to float and measures from 0, so current 3 with max 4 gives 0.75.
        /// </summary>
        public static float CalcRate(int current, int max)
        {
            return CalcRate((float)current, (float)max);
        }

        public static float CalcRate(float current, float max)
        {
            return CalcRate(current, 0f, max);
        }

        public static float CalcRate(int current, int min, int max)
        {
            return CalcRate((float)current, (float)min, (float)max);
        }

        /// <summary>
        /// The rate is current's distance from min over the span, clamped to 0..1. For example
        /// current 5, min 2, max 10 gives 3/8 = 0.375. When min equals max, the float division
        /// gives infinity or NaN, not an exception.
        /// </summary>
        public static float CalcRate(float current, float min, float max)
        {
            float rate = (current - min) / (max - min);
            // The clamp also handles min equal to max with a nonzero numerator: positive infinity
            // becomes 1 and negative infinity 0. NaN, when current equals both, fails both tests
            // and is returned as NaN.
            if (rate > 1f) rate = 1f;
            else if (rate < 0f) rate = 0f;
            return rate;
        }

        public static string ConvertElapsedTimeFormat(DateTime date)
        {
            // Measures against the local clock. DateTime subtraction ignores Kind, so a UTC date
            // would be off by the local offset.
            return ConvertElapsedTimeFormat(DateTime.Now, date);
        }

        public static string ConvertElapsedTimeFormat(DateTime now, DateTime date)
        {
            // The difference is truncated to whole seconds. A date in the future gives a negative
            // count, which ends at the final fallback.
            int time = (int)(now - date).TotalSeconds;
            // 256日より前ならば日付表示へ
            if (time > 22118400)
            {
                return date.ToString("yyyy-MM-dd HH:mm:ss");
            }

            // 1日以上前
            if (time > 86400)
            {
                // Integer division runs before FloorToInt, so the count is already floored: 90000
                // seconds gives 90000 / 86400 = 1, "1日前". Each test is strict, so exactly 86400
                // seconds drops to the hour branch and shows 24 hours.
                return Mathf.FloorToInt(time / 86400) + "日前";
            }

            // 1時間以上前
            if (time > 3600)
            {
                return Mathf.FloorToInt(time / 3600) + "時間前";
            }

            // 1分以上前
            if (time > 60)
            {
                // Exactly 60 seconds fails this test and is shown as 60 seconds.
                return Mathf.FloorToInt(time / 60) + "分前";
            }

            // 1分以内
            if (time > 0)
            {
                return time + "秒前";
            }

            // Reached when the difference is zero or negative, so the label never shows zero
            // seconds.
            return "1秒前";
        }

        public static int ConvertToInt(string intString)
        {
            return ConvertToInt(intString, 0);
        }

        public static int ConvertToInt(string intString, int defaultValue)
        {
            int value = defaultValue;
            // TryParse writes 0 into value on failure, so the default must be assigned again
            // afterwards; "12a" or null gives defaultValue.
            if (!int.TryParse(intString, out value)) value = defaultValue;
            return value;
        }
        public static float ConvertToFloat(string floatString)
        {
            return ConvertToFloat(floatString, 0f);
        }

        public static float ConvertToFloat(string floatString, float defaultValue)
        {
            float value = defaultValue;
            // Same pattern as ConvertToInt. float.TryParse without a culture argument follows the
            // current culture's number format.
            if (!float.TryParse(floatString, out value)) value = defaultValue;
            return value;
        }

        /// <summary>
        /// カラー指定文字列を16進数で表現された文字列からColorへ変換を行う
        /// </summary>
        /// <param name="hexColor">RRGGBB or RRGGBBAAの16進数表現文字列</param>
        public static Color ConvertColorByHex(string hexColor)
        {
            Color defaultColor = Color.white;
            // Transparent white, so a failed parse is invisible by default.
            defaultColor.a = 0f;
            return ConvertColorByHex(hexColor, defaultColor);
        }
        /// <summary>
        /// カラー指定文字列を16進数で表現された文字列からColorへ変換を行う
        /// </summary>
        /// <param name="hexColor">RRGGBB or RRGGBBAAの16進数表現文字列</param>
        public static Color ConvertColorByHex(string hexColor, Color defaultColor)
        {
            try
            {
                if (string.IsNullOrEmpty(hexColor))
                {
                    return defaultColor;
                }

                // Fewer than six characters makes Substring throw, and the catch returns the
                // default. A leading '#' is not stripped, so "#FF8000" reads "#F" here and ends in
                // the catch.
                string r = hexColor.Substring(0, 2);
                string g = hexColor.Substring(2, 2);
                string b = hexColor.Substring(4, 2);
                string a = "FF";
                if (hexColor.Length > 6)
                {
                    // A length of exactly 7 makes this Substring throw, so the default comes back;
                    // characters past the eighth are ignored.
                    a = hexColor.Substring(6, 2);
                }

                // Non-hex characters throw FormatException, which the catch below turns into the
                // default.
                int rLong = Convert.ToInt32(r, 16);
                int gLong = Convert.ToInt32(g, 16);
                int bLong = Convert.ToInt32(b, 16);
                int aLong = Convert.ToInt32(a, 16);

                // Each byte is scaled by 255, so "FF8000" gives r 1, g 128/255 ≈ 0.502, b 0 and,
                // with no alpha pair, a 1.
                return new Color()
                {
                    r = rLong / 255.0f,
                    g = gLong / 255.0f,
                    b = bLong / 255.0f,
                    a = aLong / 255.0f
                };
            }
            catch(Exception)
            {
                return defaultColor;
            }
        }

        /// <summary>
        /// Vector2を文字列から変換する。，で分けられているものを解析する
        /// </summary>
        public static Vector2 ConvertVector2(string vectorString)
        {
            return ConvertVector2(vectorString, Vector2.zero, ',');
        }

        /// <summary>
        /// Vector2を文字列から変換する。，で分けられているものを解析する
        /// </summary>
        public static Vector2 ConvertVector2(string vectorString, Vector2 defaultVector)
        {
            return ConvertVector2(vectorString, defaultVector, ',');
        }

        /// <summary>
        /// Vector2を文字列から変換する。splitで指定された文字で分割し、解析する
        /// </summary>
        public static Vector2 ConvertVector2(string vectorString, Vector2 defaultVector, char split)
        {
            if (string.IsNullOrEmpty(vectorString))
            {
                return defaultVector;
            }

            try
            {
                // Extra parts are ignored, so "1,2,3" gives (1, 2). A single part makes vector[1]
                // throw, and the default is returned.
                string[] vector = vectorString.Split(split);
                float x = 0f;
                float y = 0f;
                // TryParse results are ignored, so an unreadable part becomes 0 rather than the
                // default: "1.5,abc" gives (1.5, 0).
                float.TryParse(vector[0], out x);
                float.TryParse(vector[1], out y);
                return new Vector2(x, y);
            }
            catch (Exception)
            {
                return defaultVector;
            }
        }

        /// <summary>
        /// Vector3を文字列から変換する。，で分けられているものを解析する
        /// </summary>
        public static Vector3 ConvertVector3(string vectorString)
        {
            return ConvertVector3(vectorString, Vector3.zero, ',');
        }

        /// <summary>
        /// Vector3を文字列から変換する。，で分けられているものを解析する
        /// </summary>
        public static Vector3 ConvertVector3(string vectorString, Vector3 defaultVector)
        {
            return ConvertVector3(vectorString, defaultVector, ',');
        }

        /// <summary>
        /// Vector3を文字列から変換する。splitで指定された文字で分割し、解析する
        /// </summary>
        public static Vector3 ConvertVector3(string vectorString, Vector3 defaultVector, char split)
        {
            if (string.IsNullOrEmpty(vectorString))
            {
                return defaultVector;
            }

            try
            {
                string[] vector = vectorString.Split(split);
                float x = 0f;
                float y = 0f;
                float z = 0f;
                // As in ConvertVector2, an unreadable part becomes 0 while the other parts keep
                // their values.
                float.TryParse(vector[0], out x);
                float.TryParse(vector[1], out y);
                // Fewer than three parts throws, so the default comes back.
                float.TryParse(vector[2], out z);
                return new Vector3(x, y, z);
            }
            catch (Exception)
            {
                return defaultVector;
            }
        }
    }
}
