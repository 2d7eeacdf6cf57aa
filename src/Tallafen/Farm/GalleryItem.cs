/*
 * Each gallery entry is a slide-list item for one golem, built from a JSON record. Init builds the
 * sprite hierarchy and picks the icon from an atlas. The entry then starts as a black silhouette
 * with a question-mark sprite and no name. SetVisible reveals it once and decides whether the new
 * icon may appear, and OnCompleteShow shows that icon after the list's show animation. Touching
 * the entry plays a touch animation; when it completes, the icon is cleared and the owning
 * GalleryView switches to its detail state.
 */
using UnityEngine;

namespace Tallafen.Farm
{
	/// <summary>
	/// 一覧のアイテム
	/// </summary>
	public class GalleryItem : Tallafen.Common.SlideListItemBase 
	{
		/// <summary>
		/// ゴーレムデータの区分値
		/// </summary>
		private enum GolemDataProp
		{
			/// <summary>
			/// These values match the numeric "prop" field of the record. Only SPECIAL is compared,
			/// together with CHARA_EXP, to choose the alternate sprite.
			/// </summary>
			NORMAL = 1,
			STRENGTH = 2,
			SPECIAL = 3,
		}

		/// <summary>
		/// ゴーレムデータの区分値
		/// </summary>
		private enum GolemDataType
		{
			GP = 1,
			CHARA_EXP = 2,
			ITEM = 3,
		}

		/// <summary>
		/// アイコンスプライト
		/// </summary>
		private exSprite m_Image;
		private exSprite m_Hatena;
		private exSprite m_Shadow;
		private exSprite m_Tag;
		private exSprite m_NewIcon;

		/// <summary>
		/// キャラ名
		/// </summary>
		private Tallafen.Common.AutoResizeTextMesh m_GolemName;
		private TextMesh m_GolemIdText;

		private GalleryView m_GalleryView;

		/// <summary>
		/// アニメーション
		/// </summary>
		private Animation m_Animation;
		
		/// <summary>
		/// The name is kept from Init but is written to the label only by SetVisible, so entries
		/// that have not been revealed show no name.
		/// </summary>
		private string m_GolemNameStr;

		/// <summary>
		/// 可視状態であるか
		/// </summary>
		private bool m_IsVisible;

		/// <summary>
		/// 新規アイコンを表示するか
		/// </summary>
		private bool m_IsShowNewIcon;

		public void Init(	Tallafen.Common.SlideListViewBase listView
						,	Vector3 origin
						,	GalleryView view
						,	JSONObject data
						)
		{

			// GalleryViewのポインタを保持
			m_GalleryView = view;

			// All five fields must be present in the record. JSON numbers are read from .n and
			// truncated to int.
			int atlasId = (int)data.GetField("atlas").n;
			int prop = (int)data.GetField("prop").n;
			int type = (int)data.GetField("type").n;
			int id = (int)data.GetField("id").n;
			m_GolemNameStr = data.GetField("nm").str;

			// アニメーションを保持
			m_Animation = GetComponent<Animation>();
			
			// The child layout is fixed: Shadow holds Image, Image holds Hatena, and Tag holds Id
			// and Name. Each sprite is bound to the gallery camera.
			m_Shadow = transform.FindChild("Shadow").GetComponent<exSprite>();
			m_Shadow.renderCamera = m_GalleryView.Camera;
			m_Image = m_Shadow.transform.FindChild("Image").GetComponent<exSprite>();
			m_Image.renderCamera = m_GalleryView.Camera;
			m_Hatena = m_Image.transform.FindChild("Hatena").GetComponent<exSprite>();
			m_Hatena.renderCamera = m_GalleryView.Camera;
			m_Tag = transform.FindChild("Tag").GetComponent<exSprite>();
			m_Tag.renderCamera = m_GalleryView.Camera;
			m_GolemIdText = m_Tag.transform.FindChild("Id").GetComponent<TextMesh>();
			// The id is padded to three digits, so id 7 shows "007", the same form used in the
			// sprite name below.
			m_GolemIdText.text = id.ToString("000");
			m_GolemName = m_Tag.transform.FindChild("Name").GetComponent<Tallafen.Common.AutoResizeTextMesh>();
			m_NewIcon = transform.FindChild("NewIcon").GetComponent<exSprite>();
			m_NewIcon.renderCamera = m_GalleryView.Camera;
			m_NewIcon.gameObject.SetActive(false);

			// Atlasの取得
			exAtlas atlas = m_GalleryView.FarmController.GetAtlas(Ast.FarmGolemAtlas,atlasId);
			
			// A SPECIAL record of type CHARA_EXP uses the sprite ending in "_04z"; every other
			// record uses "_04", so id 42 gives "GOLEM_042_04".
			if(prop == (int)GolemDataProp.SPECIAL && type == (int)GolemDataType.CHARA_EXP) {
				m_Image.SetSprite(atlas, atlas.GetIndexByName("GOLEM_" + id.ToString("000") + "_04z"), false); // ＋Ｚ
			} else {
				m_Image.SetSprite(atlas, atlas.GetIndexByName("GOLEM_" + id.ToString("000") + "_04"), false);
			}

			// 呼び出し時には非表示とする
			m_Image.color = new Color(0,0,0,m_Image.color.a);
			// The question mark sits at half the image height and one unit nearer on z, so it
			// draws over the silhouette.
			m_Hatena.transform.localPosition = new Vector3( 0, m_Image.height * 0.5f, -1 );

			// 可視フラグを落とす	
			m_IsVisible = false;
			// 新規アイコンフラグを落とす
			m_IsShowNewIcon = false;

			// 基底呼び出し
			base.Init(listView, origin, id);

		}

		/// <summary>
		/// 可視状態となるように設定する
		/// </summary>
		public void SetVisible(bool IsShowNewIcon)
		{
			// The early return makes repeat calls harmless, and it means only the first reveal
			// decides the new-icon flag.
			if(m_IsVisible) return; // 既に表示中ならば抜ける

			// 新規表示フラグを設定
			m_IsShowNewIcon = IsShowNewIcon;

			// 可視フラグを起こす	
			m_IsVisible = true;
			// 画像を白で光らせる
			m_Image.color = new Color(1,1,1,m_Image.color.a);
			// テキストを表示する
			m_GolemName.SetText(m_GolemNameStr);
			// ハテナを非表示とする
			m_Hatena.gameObject.SetActive (false);
		}

		/// <summary>
		/// 指タッチ時のアニメーションが完了した
		/// </summary>
		public void OnCompleteTouchAnim()
		{
			// 可視状態(存在して、触れられる)状態ならば
			if(m_IsVisible) {
				// 新規表示フラグを下ろす
				m_IsShowNewIcon = false;
			}

			// 新規アイコンを非表示とする
			m_NewIcon.gameObject.SetActive(false);

			// 詳細表示画面へ遷移
			m_GalleryView.ChangeState(GalleryView.GalleryState.DETAIL);
		}
		
		/// <summary>
		/// 各スプライトのAlphaを設定する
		/// </summary>
		protected override void SetAlphaColor(float alpha)
		{
			// Each element keeps its own RGB and takes the shared alpha, so revealed white icons
			// and unrevealed black ones fade alike. The name label fades through its own
			// SetAlphaColor.
			m_Image.color = new Color(m_Image.color.r, m_Image.color.g, m_Image.color.b, alpha);
			m_Hatena.color = new Color(m_Hatena.color.r, m_Hatena.color.g, m_Hatena.color.b, alpha);
			m_Shadow.color = new Color(m_Shadow.color.r, m_Shadow.color.g, m_Shadow.color.b, alpha);
			m_Tag.color = new Color(m_Tag.color.r, m_Tag.color.g, m_Tag.color.b, alpha);
			m_GolemIdText.color = new Color(m_GolemIdText.color.r, m_GolemIdText.color.g, m_GolemIdText.color.b, alpha);
			m_NewIcon.color = new Color(m_NewIcon.color.r, m_NewIcon.color.g, m_NewIcon.color.b, alpha);
			m_GolemName.SetAlphaColor( alpha );
		}
		
		/// <summary>
		/// タッチされた
		/// </summary>
		public override void OnSelect()
		{
			// 他のアニメーションを止める
			m_Animation.Stop();
			// アニメーションを再生
			m_Animation.Play("GalleryItemTouch");
		}

		/// <summary>
		/// 表示の完了
		/// </summary>
		override protected void OnCompleteShow()
		{
			// The new icon needs both a revealed entry and a flag that is still set.
			// OnCompleteTouchAnim clears the flag, so once the detail view has been opened the
			// icon stays hidden on later shows.
			if(m_IsVisible) {
				// 新規アイコン表示フラグが立っている
				if(m_IsShowNewIcon) {
					// 新規アイコンを表示する
					m_NewIcon.gameObject.SetActive(true);
				}
			}
		}

		/// <summary>
		/// 非表示時の処理
		/// </summary>
		override protected void OnCompleteHide()
		{
			// 新規アイコンを非表示とする
			m_NewIcon.gameObject.SetActive(false);
		}
	}
}
