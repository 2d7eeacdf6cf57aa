/*
 * Weighted yes-or-no random helpers. Lucky draws from UnityEngine.Random, and MyLucky draws from
 * MyRandom, a small linear congruential generator with a seed that can be set so its sequence can
 * be replayed.
 */
using UnityEngine;

namespace Tallafen.Common
{
public class MathUtil
{
    /// <summary>
    /// 重みランダム
    /// </summary>
    /// <param name="weight"></param>
    /// <param name="totalWeight"></param>
    public static bool Lucky(int weight, int totalWeight)
    {

        // The integer Range excludes its maximum, so now is in 0 to totalWeight-1 and the result
        // is true with probability weight/totalWeight. For weight 30 and total 100, draws 0 to 29
        // give true, which is 30%. A weight of totalWeight or more is always true, and a weight of
        // zero or less is never true.
        var now = UnityEngine.Random.Range(0, totalWeight);

        if (weight > now)
        {
            return true;
        }
        else
        {
            return false;
        }

    }

    static void testLucky(int weight, int totalWeight)
    {
        int count = 0;
        int uncount = 0;
        // Counts a million draws, but the totals stay in local variables and are not returned.
        for (int i = 0; i < 1000000; i++)
        {

            bool now = Lucky(weight, totalWeight);

            if (now)
            {
                count++;
            }
            else
            {
                uncount++;
            }

        }
    }

    /// <summary>
    /// 自作random
    /// </summary>
    /// <param name="weight"></param>
    /// <param name="totalWeight"></param>
    /// <returns></returns>
    public static bool MyLucky(int weight, int totalWeight)
    {
        // Same rule as Lucky, but the draw comes from MyRandom, so it repeats after the same
        // SetSeed call. Because MyRandom only produces 0 to 32767, totals above 32768 never reach
        // their top values.
        var now = MyRandom.Range(0, totalWeight);

        if (weight > now)
        {
            return true;
        }
        else
        {
            return false;
        }
    }



    /// <summary>
    /// 自作乱数
    /// </summary>
    public static class MyRandom
    {
        // long が必要
        private static long x = 1L;

        // seed はこっち!
        public static void SetSeed(int seed)
        {
            // Setting the same seed restarts the same sequence.
            x = (long)seed;
        }

        // 返り値 0, 1, 2, ..., 32767 のいずれか
        private static int Get()
        {
            int A = 1103515245;
            int B = 12345;
            // The int constants are widened to long, and default unchecked arithmetic lets x wrap
            // on overflow instead of throwing.
            x = x * A + B;

            // Keeps bits 16 to 30 of x, giving a value from 0 to 32767.
            return (int)(x >> 16) & 0x7fff;
        }

        // min 以上 max 未満
        public static int Range(int min, int max)
        {
            // The result is from min to max-1. For example, Range(0, 10) after a Get of 12345
            // gives 5. If min equals max, the modulo divides by zero and throws.
            return Get() % (max - min) + min;
        }
    }
 }
}
