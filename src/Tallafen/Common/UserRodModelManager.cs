/*
 * Binds UserRodModel to the singleton and selects ModelType.UserRod after the base Init lookup.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class UserRodModelManager : ModelManager<UserRodModelManager, UserRodModel> {

        public UserRodModelManager () {}

        protected override void Init () {
            base.Init ();
            m_CurrentModelType = ModelType.UserRod;
        }

    }
}
