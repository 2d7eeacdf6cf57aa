/*
 * Displays a price as an icon and a number inside a bordered frame. Init finds the Icon and Frame
 * children, binds both to the camera, caches the icon's current atlas for later icon changes and
 * resets the count to 0. The remaining methods change the text, the colors, the icon or the
 * visibility of the whole object. Init must run first, because every other method uses the fields
 * it caches.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
	/// <summary>
	/// マナコストの表示管理クラス.
	/// </summary>
	public class ManaCost : MonoBehaviour
	{
		// アイコン
		private exSprite m_Icon;
		// アイコンのアトラス
		private exAtlas m_IconAtlas;
		// 枠画像
		private exSpriteBorder m_Frame;
		// 表示する文字
		private TextMesh m_Count;

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="camera">カメラ.</param>
		public void Init(Camera camera)
		{
			this.m_Icon = this.transform.FindChild("Icon").GetComponent<exSprite>();
            this.m_Icon.renderCamera = camera;
            // Icon swaps made later with SetIcon only look up sprites in this initial atlas.
            this.m_IconAtlas = m_Icon.atlas;
			this.m_Frame = this.transform.FindChild("Frame").GetComponent<exSpriteBorder>();
            this.m_Frame.renderCamera = camera;
			this.m_Count = this.m_Frame.transform.FindChild("Count").GetComponent<TextMesh>();

			this.SetCost(0);
		}

		/// <summary>
		/// アルファカラーをセットする
		/// </summary>
		/// <param name="alpha">半透明する度</param>
		public void SetAlphaColor(float alpha)
		{
			// The icon, frame and count text all keep their RGB values and share the new alpha.
			this.m_Icon.color = new Color(this.m_Icon.color.r, this.m_Icon.color.g, this.m_Icon.color.b ,alpha);
			this.m_Frame.color = new Color(this.m_Frame.color.r, this.m_Frame.color.g, this.m_Frame.color.b ,alpha);
			this.m_Count.color = new Color(this.m_Count.color.r, this.m_Count.color.g, this.m_Count.color.b ,alpha);
		}

		/// <summary>
		/// 表示するコストを設定する
		/// </summary>
		/// <param name="cost">コスト</param>
		public void SetCost(int cost)
		{
			this.m_Count.text = cost.ToString();
		}

		public void SetText(string text)
		{
			this.m_Count.text = text;
		}

		/// <summary>
		/// 文字の色を変更
		/// </summary>
		/// <param name="r">正規化されていないRGBの赤</param>
		/// <param name="g">正規化されていないRGBの緑</param>
		/// <param name="b">正規化されていないRGBの青</param>
		public void SetTexgColor(float r, float g, float b)
		{
			// The existing alpha is kept, so a fade set with SetAlphaColor survives a color
			// change.
			m_Count.color = new Color(r, g, b , m_Count.color.a);
		}

		/// <summary>
		/// 表示・非表示
		/// </summary>
		/// <param name="isActive">表示するかどうか</param>
		public void SetActive(bool isActive)
		{
			// This toggles the whole cost display, icon, frame and text together.
			this.gameObject.SetActive(isActive);
		}

		/// <summary>
		/// 表示しているかどうか
		/// </summary>
		public bool IsActive()
		{
			// activeSelf reports this object's own flag, not whether its parents are active.
			return this.gameObject.activeSelf;
		}

		/// <summary>
		/// アイコンを変更する
		/// </summary>
		/// <param name="textureName">テクスチャの名前</param>
		public void SetIcon(string textureName)
		{
			this.m_Icon.SetSprite(this.m_IconAtlas, 
				this.m_IconAtlas.GetIndexByName(textureName), false);
		}

        public void SetIcon(string textureName, Vector2 scale)
        {
            this.m_Icon.SetSprite(this.m_IconAtlas,
                this.m_IconAtlas.GetIndexByName(textureName), false);
            // The one-argument SetIcon does not reset the scale, so a scale set here stays until
            // it is set again.
            this.m_Icon.scale = scale;
        }
	}
}
