/*
 * Holds one episode's data: id, section, number, story id, name and scene list, each a get/set
 * property over a private field with no checks. The two static strings name the background
 * variants passed to EpisodeUtil.SetBackgroundImage: empty for the default and "b" for the
 * alternate that Ending_Background uses for its sky layer.
 */
using System;
using System.Collections.Generic;

namespace Tallafen.Episode {
    public class Episode {
        public static String BACKGROUND_TYPE_DEFAULT = String.Empty;
        public static String BACKGROUND_TYPE_B = "b";

        private int m_id;
        private int m_sectionId;
        private int m_episodeNo;
        private int m_storyId;
        private String m_name;
        /// <summary>
        /// Not created by this class, so the scene list is null until something sets it.
        /// </summary>
        private List<EpisodeScene> m_episodeScenes;

        public int id {
            get {
                return this.m_id;
            }
            set {
                this.m_id = value;
            }
        }
        public int sectionId {
            get {
                return this.m_sectionId;
            }
            set {
                this.m_sectionId = value;
            }
        }
        public int episodeNo {
            get {
                return this.m_episodeNo;
            }
            set {
                this.m_episodeNo = value;
            }
        }
        public int storyId {
            get {
                return this.m_storyId;
            }
            set {
                this.m_storyId = value;
            }
        }
        public String name {
            get {
                return this.m_name;
            }
            set {
                this.m_name = value;
            }
        }
        public List<EpisodeScene> episodeScenes {
            get {
                return this.m_episodeScenes;
            }
            set {
                this.m_episodeScenes = value;
            }
        }
    }
}
