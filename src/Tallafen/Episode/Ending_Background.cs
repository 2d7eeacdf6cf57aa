/*
 * Sets up one ending background from the meta whose number matches its serialized field. It hides
 * itself when that meta has no bgId. An optional sky layer of type "b" is shown only for two
 * listed background ids and hidden otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Episode {
    public class Ending_Background : MonoBehaviour {

        [SerializeField]
        private int m_EndingMetaNumebr;
        [SerializeField]
        private GameObject m_SkyBg;

        public void SetUp(Dictionary<int,EndingMeta> endingMetaMap) {
            if (!endingMetaMap.ContainsKey(m_EndingMetaNumebr)) {
                // With no matching meta the object and its sky layer keep their prefab state.
                return;
            }

            var endingMeta = endingMetaMap[m_EndingMetaNumebr];

            if (endingMeta ==  null || string.IsNullOrEmpty(endingMeta.bgId)) {
                gameObject.SetActive(false);
            }
            else {
                EpisodeUtil.SetBackgroundImage(gameObject, endingMeta.bgId, Episode.BACKGROUND_TYPE_DEFAULT);
            }

            if (m_SkyBg != null) {
                // The sky layer is loaded only for bg0002 and bg0010; for any other id, or no
                // meta, it is deactivated.
                if (endingMeta != null && (endingMeta.bgId == "bg0002" || endingMeta.bgId == "bg0010")) {
                    EpisodeUtil.SetBackgroundImage(m_SkyBg, endingMeta.bgId, Episode.BACKGROUND_TYPE_B);
                }
                else {
                    m_SkyBg.gameObject.SetActive(false);
                }
            }
        }
    }

}
