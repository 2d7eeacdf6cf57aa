/*
 * Binds UserDeckModel to the singleton and selects ModelType.UserDeck after the base Init lookup.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class UserDeckModelManager : ModelManager<UserDeckModelManager, UserDeckModel> {

        public UserDeckModelManager () {}

        protected override void Init () {
            base.Init ();
            m_CurrentModelType = ModelType.UserDeck;
        }

    }
}
