/*
 * Model paired with UserChatModelManager whose SetByJSONData ignores the payload and returns
 * itself.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class UserChatModel : ModelBase {
        public UserChatModel () {}

        public UserChatModel (JSONObject json) : base(json) {
        }

        public override ModelBase SetByJSONData (JSONObject json) {
            return this;
            
        }
    }
}
