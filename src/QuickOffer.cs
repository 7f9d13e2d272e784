/*
 * One row of the more-gems popup, offering gems or souls for a video, like, share, rating, gem
 * exchange or in-app purchase. Set picks the offer, shows only the button whose index equals the
 * OfferType value, and computes offerValue, the amount displayed. Update keeps that button's
 * interactable state current every frame. Each click handler credits PlayerInfo, saves with
 * Serrialize, and reports the amount to the owning popup's CloseIfEnaf. Like and rate rewards are
 * marked in preferences so each is granted once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class QuickOffer : MonoBehaviour {

    [SerializeField]
    private Image leftImage;

    [SerializeField]
    private Text leftText;
    [SerializeField]
    private Text inappPriceText;
    [SerializeField]
    private Text gemsForSoulsText;
    [SerializeField]
    private Text videoRewardText;
    [SerializeField]
    private Image videoRewardImg;

    /// <summary>
    /// Index 0 is used for soul offers and index 1 for gem offers, in both the sprite and colour
    /// arrays.
    /// </summary>
    [SerializeField]
    private Sprite[] leftImageSprites;
    [SerializeField]
    private Color[] inappColors;
    /// <summary>
    /// Indexed by OfferType, so the array order must match the enum, from VIDEO at 0 to MONEY at 5.
    /// </summary>
    [SerializeField]
    private Button[] offerBtns;

    public enum OfferType
    {
        VIDEO,LIKE,SHARE,RATE,GEMS,MONEY
    }

    protected MReward.Type buyType;
    protected OfferType offerTipe;
    protected Prime31.IAPProduct inapp;

    [HideInInspector]
    public bool closeOnPurchase = true;

    [HideInInspector]
    public RectTransform myResctTreansform;

    [HideInInspector]
    public PopUpMoreGems popup;

    /// <summary>
    /// offerValue is the amount shown on the row and reported to the popup; gemsForSoul is the gem
    /// price of a GEMS offer.
    /// </summary>
    protected IntEnc offerValue = IntEnc.IntEncZero; 
    protected IntEnc gemsForSoul = IntEnc.IntEncZero;

    private string androidId = "com.samplestudio.spiritrunonline";
    private string faceBookPage = "https://www.facebook.com/samplestudio/";


    public OfferType OfferTipe
    {
        get { return offerTipe; }
    }

    private void Awake()
    {
        // Set in Awake, so PopUpMoreGems can use it to position the row right after instantiating
        // it.
        myResctTreansform = GetComponent<RectTransform>();
    }

    public void Set(PopUpMoreGems popup, MReward.Type buyType, OfferType offerTipe,string productID,int gemsForSoul=0)
    {
        this.popup = popup;
        this.buyType = buyType;
        this.offerTipe = offerTipe;
        // Reset here so that an offer which never assigns a value, such as a MONEY offer whose
        // product is not found, shows a blank amount.
        this.offerValue = 0;
        this.gemsForSoul = gemsForSoul;
        gameObject.SetActive(true);
        // Only SOUL and GEMS change the icon and text colour; the other types keep whatever the
        // row showed before.
        switch (buyType)
        {
            case MReward.Type.SOUL:
                leftImage.sprite = this.leftImageSprites[0];
                leftText.color = this.inappColors[0];
                break;
            case MReward.Type.GEMS:
                leftImage.sprite = this.leftImageSprites[1];
                leftText.color = this.inappColors[1];
                break;
            case MReward.Type.STARS:
                break;
            case MReward.Type.TROPHY:
                break;
            case MReward.Type.CHARACTER:
                break;
            case MReward.Type.SKIN:
                break;
            case MReward.Type.SKINPART:
                break;
            default:
                break;
        }
        for (int i = 0; i < offerBtns.Length; i++)
        {
            if (i == (int)offerTipe)
            {
                offerBtns[i].gameObject.SetActive(true);
            }
            else
            {
                offerBtns[i].gameObject.SetActive(false);
            }
        }
        switch (offerTipe)
        {
            case OfferType.VIDEO:
                 
                offerValue = Singleton<PlayerInfo>.Instance.gemsVideoReward;
                if (buyType == MReward.Type.SOUL)
                {
                    // For souls, the gem reward is multiplied by PlayerInfo.gemsToSoul: a 5-gem
                    // reward at a rate of 100 would show 500.
                    offerValue *= PlayerInfo.gemsToSoul;
                }

                // Asks CommercialController to cache a reward video ahead of the click.
                Singleton<CommercialController>.Instance.CacheRewardVideo();
                break;
            case OfferType.LIKE:
                offerValue = Singleton<PlayerInfo>.Instance.gemsLikeReward; 
                if (buyType == MReward.Type.SOUL)
                {
                    offerValue *= PlayerInfo.gemsToSoul;
                }
                break;
            case OfferType.SHARE:

                offerValue = Singleton<PlayerInfo>.Instance.gemsShareReward; 
                if (buyType==MReward.Type.SOUL)
                {
                    offerValue *= PlayerInfo.gemsToSoul;
                }

                break;
            case OfferType.RATE:

                offerValue = Singleton<PlayerInfo>.Instance.gemsRateReward; 
                if (buyType == MReward.Type.SOUL)
                {
                    offerValue *= PlayerInfo.gemsToSoul;
                }
                break;
            case OfferType.GEMS:
                // A gemsForSoul of 3 shows 3 as the gem price and offers 3 × gemsToSoul souls.
                this.offerValue =this.gemsForSoul*PlayerInfo.gemsToSoul;
                this.gemsForSoulsText.text = gemsForSoul.ToString();
                break;
            case OfferType.MONEY:
                inapp = null;
                offerValue = 0;
                // Searches the cross product ids for a product in productsList whose productId
                // equals productID. It shows that product's price and takes the amount from the
                // first word of its description, so "500 gems" gives 500. If that word is not a
                // number, the amount stays 0.
                string[] ids = Singleton<InApp>.Instance.GetCrossProductIds();
                foreach(string id in ids)
                if (Singleton<InApp>.Instance.productsList.TryGetValue(id, out inapp))
                {
                    if (inapp.productId == productID)
                    {
                        this.inappPriceText.text = inapp.price;
                        int val=0;
                        int.TryParse(inapp.description.Split(' ')[0],out val);
                        offerValue = val;
                            // This break leaves only the foreach; the switch case then ends at its
                            // own break.
                            break;
                    }
                }

                break;
            default:
                break;
        }   

        // A zero or negative amount leaves the text blank instead of showing 0.
        if (offerValue>0)
        {
            leftText.text = offerValue.ToString();
        }
        else
        {
            leftText.text = string.Empty;
        }
        // Calling Update here applies the button state at once, instead of waiting for the next
        // frame.
        Update();
    }

    void Update()
    {
        switch (offerTipe)
        {
            case OfferType.VIDEO:
                // While TimeLeft is below RewardTreshold, the button is disabled, the image is
                // faded and the difference is shown as hh:mm:ss. For example, TimeLeft 00:04:00
                // against a threshold of 00:10:00 shows 00:06:00.
                TimeSpan ts = Singleton<MTaskController>.Instance.TimeLeft();
                TimeSpan tsTreasure = Singleton<MTaskController>.Instance.RewardTreshold();
                if (ts<tsTreasure)
                {
                    TimeSpan tsLeft=(tsTreasure-ts);
                    offerBtns[ (int)offerTipe].interactable = false;
                    videoRewardText.gameObject.SetActive(true);
                    videoRewardText.text =  tsLeft.Hours.ToString("00") + ":" +
                            (tsLeft.Minutes).ToString("00") + ":" + (tsLeft.Seconds).ToString("00");
                    videoRewardImg.color = new Color(1f, 1f, 1f, 0.3f);
                }
                else
                {
                    videoRewardText.gameObject.SetActive(false);                
                // Once the wait is over, the button follows reward-video availability.
                offerBtns[(int)offerTipe].interactable = Singleton<CommercialController>.Instance.IsRewardVideoAwailable();
                    videoRewardImg.color = Color.white;
                }
                break;
            case OfferType.LIKE:
                offerBtns[(int)offerTipe].interactable = SPlayerPrefs.GetInt("LikeMe", 0)==0;
                break;
            case OfferType.SHARE:
                offerBtns[(int)offerTipe].interactable = false;
                break;
            case OfferType.RATE:
                offerBtns[(int)offerTipe].interactable = SPlayerPrefs.GetInt("RateMe", 0) == 0;
                break;
            case OfferType.GEMS:
                // The exchange button is enabled only while the player holds at least the gem
                // price.
                offerBtns[(int)offerTipe].interactable = gemsForSoul <= Singleton<PlayerInfo>.Instance.gems;
                break;
            case OfferType.MONEY:
                break;
            default:
                break;
        }   
    }

    private void closeParrentPopUp(int addMore)
    {
        // Does nothing when no popup is set; the amount is counted in this row's buyType currency.
        if (popup)
        {
            popup.CloseIfEnaf(buyType, addMore);
        }
    }

    public void OnClickVideo()
    {
        Singleton<GUIController>.Instance.OnClickPlay();
        Singleton<CommercialController>.Instance.ShowRewardVideo(new CommercialController.RewardReturn(
                videoReward));
    }

    private void videoReward(bool isOk)
    {
        if (isOk)
        {
            Singleton<MTaskController>.Instance.AddWaitLevel();
            // A soul offer pays the souls it shows (offerValue, the gems times the soul rate).
            if (buyType == MReward.Type.SOUL)
            {
                Singleton<PlayerInfo>.Instance.souls += offerValue;
            }
            else
            {
                // Gem offers grant gemsVideoReward as read at this moment, not the stored
                // offerValue.
                Singleton<PlayerInfo>.Instance.gems += Singleton<PlayerInfo>.Instance.gemsVideoReward;
            }
            Singleton<PlayerInfo>.Instance.Serrialize(true);
            closeParrentPopUp(offerValue);
        }
        else
        {
            Debug.LogError("SOME_WRONG");
        }
    }

    public void OnClickLike()
    {
        // Once the like reward is claimed, further clicks are ignored.
        if (SPlayerPrefs.GetInt("LikeMe", 0) == 1)
        {
            return;
        }
        Singleton<GUIController>.Instance.OnClickPlay();

        // Builds an Android ACTION_VIEW intent for the page's URI and starts it from Unity's
        // current activity.
        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse",
            faceBookPage);

        AndroidJavaClass intentObject = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent");
        intent.Call<AndroidJavaObject>("setAction", intentObject.GetStatic<string>("ACTION_VIEW"));
        intent.Call<AndroidJavaObject>("setData", uriObject);
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intent);

        
        CancelInvoke("likeReward");
        // The reward is granted 0.1 seconds later by Invoke. CancelInvoke first means repeated
        // clicks in that gap, before LikeMe is set, leave only one grant pending.
        Invoke("likeReward", 0.1f);

    }

    private void likeReward()
    {
        // Setting LikeMe to 1 makes IsLikeExist false and disables the LIKE button, so this reward
        // is paid once.
        SPlayerPrefs.SetInt("LikeMe", 1);
        if (buyType == MReward.Type.SOUL)
        {
            Singleton<PlayerInfo>.Instance.souls += offerValue;
        }
        else
        {
            Singleton<PlayerInfo>.Instance.gems +=
                Singleton<PlayerInfo>.Instance.gemsLikeReward;
        }
        Singleton<PlayerInfo>.Instance.Serrialize(true);

        closeParrentPopUp(offerValue);
    }

    public void OnClickShare()
    {

    }

    public void OnClickRate()
    {
        if (SPlayerPrefs.GetInt("RateMe", 0) == 1)
        {
            return;
        }
        Singleton<GUIController>.Instance.OnClickPlay();

        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        // The same intent flow as the like offer, but pointing at the market details page for
        // androidId.
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse",
            "market://details?id="+androidId);

        AndroidJavaClass intentObject = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent");
        intent.Call<AndroidJavaObject>("setAction", intentObject.GetStatic<string>("ACTION_VIEW"));
        intent.Call<AndroidJavaObject>("setData", uriObject);
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intent);

        CancelInvoke("rateReward");
        // As with the like offer, the reward follows 0.1 seconds later, and only one grant stays
        // pending.
        Invoke("rateReward", 0.1f);

    }

    private void rateReward()
    {
        // Setting RateMe to 1 makes IsRateExist false and disables the RATE button.
        SPlayerPrefs.SetInt("RateMe", 1);
        if (buyType == MReward.Type.SOUL)
        {
            Singleton<PlayerInfo>.Instance.souls += offerValue;
        }
        else
        {
            Singleton<PlayerInfo>.Instance.gems +=
                Singleton<PlayerInfo>.Instance.gemsRateReward;
        }
        Singleton<PlayerInfo>.Instance.Serrialize(true);
        closeParrentPopUp(offerValue);
    }


    /// <summary>
    /// For soul offers, trades gemsForSoul gems for offerValue souls. For any other buy type no
    /// balance changes, but the save and the popup report still run.
    /// </summary>
    public void OnClickGems()
    {
        Singleton<GUIController>.Instance.OnClickPlay();
        if (buyType == MReward.Type.SOUL)
        {
            Singleton<PlayerInfo>.Instance.souls += offerValue;
            Singleton<PlayerInfo>.Instance.gems -= gemsForSoul;
        }
        Singleton<PlayerInfo>.Instance.Serrialize(true); 
        closeParrentPopUp(offerValue);  
    }

    public void OnClickMoney()
    {
        Singleton<GUIController>.Instance.OnClickPlay();
        // Starts a consumable purchase of the product found in Set, with a callback for the row's
        // currency; other buy types do nothing.
        if (buyType == MReward.Type.GEMS)
        {
            Singleton<InApp>.Instance.PurchaceConsumable(inapp.productId,MakeGemsPurchase, true);
        }
        else
        if (buyType == MReward.Type.SOUL)
        {
            Singleton<InApp>.Instance.PurchaceConsumable(inapp.productId, MakeSoulsPurchase, true);
        }
    }

    /// <summary>
    /// v is the purchased product id. The gem count is the first word of its description; int.Parse
    /// throws if that word is not a number.
    /// </summary>
    private void MakeGemsPurchase(string v,bool isOk)
    {
        Debug.Log("MakeGemsPurchase v=" + isOk);
        if (isOk)
        {
            Prime31.IAPProduct inapp = null;
            if (Singleton<InApp>.Instance.productsList.TryGetValue(v, out inapp))
            {
                IntEnc iCount = int.Parse(inapp.description.Split(' ')[0]);
                Singleton<PlayerInfo>.Instance.gems += iCount;
                Singleton<PlayerInfo>.Instance.Serrialize(true);
                closeParrentPopUp(iCount);
            }
        }
    }

    private void MakeSoulsPurchase(string v, bool isOk)
    {
        Debug.Log("MakeSoulsPurchase v=" + isOk);
        if (isOk)
        {
            Prime31.IAPProduct inapp = null;
            if (Singleton<InApp>.Instance.productsList.TryGetValue(v, out inapp))
            {
                // Credited like the gem purchase but to souls, and the coin chain in
                // SoundController is cleared before saving.
                IntEnc iCount = int.Parse(inapp.description.Split(' ')[0]);
                Singleton<PlayerInfo>.Instance.souls += iCount;
                Singleton<SoundController>.Instance.ClearCoinChain();
                Singleton<PlayerInfo>.Instance.Serrialize(true);
                closeParrentPopUp(iCount);
            }
        }
    }

}
