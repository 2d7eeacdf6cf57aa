namespace Tallafen.Farm {
    /// <summary>
    /// The achievement behind one challenge board: the challenge id and the key that the device's
    /// game service (NetworkNative.unlockAchievement) knows it by.
    /// </summary>
    public class AchievementModel {
        public int id;
        public string key;
    }
}
