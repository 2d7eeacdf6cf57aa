/*
 * Makes a touchable object act as a button. On touch start it restarts an "Open" animation and, if
 * highlighting is on, swaps its sprite or border to the atlas element named like the current one
 * plus "On". On touch end it queues "Close" and swaps back by stripping a trailing "On". Awake
 * must run first so the highlight target is known. The touch callbacks are overrides of the
 * inherited EventListener.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using Tallafen.Common;

namespace Tallafen.Community
{
	[RequireComponent(typeof(Animation))]
	public class CommunityButton : EventListener
	{
		enum SpriteType
		{
			Sprite,
			Border,
		}
		[SerializeField]
		bool useAnimation = true;
		[SerializeField]
		bool useHighlight = false;
		[SerializeField]
		bool useSound = false;
		[SerializeField]
		int m_soundId;
		SpriteType m_spriteType;
		exSprite m_sprite;
		exSpriteBorder m_border;

		void Awake()
		{
			// The highlight target is only looked up when highlighting is used; an exSprite wins
			// over an exSpriteBorder when both are present.
			if( useHighlight )
			{
				m_sprite = GetComponent<exSprite>();
				if( m_sprite )
				{
					m_spriteType = SpriteType.Sprite;
					return;
				}
				m_border = GetComponent<exSpriteBorder>();
				if( m_border )
				{
					m_spriteType = SpriteType.Border;
					return;
				}
			}
		}

		void OnEnable()
		{
			// Puts the scale back to one on every enable, discarding whatever scale the object was
			// left at.
			transform.localScale = Vector3.one;
		}

		public override void OnTouchStart( EventDispatcher.MousePosition mPos )
		{
			if( useAnimation )
			{
				// Stopping first makes "Open" restart from its beginning even if it is already
				// playing.
				animation.Stop();
				animation.Play( "Open" );
			}
			if( useHighlight )
			{
				exAtlas atlas = null;
				string index = string.Empty;
				switch( m_spriteType )
				{
				case SpriteType.Sprite:
				{
					atlas = m_sprite.atlas;
					index = atlas.elements[m_sprite.index].name;
					index += "On";
					m_sprite.SetSprite( atlas, atlas.GetIndexByName( index ), false );
					break;
				}
				case SpriteType.Border:
				{
					atlas = m_border.atlas;
					index = atlas.elements[m_border.index].name;
					index += "On";
					m_border.SetBorder( m_border.guiBorder, atlas, atlas.GetIndexByName( index ) );

					break;
				}

				}
			}
		}

		public override void OnTouchMove( EventDispatcher.MousePosition mPos )
		{
		}

		public override void OnTouchEnd( EventDispatcher.MousePosition mPos )
		{
			if( useAnimation )
			{
				// PlayQueued lets a running "Open" finish before "Close" starts.
				animation.PlayQueued( "Close" );
			}
			if( useHighlight )
			{
				exAtlas atlas = null;
				string index = string.Empty;
				switch( m_spriteType )
				{
				case SpriteType.Sprite:
				{
					atlas = m_sprite.atlas;
					index = atlas.elements[m_sprite.index].name;
					// The "$" anchor removes "On" only at the end of the name, so "BtnOn" becomes
					// "Btn" and a name without the suffix is looked up unchanged.
					index = Regex.Replace( index, "On$", string.Empty );
					m_sprite.SetSprite( atlas, atlas.GetIndexByName( index ), false );
					break;
				}
				case SpriteType.Border:
				{
					atlas = m_border.atlas;
					index = atlas.elements[m_border.index].name;
					index = Regex.Replace( index, "On$", string.Empty );
					m_border.SetBorder( m_border.guiBorder, atlas, atlas.GetIndexByName( index ) );

					break;
				}

				}
			}
		}

		public override void OnTouch( EventDispatcher.MousePosition mPos )
		{
			// Sound 1 is played unless useSound selects the configured m_soundId instead.
			int se = 1;

			if( useSound )
				se = m_soundId;
			App.PlaySound( se, 1f, false );
		}

	}
}
