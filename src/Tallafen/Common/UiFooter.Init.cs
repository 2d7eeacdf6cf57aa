using UnityEngine;

namespace Tallafen.Common
{
	public partial class UiFooter
	{
		//------------------------------------------------------
		// 初期化処理
		//------------------------------------------------------
		/// <summary>
		/// Each menu has its button in a child named after the menu: FarmButton, QuestButton,
		/// UnitButton, GachaButton and StatusButton.
		/// </summary>
		public void Init(UiController controller)
		{
			this.m_Controller = controller;
			this.m_Animator = this.GetComponent<Animator>();

			this.m_FooterButtonDict.Clear();
			foreach (UiController.MenuType type in System.Enum.GetValues(typeof(UiController.MenuType)))
			{
				UiFooterButton button = transform.FindChild(type.ToString() + "Button").GetComponent<UiFooterButton>();
				button.Init(this, type);
				this.m_FooterButtonDict.Add(type, button);
			}
		}
	}
}
