/*
 * Holds a scene's template id, title, section title and skip flag in protected fields, each read
 * and written through a plain property with no checks, as a subtype of EpisodeSceneBody.
 */
namespace Tallafen.Episode
{
    using UnityEngine;

    public class EpisodeSceneTitle : EpisodeSceneBody
    {
        protected int m_templateId;

        protected string m_title;

        protected string m_sectionTitle;

        protected bool m_canSkip;

        public int templateId
        {
            get
            {
                return m_templateId;
            }

            set
            {
                m_templateId = value;
            }
        }

        public string title
        {
            get
            {
                return m_title;
            }

            set
            {
                m_title = value;
            }
        }

        public string sectionTitle
        {
            get
            {
                return m_sectionTitle;
            }

            set
            {
                m_sectionTitle = value;
            }
        }

        /// <summary>
        /// Only stored here; nothing in this class reads the flag to change behaviour.
        /// </summary>
        public bool canSkip
        {
            get
            {
                return m_canSkip;
            }

            set
            {
                m_canSkip = value;
            }
        }
    }
}
