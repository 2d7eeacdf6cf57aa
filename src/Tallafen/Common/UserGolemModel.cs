/*
 * Model paired with UserGolemModelManager whose SetByJSONData ignores the payload and returns
 * itself.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class UserGolemModel : ModelBase {
        public UserGolemModel () {}

        public UserGolemModel (JSONObject json) : base(json) {
        }

        public override ModelBase SetByJSONData (JSONObject json) {
            return this;
            
        }
    }
}
