/*
 * Builds and updates the info panel for one farm shop item. Init is called from
 * ChangeItemView.Init: it looks up child objects by path, initialises them with the shop camera
 * and then hides the panel. SetItemData fills in the image, freshness hearts, refresh price, name,
 * description and purchase state, and stores -1 as the cost for items already owned. Show later
 * checks that cost against the current mana and writes the stored description into the frame, so
 * SetItemData must come before Show. The button handlers check the stored purchase flag and then
 * hand off to the parent view.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
	/// <summary>
	/// 牧場お買物アイテム情報管理用クラス
	/// </summary>
	public class ItemInfo : MonoBehaviour
	{
		// 画像のサイズ
		private readonly float IMAGE_WIDTH = 360.0f;

		// アイテム画像
		private exSprite m_ItemImage;
		// アイテム画像のアトラス
		private exAtlas m_ItemAtlas;
		// アイテム画像のアニメーション
		private exSpriteAnimation m_ItemAnimation;

		// 更新ボタン
		private RefreshButton m_RefreshButton;

		// マナコスト
		private ManaCost m_ManaCost;
		// 変更ボタンのテキスト
		private TextMesh m_ChangeButtonText;
		// 変更ボタン
		private GeneralButton m_ChangeButton;

		// 鮮度
		private Freshness m_Freshness;
		// アイテム名
		private TextMesh m_ItemName;

		// 説明文の元テキスト
		private string m_ItemDescStr;
		// 説明文枠
		private ItemDesc m_ItemDesc;

		// 購入口
		private GameObject m_BuyFrame;
		// 使用中の表示
		private GameObject m_SelectedIcon;

		// 親アイテムお買物画面
		private ChangeItemView m_ChangeItemView;

		// 購入済か
		private bool m_IsPurchased;
		// 使用中か
		private bool m_IsInUse;
		// 購入コスト
		private int m_Cost;
		// 購入可能か
		private bool m_IsEnablePurchase;

		/// <summary>
		/// 変更ボタンの位置情報
		/// </summary>
		/// <value>The purchase button trans.</value>
		public Transform ChangeButtonTrans{
			// The parent view exposes this through PurchaseButtonTrans.
			get{ return this.m_ChangeButton.transform; }
		}

		/// <summary>
		/// アイテム名
		/// </summary>
		/// <value>The name of the item.</value>
		public string ItemName{
			// This is read back from the text mesh, so it reflects the most recent SetItemData;
			// the parent puts it into the purchase confirmation message.
			get{ return this.m_ItemName.text; }
		}

		/// <summary>
		/// 購入済か
		/// </summary>
		/// <value><c>true</c> if this instance is purchased; otherwise, <c>false</c>.</value>
		public bool IsPurchased{
			get{ return this.m_IsPurchased; }
		}

		/// <summary>
		/// 使用中か
		/// </summary>
		/// <value><c>true</c> if this instance is in use; otherwise, <c>false</c>.</value>
		public bool IsInUse{
			get{ return this.m_IsInUse; }
		}

		/// <summary>
		/// コスト
		/// </summary>
		/// <value>The cost.</value>
		public int Cost{
			// -1 marks an owned item that needs no payment; otherwise this is the price stored by
			// SetItemData.
			get{ return this.m_Cost; }
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="view">親クラス.</param>
		public void Init(ChangeItemView view)
		{
			// 親をセット
			this.m_ChangeItemView = view;
			// The camera comes from the parent's controller, which ChangeItemView.Init assigns
			// before calling this method.
			var camera = this.m_ChangeItemView.ShopController.ShopView.Camera;

			// アイテム画像の初期化
			this.m_ItemImage = this.transform.FindChild("ItemImage").GetComponent<exSprite>();
			this.m_ItemAnimation = this.m_ItemImage.GetComponent<exSpriteAnimation>();

			// 更新ボタンの初期化
			this.m_RefreshButton = this.transform.FindChild("InfoFrame/RefreshButton").GetComponent<RefreshButton>();
			this.m_RefreshButton.Init(camera);

			// 購入口の取得
			this.m_BuyFrame = this.transform.FindChild("BuyFrame").gameObject;

			// 購入マナコストの取得
			this.m_ManaCost = this.m_BuyFrame.transform.FindChild("ManaCost").GetComponent<ManaCost>();
			this.m_ManaCost.Init(camera);

			// 変更ボタンの初期化
			this.m_ChangeButton = this.m_BuyFrame.transform.FindChild("BuyButton").GetComponent<GeneralButton>();
			this.m_ChangeButtonText = this.m_ChangeButton.transform.FindChild("Label").GetComponent<TextMesh>();

			// 鮮度の初期化
			this.m_Freshness = this.transform.FindChild("InfoFrame/Freshness").GetComponent<Freshness>();
			this.m_Freshness.Init(camera);

			// アイテム名
			this.m_ItemName = this.transform.FindChild("InfoFrame/ItemName").GetComponent<TextMesh>();

			// 説明枠の初期化
			this.m_ItemDesc = this.transform.FindChild("InfoFrame/ItemDesc").GetComponent<ItemDesc>();
			// 460 is the wrap width passed to the description text.
			this.m_ItemDesc.Init(camera, 460.0f);

			// 使用中アイコン
			this.m_SelectedIcon = this.transform.FindChild("InfoFrame/SelectedIcon").gameObject;
			// The in-use icon stays hidden until SetItemData decides whether to show it.
			this.m_SelectedIcon.SetActive(false);

			// 非表示に
			this.Hide();
		}

		/// <summary>
		/// 表示
		/// </summary>
		public void Show()
		{
			App.PlaySound("PAGE");

			// 表示前にチェック
			this.CheckCost();

			// CheckCost runs before activation, so the button already shows the right enabled
			// state when it becomes visible.
			this.gameObject.SetActive(true);

			// ショップアイテムの定義に書かれた説明を表示
			this.m_ItemDesc.SetText(this.m_ItemDescStr);
		}

		/// <summary>
		/// 非表示
		/// </summary>
		public void Hide()
		{
			// 非表示に
			this.gameObject.SetActive(false);
			// The image is hidden separately, and ShowItem turns it back on once the center frame
			// finishes opening.
			this.m_ItemImage.gameObject.SetActive(false);
		}

		public void ShowItem(){
			this.m_ItemImage.gameObject.SetActive(true);
		}

		/// <summary>
		/// 購入可能かどうかコストをチェックする
		/// </summary>
		void CheckCost()
		{
			// 銭がいらない時
			if( this.m_Cost == -1 )
			{
				// The -1 sentinel means the item is already owned, so switching to it is always
				// allowed whatever the mana balance.
				m_ChangeButton.buttonType = GeneralButton.ButtonType.Positive;
				this.m_IsEnablePurchase = true;
				return;
			}

			// The mana balance is the numeric "m" field of the player model's JSON, truncated to
			// an int.
			int mana = (int)ModelManager<MyModelManager, MyModel>.I.Json.GetField("m").n;

			// A cost equal to the balance is still allowed. For example, a cost of 120 with 100
			// mana disables the button, and OnTouchBuyButton then shows the not-enough-mana popup.
			if( this.m_Cost > mana )
			{
				// マナが足りず購入できない
				m_ChangeButton.buttonType = GeneralButton.ButtonType.Disable;
				this.m_IsEnablePurchase = false;
			}
			else
			{
				// 購入可能
				m_ChangeButton.buttonType = GeneralButton.ButtonType.Positive;
				this.m_IsEnablePurchase = true;
			}
		}

		#region 画像の設定

		/// <summary>
		/// 画像の設定
		/// </summary>
		/// <param name="atlasId">アトラスのID</param>
		/// <param name="textureName">テクスチャの名前</param>
		void SetImage(int atlasId, string textureName)
		{
			// アトラスを取得
			this.m_ItemAtlas = this.m_ChangeItemView.ShopController.ShopView.FarmController.GetAtlas(Ast.FarmItemAtlas, atlasId);

			// テクスチャをセットする前にアニメーションをストップする必要がある
			this.m_ItemAnimation.Stop();

			// アトラスにない場合はアニメーションを探す
			if( this.m_ItemAtlas.GetIndexByName(textureName) == -1 )
			{
				// アニメーション再生
				this.PlayAnimation(textureName);

				// テクスチャの名前の修正
				textureName += "_1";
			}

			// If the name was missing from the atlas, textureName now carries the "_1" suffix
			// while the animation plays, so this static sprite also sets the size used below.
			this.m_ItemImage.SetSprite(this.m_ItemAtlas,
				this.m_ItemAtlas.GetIndexByName(textureName), false);

			// 大きさの基準は長い方にする
			var imageBaseSize = this.m_ItemImage.width > this.m_ItemImage.height ? this.m_ItemImage.width : this.m_ItemImage.height;

			// Scaling follows the longer side. For example, a 720x480 sprite has a base of 720,
			// which is above 360, so the scale is 0.5; a 200x300 sprite has a base of 300 and
			// stays at scale 1.
			if( imageBaseSize > this.IMAGE_WIDTH )
			{
				m_ItemImage.scale = Vector2.one * this.IMAGE_WIDTH / imageBaseSize;
			}
			else
			{
				// 指定の幅より小さければ大きくしない
				m_ItemImage.scale = Vector2.one;
			}
		}

		/// <summary>
		/// アニメーションの再生
		/// </summary>
		/// <param name="clipName">クリップ名</param>
		void PlayAnimation(string clipName)
		{
			// 登録済みなら再生してreturn
			foreach (exSpriteAnimClip clip in m_ItemAnimation.animations){
				// A clip that is already registered is replayed instead of being loaded again.
				if(clip.name == clipName){
					m_ItemAnimation.Play(clipName);				
					return;
				}
			}

			var animObj = AstHelper.LoadFromStringValue(Ast.FarmItemAnim, clipName) as exSpriteAnimClip;
			// If no clip with this name exists, nothing plays and the method returns without
			// reporting an error.
			if( animObj == null )return;

			m_ItemAnimation.AddAnimation(animObj);
			m_ItemAnimation.Play(clipName);
		}

		#endregion

		#region ボタン

		/// <summary>
		/// 表示情報を設定する
		/// </summary>
		/// <param name="item">アイテム情報</param>
		public void SetItemData(FarmItem item)
		{
			// 画像設定
			this.SetImage(item.AtlasId, item.TextureName);

			// ハートの数を設定
			this.m_Freshness.SetHeartCount(item.Condition);

			// 更新ボタンのマナ設定
			this.m_RefreshButton.SetManaCount(item.RefreshPrice);

			// Refresh is offered only while freshness is below the maximum heart count.
			if( item.Condition < Freshness.MAX_HEART_COUNT )
			{
				// 最大の場合はボタンを使用不可に
				this.m_RefreshButton.SetEnable(true);
			}else{
				this.m_RefreshButton.SetEnable(false);
			}

			// The collider follows the enabled state, so a disabled refresh button cannot receive
			// touches.
			if( this.m_RefreshButton.IsEnable )
				// 使用可能ならコライダーを有効に
				this.m_RefreshButton.SetColiderEnable(true);
			else
				// 使用不可ならコライダーを無効に
				this.m_RefreshButton.SetColiderEnable(false);

			// アイテム名設定
			this.m_ItemName.text = item.ItemName;

			// 説明文設定
			this.m_ItemDescStr = item.Desc;

			// 購入済か
			this.m_IsPurchased = item.IsPurchased;
			// These two flags decide the branches taken in ChangeItemView.OnTouchBuyButton.
			this.m_IsInUse = item.IsInUse;

			// 購入済か
			if( item.IsPurchased )
			{
				// マナ表示を消す
				this.m_ManaCost.SetActive(false);

				// アイテムが使用中の時
				if( item.IsInUse )
				{
					// 使用中マークを表示する
					this.m_SelectedIcon.SetActive(true);
					// 変更ボタン
					this.m_BuyFrame.SetActive(false);
				}
				else
				{
					// 使用中マークを非表示
					this.m_SelectedIcon.SetActive(false);
					// 変更ボタン
					this.m_BuyFrame.SetActive(true);
					// ボタンに表示するテキストを変更
					this.m_ChangeButtonText.text = Util.Translate("FARM_SHOP_BUTTON_SELECT");
				}

				// The sentinel makes CheckCost skip the mana comparison for owned items.
				this.m_Cost = -1;
			}
			else
			{
				// 使用中マークを非表示
				this.m_SelectedIcon.SetActive(false);

				// 購入口を表示
				this.m_BuyFrame.SetActive(true);

				// マナ料金表示を変更
				this.m_ManaCost.SetCost(item.Price);
				// For unowned items, the cost shown and the cost checked in CheckCost are both
				// item.Price.
				this.m_ManaCost.SetActive(true);

				// コストを記録（チェックを行う）
				this.m_Cost = item.Price;

				// ボタンに表示するテキストを変更
				this.m_ChangeButtonText.text = Util.Translate("FARM_SHOP_BUTTON_BUY");
			}
		}

		/// <summary>
		/// 更新ボタンがクリックされた時のハンドラ
		/// </summary>
		public void OnTouchRefreshButton()
		{
			// SE再生
			App.PlaySound("SELECT");

			// アニメーション設定
			this.m_RefreshButton.animation.Stop();
			// The animation is stopped first so the press animation restarts from the beginning on
			// repeated taps.
			this.m_RefreshButton.animation.Play ("SelectButton");

			// 更新処理
			this.m_ChangeItemView.OnTouchRefreshButton();
		}

		/// <summary>
		/// 変更ボタンがクリックされた時のハンドラ
		/// </summary>
		public void OnTouchBuyButton()
		{
			// コスト不足では処理しない
			if( !this.m_IsEnablePurchase ){
				// コスト不足
				PopupDialog.I.OpenOk(Util.Translate("FARM_SHOP_NOT_ENOUGH_MANA"), (PopupDialog.ButtonType type) => {
				});
				// Without enough mana the parent is never called, so no purchase dialog opens.
				return;
			}

			// The parent then applies the in-use, owned, tutorial and confirm branches.
			this.m_ChangeItemView.OnTouchBuyButton();
		}

		#endregion
	}
}
