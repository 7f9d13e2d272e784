/*
 * Keeps a column of in-app purchase panels in step with the InApp product list. Update calls Build
 * roughly every 1.5 seconds, and Build creates or reuses one panel per matching product, then
 * resizes this rect to fit them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class PurchaseHolder : MonoBehaviour
{
    public RectTransform myRectTransform { get; protected set; }
	public CustomScroller customScroller { get; protected set; }

    [SerializeField]
    private inappPanel inappField;

    private Dictionary<string, inappPanel> inapps = new Dictionary<string, inappPanel>();

    private void Awake()
    {
        myRectTransform = GetComponent<RectTransform>();
		customScroller = GetComponent<CustomScroller>();
    }

    /// <summary>
    /// Starts above checkTime so the first Update builds at once; Build then sets it back to 0.
    /// </summary>
    float time = 10;

    float checkTime = 1.5f;

    public void Build()
    {
        time = 0;
        foreach (string id in Singleton<InApp>.Instance.GetCrossProductIds())
        {
            Prime31.IAPProduct product = null;
            if (Singleton<InApp>.Instance.productsList.TryGetValue(id, out product))
            {
                // Only souls, gems and starter products get panels. Panels are keyed by product id
                // and reused, and none is removed here, so the count only grows.
                if (product.productId.Contains("srmo.souls.") || product.productId.Contains("srmo.gems.") || product.productId.Contains("srmo.starter."))
                {
                    inappPanel panel = null;
                    if (!inapps.TryGetValue(product.productId, out panel))
                    {
                        panel = Instantiate(inappField);
                    }
                    panel.Set(this, product);
                    inapps[product.productId] = panel;
                }
            }
        }

        // Example: three panels of height 100 with blendBoundUp 20 give a height of 320.
        myRectTransform.sizeDelta = new Vector2(myRectTransform.sizeDelta.x, inapps.Count * inappField.height + inappField.blendBoundUp);
    }

    private void Update()
    {
        time += Time.deltaTime;
        if (time > checkTime)
        {
            Build();
        }
    }
}
