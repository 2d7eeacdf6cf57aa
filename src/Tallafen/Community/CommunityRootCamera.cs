/*
 * Root screen camera that keeps the base pan and zoom, with empty hooks.
 */
using UnityEngine;

namespace Tallafen.Community
{
	public class CommunityRootCamera : CommunityCameraBase
	{
		protected override void OnInit()
		{
		}
		protected override void UpdateOverlay()
		{

		}


	}
}
