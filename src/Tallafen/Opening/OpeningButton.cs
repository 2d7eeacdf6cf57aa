using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Opening
{
	/// <summary>
	/// Buttons of the opening screens: a child with a collider whose EventHandler sends fn to the
	/// view when touched.
	/// </summary>
	public static class OpeningButton
	{
		public static GameObject Create( Transform parent, string name, string fn )
		{
			Transform trans = parent.FindChild( name );
			GameObject button = trans != null ? trans.gameObject : new GameObject( name );
			button.transform.parent = parent;

			if ( button.GetComponent<Collider>() == null )
			{
				button.AddComponent<BoxCollider>();
			}
			EventHandler handler = button.GetComponent<EventHandler>();
			if ( handler == null )
			{
				handler = button.AddComponent<EventHandler>();
			}
			handler.controller = parent.gameObject;
			handler.fn = fn;
			return button;
		}
	}
}
