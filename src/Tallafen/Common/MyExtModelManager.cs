/*
 * Binds MyExtModel to the singleton; selecting MyExt makes Json assignments call
 * UpdateHeaderExtData.
 */
using UnityEngine;


namespace Tallafen.Common {
    public class MyExtModelManager : ModelManager<MyExtModelManager, MyExtModel> {

        public MyExtModelManager () {}

        protected override void Init () {
            base.Init ();
            m_CurrentModelType = ModelType.MyExt;
        }

    }
}
