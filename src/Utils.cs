using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small helpers: bit flags, colours packed as 0xRRGGBB, hierarchy searches, text layout and the
/// outfit rules (which worn parts a new part pushes off).
/// </summary>
public static class Utils
{
    public static bool HasFlag(int mask, int flag)
    {
        return (mask & flag) != 0;
    }

    public static void AddFlag(ref int mask, int flag)
    {
        mask |= flag;
    }

    public static int AddFlag(int mask, int flag)
    {
        return mask | flag;
    }

    public static int RemoveFlags(int mask, int flags)
    {
        return mask & ~flags;
    }

    /// <summary>
    /// Rounds to the nearest multiple of 0.5: 1.2 gives 1, 1.3 gives 1.5.
    /// </summary>
    public static float RoundToHalf(float v)
    {
        return Mathf.Round(v * 2f) / 2f;
    }

    /// <summary>
    /// Packs 0..1 channels into 0xRRGGBB; alpha is not kept.
    /// </summary>
    public static int createRGB(float r, float g, float b)
    {
        return (ToByte(r) << 16) | (ToByte(g) << 8) | ToByte(b);
    }

    public static Color ToColor(int rgb)
    {
        return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1f);
    }

    private static int ToByte(float channel)
    {
        return (int)Mathf.Round(Mathf.Clamp01(channel) * 255f);
    }

    /// <summary>
    /// The first T on t or one of its parents, or null.
    /// </summary>
    public static T FindParent<T>(Transform t) where T : Component
    {
        for (; t != null; t = t.parent)
        {
            T found = t.GetComponent<T>();
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// The first descendant of parent with that name, searched depth-first, or null.
    /// </summary>
    public static Transform FindDeepChild(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
            Transform found = FindDeepChild(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static void MoveToLayer(Transform root, int layer)
    {
        root.gameObject.layer = layer;
        for (int i = 0; i < root.childCount; i++)
        {
            MoveToLayer(root.GetChild(i), layer);
        }
    }

    /// <summary>
    /// The width the text takes when rendered. icoSetted is false while it can't be measured yet
    /// (a non-empty text that measures 0), so the caller places its icon again on a later frame.
    /// </summary>
    public static float GetWidth(Text text, out bool icoSetted)
    {
        float width = text.preferredWidth;
        icoSetted = width > 0f || string.IsNullOrEmpty(text.text);
        return width;
    }

    /// <summary>
    /// Centres text and icon as a pair on startX, the icon offset after the text.
    /// </summary>
    public static void FixIconByText(Text text, Image ico, float startX, float offset)
    {
        bool measured;
        float textWidth = GetWidth(text, out measured) * text.rectTransform.localScale.x;
        float icoWidth = ico.rectTransform.sizeDelta.x * ico.rectTransform.localScale.x;
        float textX = startX - (icoWidth + offset) / 2f;
        text.rectTransform.anchoredPosition = new Vector2(textX, text.rectTransform.anchoredPosition.y);
        ico.rectTransform.anchoredPosition = new Vector2(textX + (textWidth + icoWidth) / 2f + offset, ico.rectTransform.anchoredPosition.y);
    }

    /// <summary>
    /// True when a worn part forbids this part's type through its disallowedMask.
    /// </summary>
    public static bool IsDissalowedSkinPart(SkinController.SkinPartInfo part, Dictionary<SkinController.SkinPartType, IntEnc> parts)
    {
        foreach (var pair in parts)
        {
            SkinController.SkinPartInfo worn = FindSkinPart(pair.Value);
            if (worn != null && worn != part && HasFlag(worn.disallowedMask, (int)part.skinPartType))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Puts part on: takes off the part in its slot, the parts its disallowedMask forbids and the
    /// parts that forbid its type, then wears it.
    /// </summary>
    public static void RemoveDissalowedSkinPart(SkinController.SkinPartInfo part, Dictionary<SkinController.SkinPartType, IntEnc> parts)
    {
        List<SkinController.SkinPartType> removed = new List<SkinController.SkinPartType>();
        foreach (var pair in parts)
        {
            SkinController.SkinPartInfo worn = FindSkinPart(pair.Value);
            if (pair.Key == part.skinPartType || HasFlag(part.disallowedMask, (int)pair.Key)
                || (worn != null && HasFlag(worn.disallowedMask, (int)part.skinPartType)))
            {
                removed.Add(pair.Key);
            }
        }
        foreach (SkinController.SkinPartType type in removed)
        {
            parts.Remove(type);
        }
        parts[part.skinPartType] = part.skinID;
    }

    // A worn id that is no known part (an old save) has no rules but its slot.
    private static SkinController.SkinPartInfo FindSkinPart(IntEnc id)
    {
        try
        {
            return Singleton<SkinController>.Instance.GetSkinPart(id);
        }
        catch (KeyNotFoundException)
        {
            return null;
        }
    }
}
