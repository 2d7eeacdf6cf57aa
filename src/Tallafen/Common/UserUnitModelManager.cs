/*
 * Binds UserUnitModel to the singleton and selects ModelType.UserUnit after the base Init lookup.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class UserUnitModelManager : ModelManager<UserUnitModelManager, UserUnitModel> {

        public UserUnitModelManager () {}

        protected override void Init () {
            base.Init ();
            m_CurrentModelType = ModelType.UserUnit;
        }

    }
}
