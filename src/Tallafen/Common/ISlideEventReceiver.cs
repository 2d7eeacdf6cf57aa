using UnityEngine;

namespace Tallafen.Common
{
	/// <summary>
	/// Receives drag movement from SlideEventView; GetObject lets the view drop receivers whose
	/// object has been destroyed.
	/// </summary>
	public interface ISlideEventReceiver
	{
		void OnMove(Vector2 move);
		Object GetObject();
	}
}
