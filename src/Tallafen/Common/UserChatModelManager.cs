/*
 * Binds UserChatModel to the singleton; the UserChat type gets no push in the Json setter.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class UserChatModelManager : ModelManager<UserChatModelManager, UserChatModel> {

        public UserChatModelManager () {}

        protected override void Init () {
            base.Init ();
            m_CurrentModelType = ModelType.UserChat;
        }

    }
}
