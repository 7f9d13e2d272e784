/*
 * Builds one store row from an IAP product. Set reads the product id prefix and the description to
 * pick the purchase type, icons, colours and labels. Update fades the row by its position inside
 * the scrolling holder. OnClick starts a consumable purchase whose callback credits souls, gems or
 * a starter-pack character. Set must run before the first Update, because Update reads the holder
 * that Set stores.
 */
using UnityEngine;
using System;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class inappPanel : MonoBehaviour {

    #region menu
    /// <summary>
    /// Set assigns only SOULS, GEMS, VIDEO and STARTER_PACK.
    /// </summary>
    public enum PurchaseType{SOULS,GEMS,VIDEO,SHARE,LIKE,STARTER_PACK};
    public PurchaseType purchaseType {get; protected set;}

    [SerializeField]
    Sprite[] gemsIcons;
    [SerializeField]
    Sprite[] soulsIcons;
    [SerializeField]
    Sprite[] additionalIcons;
    [SerializeField]
    Sprite[] priceTypeIcons;

    [SerializeField]
    CanvasGroup canvasGroup;
    
    [SerializeField]
    Image inappIco;
    [SerializeField]
    Image purchaseIco;

    [SerializeField]
    Text inappNameText;
    [SerializeField]
    Text inappPriceText;
    [SerializeField]
    Text inappPurchaseText;

    [SerializeField]
    MyPurchaseInfo inappGetText;


    [SerializeField]
    Color[] colors;

    public Prime31.IAPProduct inappProduct;

    /// <summary>
    /// Row height in layout units; Set stacks rows by multiplying it by the holder's child count.
    /// </summary>
    [SerializeField]
    private float h = 100;

    public float height
    {
        get
        {
            return h;
        }
    }

    PurchaseHolder holder;

    /// <summary>
    /// Set parents and positions the row only on its first call; later calls refresh the content in
    /// place.
    /// </summary>
    bool fixpos = true;
    public void Set(PurchaseHolder purchaseHolder, Prime31.IAPProduct inappProduct)
    {
        holder = purchaseHolder;

        // The count is read before reparenting, so it excludes this row. For example, with 3
        // existing children, h = 100 and blendBoundUp = 20, the row lands at y = -320.
        int cnt = holder.transform.childCount;

        if (fixpos)
        {
            fixpos = false;
            transform.SetParent(holder.myRectTransform);
            transform.localPosition = new Vector3(0, -cnt * h - blendBoundUp, 0);
            transform.localScale = Vector3.one;
        }

        this.inappProduct = inappProduct;
        
        // Cuts the title at the first "(" only when that index is above 1, so "500 Souls (Game)"
        // becomes "500 Souls " with a trailing space.
        int indx = inappProduct.title.IndexOf("(");
        if (indx > 1)
        {
            inappNameText.text = inappProduct.title.Remove(indx);
        }
        else
        {
            inappNameText.text = inappProduct.title;
        }

        if (inappProduct.productId.Contains("srmo.souls."))
        {
            purchaseType = PurchaseType.SOULS;

            // The number after the prefix picks a 1-based icon, so "srmo.souls.3" uses
            // soulsIcons[2]; a non-numeric suffix makes int.Parse throw.
            int ico_indx = int.Parse(inappProduct.productId.Substring("srmo.souls.".Length));
            inappIco.sprite = soulsIcons[ico_indx - 1];

            inappPriceText.text = inappProduct.price;
            purchaseIco.sprite = priceTypeIcons[0];
            // Shows the first word of the description as the amount, so "500 souls" shows "500".
            inappPurchaseText.text = inappProduct.description.Split(' ')[0];

            purchaseIco.color = colors[0];
            inappPurchaseText.color = colors[0];
        }
        else if (inappProduct.productId.Contains("srmo.gems."))
        {
            purchaseType = PurchaseType.GEMS;

            int ico_indx = int.Parse(inappProduct.productId.Substring("srmo.gems.".Length));
            inappIco.sprite = gemsIcons[ico_indx - 1];

            purchaseIco.sprite = priceTypeIcons[1];
            inappPriceText.text = inappProduct.price;
            inappPurchaseText.text = inappProduct.description.Split(' ')[0];

            purchaseIco.color = colors[1];
            inappPurchaseText.color = colors[1];
        }
        else if (inappProduct.productId.Contains("srmo.video."))
        {
            purchaseType = PurchaseType.VIDEO;

            // Video rows show a fixed label in place of a price. The second description word picks
            // souls or gems styling, and any other word leaves the icon and colours as they were.
            inappPriceText.text = "Watch";
            string[] temp = inappProduct.description.Split(' ');
            inappPurchaseText.text = temp[0];
            if (temp[1] == "souls")
            {
                purchaseIco.color = colors[0];
                inappPurchaseText.color = colors[0];
                purchaseIco.sprite = priceTypeIcons[0];
            }
            else
            {
                if (temp[1] == "gems")
                {
                    purchaseIco.color = colors[1];
                    inappPurchaseText.color = colors[1];
                    purchaseIco.sprite = priceTypeIcons[1];
                }
            }
        }
        else if (inappProduct.productId.Contains("srmo.starter."))
        {
            purchaseType = PurchaseType.STARTER_PACK;

            inappIco.sprite = additionalIcons[0];
            purchaseIco.gameObject.SetActive(false);
            inappPurchaseText.gameObject.SetActive(false);
            inappPriceText.text = inappProduct.price;
            // The description splits on spaces, newlines and semicolons into the souls amount, a
            // word, the gems amount, a word, then the character name. For "100 souls; 50 gems;
            // Dark Knight", temp[0] is "100", temp[2] is "50" and the name is "Dark Knight " with
            // a trailing space.
            string[] temp = inappProduct.description.Split(new char[] { ' ', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries);
            string charName = string.Empty;
            for (int i = 4; i < temp.Length; i++)
            {
                charName += (temp[i] + ' ');
            }

            MyPurchaseInfo info;

            // душа
            info = Instantiate(inappGetText);
            // Three info labels spaced 110 units apart show the souls, the gems and the character.
            info.Set(colors[0], transform, new Vector3(0, 0, 0), temp[0], temp[1]);

            // драгоценный камень
            info = Instantiate(inappGetText);
            info.Set(colors[1], transform, new Vector3(110, 0, 0), temp[2], temp[3]);

            // герой
            info = Instantiate(inappGetText);
            info.Set(colors[2], transform, new Vector3(220, 0, 0), charName, "Character");
        }

        inappIco.SetNativeSize();
        // Places the price icon against the amount text, measured from the x captured in Awake.
        Utils.FixIconByText(inappPurchaseText, purchaseIco, startX, 8);
    }
    /// <summary>
    /// Width of the fade band at the bottom of the viewport; blendBoundUp is the top fade band and
    /// also the top offset of the first row.
    /// </summary>
    [SerializeField]
    float blendBound = 50;
    [SerializeField]
    public float blendBoundUp = 20;
    float startX;
    RectTransform myRectTransform;

    void Awake()
    {
        myRectTransform = GetComponent<RectTransform>();

        // Captured before Set changes anything, so every refit starts from the same origin.
        startX = inappPurchaseText.rectTransform.anchoredPosition.x;
    }

    void Update()
    {
        // maxHeight is the height of the holder's parent, which is the visible viewport; scroll is
        // how far the holder has moved up.
        float maxHeight = holder.myRectTransform.parent.GetComponent<RectTransform>().rect.height;
        float scroll = -holder.myRectTransform.anchoredPosition.y;

        // Rows above the top or below the bottom get alpha 0, and alpha ramps linearly inside each
        // band. At the top, with scroll 0, blendBoundUp 20 and row y -10, alpha is 10/20 = 0.5.
        if (myRectTransform.anchoredPosition.y > scroll)
        {
            canvasGroup.alpha = 0;
        }
        else
            if (myRectTransform.anchoredPosition.y < -maxHeight + scroll)
            {
                canvasGroup.alpha = 0;
            }
            else
                if (myRectTransform.anchoredPosition.y > -blendBoundUp + scroll)
                {
                    canvasGroup.alpha = (-myRectTransform.anchoredPosition.y + scroll) / blendBoundUp;
                }
                else
                    if (-myRectTransform.anchoredPosition.y > maxHeight - blendBound - scroll)
                    {
                        // For example, with maxHeight 500, scroll 0, blendBound 50 and y -480, we
                        // get 480 > 450, so alpha is (500 - 0 - 480)/50 = 0.4.
                        canvasGroup.alpha = (maxHeight - scroll + myRectTransform.anchoredPosition.y) / blendBound;
                    }
                    else
                    {
                        canvasGroup.alpha = 1;
                    }

        
    }

    public void OnClick()
    {
        Debug.Log("OnClick Inapp");

        Singleton<GUIController>.Instance.OnClickPlay();

        switch (purchaseType)
        {
            case PurchaseType.SOULS: 
                // A "Purchasing" popup opens before each consumable purchase. The callback
                // receives a string used as the productsList key and a success flag.
                Singleton<PopUpController>.Instance.ShowPopUp("Purchasing", true);
                Singleton<InApp>.Instance.PurchaceConsumable(inappProduct.productId, MakeSoulsPurchase, true); 
                break;
            case PurchaseType.GEMS: 
                Singleton<PopUpController>.Instance.ShowPopUp("Purchasing", true);
                Singleton<InApp>.Instance.PurchaceConsumable(inappProduct.productId, MakeGemsPurchase, true); 
                break;
            case PurchaseType.VIDEO: 
                break;
            case PurchaseType.SHARE: 
                break;
            case PurchaseType.LIKE: 
                break;
            case PurchaseType.STARTER_PACK:
                Singleton<PopUpController>.Instance.ShowPopUp("Purchasing", true);
                Singleton<InApp>.Instance.PurchaceConsumable(inappProduct.productId, MakeStarterPackPurchase, true);
                break;
            default:
                break;
        }
    }

    // совершение покупок
    private void MakeGemsPurchase(string v, bool isOk)
    {
        Debug.Log("MakeGemsPurchase v=" + isOk);
        if (isOk)
        {
            Prime31.IAPProduct p = null;
            // Credits only on success when the key is in the product list, taking the amount from
            // the first word of that product's description.
            if (Singleton<InApp>.Instance.productsList.TryGetValue(v, out p))
            {
                // достать из описания только количество внутренней валюты
                int gems_number = int.Parse(p.description.Split(' ')[0]);
                Singleton<PlayerInfo>.Instance.gems += gems_number;
            }
        }
    }
    private void MakeSoulsPurchase(string v, bool isOk)
    {
        Debug.Log("MakeSoulsPurchase v=" + isOk);
        if (isOk)
        {
            Prime31.IAPProduct p = null;
            if (Singleton<InApp>.Instance.productsList.TryGetValue(v, out p))
            {
                // достать из описания только количество внутренней валюты
                int souls_number = int.Parse(p.description.Split(' ')[0]);
                Singleton<PlayerInfo>.Instance.souls += souls_number;

                Singleton<SoundController>.Instance.ClearCoinChain();
            }
        }
    }
    private void MakeStarterPackPurchase(string v, bool isOk)
    {
        Debug.Log("MakeStarterPackPurchase v=" + isOk);
        if (isOk)
        {
            Prime31.IAPProduct p = null;
            if (Singleton<InApp>.Instance.productsList.TryGetValue(v, out p))
            {
                // Builds the name by joining the words from index 4 with single spaces and no
                // trailing space, so "...; Dark Knight" yields "Dark Knight".
                string[] temp = inappProduct.description.Split(new char[] { ' ', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries);
                string charName = string.Empty;
                for (int i = 4; i < temp.Length - 1; i++)
                {
                    charName += (temp[i] + ' ');
                }
                charName += temp[temp.Length - 1];
                int soulsNumber = int.Parse(temp[0]);
                int gemsNumber = int.Parse(temp[2]);

                Singleton<PlayerInfo>.Instance.souls += soulsNumber;
                Singleton<PlayerInfo>.Instance.gems += gemsNumber;

                // Buys every avatar whose displayed name matches. The id comes from the object
                // name lowercased with spaces turned to dots, so "Dark Knight" gives
                // "srmo.character.dark.knight".
                for (int i = 0; i < Singleton<GameController>.Instance.avatarController.charAvatars.Length; i++)
                {
                    var charobj = Singleton<GameController>.Instance.avatarController.charAvatars[i];
                    if (charobj.dispayedName == charName)
                    {
                        Singleton<GameController>.Instance.MakeCharacterPurchase("srmo.character." + charobj.name.ToLower().Replace(' ','.'), true);
                    }
                }
            }
        }
    }

    #endregion
}
