/*
 * Groups the quest, status and unit controllers assigned in the inspector into one serializable
 * holder, and calls that holder's InitAll when the component starts.
 */
using UnityEngine;


using Tallafen.Common;
using Tallafen.Units;
using Tallafen.Quest;

namespace Tallafen.Menus
{
	public class MenusController : MonoBehaviour
	{
		private enum ControllerType
		{
			FRIEND,
			QUEST,
			STATUS,
			UNIT,
		};

		[System.Serializable]
		private class Controllers {
			public QuestController quest;

			public Tallafen.Status.StatusController status;

			public UnitController unit;

			public void InitAll()
			{

			}

			public void CloseAll()
			{

			}

			public void OpenAll()
			{

			}
		}
		[SerializeField] private Controllers controllers;

		private void Start ()
		{
	            controllers.InitAll( );
		}
	}
}
