/*
 * Store menu for in-app purchases. OnAwake turns the products set in the inspector, except those
 * whose ID contains "srmo.souls", into IAPProduct objects built from GoogleSkuInfo dictionaries
 * and hands them to InApp. Show activates the menu, asks InApp for data, rebuilds the purchase
 * list and clears in-app hints. Hide deactivates the object after a 0.575 s delay.
 */
using UnityEngine;
using Prime31;
using System.Collections.Generic; 

public class BonusesMenu : SlideMainMenu
{
    [System.Serializable]
    public class IAPProductBase {
        public string productId;
        public string title;
        public string price;
        public string description;
        public string currencyCode;
    }

    [SerializeField]
    public PurchaseHolder purchaseHolder;

    [SerializeField]
    private IAPProductBase[] fixedProducts;


    public override bool allowToSlide {
        get
        {
            // Screen sliding is allowed only when the purchase list's scroller allows it.
            return purchaseHolder.customScroller.allowScreenSlide;
        }
    }

    public override void OnAwake() {
        List<IAPProduct> outList = new List<IAPProduct>();
        foreach (IAPProductBase baseProduct in fixedProducts)
        {
            if (baseProduct.productId.Contains("srmo.souls")) continue;

            // Each entry copies title, price, description and productId under the keys given to
            // GoogleSkuInfo.
            Dictionary<string, object> skuDictionary = new Dictionary<string, object>();

            skuDictionary["title"] = baseProduct.title;
            skuDictionary["price"] = baseProduct.price;
            skuDictionary["description"] = baseProduct.description;
            skuDictionary["productId"] = baseProduct.productId;
            GoogleSkuInfo skuInfo = new GoogleSkuInfo(skuDictionary);

            IAPProduct product = new IAPProduct(skuInfo);
            outList.Add(product);
        }
        Singleton<InApp>.Instance.reciveData(outList, false);
    }
    
    private void _hide()
    {
        this.gameObject.SetActive(false);
    }

    public override void Show()
    {
        // Cancels a pending deactivation, so a Hide followed quickly by Show leaves the menu
        // visible.
        this.CancelInvoke("_hide");
        this.gameObject.SetActive(true);

        Singleton<InApp>.Instance.request();
        // Stops every pending Invoke on the holder before rebuilding it.
        purchaseHolder.CancelInvoke();
        purchaseHolder.Build();

        Singleton<HintController>.Instance.DeleteInappHintAll();
    }

    public override void Hide()
    {
        // Cancelling first keeps repeated Hide calls from queueing more than one deactivation.
        this.CancelInvoke("_hide");
        this.Invoke("_hide", 0.575f);
    }
}
