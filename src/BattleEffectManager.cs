/*
 * Pools BattleEffect instances per effect name. Init maps each configured name to a prefab. Play
 * reuses the first pooled instance that is not playing, or instantiates a new one under this
 * object, then positions and starts it. Watch optionally waits for it to stop and then runs a
 * callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BattleEffectManager : Singleton<BattleEffectManager>{
	Dictionary<BattleEffect.Name,BattleEffect> effectMap = new Dictionary<BattleEffect.Name, BattleEffect>();
	Dictionary<BattleEffect.Name,List<BattleEffect>> m_effectPool = new Dictionary<BattleEffect.Name, List<BattleEffect>>();
	
	[System.Serializable]
	public class BattleEffectInfo{
		public BattleEffect.Name name;
		public BattleEffect battleEffect;
	}  
	[SerializeField] BattleEffectInfo[] m_effectInfos;

	protected override void Init(){
		foreach (var info in m_effectInfos)
		{
			// A repeated name overwrites the earlier entry, so the last one in the array wins.
			effectMap[info.name] = info.battleEffect;
		}
	}

	public BattleEffect Create(BattleEffect.Name name){
		// Throws KeyNotFoundException for a name that Init never mapped.
		return (BattleEffect)Instantiate(effectMap[name]);
	}
	
	public void Play(BattleEffect.Name name,Vector3 pos,Action callback = null){
		if(!m_effectPool.ContainsKey(name)){
			m_effectPool[name] = new List<BattleEffect>();
		}
		BattleEffect freeEffect = null;
		foreach(var effect in m_effectPool[name]){
			if(!effect.IsPlaying()){
				freeEffect = effect;
				break;
			}
		}
		if(freeEffect == null){
			freeEffect = Create(name);
			// The pool never shrinks, so it grows to the peak number of effects of this name
			// playing at once.
			freeEffect.transform.parent = transform;
			m_effectPool[name].Add(freeEffect);
		}
		freeEffect.transform.position = pos;
		freeEffect.Play();
		if(callback!=null){
			StartCoroutine(Watch(freeEffect,callback));
		}
	}
	
	IEnumerator Watch(BattleEffect effect,Action callback){
		// Checked once per frame; if the effect is already not playing, the callback runs at once
		// inside StartCoroutine.
		while(effect.IsPlaying()){
			yield return 0;
		}
		callback();
	}
}
