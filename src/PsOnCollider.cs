/*
 * When a Player-tagged collider enters, spawns an effect as a child, removes it after two seconds
 * and plays a sound.
 */
using UnityEngine;

public class PsOnCollider : MonoBehaviour
{

    [SerializeField] PSelfDestroy pss;
    [SerializeField] AudioSource sound;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            PSelfDestroy effect = Instantiate<PSelfDestroy>(pss);
            effect.transform.SetParent(this.transform, false);
            effect.ToDestroy(2f);
            sound.Play();
        }
    }

}
