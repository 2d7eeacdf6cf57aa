/*
 * Model paired with UserDeckModelManager whose SetByJSONData ignores the payload and returns
 * itself.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class UserDeckModel : ModelBase {
        public UserDeckModel () {}

        public UserDeckModel (JSONObject json) : base(json) {
        }

        public override ModelBase SetByJSONData (JSONObject json) {
            return this;
            
        }
    }
}
