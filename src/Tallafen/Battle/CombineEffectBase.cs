/*
 * Base for combine effects that keeps a table of fireball and aura prefabs keyed by unit type. It
 * instantiates copies on request and tracks them so Reset can destroy them all. Init and Play are
 * empty hooks for subclasses, and EndAnimation invokes the stored completion callback when one is
 * set.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Common;

namespace Tallafen.Battle{
	public class CombineEffectBase : MonoBehaviour
	{
		[System.Serializable]
		protected class EffectInfo {
			public Unit.Type type;
			public GameObject filreball;
			public GameObject aura;
		}
		
		[SerializeField]
		protected Camera m_Camera;

		[SerializeField]
		protected List<EffectInfo> m_EffectInfos;
		
		protected List<GameObject> m_FireBalls = new List<GameObject>();
		protected List<GameObject> m_Auras = new List<GameObject>();

		protected System.Action m_Callback;

		public Camera CurrentCamera {
			get { return m_Camera; }
		}

		public virtual void Init(List<Unit> units, System.Action callback){

		}

		public virtual void Init(CombineUnitModelParameter combineParameter, System.Action callback){
		}



		public virtual void Play()
		{
		}
		
		public virtual void Reset()
		{
			// Union drops duplicates, so an object in both lists is destroyed once; both lists are
			// then emptied.
			m_FireBalls.Select(g => g).Union(m_Auras.Select(g => g)).ToList().ForEach(g => {Destroy(g);});

			m_FireBalls.Clear();
			m_Auras.Clear();
		}

		protected void EndAnimation() {
			if(null != m_Callback){
				m_Callback();
			}
		}

		protected GameObject FireBallByType(Unit.Type type){	
			GameObject obj = null;
			// The first entry with a matching type wins, so m_EffectInfos needs an entry for every
			// type requested.
			foreach( var info in m_EffectInfos ){
				if(info.type == type){
					obj = info.filreball;
					break;
				}
			}
			var go = Instantiate(obj) as GameObject;
			m_FireBalls.Add(go);
			return go;
		}

		protected GameObject AuraByType(Unit.Type type){
			GameObject obj = null;
			foreach( var info in m_EffectInfos ){
				if(info.type == type){
					obj = info.aura;
					break;
				}
			}
			var go = Instantiate(obj) as GameObject;
			m_Auras.Add(go);
			return go;
		}

		protected void PlaySound(string key){
			App.PlaySound(key, 1f, false);
		}
	}
}
