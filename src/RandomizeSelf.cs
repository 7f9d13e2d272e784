/*
 * On wake, shifts the local position by up to 0.25 per axis and replaces the local rotation with a
 * random one. It also scales each axis independently by a factor from 1 to 1.2.
 */
using System;
using UnityEngine;

public class RandomizeSelf : MonoBehaviour
{

    void Awake()
    {
        transform.localPosition = transform.localPosition + new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f));
        transform.localRotation = Quaternion.Euler(new Vector3(UnityEngine.Random.Range(-9f, 9f), UnityEngine.Random.Range(-60f, 60f), UnityEngine.Random.Range(-9f, 9f)));
        transform.localScale = new Vector3(UnityEngine.Random.Range(1f, 1.2f) * transform.localScale.x, UnityEngine.Random.Range(1f, 1.2f) * transform.localScale.y, UnityEngine.Random.Range(1f, 1.2f) * transform.localScale.z);
    }
}
