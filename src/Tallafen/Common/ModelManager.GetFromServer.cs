using UnityEngine;
using System;


namespace Tallafen.Common {
    public abstract partial class ModelManager<T,K> {

        /// <summary>
        /// Asks the path of the model type's labels (key, path) and keeps the reply's key field as
        /// Json. A reply without that field (error, unregistered player) runs nullCallback and keeps
        /// the cached Json as it was.
        /// </summary>
        protected void GetFromServer (Action<JSONObject> callback, Action nullCallback) {
            string[] labels = LabeledArrayEnumAttribute.GetLabels(m_CurrentModelType);
            string key = labels[0];
            string path = labels[1];

            HTTP.AjaxRequest(path, null, (JSONObject data) => {
                JSONObject json = data.GetField(key);
                if (json == null || json.IsNull) {
                    if (nullCallback != null) {
                        nullCallback();
                    }
                    return;
                }

                Json = json;
                if (callback != null) {
                    callback(Json);
                }
            });
        }
    }
}
