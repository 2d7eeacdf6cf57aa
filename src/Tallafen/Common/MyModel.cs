/*
 * Model paired with MyModelManager; its SetByJSONData ignores the payload, so instances hold
 * nothing.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class MyModel : ModelBase {
        public MyModel () {}

        public MyModel (JSONObject json) : base(json) {
        }

        public override ModelBase SetByJSONData (JSONObject json) {
            return this;
            
        }
    }
}
