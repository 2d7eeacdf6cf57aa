/*
 * Model paired with UserUnitModelManager whose SetByJSONData ignores the payload and returns
 * itself.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class UserUnitModel : ModelBase {
        public UserUnitModel () {}

        public UserUnitModel (JSONObject json) : base(json) {
        }

        public override ModelBase SetByJSONData (JSONObject json) {
            return this;
            
        }
    }
}
