/*
 * Top popup for a challenge. SetData looks the challenge up by the given value, lights one star,
 * and destroys the popup unless the game is in play (or in the lobby when canShowinLobby is set).
 * Update runs every frame and redraws the progress bar, the "value / limit" counter and the
 * sprites for in-progress or completed.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopPopChallangeMess : TopPopMess
{
    public bool canShowinLobby;
    [SerializeField] private Image fillImage;
    IMChallange challange;
    [SerializeField] GameObject[] stars;
    
    [SerializeField] Color progrColor;
    [SerializeField] Color compColor;
    
    [SerializeField] Image back;
    [SerializeField] Image fillProgress;

    [SerializeField] Sprite progrBack;
    [SerializeField] Sprite compBack;

    [SerializeField] Color progrTxtColor;
    [SerializeField] Color compTxtColor;

    [SerializeField] Sprite progrStarsSprite;
    [SerializeField] Sprite compStarsSprite;
    [SerializeField] Color starsColor;

    [SerializeField] Image[] starsImg;

    /// <summary>
    /// Returns false after destroying the popup when the game state does not allow it or anything
    /// inside the try throws; value is used as the challenge id.
    /// </summary>
    public override bool SetData(Sprite icon, string text, string text2, int value)
    {
        base.SetData(icon, text, text2, value);

        // Every star is turned off first, so at most one is lit afterwards.
        foreach (GameObject star in stars)
        {
            star.gameObject.SetActive(false);
        }

        try
        {

            if (canShowinLobby && Singleton<GameController>.Instance.gameState == GameController.GameState.GAME_LOBBY)
            {

            }
            else
            if (Singleton<GameController>.Instance.gameState != GameController.GameState.GAME_PLAY)
            {
                CustomDestroy();
                return false;
            }
            challange = Singleton<MTaskController>.Instance.GetChallange(value);
            if (challange != null)
            {

                textLabel.text = challange.GetMessage();



                // Clamp then minus one: starReward 1 lights star 0 and stars.Length the last star,
                // while 0 gives index -1 and throws into the catch.
                stars[(int)Mathf.Clamp(challange.starReward, 0, stars.Length) - 1].gameObject.SetActive(true);
            }
            // Called directly so progress is drawn at once instead of waiting for the next frame.
            Update();

        }
        catch (System.Exception)
        {
            CustomDestroy();
            return false;
        }
        return true;

    }

    protected override void _runAnim()
    {
        myAnimator.enabled = true;
        // Update(0f) applies the animator's first pose at once; the popup hides itself after
        // showTime.
        myAnimator.Update(0f);
        Invoke("Hide", showTime);
        // The game-state check from SetData is repeated when the animation starts.
        if (canShowinLobby && Singleton<GameController>.Instance.gameState == GameController.GameState.GAME_LOBBY)
        {

        }
        else
        if (Singleton<GameController>.Instance.gameState != GameController.GameState.GAME_PLAY)
        {
            CustomDestroy();
            return;
        }
    }

    void Update()
    {

        // Without a challenge the counter is hidden and the completed background is shown.
        if (challange == null)
        {
            textLabel2.gameObject.SetActive(false);
            back.sprite = compBack;
        }
        else
        {
            // Fill is value over limit, or 0 when the limit is 0; any progress above zero is
            // raised to at least 0.055 so it stays visible, e.g. 1 of 50 gives 0.02 and is shown
            // as 0.055.
            fillProgress.fillAmount = challange.GetLimmit() == 0 ? 0f : ((float)challange.GetValue() / (float)challange.GetLimmit());
            if (challange.GetValue() > 0)
            {
                fillProgress.fillAmount = Mathf.Max(0.055f, fillProgress.fillAmount);
            }

            textLabel2.gameObject.SetActive(true);
            textLabel2.text = challange.GetValue() + " / " + challange.GetLimmit();
            back.sprite = challange.isCompleted ? compBack : progrBack;
            // Completed challenges use the completed star sprite with a white tint; others use the
            // in-progress sprite tinted starsColor.
            if (challange.isCompleted)
            {
                foreach (var star in starsImg)
                {
                    star.sprite = compStarsSprite;
                    star.color = Color.white;
                }
            }
            else
            {
                foreach (var star in starsImg)
                {
                    star.sprite = progrStarsSprite;
                    star.color = starsColor;
                }
            }
        }
    }
}
