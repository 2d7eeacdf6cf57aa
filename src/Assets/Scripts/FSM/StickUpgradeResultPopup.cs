/*
 * Extends the golem upgrade result popup with two text fields that show a value before and after
 * the stick upgrade.
 */
using UnityEngine;

namespace Tallafen.Farm
{
    /// <summary>
    /// 棒アップグレード結果ポップアップ
    /// </summary>
    public class StickUpgradeResultPopup : GolemUpgradeResultPopup
    {
        /// <summary>アップグレード前のリーサス</summary>
        [SerializeField] private TextMesh m_BeforeRec;

        /// <summary>アップグレード後のリーサス</summary>
        [SerializeField] private TextMesh m_AfterRec;
        
        
        /// <summary>
        /// リーサスをセット(前→後)
        /// </summary>
        /// <param name="beforeRec">アップグレード前のリーサス</param>
        /// <param name="afterRec">アップグレード後のリーサス</param>
        /// <param name="suffix">接尾語</param>
        public void SetRecBeforeAfter(int beforeRec, int afterRec, string suffix="")
        {
            // Both values get the same suffix: with the default empty suffix, 12 and 15 display as
            // "12" and "15", and with "%" they display as "12%" and "15%".
            this.m_BeforeRec.text = beforeRec.ToString() + suffix;
            this.m_AfterRec.text  = afterRec.ToString() + suffix;
        }
    }
}
