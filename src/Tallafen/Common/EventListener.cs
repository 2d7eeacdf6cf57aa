/*
 * Abstract base component that declares the four touch callbacks, each given an
 * EventDispatcher.MousePosition, which every concrete listener must implement.
 */
using UnityEngine;

namespace Tallafen.Common
{
	public abstract class EventListener : MonoBehaviour
	{
		/**
		 * Overrides
		 * 
		 */

		public abstract void OnTouchStart(EventDispatcher.MousePosition mPos);
		public abstract void OnTouchMove(EventDispatcher.MousePosition mPos);
		public abstract void OnTouchEnd(EventDispatcher.MousePosition mPos);
		public abstract void OnTouch(EventDispatcher.MousePosition mPos);
	}
}
