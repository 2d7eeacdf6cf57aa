/*
 * Response model for the co-op stage list. result.stages carries CoopStage entries and stays null
 * until assigned, while RequestStageList holds the endpoint path.
 */
using System.Collections.Generic;
using Tallafen.Quest;

namespace Tallafen.Common
{
    public class CoopStageListModel : BaseModel
    {
        public Param result = new Param();

        public class Param
        {
            public List<CoopStageModel.CoopStage> stages;
        }

        public class RequestStageList
        {
            public static string path = "coop/stage-list";
        }
    }
}
