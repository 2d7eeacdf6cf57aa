/*
 * Wraps the CoopStage record: stage id, level, title, and new and clear flags.
 */
using Tallafen.Quest;

namespace Tallafen.Common
{
    public class CoopStageModel : BaseModel
    {
        public class CoopStage
        {
            public int id;
            public int level;
            public string title;
            public bool newFlg;
            public bool clearFlg;
        }
    }
}
