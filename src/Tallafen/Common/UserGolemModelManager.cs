/*
 * Binds UserGolemModel to the singleton and selects ModelType.UserGolem after the base Init
 * lookup.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class UserGolemModelManager : ModelManager<UserGolemModelManager, UserGolemModel> {

        public UserGolemModelManager () {}

        protected override void Init () {
            base.Init ();
            m_CurrentModelType = ModelType.UserGolem;
        }

    }
}
