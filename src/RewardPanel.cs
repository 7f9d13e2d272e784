/*
 * Pairs a reward type with its value text and caches its RectTransform in Awake so callers can
 * position it.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardPanel : MonoBehaviour {

    public MReward.Type type;

    public Text vtxt;

    [HideInInspector]
    public RectTransform rtransform;

    void Awake()
    {
        rtransform = GetComponent<RectTransform>();
    }

    void Start()
    {
        
    }

    void Update()
    {
    }
}
