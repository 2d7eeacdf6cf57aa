/*
 * Holds a boss's editor-set identifiers, cut-in height, offset and display texts, and turns them
 * into a string-keyed dictionary for the level data.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LevelEditor
{
    /// <summary>
    /// ボス
    /// </summary>
    public class Boss : LevelEditorComponent
    {
        [SerializeField]
        private int eId;
        [SerializeField]
        private int cIId;
        [SerializeField]
        private float cutinY;
        [SerializeField]
        private string readyText;
        [SerializeField]
        private string appearText;
        [SerializeField]
        private string defeatedText;
        [SerializeField]
        private string dominateText;
        [SerializeField]
        private string skillText;
        [SerializeField]
        private string sokogekiText;
        [SerializeField]
        private string kisyuText;
        [SerializeField]
        public float bustUpOffsetY;
 
        /// <summary>
        /// Builds a new dictionary on each call and stores each value unchanged, under a key
        /// spelled the same as the field it comes from.
        /// </summary>
        protected override object SerializeImpl ()
        {
            Dictionary<string, object> ret = new Dictionary<string, object> ();
            ret ["eId"] = eId;
            ret ["cIId"] = cIId;
            ret ["cutinY"] = cutinY;
            ret ["readyText"] = readyText;
            ret ["appearText"] = appearText;
            ret ["defeatedText"] = defeatedText;
            ret ["skillText"] = skillText;
            ret ["sokogekiText"] = sokogekiText;
            ret ["kisyuText"] = kisyuText;
            ret ["bustUpOffsetY"] = bustUpOffsetY;
            return ret;
        }
    }
}
