/*
 * Base for objects placed on a quest, which keeps the view handed to Init for subclasses to use.
 */
using UnityEngine;

namespace Tallafen.Quest
{
    /// <summary>
    /// @brief QUEST OBJECTのベースクラス.
    /// QUEST上に配置する物。
    /// </summary>
    [RequireComponent(typeof(Animation))]
    public class QuestObjectBase : Common.SlideListEventListener
    {
        protected ViewBase<QuestController> dex;

        public QuestObjectBase()
        {
        }

        /// <summary>
        /// Must run before a subclass reads the view field.
        /// </summary>
        public void Init(ViewBase<QuestController> view)
        {
            this.dex = view;
        }
    }
}
