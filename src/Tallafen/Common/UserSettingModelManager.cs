/*
 * Binds UserSettingModel to the singleton; selecting UserSetting makes Json assignments call
 * App.UpdateSettingData.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class UserSettingModelManager : ModelManager<UserSettingModelManager, UserSettingModel> {

        public UserSettingModelManager () {}

        protected override void Init () {
            base.Init ();
            m_CurrentModelType = ModelType.UserSetting;
        }

    }
}
