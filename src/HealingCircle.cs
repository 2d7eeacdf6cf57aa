/*
 * Circle effect that plays its hit effect and heals eligible units by value.
 */
using UnityEngine;

public class HealingCircle : EffectiveCircle
{
	public override void Exert(Unit unit){
		if( !IsEnable( unit ) ){
			return;
		}

		PlayEffect(unit);

		unit.Recovery( value );
	}
}
