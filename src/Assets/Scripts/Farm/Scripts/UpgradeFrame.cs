/*
 * Shows the upgrade cost panel and gates the upgrade request. SetData or SetMax fill the mana and
 * golem cost widgets and record whether the upgrade is affordable or the unit is at max.
 * OnTouchUpgradeButton reads those flags and either opens a popup or forwards the request to
 * GolemInfo. Init must run first with the owning GolemInfo, whose LabView supplies the tutorial
 * and in-progress flags.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	public class UpgradeFrame : MonoBehaviour
	{
		exSpriteBorder m_Frame;
		UpgradeGolemCost m_GolemCost;
		UpgradeManaCost m_ManaCost;
		UpgradeButton m_UpgradeButton;
		bool m_EnableUpgrade;
		bool m_IsMax;
		GolemInfo m_GolemInfo;

		public Transform UpgradeBtnTrans { get { return m_UpgradeButton.transform; } }

		public void Init(GolemInfo golemInfo)
		{
			m_GolemInfo = golemInfo;
			m_Frame = GetComponent<exSpriteBorder>();
			m_GolemCost = transform.FindChild("GolemCost").GetComponent<UpgradeGolemCost>();
			m_GolemCost.Init();
			m_ManaCost = transform.FindChild("ManaCost").GetComponent<UpgradeManaCost>();
			m_ManaCost.Init();
			m_UpgradeButton = transform.FindChild("UpgradeButton").GetComponent<UpgradeButton>();
			m_UpgradeButton.Init();
			UpdateButtonState(false);
		}

		public void SetMax()
		{
			m_ManaCost.SetMax();
			m_GolemCost.SetMax();
			UpdateButtonState(false);
			m_IsMax = true;
		}

		public void SetIcon(string textureName)
		{
			m_GolemCost.SetIcon(textureName);
		}

		public void SetData(int nowMana, int needMana, int nowGolem, int needGolem)
		{
			m_ManaCost.SetCost(needMana, nowMana);
			m_GolemCost.SetCost(needGolem, nowGolem);

			// The upgrade is affordable only when both held amounts reach their costs, and an
			// equal amount counts. For example, 100 held against 100 needed enables the button.
			if (nowMana < needMana || nowGolem < needGolem)
			{
				UpdateButtonState(false);
			}
			else
			{
				UpdateButtonState(true);
			}
			// The frame is reused across units, so the max flag from a previous unit must be
			// cleared here.
			m_IsMax = false;
		}

		void UpdateButtonState(bool isEnable)
		{
			m_EnableUpgrade = isEnable;

			if ( m_GolemInfo.LabView.FarmController.IsGolemUpgradeTutorial ) {
                m_UpgradeButton.SetEnable(true);
            }

			if (m_EnableUpgrade)
			{
				m_UpgradeButton.SetEnable(true);
			}else{
				m_UpgradeButton.SetEnable(false);
			}
		}

		public void Show()
		{
			m_UpgradeButton.SetEnableCollider(true);

			if ( m_GolemInfo.LabView.FarmController.IsGolemUpgradeTutorial ) {
                m_UpgradeButton.SetEnable(true);
            }
		}

		public void Hide()
		{
			// Hiding disables only the collider. The button keeps its style.
			m_UpgradeButton.SetEnableCollider(false);
		}

		public void SetAlphaColor(float alpha)
		{
			m_Frame.color = new Color(m_Frame.color.r, m_Frame.color.g, m_Frame.color.b, alpha);
			m_UpgradeButton.SetAlphaColor(alpha);
			m_GolemCost.SetAlphaColor(alpha);
			m_ManaCost.SetAlphaColor(alpha);
		}

		public void OnTouchUpgradeButton()
		{
            // Touches are ignored while an upgrade is running. During the golem upgrade tutorial,
            // the max and affordability checks are skipped and the request goes straight through.
            if (m_GolemInfo.LabView.IsUpgradeProcess)
                return;

            if ( m_GolemInfo.LabView.FarmController.IsGolemUpgradeTutorial ) {
                m_GolemInfo.OnTouchUpgradeButton();
                return;
            }
			
			// Max is checked before affordability, so a max-level unit always gets the max
			// message.
			if (m_IsMax)
			{
				Tallafen.Common.PopupBase<Tallafen.Common.PopupDialog>.I.OpenOk(Util.Translate("FARM_LAB_UPGRADE_MAX"), (type)=> {
					
				});
				return;
			}

			if (!m_EnableUpgrade)
			{
				Tallafen.Common.PopupBase<Tallafen.Common.PopupDialog>.I.OpenOk(Util.Translate("FARM_LAB_UPGRADE_NOT_ENOUGH"), (type)=> {

				});
				return;
			}

			m_GolemInfo.OnTouchUpgradeButton();
		}
	}
}
