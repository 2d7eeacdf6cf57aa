/*
 * Lists party characters with their voice actors for one half of the party, fading its TextMeshes
 * with m_Alpha as Ending_Cast does. SetUp splits the member list: FornMember takes the first
 * ceil(n/2) entries, and the other type takes the last floor(n/2), or the only entry when n is 1.
 * SetUpNameList keeps only members with a cv, writes them into the rows in order, and shows the
 * label only if something was written.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Episode {
    public class Ending_PartyCast : MonoBehaviour {

        [SerializeField]
        private float m_Alpha;

        [SerializeField]
        private List<GameObject> m_NameRowList;
        [SerializeField]
        private EndingDeckMemberType m_DeckMemberType;

        private TextMesh m_LabelTextMesh;
        private List<TextMesh> m_TextMeshList = new List<TextMesh>();
        private List<EndingCharaMeta> m_EndingCharaMetaList = new List<EndingCharaMeta>();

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

        private void Update() {
            foreach (var mesh in m_TextMeshList) {
                SetTextMeshAlpha(mesh, m_Alpha);
            }
        }

        public void SetUp(List<EndingCharaMeta> endingCharaMetaList) {
            m_EndingCharaMetaList = endingCharaMetaList;
            if (m_DeckMemberType == EndingDeckMemberType.FornMember) {
                // With n = 5, the front half gets 5 - 2 = 3 members starting at 0, which is
                // indices 0–2. The back half gets 2 members starting at 3, which is indices 3–4.
                // With n = 1, both halves get index 0. With n = 0, both get nothing.
                var memberNum = endingCharaMetaList.Count - Mathf.FloorToInt(endingCharaMetaList.Count / 2.0f);
                var startIndex = 0;
                SetUpNameList(memberNum, startIndex);
            }
            else {
                var memberNum = endingCharaMetaList.Count == 1 ? 1 : Mathf.FloorToInt(endingCharaMetaList.Count / 2.0f);
                var startIndex = endingCharaMetaList.Count - memberNum;
                SetUpNameList(memberNum, startIndex);
            }
        }

        private void SetUpNameList(int memberNum, int startIndex) {

            var charaMetaList = new List<EndingCharaMeta>();
            for (int i = startIndex; i < startIndex + memberNum; i++) {
                // SetUp always passes a range whose end is at most the list count, so every index
                // read in this loop is within the list.
                if (m_EndingCharaMetaList.Count <= (i - 1)) {
                    continue;
                }
                var meta = m_EndingCharaMetaList[i];
                // Members without a cv are dropped and the rest are packed. For example, A (cv), B
                // (no cv), C (cv) fill rows 0 and 1 with A and C.
                if (!string.IsNullOrEmpty(meta.cv) ) {
                    charaMetaList.Add(meta);
                }
            }

            bool isVisibleLabel = false;
            // Stops at whichever runs out first, rows or kept members. Unused rows keep the empty
            // text set in Awake.
            for (int i = 0; i < m_NameRowList.Count && i < charaMetaList.Count; i++) {
                var nameRow = m_NameRowList[i];
                var meta = charaMetaList[i];
                var nameMesh = nameRow.transform.FindChild("CharaName").GetComponent<TextMesh>();
                nameMesh.text = meta.name;
                // Same rule as the cast rows: a name longer than 7 characters is squeezed to 0.7
                // of its x scale.
                if (nameMesh.text.Length > 7) {
                    var scale = nameMesh.transform.localScale;
                    scale.x = 0.7f;
                    nameMesh.transform.localScale = scale;
                }

                var voiceTextMesh = nameRow.transform.FindChild("VoiceActor").GetComponent<TextMesh>();
                voiceTextMesh.text = meta.cv;

                if (!string.IsNullOrEmpty(nameMesh.text) || !string.IsNullOrEmpty(voiceTextMesh.text)) {
                    isVisibleLabel = true;
                }
            }
            if (m_LabelTextMesh != null) {
                // The label is hidden when no row received a name or a voice actor.
                m_LabelTextMesh.gameObject.SetActive(isVisibleLabel);
            }
        }

        static private void SetTextMeshAlpha(TextMesh mesh, float alpha) {
            var color = mesh.color;
            color.a = Mathf.Clamp01(alpha);
            mesh.color = color;
        }

    }

}
