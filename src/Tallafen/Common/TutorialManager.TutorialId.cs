namespace Tallafen.Common
{
    public partial class TutorialManager
    {
        /// <summary>
        /// Farm tutorials named by what they teach.
        /// </summary>
        public enum TutorialId
        {
            HARVEST_AND_PURCHASE_1 = TUTORIAL_ID_FARM1,
            HARVEST_AND_PURCHASE_2 = TUTORIAL_ID_FARM2,
            GOLEM_UPGRADE = TUTORIAL_ID_FARM3,
            ARUGIRA_CHALLENGE = TUTORIAL_ID_FARM2,
        }
    }
}
