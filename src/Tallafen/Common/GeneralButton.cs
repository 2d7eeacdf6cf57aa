using UnityEngine;

namespace Tallafen.Common
{
	/// <summary>
	/// Look of a standard button: buttonType picks the green, red or grey sprite of the
	/// exSpriteBorder on the same object. Only SetEnable touches the collider.
	/// </summary>
	public class GeneralButton : MonoBehaviour
	{
		public enum ButtonType
		{
			Positive,
			Negative,
			Disable,
		}

		[SerializeField]
		private ButtonType m_ButtonType = ButtonType.Positive;

		public ButtonType buttonType
		{
			get { return m_ButtonType; }
			set
			{
				m_ButtonType = value;
				UpdateSprite();
			}
		}

		/// <summary>
		/// Sets the look for the enabled or disabled state and switches the collider with it,
		/// unless keepCollider is set.
		/// </summary>
		public void SetEnable(bool isEnable, ButtonType enableType = ButtonType.Positive, ButtonType disableType = ButtonType.Disable, bool keepCollider = false)
		{
			buttonType = isEnable ? enableType : disableType;
			Collider col = GetComponent<Collider>();
			if (col != null && !keepCollider)
			{
				col.enabled = isEnable;
			}
		}

		private void UpdateSprite()
		{
			exSpriteBorder border = GetComponent<exSpriteBorder>();
			if (border == null || border.atlas == null)
			{
				return;
			}
			string spriteName = "ButtonLGreen";
			switch (m_ButtonType)
			{
			case ButtonType.Negative:
				spriteName = "ButtonLRed";
				break;
			case ButtonType.Disable:
				spriteName = "ButtonLGrey";
				break;
			}
			border.SetBorder(border.guiBorder, border.atlas, border.atlas.GetIndexByName(spriteName));
		}
	}
}
