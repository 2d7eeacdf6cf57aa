/*
 * A debug-tool MonoBehaviour whose Inspector-serialized fields select a unit model generator, a
 * unit type and a bone type. It also keeps a private list of GameObjects, and its constructor does
 * nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Battle;

namespace Tallafen.DebugTool
{
    public class ViewGolem : MonoBehaviour
    {
        // ==========================================================
        // UnityEditor Field
        // ==========================================================
        [SerializeField] private UnitModelGenerator m_UnitGenerator;
        /// <summary>
        /// Fencer is used unless the Inspector changes it.
        /// </summary>
        [SerializeField] private Unit.Type m_type = Unit.Type.Fencer;
        [SerializeField] private UnitModelBoneType m_bone = UnitModelBoneType.Human;

        // ==========================================================
        // Field
        // ==========================================================
        private List<GameObject> units = new List<GameObject>();

        public ViewGolem()
        {
        }
    }
}
