/*
 * Binds InfoModel to the generic singleton; Init runs the base UiController lookup, then selects
 * ModelType.Info.
 */
using UnityEngine;

namespace Tallafen.Common {
    public class InfoModelManager : ModelManager<InfoModelManager, InfoModel> {

        public InfoModelManager () {}

        protected override void Init () {
            base.Init ();
            m_CurrentModelType = ModelType.Info;
        }

    }
}
