/*
 * Fills up to five cast rows (character name and voice actor) from one EndingMeta and fades every
 * child TextMesh with a serialized alpha. Awake gathers the meshes, clears all but the one named
 * "Label" and makes them transparent. Update then copies m_Alpha, clamped to 0–1, onto each mesh
 * every frame, so whatever changes m_Alpha drives the fade. SetUp writes the rows and shows the
 * label only when a row has text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Episode {
    public class Ending_Cast : MonoBehaviour {

        [SerializeField]
        private int m_EndingMetaNumebr;
        [SerializeField]
        private float m_Alpha;
        [SerializeField]
        private List<TextMesh> m_TextMeshList = new List<TextMesh>();

        private TextMesh m_LabelTextMesh;

        private void Awake() {
            var meshList = GetComponentsInChildren<TextMesh>();
            foreach (var mesh in meshList) {
                if (mesh.name == "Label") {
                    m_LabelTextMesh = mesh;
                }
                else {
                    mesh.text = string.Empty;
                }
                SetTextMeshAlpha(mesh, 0.0f);
                m_TextMeshList.Add(mesh);
            }
        }

        /// <summary>
        /// Runs every frame, overwriting any alpha set elsewhere, including the zero set in SetUp.
        /// </summary>
        private void Update() {
            foreach (var mesh in m_TextMeshList) {
                SetTextMeshAlpha(mesh, m_Alpha);
            }
        }

        public void SetUp(Dictionary<int,EndingMeta> endingMetaMap) {
            if (!endingMetaMap.ContainsKey(m_EndingMetaNumebr)) {
                return;
            }

            var endingMeta = endingMetaMap[m_EndingMetaNumebr];
            bool isVisibleLabel = false;
            // Rows 1 to 5, found by the paths "Row_i/CharaName" and "Row_i/VoiceActor"; a missing
            // row throws.
            for (int i = 1; i < 6; i++) {
                var nameMesh = transform.FindChild(string.Format("Row_{0}/CharaName", i)).GetComponent<TextMesh>();
                nameMesh.text = endingMeta.GetCharaName(i);
                SetTextMeshAlpha(nameMesh, 0.0f);
                // A name longer than 7 characters, for example 8, has its x scale set to 0.7.
                // Shorter names keep their current scale.
                if (nameMesh.text.Length > 7) {
                    var scale = nameMesh.transform.localScale;
                    scale.x = 0.7f;
                    nameMesh.transform.localScale = scale;
                }

                var voiceTextMesh = transform.FindChild(string.Format("Row_{0}/VoiceActor", i)).GetComponent<TextMesh>();
                voiceTextMesh.text = endingMeta.GetCharaVoice(i);
                SetTextMeshAlpha(voiceTextMesh, 0.0f);

                // The "Label" header stays visible if any one of the five rows has a name or a
                // voice actor, and is hidden otherwise.
                if (!string.IsNullOrEmpty(nameMesh.text) || !string.IsNullOrEmpty(voiceTextMesh.text)) {
                    isVisibleLabel = true;
                }
                
            }
           

            if (m_LabelTextMesh != null) {
                m_LabelTextMesh.gameObject.SetActive(isVisibleLabel);
            }
            

        }

        static private void SetTextMeshAlpha(TextMesh mesh, float alpha) {
            var color = mesh.color;
            // Clamp01 keeps alpha in 0–1, so for example 1.2 is stored as 1 and -0.3 as 0.
            color.a = Mathf.Clamp01(alpha);
            mesh.color = color;
        }
    }

}
