/*
 * Shows one icon per living enemy unit in PvP battles and masks the icons of units not currently
 * in the field. Init stores the controller and activates the panel only for PvP. ExecuteTurn
 * repeats the same refresh while the panel stays active, and either call hides the panel once no
 * enemy has hp above zero.
 */
namespace Tallafen.Battle
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	
	public class BattleUIEnemyCounts : MonoBehaviour
	{
		private BattleController m_battleController;

		[SerializeField]
		private List<BattleUIEnemyCount> m_enemyIcons;

		public void Init(BattleController battleController)
		{
			m_battleController = battleController;

			if (m_battleController.IsPvp)
			{
				gameObject.SetActive(true);

				var units = m_battleController.units
					.Where(u => u.battleSide == BattleSide.Enemy)
					.Where(u => u.hp > 0)
					.OrderBy(u => u.startNum)
					.ToList();

				if (units.Count <= 0)
				{
					gameObject.SetActive(false);
				}
				else
				{
					for (var i = 0; i < m_enemyIcons.Count; i++)
					{
						var icon = m_enemyIcons[i];
						// Icons beyond the number of living enemies are hidden.
						if (i >= units.Count)
						{
							icon.gameObject.SetActive(false);
							continue;
						}
						// Icons are filled from the end of the list sorted by startNum. With 3
						// living enemies, icon 0 shows the highest startNum and icon 2 the lowest.
						// With 5 enemies and 3 icons, icons 0 to 2 take list entries 4, 3 and 2,
						// so the two lowest startNums get no icon.
						var idx = units.Count - 1 - i;
						if (idx < 0 || idx >= units.Count)
						{
							continue;
						}
						var unit = units[idx];
						icon.gameObject.SetActive(true);
						icon.SetMask(unit.inField == false);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing until Init has set the controller, or once the panel is inactive.
		/// </summary>
		public void ExecuteTurn()
		{
			if (m_battleController != null && gameObject.activeInHierarchy)
			{
				var units = m_battleController.units
					.Where(u => u.battleSide == BattleSide.Enemy)
					.Where(u => u.hp > 0)
					.OrderBy(u => u.startNum)
					.ToList();

				if (units.Count <= 0)
				{
					gameObject.SetActive(false);
				}
				else
				{
					for (var i = 0; i < m_enemyIcons.Count; i++)
					{
						var icon = m_enemyIcons[i];
						if (i >= units.Count)
						{
							icon.gameObject.SetActive(false);
							continue;
						}
						var idx = units.Count - 1 - i;
						if (idx < 0 || idx >= units.Count)
						{
							continue;
						}
						var unit = units[idx];
						icon.gameObject.SetActive(true);
						icon.SetMask(unit.inField == false);
					}
				}
			}
		}

		void Start()
		{

		}

		void Update()
		{

		}
	}
}
