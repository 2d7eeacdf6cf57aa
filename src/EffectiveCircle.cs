/*
 * Defines turn-driven area effects centred on this object, plus a Mark marker that follows a
 * unit's target. The owner calls Turn once per turn to advance elapsedTurn and learn whether the
 * circle has expired, and passes each candidate unit to Exert. Subclasses check IsEnable first and
 * then call PlayEffect. The field unit is the caster: its death ends the circle and its skill
 * picks the hit effect. Exert's parameter is the unit being affected. Mark is repositioned by
 * UpdateMark except while a PlayFall tween is running.
 */
using UnityEngine;
using System.Collections;

using Tallafen.Battle;

public abstract class EffectiveCircle : BattleObject{
	public float duration = 10f;

	public float intervalTurn = 5f;

	public float radius = 1f;

	protected float elapsedTurn;

	public int value;

	public Unit unit;

	public abstract void Exert(Unit unit);

	public bool Turn(){
		elapsedTurn++;
		return Finished();
	}

	protected void PlayEffect( Unit unit ){
		GameObject effect = unit.GetCircleDamageEffect(this.unit.skill.effectId);
		if( effect == null ){
			return;
		}
		// Stopping and clearing every playing particle before reactivating restarts the effect
		// from its first frame, even if it was still running.
		effect.SetActive( false );
		foreach( ParticleSystem particle in effect.transform.GetComponentsInChildren<ParticleSystem>() ){
			if( particle.isPlaying ){
				particle.Stop();
				particle.Clear();
			}
		}
		effect.SetActive( true );
		foreach( ParticleSystem particle in effect.transform.GetComponentsInChildren<ParticleSystem>() ){
			particle.Play();
		}
	}

	protected bool IsEnable( Unit unit ){
		// Acts only on turns that are multiples of intervalTurn; with 5, that is turns 0, 5, 10
		// and so on.
		if( elapsedTurn % intervalTurn != 0f ){ return false; }
		if( Finished() ){ return false; }
		Vector3 pos = gameObject.transform.position;
		float rad = radius * radius;
		Vector2 posxz = new Vector2( pos.x, pos.z );
		if( !BattleSideHelper.Contains( battleSide, unit.battleSide ) ){ return false; }
		if( !unit.IsActive() ){ return false; }
		// Distance is measured on the XZ plane against the squared radius, so no square root is
		// taken.
		if( ( unit.pos - posxz ).sqrMagnitude > rad ){ return false; }
		return true;
	}


	public bool Finished(){
		if(unit != null && unit.IsDead()){
			return true;
		}else{
			// With duration 10, elapsed turns 0 to 54 floor to at most 10, so turn 55 is the first
			// to give 11 and end the circle.
			return Mathf.FloorToInt( elapsedTurn * 0.2f ) > Mathf.FloorToInt( duration );
		}
	}

	public void OnDestroy(){
		if( particle != null ){
			Destroy( particle );
			particle = null;
		}
		unit = null;
	}

	protected virtual Vector3 CalcEffectivePos(Vector3 pos, Vector3 basePos, int count){
		if (count == 0)
			return pos;
		// Each step moves halfway toward basePos, so a count of 2 leaves a quarter of the original
		// offset.
		Vector3 middlePos = (pos+basePos)/2.0f;
		return CalcEffectivePos(middlePos, basePos, --count);
	}

	public GameObject particle;
}





public class Mark : MonoBehaviour {
	[SerializeField]
	Animation anime;
	bool isFalling;

	Vector3 m_defaultScale;
	void Awake(){
		m_defaultScale = anime.transform.localScale;
	}
	public void PlayFall( Unit unit ){
		if(unit.targetObject != null){
			Vector3 tempPos = GetTargetPos(unit.targetObject);
			isFalling = true;
			// Over 0.05 s, val goes from 1 to 0, dropping the mark from 0.5 above the target and
			// shrinking it from default scale plus 10 back to default.
			iTween.ValueTo( 
				gameObject,
				iTween.Hash(
					"from", 1.0f, 
					"to", 0.0f, 
					"time", 0.05f,
					"easetype", iTween.EaseType.easeInQuint, 
					"onupdate", (System.Action<float>)((float val) => {
						transform.position = new Vector3( tempPos.x, tempPos.y + val * 0.5f, tempPos.z );
						anime.transform.localScale = new Vector3(m_defaultScale.x + val * 10f, m_defaultScale.y + val * 10f, m_defaultScale.z + val * 10f);
					}),
					"oncomplete", (System.Action)(()=>{
						isFalling = false;
					})
				)
				);
		}
	}

	public void UpdateMark( Unit unit ){
		if(isFalling){ return; }
		if(unit.targetObject != null){
			transform.position = GetTargetPos(unit.targetObject);
		}else{
			// With no target, the mark is parked 10 units below the origin.
			transform.position = Vector3.down * 10f;
		}
	}


	public void Show(){
		// String-based coroutine calls must use the same name as the fall method so Show can
		// cancel a pending hide.
		StopCoroutine("fall");
		gameObject.SetActive( true );
		anime.Play("MarkRotate");
	}

	public void Hide( bool withFallAnime ){
		// Coroutines cannot start on an inactive object, so a mark that is already hidden is left
		// alone.
		if(!gameObject.activeSelf){ return; }
		if(withFallAnime){
			StartCoroutine("fall");
		}else{
			gameObject.SetActive( false );
		}
	}

	public void Fall(){
		StartCoroutine("fall");
	}

	public IEnumerator fall(){
		anime.Play("MarkFall");
		while(anime.isPlaying){
			yield return 0;
		}
		gameObject.SetActive( false );
	}

	Vector3 GetTargetPos( BattleObject obj ){
		Vector3 tempPos = obj.transform.position;
		if( obj is BattleCrystal ){
			tempPos.y += 0.1f;
		}else if( obj is Unit ){
			switch( ( obj as Unit ).type ){
				case Unit.Type.Angel:
					tempPos.y += 0.7f;
					break;
				case Unit.Type.Dragon:
					tempPos.y += 0.2f;
					break;
			}
		}
		return tempPos;
	}
}
