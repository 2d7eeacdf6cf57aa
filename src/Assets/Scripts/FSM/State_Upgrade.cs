using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm {
    /// <summary>
    /// アップグレード中
    /// </summary>
    public class State_Upgrade : State<LabView> {
        /// <summary>
        /// 開始時
        /// </summary>
        public override void OnEnter() {
            // Entering and leaving this state only shows and hides the upgrade view.
            Owner.UpgradeView.Show();
        }
        
        /// <summary>
        /// 終了時
        /// </summary>
        public override void OnExit() {
            Owner.UpgradeView.Hide();
        }
    }
}
