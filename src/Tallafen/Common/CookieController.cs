/*
 * Runs the cookie shop screen. Show fetches the product list, sorts it by quantity and checks
 * whether the user has set a purchase password; OnShow then builds one row per product and slides
 * the footer into view. A row's buy button reaches OnTouchBuyButton, which runs ConfirmToBuy's age
 * and monthly-spending checks against the server before handing the product id to the native
 * store. Two flags gate buying: m_CanPurcaseGold opens once the password step passes or is not
 * needed, and isBuying blocks repeat taps until OnCompleted or ClearObjects clears it. OnClose
 * destroys the object and runs the close callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Common
{
  /// <summary>
  /// Start adds this object to UiController's slide event receivers. OnMove and GetObject implement
  /// ISlideEventReceiver.
  /// </summary>
  public class CookieController : MonoBehaviour, ISlideEventReceiver
  {
    /// <summary>
    /// Sent as clientType in the product list request.
    /// </summary>
    private const int clientType = 0;

    [SerializeField] CookiePriceList m_cookiePriceList;
    [SerializeField] GameObject m_cookiePriceView;
    [SerializeField] SlideFrame m_slideFrame;
    [SerializeField] GameObject m_cookieFooter;
    [SerializeField] Cookie_InputPasswordDialog m_InputPasswordDialog;
    [SerializeField] Camera m_mainCamera;

    /// <summary>
    /// ConvertToPriceList fills this list and sorts it by qty. Each row's index in OnShow also
    /// selects that row's icon in CookiePriceList.
    /// </summary>
    private List<Price> m_priceList = new List<Price>();
    /// <summary>
    /// OnShow adds each row GameObject here. ClearObjects destroys them and empties the list, so a
    /// second Show does not stack rows.
    /// </summary>
    private List<GameObject> m_cookiePricePrefabList = new List<GameObject>();

    /// <summary>
    /// Stays false until the password step passes or is skipped. While it is false,
    /// OnTouchBuyButton ignores taps.
    /// </summary>
    private bool m_CanPurcaseGold;
    private Action m_closeCallBack;

    /// <summary>
    /// Set just before the native purchase request, and cleared by OnCompleted or ClearObjects.
    /// </summary>
    bool isBuying;

    public Camera MainCamera
    {
      get
      {
        return m_mainCamera;
      }

      set
      {
        m_mainCamera = value;
      }
    }

    public Action CloseCallBack
    {
      set
      {
        m_closeCallBack = value;
      }
    }

    void Start()
    {
      UiController.GetInstance().AddSlideEventReceiver(this);
    }

    public void Clean()
    {
      ClearObjects();
    }

    public void Hide()
    {
      SlideDown();
    }

    /// <summary>
    /// This also clears isBuying, so a Show after an unfinished purchase accepts taps again.
    /// </summary>
    void ClearObjects()
    {
      isBuying = false;
      if (m_cookiePricePrefabList != null)
      {
        foreach (var go in m_cookiePricePrefabList)
        {
          Destroy(go);
        }
        m_cookiePricePrefabList.Clear();
      }
    }

    public void Show()
    {
      ClearObjects();

      // Reset before the request, so taps made during loading or password entry are ignored.
      m_CanPurcaseGold = false;

      // Park the footer at y -500 so it can slide up once the rows are built.
      if (m_cookieFooter != null && m_cookieFooter.gameObject.activeSelf)
      {
        m_cookieFooter.transform.localPosition = new Vector3(m_cookieFooter.transform.localPosition.x, -500.0f, m_cookieFooter.transform.localPosition.z);
      }

      var p = new Hashtable();

      p.Add("clientType", (int)clientType);

      UiController.GetInstance().NativeSceneManager.ShowCommunicating();
      HTTP.AjaxRequest("billingproduct/list", p, (JSONObject json) =>
      {
        UiController.GetInstance().NativeSceneManager.HideLoading();
        ConvertToPriceList(json);

        //パスワード設定のチェックを行う
        ModelManager<UserSettingModelManager, UserSettingModel>.I.GetModel((JSONObject settingJson) =>
        {
          //パスワードを設定しているユーザは
          if (settingJson.GetField("goldPass").str == "on")
          {
            // On success, only the purchase flag changes; OnShow below has already started
            // building the rows.
            m_InputPasswordDialog.Open((bool isSuccess) =>
            {
              if (isSuccess == false)
              {
                // A failed password closes the whole screen through OnClose once the message is
                // dismissed.
                PopupMessageBase popup = PopupBase<PopupDialog>.I;
                popup.OpenOk("クッキーの購入にはパスワードの入力が必要です", (bType) =>
                {
                  //ゾンビウィンドウになるのでパスワード認証が失敗したらウィンドウを閉じる
                  OnClose();
                });
              }
              else
              {
                m_CanPurcaseGold = true;
              }
            });
          }
          else
          {
            m_CanPurcaseGold = true;
          }

          // Runs in both branches. In the password branch it does not wait for the dialog's
          // answer, so rows appear while buying stays locked.
          OnShow();

        });

      }, null, null, () =>
      {
        // This callback also hides the loading indicator, so it is cleared on this path too.
        UiController.GetInstance().NativeSceneManager.HideLoading();
      });
    }

    /// <summary>
    /// qty, yen and yenWithTax arrive as strings, and int.Parse throws FormatException on any that
    /// is not a whole number. Sorting by qty puts the smallest pack first; for example, quantities
    /// 50, 10, 100 end up as 10, 50, 100.
    /// </summary>
    void ConvertToPriceList(JSONObject json)
    {
      m_priceList.Clear();
      JSONObject priceList = json.GetField("priceList");
      foreach (JSONObject item in priceList.list)
      {
        Price price = new Price();
        price.productId = item.GetField("productId").str;
        price.productName = item.GetField("productName").str;
        price.qty = int.Parse(item.GetField("qty").str);
        price.yen = int.Parse(item.GetField("yen").str);
        price.yenWithTax = int.Parse(item.GetField("yenWithTax").str);

        m_priceList.Add(price);
      }
      m_priceList.Sort((p1, p2) =>
      {
        return p1.qty - p2.qty;
      });
    }

    /// <summary>
    /// A struct, so List.Find returns default(Price) when nothing matches: a null productId and
    /// zero amounts.
    /// </summary>
    public struct Price
    {
      public string productId;
      public string productName;
      public int qty;
      public int yen;
      public int yenWithTax;
    }

    void OnShow()
    {
      App.PlaySound("PAGE");

      if (m_cookieFooter != null && m_cookieFooter.gameObject.activeSelf)
      {
        m_cookieFooter.transform.localPosition = new Vector3(m_cookieFooter.transform.localPosition.x, -500.0f, m_cookieFooter.transform.localPosition.z);
      }

      int idx;
      int size;
      int startPos;

      idx = 0;
      // Rows are 117 units apart going down from y 320. The row at idx 2 sits at 320 - 234 = 86.
      size = 117;
      startPos = 320;
      foreach (Price price in m_priceList)
      {
        CookiePriceList cookiePriceList = UnityEngine.Object.Instantiate(m_cookiePriceList) as CookiePriceList;

        cookiePriceList.transform.parent = m_cookiePriceView.transform;
        cookiePriceList.transform.localPosition = new Vector3(0.0f, startPos - (idx * size), 0.0f);

        cookiePriceList.Init(this, price, idx);

        SlideListItemBaseNonCollider listItem = cookiePriceList.transform.GetComponent<SlideListItemBaseNonCollider>();
        listItem.Init(null, cookiePriceList.transform.localPosition, idx, true, true);

        // Row idx appears after (idx + 1) * 0.1 s, so the first row shows at 0.1 s and the fifth
        // at 0.5 s.
        Util.SetTimeout((idx + 1) * 0.1f, () =>
        {
          // リストアイテムがアニメーションと同時に表示されると
          // SetActive(true) の際にインスペクタのチェック入れたりしてるのか
          // かなり重くて、アニメーションに I-LAG が発生する。
          // このため、遅延させて表示させ、それぞれのアニメーションにかかる負荷を分散させる。
          listItem.Show();
        });

        m_cookiePricePrefabList.Add(cookiePriceList.gameObject);
        idx++;
      }

      if (m_slideFrame != null)
      {
        m_slideFrame.Init(0.0f);
        // The range is 200 per product beyond the third. Five products give 400, and fewer than
        // three give a negative value.
        m_slideFrame.SetSlideRange(200 * (m_priceList.Count - 3));
        m_slideFrame.SetEnable(false);
        m_slideFrame.SetArrowEnable(false);
      }

      SlideUp();

      // Hands the cookie for the main URL to the native side as its sid token, before any purchase
      // is requested there.
      NetworkNative.setHost();
      NetworkNative.setSidToken(TallafenCookie.getPtCookieValue(Setting.GetMainURL()));
    }

    void SlideDown()
    {
      if (m_cookieFooter != null && m_cookieFooter.gameObject.activeSelf)
      {
        Slide(-500.0f, -340.0f);
      }
    }

    void SlideUp()
    {
      if (m_cookieFooter != null && m_cookieFooter.gameObject.activeSelf)
      {
        Slide(-370.0f, -500.0f);
      }
    }

    /// <summary>
    /// Moves the footer linearly from startPosY to goalPosY over 0.25 s. diff is built from
    /// absolute values, so it relies on both positions being negative. SlideUp gives 500 - 370 =
    /// 130, so -500 rises to -370; SlideDown gives 340 - 500 = -160, so -340 falls to -500.
    /// </summary>
    void Slide(float goalPosY, float startPosY)
    {
      var diff = Mathf.Abs(startPosY) - Mathf.Abs(goalPosY);
      // pos is read once, so x and z stay at their starting values for the whole slide.
      var pos = m_cookieFooter.transform.localPosition;

      m_cookieFooter.transform.localPosition = new Vector3(pos.x, startPosY, pos.z);

      iTween.ValueTo(
          m_cookieFooter,
          iTween.Hash(
              "from", 0.0f,
              "to", 1.0f,
              "time", 0.25f,
              "easetype", iTween.EaseType.linear,
              "onupdate", (System.Action<float>)((val) =>
              {
                var p = new Vector3(pos.x, startPosY + (val * diff), pos.z);
                m_cookieFooter.transform.localPosition = p;
              }),
              "oncomplete", (System.Action)(() =>
              {

              })
          )
      );
    }

    /// <summary>
    /// Runs goToBuy only if the checks pass, in this order. A missing birthday opens age entry. A
    /// charge value of false shows the age message. Going over an active stopper asks Yes or No and
    /// can still buy. Going over chargeLimit always stops.
    /// </summary>
    void ConfirmToBuy(Price price, Action goToBuy)
    {
      //平常の処理
      UiController.GetInstance().NativeSceneManager.ShowCommunicating();

      HTTP.AjaxRequest("userage/my", null, (JSONObject json) =>
      {
        UiController.GetInstance().NativeSceneManager.HideLoading();

        JSONObject userAge = json.GetField("userAge");
        Dictionary<string, string> birthday = userAge.GetField("birthday").ToDictionary();

        //生年月日が設定されていないのなら登録画面を開く
        if (birthday == null)
        {
          PopupBase<PopupDialog>.I.OpenAge();
          return;
        }

        //年齢制限情報
        Dictionary<string, string> age = json.GetField("ageLimit").ToDictionary();

        string name = null;
        string charge = null;
        string chargeLimit;
        age.TryGetValue("charge", out charge);
        age.TryGetValue("chargeLimit", out chargeLimit);
        age.TryGetValue("name", out name);

        // bool.Parse accepts only "True" or "False", in any letter case.
        if (!bool.Parse(charge))
        {
          ShowLimitByAge(name);
          return;
        }

        var thisMonthYen = (int)json.GetField("thisMonthYen").n;
        var stopper = json.GetField("stopper").b;
        var stopperLimit = (int)json.GetField("stopperLimit").n;

        // The test is this month's spending plus the new price. With thisMonthYen 4000, yen 1200
        // and a limit of 5000, the total of 5200 is over the limit.
        if (stopper && (thisMonthYen + price.yen) > stopperLimit)
        {
          ShowLimitByStopper(goToBuy);
          return;

        }
        // An empty or missing chargeLimit skips this check. With a limit of 5000, thisMonthYen
        // 4000 and yen 1200, the message shows 5000, 1200 and 1000 left.
        if (!System.String.IsNullOrEmpty(chargeLimit) && (thisMonthYen + price.yen) > int.Parse(chargeLimit))
        {
          ShowLimitByYen(int.Parse(chargeLimit), price.yen, int.Parse(chargeLimit) - thisMonthYen);
          return;
        }

        goToBuy();

      }, null, null, () =>
      {
        UiController.GetInstance().NativeSceneManager.HideLoading();
      });
    }

    private void ShowLimitByAge(string name)
    {
      string msg = Util.Translate("COOKIE_AGE_LIMIT", name);
      PopupBase<PopupDialog>.I.OpenClose(msg, (bType) =>
      {
      });
    }

    private void ShowLimitByYen(int limit, int target, int rest)
    {
      string msg = Util.Translate("COOKIE_YEN_LIMIT", limit, target, rest);
      PopupBase<PopupDialog>.I.OpenClose(msg, (bType) =>
      {
      });
    }

    /// <summary>
    /// Only Yes continues the purchase; any other button does nothing.
    /// </summary>
    private void ShowLimitByStopper(Action goToBuy)
    {
      string msg = Util.Translate("COOKIE_STOPPER_LIMIT");
      PopupBase<PopupDialog>.I.OpenYesNo(msg, (bType) =>
      {
        switch (bType)
        {
          case PopupDialog.ButtonType.Yes:
            goToBuy();
            break;
          case PopupDialog.ButtonType.No:
            break;
        }
      });
    }

    /// <summary>
    /// Posts the user id and product id to the debug deposit endpoint. On success it passes the
    /// product id to callBack, the same argument OnCompleted takes.
    /// </summary>
    void BuyForDebug(Price price, Action<string> callBack)
    {
      // HTTPリクエストを発行
      int userId = (int)ModelManager<MyModelManager, MyModel>.I.Json.GetField("id").n;
      Hashtable p = new Hashtable();
      p.Add("userId", userId);
      p.Add("id", price.productId);

      UiController.GetInstance().NativeSceneManager.ShowCommunicating();
      HTTP.AjaxRequest("debug/depositgoldbyid", p, (JSONObject json) =>
      {
        UiController.GetInstance().NativeSceneManager.HideLoading();
        callBack(price.productId);
      }, null, null, () =>
      {
        UiController.GetInstance().NativeSceneManager.HideLoading();
      });
    }

    /// <summary>
    /// isBuying is cleared first, so any result re-enables buying. An id not found in m_priceList
    /// gives default(Price), so the message shows a quantity of 0.
    /// </summary>
    public void OnCompleted(string productId)
    {
      isBuying = false;

      if (productId == String.Empty)
        return;

      Price price = m_priceList.Find(p => p.productId == productId);

      PopupMessageBase popup = PopupBase<PopupDialog>.I;

      string msg = Util.Translate("COOKIE_BUY_OK", price.qty);
      popup.OpenOk(msg, (bType) =>
      {
      });

      ModelManager<MyExtModelManager, MyExtModel>.I.GetModel((JSONObject myExt) =>
      {
      }, null, true);
    }

    public void OnTouchBuyButton(EventHandler e)
    {
      // 購入してから再度押されていたら無視する
      if (isBuying)
      {
        return;
      }

      if (m_CanPurcaseGold == false)
      {
        return;
      }

      // e.param carries the product id set by CookiePriceList.Init.
      Price target = m_priceList.Find(p => p.productId == e.param);

      ConfirmToBuy(target, () =>
      {
        // isBuying is set only after every check passes, so a blocked purchase leaves the button
        // usable.
        isBuying = true;
        // ストア購入の場合は
        Native.RequestPurchase(target.productId);
      });
    }

    public void OnTouchCokkieKiyaku(EventHandler e)
    {
      UiController.GetInstance().WebViewManager.SetTitle("クッキー利用規約");
      UiController.GetInstance().WebViewManager.Open("/help/goldtos");
    }

    public void OnTouchShikinKessai(EventHandler e)
    {
      UiController.GetInstance().WebViewManager.SetTitle("資金決済法第13条に基づく表示");
      UiController.GetInstance().WebViewManager.Open("/help/paymentlaw");
    }

    public void OnTouchTokushou(EventHandler e)
    {
      UiController.GetInstance().WebViewManager.SetTitle("特定商取引表示");
      UiController.GetInstance().WebViewManager.Open("/help/commercialtransactions");
    }

    /// <summary>
    /// Passes only the vertical part of the drag to the slide frame.
    /// </summary>
    public void OnMove(Vector2 move)
    {
      if (m_slideFrame != null)
      {
        m_slideFrame.Move(move.y);
      }
    }

    public UnityEngine.Object GetObject()
    {
      return this;
    }

    /// <summary>
    /// Acts only when a close callback is set. Destroy takes effect at the end of the frame, so the
    /// callback still runs. Clearing the field makes a second call do nothing.
    /// </summary>
    public void OnClose()
    {
      //閉じたらコールバック
      if (m_closeCallBack != null) {
        Destroy(gameObject);
        m_closeCallBack();
      }

      m_closeCallBack = null;
    }

    /// <summary>
    /// While the password dialog is open, Back cancels the dialog and returns false. Otherwise it
    /// closes the screen and returns true.
    /// </summary>
    public bool OnBackKey()
    {
      if (m_InputPasswordDialog.gameObject.activeSelf)
      {
        m_InputPasswordDialog.OnCancel();
        return false;
      }

      OnClose();

      return true;
    }
  }
}
