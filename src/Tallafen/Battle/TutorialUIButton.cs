/*
 * Finds the tutorial button under a screen point, using the same camera choice and layer 18 ray as
 * BattleUIButton but its own static hit. It keeps no activation state or animation. It returns the
 * component itself, or null on a miss or on a collider without it.
 */
using System;
using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// Tutorial ui button.
	/// </summary>
	public class TutorialUIButton : MonoBehaviour
	{
		public enum Type : int
		{
			None = 0,

			MoveTarget = 1
			
		}
		
		[SerializeField]
		private Type m_type;
		
		private static Camera m_uiCamera = null;
		private static TutorialUIButton m_hitButton;
		public Type type
		{
			get
			{ return m_type; }
		}
		
		public static TutorialUIButton hitButton
		{
			get
			{ return m_hitButton; }
		}
		
		public static Type hitButtonType
		{
			get
			{
				if (m_hitButton == null)
				{ return Type.None; }
				
				return m_hitButton.type;
			}
		}
		
		/// <summary>
		/// Passing null means the UI camera singleton is used.
		/// </summary>
		public static TutorialUIButton Raycast(Vector3 screenPoint)
		{
			return Raycast(screenPoint, null);
		}
		
		public static TutorialUIButton Raycast(Vector3 screenPoint, Camera camera)
		{
			// The first call always uses the UI camera singleton, and later calls use a passed
			// camera or fall back to the singleton.
			if (m_uiCamera == null)
			{ m_uiCamera = Singleton<BattleCameraUI>.I.camera; }
			else
			{ m_uiCamera = camera == null ? Singleton<BattleCameraUI>.I.camera : camera; }
			
			var ray = m_uiCamera.ScreenPointToRay(screenPoint);
			RaycastHit hit;
			
			if (!Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, 1 << 18))
			{
				m_hitButton = null;
				return null;
			}
			
			var saveHitButton = m_hitButton;
			m_hitButton = hit.collider.gameObject.GetComponent<TutorialUIButton>();
			
			if (m_hitButton == null)
			{
				return null;
			}

			return m_hitButton;
		}
	}
}
