/*
 * Assembles a combined unit model from per-part model elements and shows it through its own
 * camera. Init builds one element per part info and attaches a type-specific aura and fireball at
 * the matching indexed point. It swaps each element in for that part's serialized placeholder,
 * then hides everything until Play enables the camera and object. Reset destroys the spawned
 * effects, the elements and this object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Common;

namespace Tallafen.Battle{
	public class CombineEffect : CombineEffectBase
	{
		[System.Serializable]
		protected class PartsPointInfo {
			public UnitModelParts parts;
			public GameObject point;
		}
		
		[SerializeField]
		private List<PartsPointInfo> m_PartsPointInfos;

		[SerializeField]
		private Transform[] m_AuraPoints;
		
		[SerializeField]
		private Transform[] m_FireBallPoints;

		private Dictionary<UnitModelParts, GameObject> m_PartsPointMap;	

		private List<UnitModelElement> m_UnitModelElements = new List<UnitModelElement>();

		public Dictionary<UnitModelParts, GameObject> PartsPointMap {
			get {
				// The map is rebuilt whenever it is missing or empty; if two entries name the same
				// part, the later one wins.
				if(null == m_PartsPointMap || m_PartsPointMap.Count == 0){
					m_PartsPointMap = new Dictionary<UnitModelParts, GameObject>();
					foreach(var info in m_PartsPointInfos){
						m_PartsPointMap[info.parts] = info.point;
					}
				}
				return m_PartsPointMap;
			}
		}

		public override void Init (CombineUnitModelParameter parameter, System.Action callback)
		{
			m_Callback = callback;

			// Index i also selects m_AuraPoints[i] and m_FireBallPoints[i], so both arrays need at
			// least as many entries as there are part infos.
			for(int i = 0;i<parameter.unitModelPartsInfos.Length;i++){

				var aura = m_AuraPoints[i];
				var auraObj = AuraByType(parameter.unitModelPartsInfos[i].type);
				auraObj.transform.parent = aura;
				auraObj.transform.localPosition = Vector3.zero;

				var fire = m_FireBallPoints[i];
				var fireObj = FireBallByType(parameter.unitModelPartsInfos[i].type);
				fireObj.transform.parent = fire;
				fireObj.transform.localPosition = Vector3.zero;

				var info = parameter.unitModelPartsInfos[i];

				UnitModelElement elm;
				// Only a Human-bone right arm of Angel or Dragon type loads the "_no_wing" variant
				// of its parts name.
				if(parameter.bone == UnitModelBoneType.Human && 
				   parameter.unitModelPartsInfos[i].parts == UnitModelParts.RightArm ){
					if(parameter.unitModelPartsInfos[i].type == Unit.Type.Angel ||
					   parameter.unitModelPartsInfos[i].type == Unit.Type.Dragon){
						elm = new UnitModelElement(parameter.bone, info.level, info.type,
							info.GetPartsName()+"_no_wing",parameter.side);
					}else {
						elm = new UnitModelElement(parameter.bone, info.level, info.type,
						                                         info.GetPartsName(),parameter.side);
					}
				} else {
					elm = new UnitModelElement(parameter.bone, info.level, info.type,
					                                         info.GetPartsName(),parameter.side);
				}
				
				// Every part in the infos needs an entry in PartsPointMap, or this dictionary
				// lookup throws.
				var target = PartsPointMap[info.parts];
				// The element takes over the placeholder's name, and the placeholder is renamed
				// with a BK_ prefix.
				elm.GetObj().name = target.name;
				target.name = "BK_"+target.name;

				elm.GetObj().transform.parent = transform;
				elm.GetObj().transform.localPosition = target.transform.localPosition;
				elm.GetObj().transform.localRotation = target.transform.localRotation;

				// Descendants whose names contain "trail" move under the new element before the
				// placeholder is hidden. This includes the placeholder itself if its name matches.
				target.transform.GetComponentsInChildren<Transform>()
					.Where(t => t.gameObject.name.IndexOf("trail") >= 0).ToList()
					.ForEach( t => {t.parent = elm.GetObj().transform;});
				
				m_UnitModelElements.Add(elm);
				target.gameObject.SetActive(false);
			}

			CurrentCamera.enabled = false;
			gameObject.SetActive(false);
		}

		public override void Play ()
		{
			CurrentCamera.enabled = true;
			gameObject.SetActive(true);

		}

		public override void Reset ()
		{
			base.Reset ();
			
			CurrentCamera.enabled = false;

			m_UnitModelElements.ForEach(obj => {DestroyObject(obj.GetObj());});
			m_UnitModelElements.Clear();

			DestroyObject(gameObject);
		}
	}
}
