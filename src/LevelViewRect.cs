using UnityEngine;

public partial class Level {

    protected Rect _BuildViewRect(ref Vector2 low, ref Vector2 top) {
        // The runners' box grown by the road's rectExpand on each side: the road is laid ahead of
        // the view and recycled behind it.
        float e = roadGenerator.RectExpand;
        return new Rect(low.x - e, low.y - e, top.x - low.x + 2 * e, top.y - low.y + 2 * e);
    }
}
