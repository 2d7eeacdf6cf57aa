/*
 * A component that only holds a four-level camera shake enum.
 */
using UnityEngine;


public class BattleSkillCamera : MonoBehaviour {
    public enum ShakeType
    {
        None,
        Small,
        Middle,
        Large,
    };
}
