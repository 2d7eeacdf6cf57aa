/*
 * Model paired with UserCharaModelManager whose SetByJSONData ignores the payload and returns
 * itself.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class UserCharaModel : ModelBase {
        public UserCharaModel () {}

        public UserCharaModel (JSONObject json) : base(json) {
        }

        public override ModelBase SetByJSONData (JSONObject json) {
            return this;
            
        }
    }
}
