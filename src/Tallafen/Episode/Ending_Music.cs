/*
 * Fades the music credits by copying the serialized alpha onto every child TextMesh found in
 * Awake, each frame. Unlike the cast components, it neither clamps the alpha nor clears the texts.
 */
using UnityEngine;

namespace Tallafen.Episode {
    public class Ending_Music : MonoBehaviour {

        [SerializeField] 
        private float m_Alpha;
        
        private TextMesh[] m_TextMeshList;

        private void Awake() {
            m_TextMeshList = GetComponentsInChildren<TextMesh>();
        }

        private void Update() {
            if (m_TextMeshList == null) {
                // Skips the loop if Update runs before Awake has collected the meshes.
                return;
            }

            foreach (TextMesh mesh in m_TextMeshList) {
                var color = mesh.color;
                color.a = m_Alpha;
                mesh.color = color;
            }
            
        }
    }

}
