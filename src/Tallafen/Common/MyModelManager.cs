/*
 * Binds MyModel to the singleton; selecting My makes Json assignments call UpdateHeaderData.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class MyModelManager : ModelManager<MyModelManager, MyModel> {

        public MyModelManager () {}

        protected override void Init () {
            base.Init ();
            m_CurrentModelType = ModelType.My;
        }

    }
}
