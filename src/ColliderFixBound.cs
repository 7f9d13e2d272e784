/*
 * Snaps players onto the upper edges of this object's rotated box collider. Collision callbacks
 * keep the set of players in contact. When the position changes, the collider's four world corners
 * are rebuilt, the lowest is dropped, and the other three are ordered left to right to form two
 * top edges. Players left of the middle corner go onto the left edge and the others onto the right
 * edge, each gated by its side flag and an angle test.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColliderFixBound : MonoBehaviour
{
    [SerializeField] private bool isLeftSideUsed = true;
    [SerializeField] private bool isRightSideUsed = false;
    private BoxCollider2D _collider2D;
    /// <summary>
    /// Keyed by transform, so a repeated enter for the same player overwrites its entry instead of
    /// adding a second one.
    /// </summary>
    private Dictionary<Transform, Transform> players = new Dictionary<Transform, Transform>();
    private Vector3 cachedP = Vector3.zero;
    private List<Vector3> hSort;
    private Vector3 line1;
    private Vector3 line2;
    private float angle1;
    private float angle2;
    // Use this for initialization
    private void Awake()
    {
        _collider2D = GetComponent<BoxCollider2D>();
    }
    private void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.gameObject.CompareTag("Player"))
        {
            players[coll.transform] = coll.transform;
        }
    }
    private void OnCollisionExit2D(Collision2D coll)
    {
        if (coll.gameObject.CompareTag("Player"))
        {
            players.Remove(coll.transform);
        }
    }
    void FixPos()
    {
        if (transform.position != cachedP)
        {
            cachedP = transform.position;
            float hMax = _collider2D.offset.y + _collider2D.size.y / 2f;
            float hMin = _collider2D.offset.y - _collider2D.size.y / 2f;
            float vMin = _collider2D.offset.x - _collider2D.size.x / 2f;
            float vMax = _collider2D.offset.x + _collider2D.size.x / 2f;
            var targetPLeftUp = transform.TransformPoint(new Vector3(vMin, hMax, 0));
            var targetPRightUp = transform.TransformPoint(new Vector3(vMax, hMax, 0));
            var targetPLeftDown = transform.TransformPoint(new Vector3(vMin, hMin, 0));
            var targetPRightDown = transform.TransformPoint(new Vector3(vMax, hMin, 0));
            hSort = new List<Vector3> { targetPLeftUp, targetPRightUp, targetPLeftDown, targetPRightDown };
            // Sorts by descending y, so the next line removes the lowest corner.
            hSort.Sort((a, b) => { return a.y - b.y > 0 ? -1 : (a.y - b.y < 0 ? 1 : 0); });
            hSort.RemoveAt(hSort.Count - 1);
            // Ascending x: index 0 is the left corner, 1 the middle corner where the edges meet, 2
            // the right corner.
            hSort.Sort((a, b) => { return a.x - b.x > 0 ? 1 : (a.x - b.x < 0 ? -1 : 0); });
            line1 = (hSort[1] - hSort[0]).normalized;
            line2 = (hSort[2] - hSort[1]).normalized;
            angle1 = Mathf.Atan2(line1.y, line1.x) * Mathf.Rad2Deg;
            angle2 = Mathf.Atan2(line2.y, line2.x) * Mathf.Rad2Deg;
            // Maps angles into (0, 360], so -30 becomes 330 and the player angles below compare on
            // the same scale.
            angle1 = angle1 > 0 ? angle1 : angle1 + 360;
            angle2 = angle2 > 0 ? angle2 : angle2 + 360;
        }
        foreach (var player in players)
        {
            var pos = player.Value.position;
            var sp = pos - hSort[0];
            var sp2 = pos - hSort[1];
            var angle =  Mathf.Atan2(sp.y, sp.x) * Mathf.Rad2Deg;
            var angle2 = Mathf.Atan2(sp2.y, sp2.x) * Mathf.Rad2Deg;
            angle = angle > 0 ? angle : angle + 360;
            angle2 = angle2 > 0 ? angle2 : angle2 + 360;
            if (pos.x < hSort[1].x) {
                // The 5-degree margin lets a player slightly above the edge direction still be
                // snapped.
                if (angle < angle1 +5f && isLeftSideUsed) {
                    // Slope and intercept of the left edge; with corners (0,0) and (2,1), a=0.5
                    // and b=0, so a player at x=1 gets y=0.5.
                    var a = (hSort[1].y - hSort[0].y) / (hSort[1].x - hSort[0].x);
                    var b = hSort[0].y - a * hSort[0].x;
                    pos.y = a * pos.x + b;
                    player.Value.position = pos;
                }
            }
            else if (pos.x < hSort[2].x+5f && isRightSideUsed && angle2 < this.angle2) {
                var a = (hSort[2].y - hSort[1].y) / (hSort[2].x - hSort[1].x);
                var b = hSort[1].y - a * hSort[1].x;
                pos.y = a * pos.x + b;
                player.Value.position = pos;
            }
        }
    }
    private void FixedUpdate()
    {
        // Runs in both FixedUpdate and Update, so the snap applies every physics step and every
        // frame.
        FixPos();
    }
    private void Update()
    {
        FixPos();
    }
}
