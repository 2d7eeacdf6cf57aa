/*
 * Shows bust-up images for one half of the party, split the same way as Ending_PartyCast. Awake
 * makes every child mesh transparent through the material's "_TintColor". DrawDeckMembers finds
 * the child group whose name matches the member count, puts one texture on each of its renderers
 * in order and records those objects. Update then applies m_Alpha only to the recorded objects, so
 * unused meshes stay transparent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Episode {
    public class Ending_PartyMember : MonoBehaviour {

        [SerializeField] 
        private float m_Alpha;
        [SerializeField] 
        private EndingDeckMemberType m_DeckMemberType;

        [SerializeField] 
        private List<GameObject> m_UseMeshList = new List<GameObject>();

        private void Awake() {
          var charas = GetComponentsInChildren<MeshRenderer>();
          
          foreach(var chara in charas) {
              SetMeshAlpha(chara.gameObject, 0.0f);
          }
        }

        private void Update() {
            // Only meshes that received a texture in DrawDeckMembers are faded in.
            foreach (var chara in m_UseMeshList) {
                SetMeshAlpha(chara, m_Alpha);
            }
        }

        public void SetUp(List<EndingCharaMeta> endingCharaMetaList) {
            if (m_DeckMemberType == EndingDeckMemberType.FornMember) {
                var memberNum = endingCharaMetaList.Count - Mathf.FloorToInt(endingCharaMetaList.Count / 2.0f);
                var startIndex = 0;
                DrawDeckMembers(endingCharaMetaList, memberNum, startIndex);
            }
            else {
                var memberNum = endingCharaMetaList.Count == 1 ? 1 : Mathf.FloorToInt(endingCharaMetaList.Count / 2.0f);
                var startIndex = endingCharaMetaList.Count - memberNum;
                DrawDeckMembers(endingCharaMetaList, memberNum, startIndex);
            }
        }

        private void DrawDeckMembers(List<EndingCharaMeta> endingCharaMetaList, int memberNum, int startIndex) {
            foreach (var memberObject in transform) {
                // The third '_'-separated part of a child's name must equal the member count; with
                // 3 members, a name of the form "x_y_3" matches. A name with fewer than three
                // parts throws. Every matching child is filled.
                if ((memberObject as Transform).name.Split('_')[2] != memberNum.ToString()) {
                    continue;
                }
                int imageCounter = 0;
                // Renderers are used in the order GetComponentsInChildren returns them, which
                // includes the child's own renderer if it has one. A group with fewer renderers
                // than members throws when the counter passes its end.
                MeshRenderer[] memberChild = (memberObject as Transform).GetComponentsInChildren<MeshRenderer>();
                for (int i = startIndex; i < startIndex + memberNum; i++) {
                    if (endingCharaMetaList.Count <= (i - 1)) {
                        continue;
                    }
                    EndingCharaMeta charaMeta = endingCharaMetaList[i];
                    MeshRenderer charaObject = memberChild[imageCounter];
                    imageCounter++;

                    // Reading renderer.material gives this object its own material instance, so
                    // textures and tint changes affect only this mesh.
                    charaObject.renderer.material.mainTexture = AstHelper.LoadFromCharaAsTexture2D(Ast.Characters, charaMeta.charaImageId, AstHelper.CharactersType.BustUP);
                    m_UseMeshList.Add(charaObject.gameObject);
                }

            }
        }

        static private void SetMeshAlpha(GameObject chara, float alpha) {
            // Reads, changes and writes back "_TintColor", keeping RGB and clamping alpha to 0–1;
            // the shader must have that property.
            var color = chara.renderer.material.GetColor("_TintColor");
            color.a = Mathf.Clamp01(alpha);
            chara.renderer.material.SetColor("_TintColor", color);
        }
       
    }

}
