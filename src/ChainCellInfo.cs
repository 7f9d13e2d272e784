using UnityEngine;

/// <summary>
/// Lets Unity save and edit it inline.
/// </summary>
[System.Serializable]
public class ChainCellInfo {
    public string Name;
    /// <summary>
    /// shift mean that cellpointer shifted by platform size
    /// </summary>
    [Tooltip("shift mean that cellpointer shifted by platform size")]
    public bool shift;
    /// <summary>
    /// ignore platform beginAnchor
    /// </summary>
    [Tooltip("ignore platform beginAnchor")]
    public bool isCentered;
    /// <summary>
    /// local mean that cellID - is pos related to the previous chained plane, not the chain begin
    /// </summary>
    [Tooltip("local mean that cellID - is pos related to the previous chained plane, not the chain begin")]
    public bool local = true;
    /// <summary>
    /// Measured from the previous platform while local is true (the default), otherwise from the
    /// chain start.
    /// </summary>
    public Vector2 cellID;
    public PlatformGroup platformGroup;
}
