/*
 * Extension methods that let a float call Unity's Mathf power, square root, clamp and absolute
 * value directly, e.g. x.Clamp(0f, 1f), each returning Mathf's result unchanged.
 */
using UnityEngine;

namespace Tallafen.Common
{
    public static class FloatWrapper
    {
        //y = x^power
        public static float Pow(this float f, float power)
        {
            return Mathf.Pow(f, power);
        }
        public static float Sqrt(this float f)
        {
            return Mathf.Sqrt(f);
        }
        public static float Clamp(this float f, float min, float max)
        {
            return Mathf.Clamp(f, min, max);
        }
        public static float Abs(this float f)
        {
            return Mathf.Abs(f);
        }
    }
}
