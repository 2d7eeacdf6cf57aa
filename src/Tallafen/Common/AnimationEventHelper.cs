/*
 * Lets a component play a tagged sound through App.PlaySound. An unknown tag throws from the tag
 * map lookup.
 */
using UnityEngine;

namespace Tallafen.Common {
    public class AnimationEventHelper : MonoBehaviour {
        public void PlaySound(string tag) {
            App.PlaySound(tag);
        }
    }
}
