/*
 * Shows the unit selection view while this state is active and hides it on exit, first refreshing
 * its unit data from the model manager's JSON.
 */
using Tallafen.Common;

namespace Tallafen.Farm {
    /// <summary>
    /// ユニット選択中
    /// </summary>
    public class State_Select : State<LabView> {
        /// <summary>
        /// 開始時
        /// </summary>
        public override void OnEnter() {
            Owner.SelectView.UpdateUnitData(ModelManager<MyModelManager, MyModel>.I.Json);
            Owner.SelectView.Show();
        }
        
        /// <summary>
        /// 終了時
        /// </summary>
        public override void OnExit() {
            Owner.SelectView.Hide();
        }
    }
}
