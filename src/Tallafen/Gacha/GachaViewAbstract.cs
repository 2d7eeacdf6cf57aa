/*
 * Base class for the gacha screens. Init binds the view to its GachaController and hides it, Open
 * and Close toggle the GameObject, and Dispatch forwards input to the view's EventDispatcher.
 * Lightmaps come from the inspector texture list and are applied both at Init and at every Open.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Gacha
{
	public abstract class GachaViewAbstract : MonoBehaviour 
	{
		#region serializeField
		
		[SerializeField]
		protected EventDispatcher m_EventDispatcher;
		
		#endregion
		
		protected GachaController m_GachaController;
		
		[SerializeField]
		protected List< Texture2D > m_LightMapsTextures;
		
		#region public
		
		public virtual void Init( GachaController gachaController )
		{
			m_GachaController = gachaController;
			SetLightmaps();
			gameObject.SetActive( false );
		}
		
		protected void SetLightmaps()
		{
			// Builds one LightmapData per texture, set as the far lightmap only, and replaces the
			// scene-wide LightmapSettings.lightmaps; an empty list leaves the scene with no
			// lightmaps.
			LightmapData[] lightmaps = new LightmapData[ m_LightMapsTextures.Count ];
			for( int i = 0; i < m_LightMapsTextures.Count; i ++ )
			{
				Texture2D lightMap = m_LightMapsTextures[ i ];
				LightmapData lightmap = new LightmapData();
				lightmap.lightmapFar = lightMap;
				lightmaps[ i ] = lightmap;
			}
			LightmapSettings.lightmaps = lightmaps;
		}
		
		public virtual void Open()
		{
			// 上書きされることがあるので毎回ライトマップをセットしてる.
			SetLightmaps();
			gameObject.SetActive( true );
		}
		
		public virtual void Close()
		{
			gameObject.SetActive( false );
		}
		
		public virtual void OnTouchBackButton()
		{
			// Stub.
		}
		
		public virtual bool Dispatch()
		{
			// Returns whether the dispatcher handled an event, and false when no dispatcher is
			// assigned.
			if( m_EventDispatcher != null ){
				return m_EventDispatcher.DispatchEvent();
			}
			return false;
		}
		
		#endregion
	}
}
