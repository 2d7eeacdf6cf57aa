/*
 * Binds UserItemModel to the singleton and selects ModelType.UserItem after the base Init lookup.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class UserItemModelManager : ModelManager<UserItemModelManager, UserItemModel> {

        public UserItemModelManager () {}

        protected override void Init () {
            base.Init ();
            m_CurrentModelType = ModelType.UserItem;
        }

    }
}
