/*
 * Shows one character portrait for an ending slot. SetUp takes the meta with the serialized
 * number, and m_CharaNumber chooses its first, second or centre character field; any other number
 * draws nothing. SetCharaImage loads the texture, wraps it in a sprite pivoted at the bottom
 * centre, and mirrors it with a 180° Y rotation when reversed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Episode {
    public class Ending_Chara : MonoBehaviour {

        [SerializeField]
        private int m_EndingMetaNumebr;
        [SerializeField]
        private int m_CharaNumber; // キャラ番号1, 2, 3 で代入
        [SerializeField]
        private SpriteRenderer m_SpriteRenderer;

        public void SetUp(Dictionary<int, EndingMeta> endingMetaMap) {
            if (!endingMetaMap.ContainsKey(m_EndingMetaNumebr)) {
                return;
            }

            var endingMeta = endingMetaMap[m_EndingMetaNumebr];
            if (m_CharaNumber == 1) {
                SetCharaImage(endingMeta.picChara1Id, endingMeta.picChara1FaceTypeId, endingMeta.picChara1ImageTypeId,endingMeta.picChara1Reverse);
            }
            else if (m_CharaNumber == 2) {
                SetCharaImage(endingMeta.picChara2Id, endingMeta.picChara2FaceTypeId, endingMeta.picChara2ImageTypeId, endingMeta.picChara2Reverse);
            }
            else if (m_CharaNumber == 3) {
                SetCharaImage(endingMeta.picCharaCenterId, endingMeta.picCharaCenterFaceTypeId, endingMeta.picCharaCenterImageTypeId, endingMeta.picCharaCenterReverse);
            }
        }

        private void SetCharaImage(string charaId, string faceTypeId, int imageTypeId, bool isReverse) {
            // A "none" id or an empty id returns early, leaving the sprite and rotation as they
            // were.
            if (charaId == EpisodeSceneStoryCharacter.CHARA_ID_NONE || string.IsNullOrEmpty(charaId)) {
                return;
            }
            // The image id joins the three parts with underscores, in the form
            // "{charaId}_{faceTypeId}_{imageTypeId}".
            var imageId = string.Format("{0}_{1}_{2}", charaId, faceTypeId, imageTypeId);
            var texture = AstHelper.LoadFromEpisodeCharacterAsTexture2D(Ast.EpisodeCharacter, charaId, imageId);
            var rect = new Rect(0, 0, texture.width, texture.height);
            var pivot = new Vector2(0.5f, 0);
            // A pivot of (0.5, 0) anchors the sprite at its bottom centre. At 1 pixel per unit, a
            // 512-pixel-tall texture spans 512 world units.
            m_SpriteRenderer.sprite = Sprite.Create(texture, rect, pivot, 1f);

            float rotateY = isReverse ? 180 : 0;
            transform.localRotation = Quaternion.Euler(0, rotateY, 0);
        }
    }

}
