/*
 * Gives touch feedback for a button. On press it restarts the "Open" animation and, when
 * highlighting is on, swaps to the atlas element whose name is the current one plus "On". On
 * release it queues "Close" and swaps back by removing a trailing "On". Awake decides once which
 * sprite component to drive, and a completed touch plays a sound cue.
 */
using UnityEngine;
using System;
using Tallafen.Units;
using Tallafen.Common;
using System.Text.RegularExpressions;

namespace Tallafen.Units
{
    [RequireComponent(typeof(Animation))]
    public class CharaButton : EventListener
    {
        private enum SpriteType
        {
            Sprite,
            Border
        }

        [SerializeField]
        private bool useHighlight;

        [SerializeField]
        private bool useAnimation = true;

        [SerializeField]
        private bool useSound;

        [SerializeField]
        private int m_soundId;

        private SpriteType m_spriteType;

        private exSprite m_sprite;

        private exSpriteBorder m_border;

        /// <summary>
        /// Looks for exSprite first, and for exSpriteBorder only if exSprite is absent. The choice
        /// is fixed for the object's lifetime, and nothing is looked up when useHighlight is false.
        /// </summary>
        private void Awake()
        {
            if (useHighlight)
            {
                m_sprite = GetComponent<exSprite>();

                if (m_sprite)
                {
                    m_spriteType = SpriteType.Sprite;
                    return;
                }

                m_border = GetComponent<exSpriteBorder>();

                if (m_border)
                {
                    m_spriteType = SpriteType.Border;
                    return;
                }
            }
        }

        /// <summary>
        /// Restores unit scale on every enable, discarding whatever scale the object had when it
        /// was disabled.
        /// </summary>
        private void OnEnable()
        {
            transform.localScale = Vector3.one;
        }

        public override void OnTouchStart(EventDispatcher.MousePosition mPos)
        {
            if (useAnimation)
            {
                // Stopping first makes a repeated press restart "Open" from the beginning.
                animation.Stop();
				animation.Play("Open");
            }
            
            if (useHighlight)
            {
                exAtlas atlas = null; 
                string spriteName = string.Empty;

                switch (m_spriteType)
                {
                    case SpriteType.Sprite:
                        atlas = m_sprite.atlas;
                        // Example: element "btnOk" becomes "btnOkOn". That name must exist in the
                        // same atlas for GetIndexByName to find it.
                        spriteName = atlas.elements[m_sprite.index].name;
                        spriteName += "On";
                        m_sprite.SetSprite(atlas, atlas.GetIndexByName(spriteName), false);
                        break;
                    case SpriteType.Border:
                        atlas = m_border.atlas;
                        spriteName = atlas.elements[m_border.index].name;
                        spriteName += "On";
                        m_border.SetBorder(m_border.guiBorder, atlas, atlas.GetIndexByName(spriteName) );
                        break;
                }
            }
        }

        public override void OnTouchMove(EventDispatcher.MousePosition mPos)
        {
        }

        public override void OnTouchEnd(EventDispatcher.MousePosition mPos)
        {
            if (useAnimation)
            {
				// Queued rather than played, so "Close" starts only after the running "Open"
				// finishes.
				animation.PlayQueued("Close");
            }
            
            if (useHighlight)
            {
                exAtlas atlas = null;
                string spriteName = string.Empty; 

                switch (m_spriteType)
                {
                    case SpriteType.Sprite:
                        atlas = m_sprite.atlas;
                        spriteName = atlas.elements[m_sprite.index].name;
                        // The $ anchor strips "On" only at the end, so "btnOkOn" becomes "btnOk".
                        // A name without that suffix is left unchanged, and the same element is
                        // set again.
                        spriteName = Regex.Replace(spriteName, "On$", string.Empty);
                        m_sprite.SetSprite(atlas, atlas.GetIndexByName(spriteName), false);
                        break;
                    case SpriteType.Border:
                        atlas = m_border.atlas;
                        spriteName = atlas.elements[m_border.index].name;
                        spriteName = Regex.Replace(spriteName, "On$", string.Empty);
                        m_border.SetBorder(m_border.guiBorder, atlas, atlas.GetIndexByName(spriteName) );
                        break;
                }
            }
        }

        public override void OnTouch(EventDispatcher.MousePosition mPos)
        {
            // Cue sheet 1 is the default, and m_soundId replaces it only when useSound is set.
            int cueSheetId = 1;

            if (useSound)
            {
                cueSheetId = m_soundId;
            }

            App.PlaySound(cueSheetId, 1.0f, false);
        }
    }
}
