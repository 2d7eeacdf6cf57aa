/*
 * Circle effect that, on an eligible turn, plays its hit effect, damages the unit by value and
 * downs it on a kill.
 */
using UnityEngine;

using Tallafen.Battle;

public class DamageCircle : EffectiveCircle
{
	public override void Exert(Unit unit){
		if( !IsEnable( unit ) ){
			return;
		}
		PlayEffect(unit);
		if( unit.Damage( value, -1, BattleSide.Neutral ) ){
			unit.RelayDead();
			Singleton<BattleController>.I.DownUnit( unit );
		}
	}
}
