/*
 * Shows one present as a list row: a title, an image and a description, wrapped at 17 characters,
 * plus the accept button. Init picks the title and image by the present's type. Money, EXP and
 * cookie gifts use fixed sprites, characters get an instantiated thumbnail, and golems and items
 * use a bundled sprite when one matches, otherwise a texture loaded from imgPath. The row's
 * PresentSelectButton is then bound to the controller and the present's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tallafen.Common
{
	public class PresentListRow : MonoBehaviour {

		[SerializeField]
		private TextMesh m_title;
		[SerializeField]
		private TextMesh m_discription;
		[SerializeField]
		private PresentSelectButton btn;
		[SerializeField]
		private SpriteRenderer m_img;
		[SerializeField]
		private GameObject m_loadImg;
		[SerializeField]
		private GameObject m_loadingImg;
		[SerializeField]
		private Sprite moneySprite;
		[SerializeField]
		private Sprite expSprite;
		[SerializeField]
		private Sprite cookieSprite;
		[SerializeField]
		private List<Items> itemsSprits = new List<Items> ();
		[SerializeField]
		private Golems[] golemSprite;
		[SerializeField]
		private Sprite[] itemSprite;
		[SerializeField]
		private CharaThumbCommon m_charaThumbPrefab;
		private CharaThumbCommon m_charaThumb;
		[SerializeField]
		private GeneralButton m_getButton;
		[SerializeField]
		private TextMesh m_getButtonText;

		[Serializable]
		private class Items
		{
			public ItemState type;
			public Sprite img;
		}
		[Serializable]
		private class Golems
		{
			public int golemId;
			public Sprite img;
		}
		
		public void Init(PresentController controller, PresentController.PresentInfo presentInfo)
		{
			// Resets the image scale every time, because the cookie case enlarges it to 1.5.
			m_img.transform.localScale = 0.7f * Vector3.one;
			
			switch (presentInfo.type)
			{
				case "money":	//GP
					m_title.text = "GP ×" + presentInfo.money;
					// 報酬画像設定
					m_img.sprite = moneySprite;
					break;

				case "chara":	//キャラクター
					m_title.text = presentInfo.charaName;

					// The thumbnail is parented to the row and placed where m_img was, and m_img
					// is hidden.
					m_charaThumb = Instantiate(m_charaThumbPrefab) as CharaThumbCommon;
					m_charaThumb.transform.parent = this.transform;
					m_charaThumb.transform.position = m_img.transform.position;
					m_charaThumb.ShowPresentChara(presentInfo.charaImageId, presentInfo.charaType, presentInfo.charaRarity);
					m_img.gameObject.SetActive(false);
					break;

				case "charaExp":	//キャラクターの経験値
					m_title.text = "EXP ×" + presentInfo.exp;
					// 報酬画像設定
					m_img.sprite = expSprite;
					break;
				case "fp":	//FP
					m_title.text = "FP ×" + presentInfo.fp;
					// No sprite is assigned for FP, so m_img keeps whatever the prefab holds.
					break;

				case "gold":	//クッキー
					m_title.text = "クッキー ×" + presentInfo.gold;
					// 報酬画像設定
					m_img.sprite = cookieSprite;
					m_img.gameObject.transform.localScale = new Vector3(1.5f, 1.5f, 1.0f);
					break;

				case "golem":	//ゴーレム
					m_title.text = presentInfo.title;
					var golem = golemSprite.Where(g => g.golemId == presentInfo.itemId);
					// With no bundled sprite for this golem id, the static image is hidden and a
					// loading indicator stays up until the texture loader's callback swaps it for
					// m_loadImg.
					if (golem.Count() == 0) {
						string path = presentInfo.imgPath;
						m_img.gameObject.SetActive(false);
						m_loadingImg.SetActive(true);
						new TextureManager().Load(m_loadImg, path, () => {
							m_loadingImg.SetActive(false);
							m_loadImg.SetActive(true);
							m_loadImg.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
							return 1;
						});
					} else {
						m_img.sprite = golem.First().img;
					}
					break;

				case "item":
					m_title.text = presentInfo.title;
					// itemSprite is indexed from 1: with 5 sprites, itemId 5 uses itemSprite[4]
					// and itemId 6 loads from imgPath instead.
					if (presentInfo.itemId > this.itemSprite.Length) {
						string path = presentInfo.imgPath;
						m_img.gameObject.SetActive(false);
						m_loadingImg.SetActive(true);
						new TextureManager().Load(m_loadImg, path, () => {
							m_loadingImg.SetActive(false);
							m_loadImg.SetActive(true);
							m_loadImg.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
							return 1;
						});
					} else {
						//アイテム
						m_img.sprite = this.itemSprite[presentInfo.itemId - 1];
					}
					break;

				default:
					m_title.text = presentInfo.title;
				string imgPath = presentInfo.imgPath;
				m_img.gameObject.SetActive(false);
				m_loadingImg.SetActive(true);
				new TextureManager().Load(m_loadImg, imgPath, () => {
							m_loadingImg.SetActive(false);
							m_loadImg.SetActive(true);
							m_loadImg.renderer.material.shader = Shader.Find("Mobile/Particles/Alpha Blended");
							return 1;
						});
					break;
			}

			// Presents that cannot be accepted get the button relabelled as delete and styled as
			// negative.
			if (!presentInfo.canAccept) {
				m_getButtonText.text = "削除する";
				m_getButton.buttonType = GeneralButton.ButtonType.Negative;
			}

			m_discription.text = WordWrap(presentInfo.text, 17);
			btn.Init(controller, presentInfo);
		}

		/// <summary>
		/// Splits at fixed character counts without regard to spaces. Text shorter than
		/// wantedLength is returned unchanged. Otherwise, for length 40 and width 17, numLines =
		/// ceil(40/17) = 3 and the pieces are characters 0-16, 17-33 and 34-39, joined with "\n".
		/// </summary>
		protected string WordWrap(string text, int wantedLength)  {
			var lines = new List<string>();
			var numLines = 0;
			
			/* not necessary to break */
			if (text.Length < wantedLength) {
				return text;
			}
			
			/* break every wantedLength (this adds at least a "\n" to each line) */
			numLines = (int)Mathf.Ceil((float)text.Length / (float)wantedLength);
			
			/* for each line (if we have any):
	         * - cure for the missing char (makeup chars)
	         * - testing for spaces and initial for reference
	         * - copy from our last position to pos up to our wanted length
	         * - start cleaning the found chars....
	         * - add it
	         */
			for (var i = 0; i < numLines; ++i)  {
				var pos = wantedLength*i;
				if (pos >= text.Length)
					break;
				
				if (pos + wantedLength > text.Length) {
					lines.Add(text.Substring(pos));
				} else {
					lines.Add(text.Substring(pos, wantedLength));
				}
			}
			return string.Join("\n", lines.ToArray());
		}
	}
}
