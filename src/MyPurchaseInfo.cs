using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One line of a starter pack's contents on its store row: an amount (or a character's name)
/// and what it is ("souls", "gems", "Character"), in the colour of that kind.
/// </summary>
public class MyPurchaseInfo : MonoBehaviour
{
    [SerializeField]
    Text valueText;
    [SerializeField]
    Text kindText;

    public void Set(Color color, Transform parent, Vector3 localPos, string value, string kind)
    {
        transform.SetParent(parent);
        transform.localPosition = localPos;
        transform.localScale = Vector3.one;

        valueText.text = value;
        valueText.color = color;
        kindText.text = kind;
        kindText.color = color;
    }
}
