/*
 * Places this object relative to a chosen horizontal and vertical anchor of a
 * BattleFlexibleScreen's logical area. Refresh is called by the screen with its current size. The
 * offset in `position` is measured inward from the chosen edge, then scaled by the screen's unit
 * into local position.
 */
using System;
using Tallafen.Battle;
using UnityEngine;

namespace Tallafen.Battle
{
    [ExecuteInEditMode]
    public class BattleFlexibleOrigin : MonoBehaviour
    {
        [SerializeField]
        public Origin origin = new Origin();

		[SerializeField]
		public Vector2 position = Vector2.zero;
		
		[Serializable]
		public class Origin
		{
			public OriginX x = OriginX.Center;
			public OriginY y = OriginY.Center;
		}
		
		public enum OriginX
		{
			Left,
			Center,
			Right,
		}
		
		public enum OriginY
		{
			Top,
			Center,
			Bottom,
		}
		
		public void Refresh(BattleFlexibleScreen flexibleScreen)
		{
	        AdjustPosition(flexibleScreen);
		}

		private void AdjustPosition(BattleFlexibleScreen flexibleScreen)
		{
			Vector3 vec = Vector3.zero;

			switch(this.origin.x)
			{
			case OriginX.Left:
				// Example: screen x 100 and position.x 10 give -50 + 10 = -40, which the unit 6.4
				// turns into -256.
				vec.x = -(flexibleScreen.x/2) + this.position.x;
				break;
			case OriginX.Center:
				vec.x = this.position.x;
				break;
			case OriginX.Right:
				vec.x =  (flexibleScreen.x/2) - this.position.x;
				break;
			}
			
			switch(this.origin.y)
			{
			case OriginY.Top:
				// Y goes up in local space, so a Top offset moves the object down from the top
				// edge.
				vec.y =  (flexibleScreen.y/2) - this.position.y;
				break;
			case OriginY.Center:
				vec.y = this.position.y;
				break;
			case OriginY.Bottom:
				vec.y = -(flexibleScreen.y/2) + this.position.y;
				break;
			}

			vec *= flexibleScreen.unit;
			// Z is taken from the current local position after scaling, so depth is never changed.
			vec.z = this.transform.localPosition.z;
			
			this.transform.localPosition = vec;
		}
    }
}
