/*
 * Fills one product row in the cookie shop: it finds named child objects, writes the product name
 * and both prices, picks an icon, and wires the buy button back to the controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Common
{
  public class CookiePriceList : MonoBehaviour
  {
    private TextMesh cookieAmountText;
    private TextMesh cookiepPiceText;
    private SpriteRenderer cokkieIcon;
    [SerializeField]
    List<Sprite> iconSpirteList;

    private CookieController.Price price;

    /// <summary>
    /// pos selects the sprite, so iconSpirteList needs at least as many entries as there are
    /// products, or the index throws. The kounyu handler gets productId as its param, and
    /// OnTouchBuyButton reads it back.
    /// </summary>
    public void Init(CookieController controller, CookieController.Price price, int pos)
    {
      this.price = price;

      cookieAmountText = transform.FindChild("CookieAmountText").GetComponent<TextMesh>();
      cookieAmountText.text = price.productName;

      cookiepPiceText = transform.FindChild("CookiepPiceText").GetComponent<TextMesh>();
      cookiepPiceText.text = Util.Translate("COOKIE_YEN_AND_YEN_WITH_TAX", price.yen, price.yenWithTax);

      cokkieIcon = transform.FindChild("CookieIcon").GetComponent<SpriteRenderer>();
      cokkieIcon.sprite = iconSpirteList[pos];

      EventHandler eventHandler = transform.FindChild("kounyu").GetComponent<EventHandler>();

      eventHandler.controller = controller.gameObject;
      eventHandler.param = price.productId;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
  }
}
