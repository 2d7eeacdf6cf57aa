/*
 * Exposes a CoopOperationQueue through the static SharedQueue, assigned in Awake. It is null
 * before any Awake runs, and each later Awake replaces it.
 */
namespace Tallafen.Coop
{
    /*
     * 協力プレイシステム用のOperationQueue
     */
    public class CoopOperationQueue : OperationQueue
    {
        private static CoopOperationQueue _sharedQueue;
        public static CoopOperationQueue SharedQueue { get { return _sharedQueue; } }

        private void Awake()
        {
            _sharedQueue = GetComponent<CoopOperationQueue>();
        }
    }
}
