/*
 * Moves avatars up a wall along the line from borderBegin to borderEnd, using climbCurve. Trigger
 * enter and stay register an avatar in avatars, with its ClimbData kept in climbsData. LateUpdate
 * advances the climb with smoothDeltaTime. FixedUpdate pins x again with zero delta, zeroes
 * velocity and drops avatars whose ticks ran out or that were destroyed. Each curve segment ends
 * in CalcClimb, which starts the next segment, shortens the last one so it lands on the top, or
 * ends the climb.
 */
using UnityEngine;
using System.Collections.Generic;

public class VerticalBlock : MonoBehaviour {

    [SerializeField]
    private float allowedXShift = -0.5f;

    [SerializeField]
    private Vector2 borderBegin;
    [SerializeField]
    private Vector2 borderEnd;
    [SerializeField]
    protected float climbUpFactor;
    [SerializeField]
    private AnimationCurve climbCurve;

    /// <summary>
    /// This x limit is position plus collider offset plus half the collider width. Position 10,
    /// offset 0.5 and width 2 give 11.5, so with the -0.5 shift, avatars from x 11 on are ignored.
    /// </summary>
    private float maxAllowedX;

    /// <summary>
    /// These are the avatars the block is moving right now.
    /// </summary>
    private Dictionary<CharAvatar, ClimbData> avatars = new Dictionary<CharAvatar, ClimbData>();
    /// <summary>
    /// ClimbData per avatar. It is kept after an avatar leaves and reused on its next contact.
    /// </summary>
    private Dictionary<CharAvatar, ClimbData> climbsData = new Dictionary<CharAvatar, ClimbData>();

    private float thresholdError = 0.1f;

    BoxCollider2D boxCollider;

    /// <summary>
    /// A buffer for avatars to remove after the loop. It is sized to the player count at Awake.
    /// </summary>
    private CharAvatar[] trash;
    private float climbCurveEndTime;
    private float climbJump;

    private int maxClimbTicks = 2;

    private void Awake() {
        trash = new CharAvatar[PhotonController.Instance.players.Count];
        boxCollider = GetComponent<BoxCollider2D>();
        if (gameObject.layer != LayerMask.NameToLayer("Effectors")) {
            Debug.LogError("VerticalBlock must have Effectors layer but they dont");
        }

        var keys = climbCurve.keys;
        // The last curve key gives the segment length in time and the height one full segment
        // climbs.
        climbCurveEndTime = keys[keys.Length - 1].time;
        climbJump = keys[keys.Length - 1].value;
    }

    private void OnEnable() {
        maxAllowedX = transform.position.x + boxCollider.offset.x + boxCollider.size.x / 2;
    }
    private void CharacterPos(CharAvatar charavatar, ClimbData climbData, float delta) {
        if (charavatar == null) {
            return;
        }

        Vector3 charavatarPos = charavatar.transform.position;
        Vector2 pointToCheck = charavatarPos;
        Vector2 trans = transform.position;
        maxAllowedX = transform.position.x + boxCollider.offset.x + boxCollider.size.x / 2;
        if (pointToCheck.x >= maxAllowedX + allowedXShift) {
            return;
        }
        // World y of the top of the line.
        float climbTreshold = borderEnd.y + trans.y;

        trans += borderBegin;

        pointToCheck -= trans;
        Vector2 sightLine = borderEnd - borderBegin;
        float sightLineLength = sightLine.magnitude;
        Vector2 sightLineDirection = new Vector2(sightLine.x / sightLineLength, sightLine.y / sightLineLength);
        // Projects the avatar onto the line. Begin (0,0), end (1,2) and avatar (2,1) give distance
        // 4/√5 and projection (0.8,1.6), so the avatar's x is held at 0.8.
        float distance = Vector2.Dot(pointToCheck, sightLine) / sightLineLength;
        Vector2 projection = trans + distance * sightLineDirection;

        // Above the top, the avatar stops climbing and the projection no longer holds its x back.
        if (charavatarPos.y > climbTreshold) {
            charavatar.isClimb = false;

            if (projection.x < charavatarPos.x) {
                projection.x = charavatarPos.x;
            }
        }

        if (charavatar.characterState == CharAvatar.CharacterState.DIE) {
            climbData.climb = 0;
            climbData.climbFrom = charavatar.transform.position.y;
            climbData.climbFactor = 1;
        }

        float climbDelta = 1;

        // Remote avatars are held on the line and stop climbing once their last synced y reaches
        // the top. Their curve is scaled by synced y over current y, so current 4 and synced 3
        // give 0.75.
        if (!charavatar.photonView.isMine) {
            Vector3 lastSyncPos = charavatar.GetLastSyncPos();
            charavatarPos.x = lastSyncPos.x;

            charavatarPos.x = projection.x;

            if (lastSyncPos.y > climbTreshold - thresholdError) {
                charavatar.isClimb = false;
                if (!climbData.isEndJumpSet) {
                    charavatar.MakeJumpToRunAnim();
                }
                climbData.climb = 0;
                climbData.isEndJumpSet = true;
                climbData.climbFrom = charavatar.transform.position.y;
            }

            if (charavatarPos.y > lastSyncPos.y) {
                climbDelta = lastSyncPos.y / charavatarPos.y;
            } else {
                climbDelta = 1;
            }
        }

        if (charavatarPos.x >= projection.x) {
            charavatarPos.x = projection.x;

            Vector3 charPosition = charavatar.transform.position;
            // With delta 0 from FixedUpdate, curve time does not advance and a non-climbing avatar
            // does not rise, so only x is held.
            climbData.climb += delta;
            charPosition.x = charavatarPos.x;
            if (charavatar.isClimb) {
                charPosition.y = climbData.climbFrom + climbCurve.Evaluate(climbData.climb) * climbData.climbFactor * climbDelta;
            } else {
                // An avatar at the wall that is not climbing rises 0.1 per 1/60 s, which is 6
                // units per second.
                charPosition.y += 0.1f * delta * 60f;
            }

            // CalcClimb reads climbFrom from the transform before charPosition is written, so the
            // next segment starts from the previous frame's height.
            if (climbData.climb >= climbCurveEndTime) {
                CalcClimb(charavatar, ref climbData, climbTreshold);

            }
            charavatar.transform.position = charPosition;
        }

        if (charavatar.isLocalPlayer) {
            GameController.Instance.GetMainCamera().SetCameraPosX(charavatar.transform.position.x);
        }
    }

    private void CalcClimb(CharAvatar charavatar, ref ClimbData climbData, float upTreshold) {
        climbData.climb = 0;
        climbData.climbFrom = charavatar.transform.position.y;
        // With top 10 and climbJump 2: from 9.95 the climb ends. From 8.5, 8.5 + 3 passes 10, so
        // climbFactor is 0.75 and the segment ends at 10. From 6, the factor stays 1.
        if (climbData.climbFrom > upTreshold - thresholdError) {
            charavatar.isClimb = false;
            if (!climbData.isEndJumpSet) {
                charavatar.MakeJumpToRunAnim();
            }

            climbData.isEndJumpSet = true;
        } else if (climbData.climbFrom + climbJump * 1.5f > upTreshold) {
            climbData.climbFactor = (upTreshold - climbData.climbFrom) / climbJump;
            charavatar.isClimb = true;
            charavatar.MakeRunAnim();
        } else {
            climbData.climbFactor = 1;
            charavatar.isClimb = true;
            charavatar.MakeRunAnim();
        }
    }

    private void LateUpdate() {
        foreach (KeyValuePair<CharAvatar, ClimbData> kv in avatars) {
            CharacterPos(kv.Key, kv.Value, Time.smoothDeltaTime);
        }
    }
    private void FixedUpdate() {

        int cnt = 0;
        foreach (KeyValuePair<CharAvatar, ClimbData> kv in avatars) {
            // Destroyed avatars compare equal to null through Unity's operator and are queued for
            // removal.
            if (kv.Key == null) {
                trash[cnt++] = kv.Key;
            } else {
                CharacterPos(kv.Key, kv.Value, 0);
                if (kv.Key.isClimb) {
                    kv.Key.myRigitBody2D.velocity = new Vector2(0, 0);
                }
                // Post-decrement: an avatar with 0 ticks goes on its first step, and one with 2
                // goes on the third step unless OnTriggerStay2D refills its ticks.
                if (kv.Value.climbTicks-- <= 0) {
                    trash[cnt++] = kv.Key;
                }
            }
        }

        // Removal waits until after the loop because a Dictionary cannot change during
        // enumeration. The object cast makes this a plain reference test, so destroyed avatars are
        // removed too.
        for (int i = 0; i < trash.Length; i++) {
            if ((object)trash[i] != null) {
                trash[i].isClimb = false;
                avatars.Remove(trash[i]);
                trash[i] = null;
            }
        }
    }

    private void OnTriggerStay2D(Collider2D coll) {
        CharAvatar charavatar = coll.GetComponent<CharAvatar>();
        if (charavatar == null) {
            return;
        }

        ClimbData climbData = GetClimbData(charavatar);

        float climbTreshold = borderEnd.y + transform.position.y;
        // Any CharAvatar, tagged or not, keeps climbing while its segment started below the top.
        charavatar.isClimb = climbData.climbFrom < climbTreshold - thresholdError;
        climbData.climbTicks = charavatar.isClimb ? maxClimbTicks : 0;
        charavatar.myRigitBody2D.velocity = Vector2.zero;
        avatars[charavatar] = climbData;
    }

    private ClimbData GetClimbData(CharAvatar charavatar) {
        ClimbData climbData = null;
        if (!climbsData.TryGetValue(charavatar, out climbData)) {
            climbData = new ClimbData();
            climbsData[charavatar] = climbData;
        }

        return climbData;
    }

    private void OnTriggerEnter2D(Collider2D coll) {
        if (coll.gameObject.CompareTag("Player")) {
            float climbTreshold = borderEnd.y + transform.position.y;
            CharAvatar charavatar = coll.GetComponent<CharAvatar>();
            ClimbData climbData = GetClimbData(charavatar);
            climbData.climb = 0;
            climbData.climbFrom = charavatar.transform.position.y;
            climbData.climbFactor = 1;
            climbData.isEndJumpSet = false;
            // Entering below the top starts a climb. Otherwise the avatar is marked as arrived and
            // plays the jump-to-run animation.
            if (charavatar.transform.position.y < climbTreshold - thresholdError) {
                climbData.climbTicks = maxClimbTicks;
                charavatar.isClimb = true;
                CalcClimb(charavatar, ref climbData, climbTreshold);
            } else {
                climbData.climbTicks = 0;
                if (!climbData.isEndJumpSet) {
                    charavatar.MakeJumpToRunAnim();
                }
                climbData.isEndJumpSet = true;
            }

            charavatar.myRigitBody2D.velocity = Vector2.zero;
            avatars[charavatar] = climbData;
        }
    }

    private void OnTriggerExit2D(Collider2D coll) {
        if (coll.gameObject.CompareTag("Player")) {
            CharAvatar charavatar = coll.GetComponent<CharAvatar>();
            RemoveCharacter(charavatar);
        }
    }

    private void OnJumpEvent(int photonID) {
        var avatar = PhotonController.Instance.GetAvatarByPhotonID(photonID);
        if (avatar != null) {
            avatar.SetGroundRiched();
        }
    }

    private void RemoveCharacter(CharAvatar charAvatar) {
        if (charAvatar != null) {
            avatars.Remove(charAvatar);
            charAvatar.isClimb = false;
            charAvatar.MakeNoClimbAnim();
        }
    }

    private void OnDrawGizmos() {
        Gizmos.color = new Color(1, 0, 1, 1);
        Gizmos.DrawLine(transform.position + new Vector3(borderBegin.x, borderBegin.y, -1), transform.position + new Vector3(borderEnd.x, borderEnd.y, -1));
        Gizmos.DrawSphere(transform.position + new Vector3(borderBegin.x, borderBegin.y, -1), 0.1f);

        boxCollider = GetComponent<BoxCollider2D>();
        if (boxCollider != null) {
            maxAllowedX = transform.position.x + boxCollider.offset.x + boxCollider.size.x / 2;
            Gizmos.DrawSphere(new Vector3(maxAllowedX, transform.position.y, -1), 0.1f);
        }
    }

    /// <summary>
    /// climb is the time into the current curve segment, climbFrom is the y where that segment
    /// began, and climbFactor scales the segment's height.
    /// </summary>
    class ClimbData {
        public float climb;
        public float climbFrom;
        public float climbFactor;
        public int climbTicks;
        public bool isEndJumpSet;
    }
}
