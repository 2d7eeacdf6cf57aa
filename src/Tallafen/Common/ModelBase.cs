/*
 * Base for models: the JSON constructor calls virtual SetByJSONData, which by default ignores the
 * data and returns this.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class ModelBase {
        public ModelBase () {}

        public ModelBase (JSONObject json) {
            SetByJSONData(json);
        }

        public virtual ModelBase SetByJSONData( JSONObject json ) {
            return this;
        }
    }
}
