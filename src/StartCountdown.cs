/*
 * Shows a pop-in countdown of whole seconds with a sound on each number, optionally spinning and
 * pulsing an image, and hides itself when done. BeginCountdown sets the remaining time and
 * activates the object; Update subtracts frame time and, each time the time falls to lastNumber,
 * MakeShowValue shows the next number, which MakeHideValue clears 0.75 s later. After the final
 * number the object deactivates itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartCountdown : MonoBehaviour {
    private int lastNumber = int.MaxValue;
    [SerializeField] private Text text;
    [SerializeField] int minValueToShow = 3;
    float totalDelay = 0.0f;

    bool isShowing = false;
    bool isZeroShowUp = false;

    float showTime = 0f;

    UnityEngine.UI.RawImage image;

    [SerializeField]
    private bool animateimage = false;
    [SerializeField]
    private float rSpeed = 5f;
    AudioSource maudio;

    void Awake()
    {
        maudio = GetComponent<AudioSource>();
        image = GetComponentInChildren<RawImage>();

        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        isShowing = false;

        // Turns itself off again when enabled with no countdown pending.
        if (totalDelay <= 0)
        {
            gameObject.SetActive(false);
        }
    }

    public void BeginCountdown(float totalDelay)
    {
        // Starts at zero scale so Update can grow it toward full size.
        transform.localScale = new Vector3(0, 0, 0);

        if (animateimage)
        {
            image.transform.localScale = new Vector3(0, 0, 0);
        }

        lastNumber = int.MaxValue;
        isZeroShowUp = false;

        this.totalDelay = totalDelay;

        if (totalDelay > 0)
        {
            gameObject.SetActive(true);

            lastNumber = int.MaxValue;
        }
        MakeShowValue();
    }

    public void EndCountdown()
    {
        gameObject.SetActive(false);
    }

    private void MakeShowValue()
    {
        if (isZeroShowUp)
        {
            return;
        }

        // The shown number is the whole part plus one: at 2.4 s left lastNumber is 2 and "3" is
        // shown; numbers above minValueToShow leave the text empty. With 4.5 s and minValueToShow
        // 3 the sequence is blank, then 3, 2 and 1.
        lastNumber = (int)totalDelay;

        if (lastNumber + 1 > minValueToShow)
        {
            text.text = string.Empty;
            return;
        }

        isShowing = true;
        isZeroShowUp = false;

        // Reaching 0 shows "1" as the last number; later calls return early and the next hide
        // deactivates the object.
        if (lastNumber <= 0)
        {
            isZeroShowUp = true;
        }

        text.text = (lastNumber + 1).ToString();
        text.transform.localScale = new Vector3(0, 0, 0);

        if (animateimage)
        {
            image.transform.localScale = new Vector3(1, 1, 1);
        }
        showTime = 0f;

        maudio.Stop();
        maudio.Play();
    }

    private void MakeHideValue()
    {
        isShowing = false;
        text.transform.localScale = new Vector3(0, 0, 0);

        showTime = 0;

        if (totalDelay <= 0 || isZeroShowUp)
        {
            gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (animateimage)
        {
            image.transform.Rotate(new Vector3(0.0f, 0.0f, Time.deltaTime*rSpeed));
        }

        totalDelay -= Time.deltaTime;

        // Fires once per whole-second boundary, since MakeShowValue lowers lastNumber to the new
        // whole part.
        if (totalDelay <= lastNumber)
        {
            MakeShowValue();
        }

        if (isShowing)
        {
            transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(1, 1, 1), 0.3f);

            showTime += Time.deltaTime;

            // Each number stays 0.75 s before being hidden.
            if (showTime >= 0.75f)
            {
                MakeHideValue();
            }
            else
            {
                text.transform.localScale = Vector3.Lerp(text.transform.localScale, new Vector3(1, 1, 1), 0.1f);
            }
            if (animateimage)
            {
                image.transform.localScale = Vector3.Lerp(image.transform.localScale, new Vector3(1.1f, 1.1f, 1.1f), 0.3f);
            }
        }
        else
        {
            if (animateimage)
            {
                image.transform.localScale = Vector3.Lerp(image.transform.localScale, new Vector3(0.9f, 0.9f, 0.9f), 0.075f);
            }
        }
    }

}
