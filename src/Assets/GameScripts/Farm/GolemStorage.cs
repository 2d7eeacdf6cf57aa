/*
 * A farm storage object whose sprite, collider and open and close clips follow a texture id and
 * whether the model's stored count is at its maximum. OpenAnim opens the lid, and OnUpdate closes
 * it 1.2 seconds after the latest OpenAnim unless the storage is full. ChangeItem starts a swap
 * effect. OnChangeItem then applies the stored type, and OnCompleteChangeItem removes the effect
 * and re-enables the collider.
 */
using Tallafen.Common;
using System;
using UnityEngine;

namespace Tallafen.Farm
{
	public class GolemStorage : FarmObjectBase
	{
		public enum StorageType
		{
			NORMAL = 1,
			BOOST
		}

		/// <summary>
		/// Seconds the lid stays open after the latest OpenAnim; OpenAnim writes the same 1.2 into
		/// m_Timer2.
		/// </summary>
		private const float m_Interval2 = 1.2f;

		private string m_OpenAnimName;

		private string m_CloseAnimName;

		private bool m_IsOpen;

		private float m_Timer2;

		private Vector3 m_Origin;

		private int m_TextureId;

		[SerializeField]
		private GameObject m_ChangeEffectPrefab;

		private GameObject m_ChangeEffect;

		private GolemStorage.StorageType m_ChangeStorageType;

		private GameObject m_FullBalloon;

		private bool m_IsFull;

		protected override void OnInit()
		{
			this.m_IsOpen = false;
			this.m_FullBalloon = this.transform.FindChild("FullBalloon").gameObject;
			this.m_FullBalloon.SetActive(false);
			this.m_IsFull = false;
			// Stores the sprite's bottom-left corner, taken from the initial collider centre, so
			// SetImage can resize the collider around it; a centre of (50,60) with a 100x120
			// sprite gives an origin of (0,0).
			this.m_Origin = this.m_BoxCollider.center - new Vector3(this.m_Sprite.width * 0.5f, this.m_Sprite.height * 0.5f, 0f);
		}

		protected override void OnSelect()
		{
			App.PlaySound("FARM_STORAGE", 1f, false);
			base.animation.Stop();
			base.animation.Play("FarmObjectTouch");
			this.m_View.FarmController.ChangeState(FarmController.FarmState.STORAGE);
		}

		public void CheckFullState()
		{
			bool flag = this.CheckFull();
			// The sprite is swapped only when the full state flips, but the full balloon is synced
			// on every call.
			if (this.m_IsFull != flag)
			{
				this.m_IsFull = flag;
				this.SetImage(1, this.m_TextureId, this.m_IsFull);
			}
			this.m_FullBalloon.SetActive(this.m_IsFull);
		}

		private bool CheckFull()
		{
			JSONObject json = ModelManager<MyModelManager, MyModel>.I.Json;
			int i = json.GetField("m").i;
			int i2 = json.GetField("mxm").i;
			// Full means the "m" field of the model's JSON equals the "mxm" field; any other pair,
			// including m above mxm, counts as not full.
			if (i == i2)
			{
				return true;
			}
			return false;
		}

		public void ChangeItem(GolemStorage.StorageType type)
		{
			this.m_BoxCollider.enabled = false;
			this.m_ChangeEffect = (UnityEngine.Object.Instantiate(this.m_ChangeEffectPrefab) as GameObject);
			this.m_ChangeEffect.transform.parent = this.transform;
			this.m_ChangeEffect.transform.localPosition = new Vector3(0f, 0f, -400f);
			this.m_ChangeStorageType = type;
			App.PlaySound("FARM_ITEM_CHANGE", 1f, false);
			base.animation.Stop();
			base.animation.Play("ChangeGolemStorage");
		}

		public void OnChangeItem()
		{
			this.SetType(this.m_ChangeStorageType);
		}

		public void OnCompleteChangeItem()
		{
			UnityEngine.Object.Destroy(this.m_ChangeEffect);
			this.m_BoxCollider.enabled = true;
		}

		protected override void OnUpdate()
		{
			if (this.m_IsFull)
			{
				return;
			}
			if (!this.m_IsOpen)
			{
				return;
			}
			this.m_Timer2 -= Time.deltaTime;
			if (this.m_Timer2 < 0f)
			{
				this.m_IsOpen = false;
				string spriteName = this.m_TextureId.ToString("GOLEM_STORAGE_000_1");
				this.m_Sprite.SetSprite(this.m_Atlas, this.m_Atlas.GetIndexByName(spriteName));
				this.m_Animation.Play(this.m_CloseAnimName);
			}
		}

		public void SetType(GolemStorage.StorageType type)
		{
			this.m_IsFull = this.CheckFull();
			// The enum value doubles as the texture id, so NORMAL uses id 1 and BOOST uses id 2,
			// always in atlas 1.
			this.SetImage(1, (int)type, this.m_IsFull);
		}

		private void SetImage(int atlasId, int textureId, bool isFull)
		{
			this.m_Animation.Stop();
			// The id becomes a zero-padded three-digit suffix, so 1 gives "FarmItemAtlas_001"; the
			// atlas is reloaded only when its name differs.
			string text = atlasId.ToString("FarmItemAtlas_000");
			if (this.m_Atlas == null || this.m_Atlas.name != text)
			{
				this.m_Atlas = (AstHelper.LoadFromStringValue(Ast.FarmItemAtlas, text) as exAtlas);
			}
			this.m_TextureId = textureId;
			string spriteName = (!isFull) ? this.m_TextureId.ToString("GOLEM_STORAGE_000_1") : this.m_TextureId.ToString("GOLEM_STORAGE_000_MAX");
			this.m_Sprite.SetSprite(this.m_Atlas, this.m_Atlas.GetIndexByName(spriteName));
			this.m_BoxCollider.size = new Vector3(this.m_Sprite.width, this.m_Sprite.height, this.m_BoxCollider.size.z);
			// Keeps the bottom-left corner at m_Origin; an origin of (0,0) with an 80x100 sprite
			// gives a centre of (40,50).
			this.m_BoxCollider.center = this.m_Origin + new Vector3(this.m_Sprite.width * 0.5f, this.m_Sprite.height * 0.5f, 0f);
			this.m_OpenAnimName = this.m_TextureId.ToString("GOLEM_STORAGE_000_Open");
			this.m_CloseAnimName = this.m_TextureId.ToString("GOLEM_STORAGE_000_Close");
			this.SetAnimationClip(this.m_OpenAnimName);
			this.SetAnimationClip(this.m_CloseAnimName);
		}

		private void SetAnimationClip(string clipName)
		{
			// Returns early when a clip with that name is already attached, so repeated SetImage
			// calls do not add duplicates.
			foreach (exSpriteAnimClip animation in this.m_Animation.animations)
			{
				if (animation.name == clipName)
				{
					return;
				}
			}
			this.m_Animation.AddAnimation(AstHelper.LoadFromStringValue(Ast.FarmItemAnim, clipName) as exSpriteAnimClip);
		}

		public void OpenAnim()
		{
			if (this.m_IsFull)
			{
				this.m_IsOpen = false;
				return;
			}
			// Each call restarts the 1.2-second countdown, so repeated calls keep an open lid
			// open; the open clip plays only on the change from closed to open.
			this.m_Timer2 = 1.2f;
			if (this.m_IsOpen)
			{
				return;
			}
			this.m_IsOpen = true;
			this.m_Animation.Play(this.m_OpenAnimName);
		}

		public void CheckIn()
		{
			base.animation.Stop();
			base.animation.Play("GolemStorageCheckIn");
			App.PlaySound("FARM_CHECK_IN_GOLEM", 1f, false);
		}
	}
}
