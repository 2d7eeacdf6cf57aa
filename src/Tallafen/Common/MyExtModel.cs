/*
 * Reads gold, friend count and invite code from the payload's "myExt" object or from the payload
 * itself, defaulting each missing value to 0 or an empty string.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class MyExtModel : ModelBase {
        public int Gold {get; private set;}
        public int FriendCount {get; private set;}
        public string InviteCode {get; private set;}

        public MyExtModel () {}

        public MyExtModel (JSONObject json) : base(json) {
        }

        public override ModelBase SetByJSONData (JSONObject json) {
            JSONObject myExt;
            // Accepts both a wrapped {"myExt":{...}} payload and the inner object directly.
            if( json.HasField("myExt")) {
                myExt = json.GetField("myExt");
            }
            else {
                myExt = json;
            }
            int goldNum = 0;
            if(myExt.HasField("gold")) {                
                // TryParse writes 0 to goldNum on failure, so text that is not a whole number,
                // such as 12.5, gives Gold 0.
                int.TryParse(myExt.GetField("gold").ToString(), out goldNum);
            }
            Gold = goldNum;

            int friCnt = 0;
            if(myExt.HasField("friCnt")) {                
                int.TryParse(myExt.GetField("friCnt").ToString(), out friCnt);
            }
            FriendCount = friCnt;

            // Reset first so that a re-parse without inviteCode does not keep the earlier code.
            InviteCode = string.Empty;
            if(myExt.HasField("inviteCode")) {
                // ToString on a string node may keep JSON quotes around the code, so string nodes use their raw text.
                JSONObject inviteNode = myExt.GetField("inviteCode");
                InviteCode = inviteNode.type == JSONObject.Type.STRING ? inviteNode.str : inviteNode.ToString();
            }
            return this;
        }
    }
}
