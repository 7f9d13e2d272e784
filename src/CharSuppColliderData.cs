/*
 * Attaches a CharAvatar reference to the object it sits on.
 */
using UnityEngine;

public class CharSuppColliderData : MonoBehaviour {
    public CharAvatar myCharAvatar;
}
