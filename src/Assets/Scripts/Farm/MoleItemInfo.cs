/*
 * Builds and updates the info panel for a mole item, following the same Init, Show, Hide and image
 * setup pattern as the farm item panel. The difference is currency: FREE items are priced at
 * ManaCost and checked against the player model's "m" field, while every other type is priced at
 * CookieCost and checked against the extended model's "gold" field. There is no purchased state
 * here. The in-use flag controls the selected icon and whether countdown updates reach the
 * hourglass and the time text. SetItemData must run before Show, because CheckCost reads the item
 * type and cost stored there.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
	/// <summary>
	/// モグラアイテム情報管理用クラス
	/// </summary>
	public class MoleItemInfo : MonoBehaviour
	{
		// 画像のサイズ
		private readonly float IMAGE_WIDTH = 360.0f;

		// アイテム画像
		private exSprite m_ItemImage;
		// アイテム画像のアトラス
		private exAtlas m_ItemAtlas;
		// アイテム画像のアニメーション
		private exSpriteAnimation m_ItemAnimation;

		// マナコスト
		private ManaCost m_ManaCost;
		// 購入ボタン
		private GeneralButton m_BuyButton;

		// モグラの残り時間
		private Hourglass m_Hourglass;
		/// <summary>
		/// This text display shows the mole's remaining time next to the hourglass.
		/// </summary>
		private RemainingTime m_MoleTime;
		// アイテム名
		private TextMesh m_ItemName;

		// 説明文の元テキスト
		private string m_ItemDescStr;
		// 説明文枠
		private ItemDesc m_ItemDesc;

		// 使用中の表示
		private GameObject m_SelectedIcon;

		// 親アイテムお買物画面
		private ChangeMoleItemView m_ChangeMoleItemView;

		// 使用中か
		private bool m_IsInUse;
		// 購入コスト
		private int m_Cost;
		// 購入可能か
		private bool m_IsEnablePurchase;
        //アイテムのタイプ
        private MoleItem.ItemType m_ItemType;

        #region プロパティ

        /// <summary>
        /// アイテム名
        /// </summary>
        /// <value>The name of the item.</value>
        public string ItemName{
            get{ return this.m_ItemName.text; }
        }

        /// <summary>
        /// 使用中か
        /// </summary>
        /// <value><c>true</c> if this instance is in use; otherwise, <c>false</c>.</value>
        public bool IsInUse
        {
            get { return this.m_IsInUse; }
        }

        /// <summary>
        /// コスト
        /// </summary>
        /// <value>The cost.</value>
        public int Cost{
            get{ return this.m_Cost; }
        }

        /// <summary>
        /// This is true only for the FREE type, and the parent view uses it to choose the popup
        /// item type.
        /// </summary>
        public bool IsFreeItem{
            get{ 
                if(
                    this.m_ItemType == MoleItem.ItemType.FREE
                    )
                {
                    return true;
                }

                return false;
            }
        }
			
        #endregion

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="view">親クラス.</param>
        public void Init(ChangeMoleItemView view)
		{
			// 親をセット
			this.m_ChangeMoleItemView = view;
			var camera = this.m_ChangeMoleItemView.ShopController.ShopView.Camera;

			// アイテム画像の初期化
			this.m_ItemImage = this.transform.FindChild("ItemImage").GetComponent<exSprite>();
			// The image is bound to the shop camera here, along with the other child displays
			// below.
			this.m_ItemImage.renderCamera = camera;
			this.m_ItemAnimation = this.m_ItemImage.GetComponent<exSpriteAnimation>();

			// 購入マナコストの取得
			this.m_ManaCost = this.transform.FindChild("BuyFrame/ManaCost").GetComponent<ManaCost>();
			this.m_ManaCost.Init(camera);

			// 購入ボタンの初期化
			this.m_BuyButton = this.transform.FindChild("BuyFrame/BuyButton").GetComponent<GeneralButton>();

			// 砂時計の初期化
			this.m_Hourglass = this.transform.FindChild("InfoFrame/Hourglass").GetComponent<Hourglass>();
			this.m_Hourglass.Init(camera);

			// モグラの残り時間
			this.m_MoleTime = this.transform.FindChild("InfoFrame/MoleTime").GetComponent<RemainingTime>();
			this.m_MoleTime.Init(camera);

			// アイテム名
			this.m_ItemName = this.transform.FindChild("InfoFrame/ItemName").GetComponent<TextMesh>();

			// 説明枠の初期化
			this.m_ItemDesc = this.transform.FindChild("InfoFrame/ItemDesc").GetComponent<ItemDesc>();
			this.m_ItemDesc.Init(camera, 460.0f);

			// 使用中アイコン
			this.m_SelectedIcon = this.transform.FindChild("InfoFrame/SelectedIcon").gameObject;
			// The icon stays hidden until SetItemData applies the in-use flag.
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

			// The cost is checked before activation, so the buy button's state matches the balance
			// when it appears.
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
			// The image stays hidden until the center frame's callback calls ShowItem.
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
			// Despite its name, moneyType holds the player's balance in whichever currency the
			// item type uses.
			int moneyType = 0;
            if(
                this.m_ItemType == MoleItem.ItemType.FREE
                )
            {
                //フリーアイテムはマナで買う
                moneyType = (int)ModelManager<MyModelManager, MyModel>.I.Json.GetField("m").n;
            }
            else
            {
                //それ以外のアイテムはゴールドで買う
                moneyType = (int)ModelManager<MyExtModelManager, MyExtModel>.I.Json.GetField("gold").n;
            }

			// Equal amounts are allowed. For example, a FREE item costing 50 with 40 mana disables
			// the button, while 50 with 50 enables it.
			if( this.m_Cost > moneyType )
			{
				// 所持数が足りず購入できない
				m_BuyButton.buttonType = GeneralButton.ButtonType.Disable;
				this.m_IsEnablePurchase = false;
			}
			else
			{
				// 購入可能
				m_BuyButton.buttonType = GeneralButton.ButtonType.Positive;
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
			this.m_ItemAtlas = this.m_ChangeMoleItemView.ShopController.ShopView.FarmController.GetAtlas(Ast.FarmItemAtlas, atlasId);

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

			// After a fallback to an animation, the "_1" sprite is set as the static image and
			// decides the size used below.
			this.m_ItemImage.SetSprite(this.m_ItemAtlas,
				this.m_ItemAtlas.GetIndexByName(textureName), false);

			// 大きさの基準は長い方にする
			var imageBaseSize = this.m_ItemImage.width > this.m_ItemImage.height ? this.m_ItemImage.width : this.m_ItemImage.height;

			// The longer side is capped at 360. For example, a 540x360 sprite scales by 360/540 ≈
			// 0.667, and smaller sprites stay at 1.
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
				// An already registered clip is replayed rather than added a second time.
				if(clip.name == clipName){
					m_ItemAnimation.Play(clipName);				
					return;
				}
			}

			var animObj = AstHelper.LoadFromStringValue(Ast.FarmItemAnim, clipName) as exSpriteAnimClip;
			// If no clip with that name can be loaded, no animation plays.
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
		public void SetItemData(MoleItem item)
		{
			// 画像設定
			this.SetImage(item.AtlasId, item.TextureName);

			// ライフタイムを取得する
			this.m_Hourglass.SetLifeTime(item.LifeTimeHour);
			// The hourglass receives the lifetime in hours, while the time text below is set from
			// item.LifeTime treated as seconds.
			this.m_Hourglass.ResetLifeTime();

			// モグラの残り時間
			this.m_MoleTime.SetTime(System.TimeSpan.FromSeconds(item.LifeTime));

			// アイテム名設定
			this.m_ItemName.text = item.ItemName;

			// 説明文設定
			this.m_ItemDescStr = item.Desc;

			// 使用中かどうか
			this.m_IsInUse = item.IsInUse;

            //モグラアイテムタイプ
            this.m_ItemType = item.MoleItemType;

			// 使用中の判定
			this.m_SelectedIcon.SetActive(this.m_IsInUse);

			// アイテムタイプに合わせてアイコンとコストを設定
            if (this.m_ItemType == MoleItem.ItemType.FREE)
            {
                // FREE items show a mana-style icon at 0.6 scale; other types show the cookie icon
                // at 0.8, and each uses its own price field.
                this.m_ManaCost.SetIcon("APGolem", Vector2.one * 0.6f);
                this.m_Cost = item.ManaCost;
            }
            else
            {
                this.m_Cost = item.CookieCost;
                this.m_ManaCost.SetIcon("cookieS", Vector2.one * 0.8f);
            }

			// コストの表示
			this.m_ManaCost.SetCost( this.m_Cost );
		}

		/// <summary>
		/// モグラの残り時間の表示を更新する
		/// </summary>
		/// <param name="span">Span.</param>
		public void SetRemainingTime(System.TimeSpan span)
		{
			// Items not in use ignore countdown updates, so they keep the full lifetime shown by
			// SetItemData.
			if( !this.m_IsInUse ) return;

			this.m_MoleTime.SetTime(span);
			this.m_Hourglass.SetTime(span);
		}

		/// <summary>
		/// 購入ボタンがクリックされた時のハンドラ
		/// </summary>
		public void OnTouchBuyButton()
		{
			// コスト不足では処理しない
			if( !this.m_IsEnablePurchase ){
				// コスト不足
                if (this.m_ItemType == MoleItem.ItemType.FREE)
                {
                    //マナ不足
                    PopupDialog.I.OpenOk(Util.Translate("FARM_SHOP_NOT_ENOUGH_MANA"), (PopupDialog.ButtonType type) => {
                    });
                }
                else
                {
                    //クッキー不足
                    PopupDialog.I.OpenOk(Util.Translate("FARM_SHOP_NOT_ENOUGH_COOKIE"), (PopupDialog.ButtonType type) => {
                    });
                }

				// When the balance is short, the popup text names the missing currency and the
				// parent is never called.
				return;
			}

			// The parent view then opens the purchase confirmation and, if needed, the
			// already-in-use confirmation.
			this.m_ChangeMoleItemView.OnTouchBuyButton();
		}

		#endregion
	}
}
