/*
 * Parses the payload's "datas" array into a list of InfoData entries, one for each element that is
 * not a JSON null. SetByJSONData clears and refills the list on every call. Each InfoData copies
 * "type" plus whichever optional fields are present.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Tallafen.Common {
    public class InfoModel : ModelBase {
        public List<InfoData> InfosData = new List<InfoData>();
        public InfoModel () {}

        public InfoModel (JSONObject json) : base(json) {
        }

        public override ModelBase SetByJSONData (JSONObject json) {
            // Clearing first makes a repeated parse replace the list instead of appending to it.
            InfosData.Clear();
            // A null payload or a missing "datas" field leaves the list empty.
            if(null != json && null != json.GetField("datas")) {
                foreach( JSONObject data in json.GetField("datas").list ) {
                    //0だとエラーが出るので、エラーが出る場合は無視する
                    if(JSONObject.Type.NULL == data.type) {
                        continue;
                    }
                    InfoData info = new InfoData();
                    info.Init(data);
                    InfosData.Add(info);
                }   
            }
            return this;
        }

        public class InfoData {
            public string type;
            public int count;
            public string path;
            public string endAt;
            public bool isUseServerImage;
            public InfoData() {}

            public void Init(JSONObject json) {
                // type is the only field read without a HasField check; the other fields keep
                // their defaults of 0, null or false when absent.
                type = json.GetField("type").str;

                if(json.HasField("cnt")) {               
                    count = json.GetField("cnt").i;
                }
                if(json.HasField("path")) {
                    path = json.GetField("path").str;
                }
                if(json.HasField("endAt")) {
                    endAt = json.GetField("endAt").str;
                }
                if(json.HasField("isUseServerImage")) {
                    isUseServerImage = json.GetField("isUseServerImage").b;
                }
            }
        }

    }
}
