/*
 * Shows the rank-up effect. Init draws the old and new levels as digit meshes, Show turns on the
 * effect, its camera and its sound, and Hide turns them off. Each level uses one of three prepared
 * digit groups, for one, two or three digits. Each digit mesh gets the material at the index of
 * its digit value.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Farm
{
	public class RankUp : MonoBehaviour {
		[SerializeField] private GameObject m_kamifubuki;
		[SerializeField] private GameObject m_back;
		[SerializeField] private Camera m_rankUpCamera;
		/// <summary>
		/// Indexed by digit value, so it needs an entry for each digit from 0 to 9 that can appear.
		/// </summary>
		[SerializeField] private List<Material> m_numberMaterials;
		/// <summary>
		/// Digit groups for one-, two- and three-digit levels; for those lengths Init activates
		/// only the group that matches.
		/// </summary>
		[SerializeField] private GameObject m_before1;
		[SerializeField] private GameObject m_before10;
		[SerializeField] private GameObject m_before100;
		
		[SerializeField] private GameObject m_after1;
		[SerializeField] private GameObject m_after10;
		[SerializeField] private GameObject m_after100;

		// Use this for initialization
		public void  Init(int beforeLevel, int afterLevel ) {
			// The case is chosen by the level's decimal length. Lengths other than one to three
			// match no case and leave all groups as they were.
			switch (beforeLevel.ToString().Length)
			{
				case 1:
				{
					GameObject before = m_before1;
					before.transform.FindChild("up_before1").GetComponent<MeshRenderer>().material = m_numberMaterials[beforeLevel];

					m_before1.SetActive(true);
					m_before10.SetActive(false);
					m_before100.SetActive(false);
					break;
				}
				case 2:
				{
					GameObject before = m_before10;
					// Example: 47 gives ones 7 and tens 4. The tens need no % 10 here, since 47 /
					// 10 is already a single digit.
					before.transform.FindChild("up_before1").GetComponent<MeshRenderer>().material = m_numberMaterials[beforeLevel % 10];
					before.transform.FindChild("up_before10").GetComponent<MeshRenderer>().material = m_numberMaterials[beforeLevel / 10];
					
					m_before1.SetActive(false);
					m_before10.SetActive(true);
					m_before100.SetActive(false);
					break;
				}
				case 3:
				{

					GameObject before = m_before100;
					// Example: 305 gives ones 305 % 10 = 5, tens (305 / 10) % 10 = 0 and hundreds
					// 305 / 100 = 3.
					before.transform.FindChild("up_before1").GetComponent<MeshRenderer>().material = m_numberMaterials[beforeLevel % 10];
					before.transform.FindChild("up_before10").GetComponent<MeshRenderer>().material = m_numberMaterials[(beforeLevel / 10) % 10];
					before.transform.FindChild("up_before100").GetComponent<MeshRenderer>().material = m_numberMaterials[beforeLevel / 100];
					
					m_before1.SetActive(false);
					m_before10.SetActive(false);
					m_before100.SetActive(true);
					break;
				}
			}

			// Uses the same digit mapping as above, applied to the new level and to the after
			// group's child meshes.
			switch (afterLevel.ToString().Length)
			{
				case 1:
				{
					GameObject after = m_after1;
					after.transform.FindChild("up_after1").GetComponent<MeshRenderer>().material = m_numberMaterials[afterLevel];
					
					m_after1.SetActive(true);
					m_after10.SetActive(false);
					m_after100.SetActive(false);
					break;
				}
				case 2:
				{
					GameObject after = m_after10;
					after.transform.FindChild("up_after1").GetComponent<MeshRenderer>().material = m_numberMaterials[afterLevel % 10];
					after.transform.FindChild("up_after10").GetComponent<MeshRenderer>().material = m_numberMaterials[afterLevel / 10];
					
					m_after1.SetActive(false);
					m_after10.SetActive(true);
					m_after100.SetActive(false);
					break;
				}
				case 3:
				{
					GameObject after = m_after100;
					after.transform.FindChild("up_after1").GetComponent<MeshRenderer>().material = m_numberMaterials[afterLevel % 10];
					after.transform.FindChild("up_after10").GetComponent<MeshRenderer>().material = m_numberMaterials[(afterLevel / 10 ) % 10];
					after.transform.FindChild("up_after100").GetComponent<MeshRenderer>().material = m_numberMaterials[afterLevel / 100];
					
					m_after1.SetActive(false);
					m_after10.SetActive(false);
					m_after100.SetActive(true);
					break;
				}
			}
			return;
		}
		
		/// <summary>
		/// Pauses BGM, plays the rank-up sound 0.3 s later and resumes BGM 5 s after Show, using
		/// timeouts.
		/// </summary>
		public void Show () 
		{
			m_kamifubuki.SetActive(true);
			m_back.SetActive(true);
			gameObject.SetActive(true);
			m_rankUpCamera.gameObject.SetActive(true);
			App.PauseBgm();
			Util.SetTimeout(() =>
			{
				App.PlaySound("FARM_RANK_UP");
			}, 0.3f);
			Util.SetTimeout(() =>
			{
				App.ResumeBgm();
			}, 5f);
		}
		
		/// <summary>
		/// Only deactivates the objects; it does not touch the BGM.
		/// </summary>
		public void Hide()
		{
			m_kamifubuki.SetActive(false);
			m_back.SetActive(false);
			gameObject.SetActive(false);
			m_rankUpCamera.gameObject.SetActive(false);
		}
	}
}
