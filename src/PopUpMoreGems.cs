/*
 * A popup that offers ways to cover a shortage of gems or souls, shown as a vertical stack of
 * QuickOffer rows. Open makes sure three rows exist, lays them out, and fills the default set: a
 * gem video offer, plus a rate offer while rating is unclaimed. Callers can then refill rows
 * through SetOffers or SetAny and show the shortfall through SetNotEnaf. When a row pays out it
 * calls CloseIfEnaf, which subtracts the amount from the stored shortfall. The popup closes once
 * the shortfall is covered; otherwise the message is redrawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopUpMoreGems : PopUp
{
    [SerializeField]
    private QuickOffer quickOffer;
    [SerializeField]
    private RectTransform qofferHolder;

    [SerializeField]
    private Text notEnafText;
    [SerializeField]
    private Text header;

    /// <summary>
    /// Rows are created on the first Open and reused afterwards; hidden rows are re-shown by
    /// QuickOffer.Set.
    /// </summary>
    private List<QuickOffer> quickOffers = new List<QuickOffer>();
    /// <summary>
    /// The remaining shortfall and its currency, written by SetNotEnaf and reduced by CloseIfEnaf.
    /// </summary>
    private int notEnaf;
    private MReward.Type type;

    private float yStep = 110f;

    public int offerCount
    {
        get { return quickOffers.Count; }
    }

    public bool IsLikeExist
    {
        // True while the "LikeMe" preference is 0; QuickOffer.likeReward sets it to 1 once the
        // like reward is granted.
        get { return SPlayerPrefs.GetInt("LikeMe", 0) == 0; }
    }

    public bool IsRateExist
    {
        get { return SPlayerPrefs.GetInt("RateMe", 0) == 0; }
    }

    public bool IsShareExist
    {
        get {
            return false;
        }
    }   

    public override bool Open()
    {
        // Each new row gets a reset local transform and centred anchors, so the anchoredPosition
        // set below is measured from the holder's centre.
        while (quickOffers.Count < 3)
        {
            QuickOffer qoffNew = Instantiate(quickOffer);
            qoffNew.transform.SetParent(qofferHolder);
            qoffNew.transform.localPosition = Vector3.zero;
            qoffNew.transform.localScale = Vector3.one;
            qoffNew.transform.localRotation = Quaternion.identity;
            qoffNew.myResctTreansform.anchorMin = new Vector2(0.5f, 0.5f);
            qoffNew.myResctTreansform.anchorMax = new Vector2(0.5f, 0.5f);
            quickOffers.Add(qoffNew);
        }

        float prevY = 0f;
        foreach (QuickOffer quickOffer in quickOffers)
        {
            quickOffer.closeOnPurchase = true;
            // With yStep 110, the three rows get y = 110, 0 and -110, centring the stack on the
            // holder.
            quickOffer.myResctTreansform.anchoredPosition = new Vector2(0f, yStep - prevY);
            prevY += yStep;
        }

        int i = 0;

        // The row index advances only for rows that get filled. Every row from i onward is hidden:
        // with rating already claimed, i is 1 after the video row, so rows 1 and 2 are hidden.
        quickOffers[i++].Set(this,MReward.Type.GEMS,
            QuickOffer.OfferType.VIDEO, string.Empty, 0);

        if (IsRateExist)
        {
            quickOffers[i++].Set(this,MReward.Type.GEMS,
                QuickOffer.OfferType.RATE, string.Empty, 0);
        }

        for (; i < quickOffers.Count; i++)
        {
            quickOffers[i].gameObject.SetActive(false);
        }

        // Until SetNotEnaf runs, the {0} placeholder is replaced with nothing, so the message
        // shows no amount.
        notEnafText.text=Singleton<LocalizationController>.Instance.GetStr("NOT_ENAF").Replace("{0}", string.Empty);

        return base.Open();
    }

    /// <summary>
    /// Fills the NOT_ENAF template's {0} with the amount and the currency name, wrapped in a
    /// rich-text colour tag. For types other than SOUL and GEMS, the header is left unchanged and
    /// no colour or name is added.
    /// </summary>
    public void SetNotEnaf(MReward.Type type,int value)
    {
        this.notEnaf = value;
        this.type = type;
        string glow = string.Empty;
        string str = string.Empty;
        switch (type)
        {
            case MReward.Type.SOUL:
                glow = "<color=#34C8DCFF>";
                str = Singleton<LocalizationController>.Instance.GetStr("Souls");
                header.text = Singleton<LocalizationController>.Instance.GetStr("MORE_SOULS");
                break;
            case MReward.Type.GEMS:
                glow = "<color=#FF3BBDFF>";
                str = Singleton<LocalizationController>.Instance.GetStr("Gems");
                header.text = Singleton<LocalizationController>.Instance.GetStr("MORE_GEMS");
                break;
            default:
                break;
        }
        notEnafText.text = Singleton<LocalizationController>.Instance.
            GetStr("NOT_ENAF").Replace("{0}", 
            glow + value + " " + str + "</color>");
    }

    /// <summary>
    /// Payouts in another currency are ignored. For example, with a shortfall of 500 souls, a
    /// 300-soul payout leaves 200 and redraws the message; a further 300 gives -100 and closes the
    /// popup.
    /// </summary>
    public void CloseIfEnaf(MReward.Type buyType,int addValue)
    {
        if (this.type != buyType)
        {
            return;
        }

        notEnaf -=addValue;

        if (notEnaf <= 0)
        {
            Close();
        }
        else
        {
            SetNotEnaf(this.type, this.notEnaf);
        }
    }

    public void SetOffers(int index, MReward.Type buyType,
        QuickOffer.OfferType offerTipe, string productID, int gemsForSouls=0)
    {
        QuickOffer offer = quickOffers[index];
        offer.Set(this, buyType, offerTipe, productID, gemsForSouls);
    }

    public void SetAny(int diff,int index, MReward.Type buyType,
        string productID,bool covveredAll=false)
    {
        // Gems are counted at 350 per unit, rounded up. A diff of 800 gives 800 / 350 = 2.29, so 3
        // gems.
        int needGems = (int)Mathf.Ceil(diff / 350f);
        // Without covveredAll, the row takes the first option that applies, in this order: rate,
        // like, share, a gem exchange (souls only, and only if the player has needGems), then the
        // in-app id from CloseOffer. If none applies, the row keeps whatever Set gave it before.
        if (!covveredAll)
        {
            string inappID = Singleton<InApp>.Instance.CloseOffer(diff, inappPanel.PurchaseType.GEMS,productID);
            if (IsRateExist)
            {
                SetOffers(index,buyType,QuickOffer.OfferType.RATE,string.Empty,0);
            }
            else if (IsLikeExist)
            {
                SetOffers(index,buyType,QuickOffer.OfferType.LIKE, string.Empty, 0);
            }
            else if (IsShareExist)
            {
                SetOffers(index,buyType, QuickOffer.OfferType.SHARE, string.Empty, 0);
            }
            else
            if (buyType == MReward.Type.SOUL && needGems <= Singleton<PlayerInfo>.Instance.gems)
            {
                SetOffers(index, buyType, QuickOffer.OfferType.GEMS, productID, needGems);
            }
            else if (inappID !=null)
            {
                SetOffers(index,buyType, QuickOffer.OfferType.MONEY, inappID, 0);
            }
        }
        else
        {
            // With covveredAll, a free offer is chosen only if its gem reward times
            // PlayerInfo.gemsToSoul reaches diff. The money fallback uses the given productID and
            // clears that row's closeOnPurchase flag.
            if (IsRateExist && Singleton<PlayerInfo>.Instance.gemsRateReward*
                PlayerInfo.gemsToSoul>=diff)
            {
                SetOffers(index, buyType, QuickOffer.OfferType.RATE, string.Empty, 0);
            }else
            if (IsLikeExist && Singleton<PlayerInfo>.Instance.gemsLikeReward *
                PlayerInfo.gemsToSoul>=diff)
            {
                SetOffers(index, buyType, QuickOffer.OfferType.LIKE, string.Empty, 0);
            }
            else
            if (IsShareExist && Singleton<PlayerInfo>.Instance.gemsShareReward *
                PlayerInfo.gemsToSoul >= diff)
            {
                SetOffers(index, buyType, QuickOffer.OfferType.SHARE, string.Empty, 0);
            }
            else
            if (buyType == MReward.Type.SOUL && needGems <= Singleton<PlayerInfo>.Instance.gems)
            {
                SetOffers(index, buyType, QuickOffer.OfferType.GEMS, string.Empty, needGems);
            }
            else if (productID!=null)
            {
                SetOffers(index, buyType, QuickOffer.OfferType.MONEY, productID, 0);
                quickOffers[index].closeOnPurchase = false;
            }
        }
    }

    public void SetCloseOnPurchase(int index,bool value)
    {
        quickOffers[index].closeOnPurchase = value;
    }

    /// <summary>
    /// After the base handling, plays a reward video only if one is available; otherwise nothing
    /// more happens.
    /// </summary>
    public override void OkBtnPress()
    {
        base.OkBtnPress();

        if (Singleton<CommercialController>.Instance.IsRewardVideoAwailable())
        {
            Singleton<CommercialController>.Instance.ShowRewardVideo(new CommercialController.RewardReturn(
                OnRewardCallback
            ));
        }
    }

    /// <summary>
    /// A completed video adds gemsVideoReward gems, runs the OK callback if one is set, and closes
    /// the popup; a failed video changes nothing.
    /// </summary>
    public void OnRewardCallback(bool isOk)
    {
        if (isOk)
        {
            Singleton<PlayerInfo>.Instance.gems += Singleton<PlayerInfo>.Instance.gemsVideoReward;
            if (okBtnCallback != null)
            {
                okBtnCallback();
            }
            Close();
        }
    }

    void Update()
    {
    }
}
