/*
 * Manages an item description box made of a bordered sprite with a wrapping text mesh inside it.
 * Init binds the border to the camera, sets the text wrap width and clears the text. Redraw passes
 * the current text back through SetText so the text component applies it again.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
	/// <summary>							
	/// アイテム説明枠管理用クラス.
	/// </summary>
	public class ItemDesc : MonoBehaviour
	{
		// 説明枠
		private exSpriteBorder m_Frame;
		// テキスト
		private AutoNewLineTextMesh m_Text;

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="camera">カメラ.</param>
		/// <param name="width">サイズ.</param>
		public void Init(Camera camera, float width)
		{
			this.m_Frame = this.GetComponent<exSpriteBorder>();
            this.m_Frame.renderCamera = camera;
			this.m_Text = this.m_Frame.transform.FindChild("Text").GetComponent<AutoNewLineTextMesh>();
			this.m_Text.Init(width);
			this.SetText(string.Empty);
		}

		/// <summary>
		/// アルファカラーをセットする
		/// </summary>
		/// <param name="alpha">半透明する度</param>
		public void SetAlphaColor(float alpha)
		{
			// Only the alpha changes; the frame keeps its existing RGB, and the text fades by the
			// same amount.
			this.m_Frame.color = new Color(this.m_Frame.color.r, this.m_Frame.color.g, this.m_Frame.color.b ,alpha);
			this.m_Text.SetAlphaColor(alpha);
		}

		/// <summary>
		/// テキストの設定
		/// </summary>
		/// <param name="str">表示する文字</param>
		public void SetText(string str)
		{
			this.m_Text.SetText(str);
		}

		public void Redraw()
		{
			this.m_Text.SetText(this.m_Text.Text);
		}
	}
}
