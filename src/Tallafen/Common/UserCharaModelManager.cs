/*
 * Binds UserCharaModel to the singleton and selects ModelType.UserChara after the base Init
 * lookup.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class UserCharaModelManager : ModelManager<UserCharaModelManager, UserCharaModel> {

        public UserCharaModelManager () {}

        protected override void Init () {
            base.Init ();
            m_CurrentModelType = ModelType.UserChara;
        }

    }
}
