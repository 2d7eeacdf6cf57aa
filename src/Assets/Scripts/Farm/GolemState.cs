/*
 * Provides one state class per CropGolem phase. Each OnEnter sets up the golem's sprite scale,
 * collider, sprite image and animation for that phase. Harvesting and MoleKnockdown also stamp
 * LastCropDate with server time and then call Owner.OnHarvest, which feeds the controller's
 * harvest batch.
 */
using UnityEngine;

namespace Tallafen.Farm {
	public class GolemState_Harvestable : State<CropGolem> {
		public override void OnEnter() {
            // Harvestable is the one state that enables the collider, so touches reach only ripe
            // golems.
            Owner.ExSprite.anchor = exPlane.Anchor.BotCenter;
			Owner.ExSprite.scale = Vector2.one;
			Owner.Collider.enabled = true;
			// WithGrowEffect is consumed on entry: set, it shows the harvestable sprite with Idle;
			// clear, it shows the immature sprite with GrowthImmature.
			if (Owner.WithGrowEffect) {
				Owner.SetSprite(CropGolem.GolemState.HARVESTABLE);
				Owner.StartAnim("Idle");
				Owner.WithGrowEffect = false;
			} else {
				Owner.SetSprite(CropGolem.GolemState.IMMATURE);
				Owner.StartAnim("GrowthImmature");
			}
		}
	 
		public override void OnExit() {
		}
	}

	public class GolemState_Harvesting : State<CropGolem> {
		public override void OnEnter() {
			Owner.ExSprite.anchor = exPlane.Anchor.BotCenter;
			Owner.ExSprite.scale = Vector2.one;
			Owner.Collider.enabled = false;
			Owner.SetSprite(CropGolem.GolemState.HARVESTABLE);
			Owner.StartAnim("Harvest");
			// LastCropDate is set before OnHarvest so it is current when the harvest is reported.
			Owner.LastCropDate = Owner.GolemController.FarmView.FarmController.UiController.ServerNow;
			
			Owner.SmokeEffect.gameObject.SetActive(true);
			Owner.SmokeEffect.Play();

			if (Owner.IsExpGolem) {
				Owner.CharaExpAnim();
			}
			Owner.OnHarvest();
		}
		
		
		public override void OnExit() {
			// Stops this golem's iTween tweens and restores rotation and smoke, so the next state
			// starts from a neutral pose.
			iTween.Stop(Owner.gameObject);
			Owner.transform.rotation = Quaternion.identity;
			Owner.SmokeEffect.gameObject.SetActive(false);
		}
	}
	
	public class GolemState_Immature : State<CropGolem> {
		public override void OnEnter() {
			Owner.ExSprite.anchor = exPlane.Anchor.BotCenter;
			Owner.ExSprite.scale = Vector2.one;
			Owner.Collider.enabled = false;
			Owner.SetSprite(CropGolem.GolemState.SPROUT);
			Owner.StartAnim("GrowthSprout");
		}
		
		
		public override void OnExit() {
		}
	}

    
    public class GolemState_Mole : State<CropGolem> {
		public override void OnEnter() {
			Owner.ExSprite.anchor = exPlane.Anchor.BotCenter;
			Owner.ExSprite.scale = Vector2.one;
			Owner.Collider.enabled = false;
			Owner.SetSprite(CropGolem.GolemState.HARVESTABLE);
			Owner.StartAnim("MoleAppearance");
		}
		
		
		public override void OnExit() {}
	}
	
	public class GolemState_MoleKnockdown : State<CropGolem> {
		public override void OnEnter() {
			// Unlike the other states, this one leaves the sprite anchor as it was.
			Owner.ExSprite.scale = Vector2.one;
			Owner.Collider.enabled = false;
			Owner.SetMoleSprite();
			Owner.MoleKnockDownAnim();
			Owner.LastCropDate = Owner.GolemController.FarmView.FarmController.UiController.ServerNow;
			Owner.OnHarvest();
		}
		
		
		public override void OnExit() {
			Owner.transform.localRotation = Quaternion.identity;
		}
	}
	
	public class GolemState_None : State<CropGolem> {
		public override void OnEnter() {
			Owner.animation.Stop();
			Owner.ExSprite.anchor = exPlane.Anchor.BotCenter;
			// Zero scale hides the sprite, and the position returns to the anchor's origin.
			Owner.ExSprite.scale = Vector2.zero;
			Owner.transform.localPosition = Vector3.zero;
			Owner.Collider.enabled = false;
		}
		
		
		public override void OnExit() {
		}
	}
	
	
	public class GolemState_Sprout : State<CropGolem> {
		public override void OnEnter() {
			Owner.ChangeSprite();
			Owner.ExSprite.anchor = exPlane.Anchor.BotCenter;
			// The sprite starts at zero scale before Sprouting plays.
			Owner.ExSprite.scale = Vector2.zero;
			Owner.Collider.enabled = false;
			Owner.StartAnim("Sprouting");
		}
		
		
		public override void OnExit() {
		}
	}
}
