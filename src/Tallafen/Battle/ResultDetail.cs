/*
 * Shows one line of a battle result. Init copies type, key, scale, title, value, detail, image and
 * link from a JSON entry, sets the labels, and leaves the value label at "0" so a caller can count
 * it up with SetValue and finish with SetRightValue. When an image path is given, the image is
 * loaded into the image button, and a link button opens the link in the web view.
 */
using System;
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Battle
{
	public class ResultDetail : EventListener
	{
		private string key 	= null;
		private int type 	= 0;
		private int scale 	= 0; //1 or 2(期待値)
		private string title	= null;
		private string titleColor = null;
		/// <summary>
		/// The final number; SetRightValue writes it to the label after any count-up.
		/// </summary>
		private int value = 0;
		private string valueColor = null;
		private string detail = null;
		private string path = null;		// 画像パス
		private string url = null;		// 飛び先
		
		[SerializeField]
		private TextMesh m_Title;
		[SerializeField]
		private GameObject m_ImageButton;
		[SerializeField]
		private SpriteRenderer m_ItemIcon;
		[SerializeField]
		private TextMesh m_Value;
		[SerializeField]
		private TextMesh m_Detail;
		[SerializeField]
		private Sprite[] m_ItemIcons;
		[SerializeField]
		private GameObject m_Button;
		
		private Tallafen.Common.UiController m_UiController;
		
		public int Type
		{
			get { return this.type; }
		}

		public int Scale
		{
			get { return this.scale; }
		}
		
		public int Value
		{
			get { return this.value; }
		}
		
		public TextMesh ValueText
		{
			get { return this.m_Value; }
		}
		
		public void Init(JSONObject json, Tallafen.Common.UiController uicontroller)
		{   
			m_UiController = uicontroller;
			// Numeric fields are truncated to int.
			type = (int)json.GetField("type").n;
			key = json.GetField("key").str;
			scale = (int)json.GetField("scale").n;
			title = json.GetField("title").str;
			titleColor = json.GetField("titleColor").str;
			value = (int)json.GetField("value").n;
			valueColor = json.GetField("valueColor").str;
			detail = json.GetField("detail").str;
			
			path = json.GetField("imageUrl").str;
			url = json.GetField("linkUrl").str;
			
			// Types 0 and 1 fill the title and value here, and type 2 or any other type fills
			// nothing. The shared lines below then set the title again and reset the value to "0"
			// for every type.
			switch(type) {
				case 0:
				case 1:
					m_Title.text = title;
					m_Value.text = value.ToString();
					// String fields are compared with string.Empty, so a detail or link that is
					// present but empty counts as missing; an image path that is empty or null counts as missing.
					if(detail != string.Empty) m_Detail.text = detail;
					break;
				case 2:
				default:
					break;
			}
			
			// フォント色設定
			// 特定のResult結果のフォント変更
			if (key == "etcExp")
			{
				// Only the displayed title for the "etcExp" key is wrapped in a rich-text color
				// tag.
				title = "  <color=#A3FDAD>" + title + "</color>";
			}

			
			// 通常のテキストは演出付きで表示
			this.m_Title.text = title;
			// Starts at "0" for the count-up; SetValue or SetRightValue replaces it later.
			this.m_Value.text = "0";
			if(detail != string.Empty) m_Detail.text = detail;
			
			
			// 外部リンク画像が存在している
			if(!string.IsNullOrEmpty(path)) {
				
				TextureManager tm = new TextureManager();
				// The callback runs once the texture has loaded; only then is the image button
				// shown and given the alpha-blended particle shader.
				tm.Load(m_ImageButton, path, ()=>{
					m_ImageButton.SetActive(true);
					
					// シェーダ変更
					m_ImageButton.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
					return 1;
				});
				
				// 飛び先URLが未設定なら、ボタンを生成しない
				if(url != string.Empty) {
					m_Button.SetActive(true);
				}
			}
		}
		
		public void SetValue(int num)
		{
			m_Value.text = num.ToString();
		}
		
		public void SetRightValue()
		{
			m_Value.text = this.value.ToString();
		}
			
		public void OnTouchButton()
		{
			// setPvP is called before Open on every tap, and the stored url is opened.
			m_UiController.WebViewManager.setPvP ();
			m_UiController.WebViewManager.Open(url, null, true);
		}
		
		public override void OnTouchStart(EventDispatcher.MousePosition mPos) {}
		
		public override void OnTouchMove(EventDispatcher.MousePosition mPos) {}
		
		public override void OnTouchEnd(EventDispatcher.MousePosition mPos) {}
		
		public override void OnTouch(EventDispatcher.MousePosition mPos) {}
	}
}
