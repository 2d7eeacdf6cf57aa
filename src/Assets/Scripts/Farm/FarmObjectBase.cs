/*
 * Gives farm objects shared setup, sprite switching and touch handling, and subclasses react
 * through the OnInit, OnSelect, OnUpdate and ChangeItem hooks. Init must run first, because it
 * stores the view and the sprite, collider and sprite-animation components that SetSprite and the
 * subclasses use. Touches pass through a 0.3 second cooldown before OnSelect runs.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	/// <summary>
	/// 畑のオブジェクトの基底クラス
	/// </summary>
	public class FarmObjectBase : Tallafen.Common.EventListener
	{
		protected ViewBase m_View;
		protected exSprite m_Sprite;
		protected exAtlas m_Atlas;
		protected BoxCollider m_BoxCollider;
		protected exSpriteAnimation m_Animation;

		private const float m_Interval = 0.3F;
		private float m_Timer;

		void Update()
		{
			// The touch cooldown counts down every frame before the subclass update hook runs.
			if(m_Timer > 0F)
			{
				m_Timer -= Time.deltaTime;
			}
			OnUpdate();
		}

		public void Init(ViewBase view)
		{
			m_View = view;
			m_Sprite = GetComponent<exSprite>();
			m_BoxCollider = GetComponent<BoxCollider>();
			m_Animation = GetComponent<exSpriteAnimation>();
			OnInit();
		}

		public void SetSprite(int atlasId, string textureName)
		{
			m_Atlas = m_View.FarmController.GetAtlas(Ast.FarmItemAtlas, atlasId);

	        if (m_Animation != null)
	        {
	            m_Animation.Stop();
	        }

			// A name missing from the atlas is treated as an animation clip name. The clip is
			// played and the sprite shows its first frame, so "ITEM" becomes "ITEM_1".
			if(m_Atlas.GetIndexByName(textureName) == -1)
			{
				PlayAnimation(textureName);
				textureName = textureName + "_1";
			}

			m_Sprite.SetSprite(m_Atlas, m_Atlas.GetIndexByName(textureName));
		}

		private void PlayAnimation(string clipName)
		{
			if(m_Animation == null)
			{
				return;
			}
			// 同じ名前のクリップが登録されている場合は再生してここで終了
			foreach(exSpriteAnimClip clip in m_Animation.animations)
			{
				if(clip.name == clipName)
				{
					m_Animation.Play(clipName);
					return;
				}
			}
			// AST Fileからアニメーションクリップをロードする
			exSpriteAnimClip loadClip = AstHelper.LoadFromStringValue(Ast.FarmItemAnim, clipName) as exSpriteAnimClip;
			// AST Fileにそのアニメーションクリップが登録されていなかった場合
			if(loadClip == null)
			{
				// When no clip can be found, the sprite keeps whatever SetSprite assigns and
				// nothing animates.
				return;
			}
			// コンポーネントにアニメーションクリップを登録
			m_Animation.AddAnimation( loadClip );
			// アニメーションの実行
			m_Animation.Play(clipName);
		}

		public override void OnTouchStart( Tallafen.Common.EventDispatcher.MousePosition mPos ) {

		}
		public override void OnTouchMove( Tallafen.Common.EventDispatcher.MousePosition mPos ) {
		}
		public override void OnTouchEnd( Tallafen.Common.EventDispatcher.MousePosition mPos ) {
		}
		public override void OnTouch( Tallafen.Common.EventDispatcher.MousePosition mPos ) {
			// Touches within 0.3 seconds of the last accepted one are dropped, so a quick double
			// tap selects only once.
			if(m_Timer > 0F)
			{
				return;
			}
			m_Timer = m_Interval;
			OnSelect();
		}

		protected virtual void OnSelect(){}
		protected virtual void OnInit(){}
		protected virtual void OnUpdate(){}
		public virtual void ChangeItem( FarmItem item ){}
	}
}
