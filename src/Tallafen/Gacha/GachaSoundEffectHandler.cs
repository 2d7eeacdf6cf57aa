/*
 * Plays gacha sound effects by fixed sound tag through App.PlaySound, with one public method per
 * moment of the single and pack animations. Several tags are shared, for example GACHA_SINGLE_02
 * for both opening and closing the door. The rarity-aware methods read the current draw from the
 * GachaController singleton and pick a sound or character voice by the drawn character's rarity.
 * With no controller they do nothing, except AppearCharaImage, which then looks for the tutorial
 * controller instead.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Gacha
{
	/// <summary>
	/// ガチャのアニメーション中で鳴らす音.
	/// SEは1.0fで再生.
	/// </summary>
	public class GachaSoundEffectHandler : MonoBehaviour
	{
		public void CollisionDoor() { App.PlaySound( "GACHA_SINGLE_01" ); }
		public void OpenTheDoor() { App.PlaySound( "GACHA_SINGLE_02" ); }
		public void CloseTheDoor() { App.PlaySound( "GACHA_SINGLE_02" ); } 
		public void ShowMagicCircle() { App.PlaySound( "GACHA_SINGLE_03" ); }
		public void AggregationMagicCircle() { App.PlaySound( "GACHA_SINGLE_04" ); }
		public void ElectedNormal() { App.PlaySound( "GACHA_SINGLE_05" ); }
		public void FlyingRainbowButterfly() { App.PlaySound( "GACHA_SINGLE_06" ); }
		public void ElectedSuper() { App.PlaySound( "GACHA_SINGLE_07" ); }
		
		public void PassPool() { App.PlaySound( "GACHA_11REN_01" ); }
		
		public void AppeardLightBeforeDoor() { App.PlaySound( "GACHA_11REN_02" ); }
		
		/// <summary>
		/// index selects an entry of DrawPackData.CharaList and must be within it. Rarity is cast
		/// to UnitRarity, and a value not listed in the switch plays no sound.
		/// </summary>
		public void Appear11RenChara( int index )
		{
			if( Singleton< GachaController >.I != null ){
				UnitRarity rarity = (UnitRarity)Singleton< GachaController >.I.DrawPackData.CharaList[ index ].Rarity;
				switch( rarity )
				{
					case UnitRarity.N:
					case UnitRarity.NP:
						App.PlaySound( "GACHA_11REN_03" );
						break;
					case UnitRarity.R:
						App.PlaySound( "GACHA_11REN_04" );
						break;
					case UnitRarity.S:
					case UnitRarity.STAR_5:
						App.PlaySound( "GACHA_11REN_05" );
						break;
				}
			}
		}
		
		public void Enter11RenLast() { App.PlaySound( "GACHA_11REN_06" ); }

		/// <summary>
		/// Index 10 is the eleventh entry of the pack's CharaList.
		/// </summary>
		public void Appear11RenLast() { this.Appear11RenChara( 10 ); }
		public void AppearNormal() { App.PlaySound( "GACHA_11REN_02" ); }
		public void FiringRareShine() { App.PlaySound( "GACHA_11REN_03" ); }

		public void DownRareShine() { App.PlaySound( "GACHA_11REN_04" ); }

		public void AppearRare(){ App.PlaySound( "GACHA_11REN_05" ); } 
		
		public void FiringSuperRareShine() { App.PlaySound( "GACHA_11REN_06" ); }
		public void IntoShineSuperRare() { App.PlaySound( "GACHA_11REN_07" ); }
		
		public void AppearSuperRare() { App.PlaySound( "GACHA_11REN_08" ); }
		
		public void ElectedHighRare(){ App.PlaySound( "GACHA_RARE_GET" ); }
		public void ElectedSingleGachaChara()
		{
			if( Singleton< GachaController >.I != null ){
				// N and NP share the normal sound, R gets the high-rare sound, and S and STAR_5
				// share the super sound; other values play nothing.
				UnitRarity rarity = (UnitRarity)Singleton< GachaController >.I.DrawSingleData.Chara.Rarity;
				switch( rarity )
				{
					case UnitRarity.N:
					case UnitRarity.NP:
						ElectedNormal();
						break;
					case UnitRarity.R:
						ElectedHighRare();
						break;
					case UnitRarity.S:
					case UnitRarity.STAR_5:
						ElectedSuper();
						break;
				}
			}
		}

		public void AppearCharaImage()
		{
			if( Singleton< GachaController >.I != null ){
				UnitRarity rarity = (UnitRarity)Singleton< GachaController >.I.DrawSingleData.Chara.Rarity;
				// N and NP characters get no voice, and an ImageId of 0 is treated as no image, so
				// no voice plays.
				if( rarity == UnitRarity.N || rarity == UnitRarity.NP ){ return; }
				int cssId = 0;
				int.TryParse( Singleton< GachaController >.I.DrawSingleData.Chara.ImageId.ToString(), out cssId );
				
				if( cssId == 0 ){ return; }

				CharaManager.I.PlayCharaVoiceGacha( cssId );
			} else {
				// Tutorialのときはこっちが呼ばれる.
				var gachaController = UnityEngine.GameObject.Find("/TutorialGachaController");
				// This path checks neither rarity nor a zero ImageId, and it does nothing if no
				// root object of that name exists.
				if( gachaController != null ){
					var controller = gachaController.GetComponent< TutorialGachaController >();
					CharaManager.I.PlayCharaVoiceGacha( controller.ImageId );	
				} 
				
			}
		}
	}
}
