/*
 * Loads an episode background texture by id and type, wraps the whole texture in a centred sprite
 * at one pixel per unit, and assigns it to the given object's SpriteRenderer.
 */
namespace Tallafen.Episode
{
    using UnityEngine;

    public class EpisodeUtil
    {
        public static void SetBackgroundImage(GameObject gameObject, string bgId, string bgType)
        {
            Texture2D tex = AstHelper.LoadFromEpisodeBackgroundAsTexture2D(Ast.EpisodeBackground, bgId, bgType);
            Rect rect = new Rect(0f, 0f, tex.width, tex.height);
            Vector2 pivot = new Vector2(0.5f, 0.5f);
            Sprite sprite = Sprite.Create(tex, rect, pivot, 1f);

            SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>();
            renderer.sprite = sprite;
        }
    }
}
