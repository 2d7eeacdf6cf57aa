/*
 * Overrides all four touch handlers with empty bodies, so touch start, move, end and tap events
 * reaching this listener do nothing.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Common
{
	public class webViewBackground : EventListener
	{
		public override void OnTouchStart(EventDispatcher.MousePosition mPos)
		{
	
		}

		public override void OnTouchMove(EventDispatcher.MousePosition mPos)
		{

		}

		public override void OnTouchEnd(EventDispatcher.MousePosition mPos)
		{
	
		}

		public override void OnTouch(EventDispatcher.MousePosition mPos)
		{
	
		}
	}
}
