/*
 * Plain data holder pairing a destroy count, starting at zero, with a list of JSON objects, both
 * freely readable and writable.
 */
namespace Tallafen.Battle
{
    public class EventIncentive
    {
        int m_destoryNum = 0;
        public int DestroyNum
        {
            get { return m_destoryNum; }
            set { m_destoryNum = value; }
        }

        /// <summary>
        /// Starts as an empty list, but the setter accepts any replacement, including null.
        /// </summary>
        System.Collections.Generic.List<JSONObject> m_incentives = new System.Collections.Generic.List<JSONObject>();
        public System.Collections.Generic.List<JSONObject> Incentives
        {
            get { return m_incentives; }
            set { m_incentives = value; }
        }
    }
}
