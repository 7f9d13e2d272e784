/*
 * Toggles music and sound through SoundController, showing on or off sprites. Each toggle applies
 * immediately, and the state captured at Open is restored on cancel.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class PopUpSettings : PopUp {

    [SerializeField]
    private Image music;
    [SerializeField]
    private Image sound;
    [SerializeField]
    private Sprite on;
    [SerializeField]
    private Sprite off;

    private bool cachedMusic;
    private bool cachedSound;

    private bool isMusicOn = true;
    private bool isSoundOn = true;

    /// <summary>
    /// SetMusic and SetSound flip the flag before applying it, so Open first inverts the real
    /// state. The flip then restores it, applies it and draws the sprite. For example, music on is
    /// read as true, inverted to false, and flipped back to true, which is then cached.
    /// </summary>
    public override bool Open() {
        isMusicOn=Singleton<SoundController>.Instance.isMusic();
        isSoundOn=Singleton<SoundController>.Instance.isSounds();
        isMusicOn = !isMusicOn;
        isSoundOn = !isSoundOn;
        SetMusic();
        SetSound();
        cachedMusic = isMusicOn;
        cachedSound = isSoundOn;
        return base.Open();
    }

    public override bool Close() {
        return base.Close();
    }

    public void SetMusic() {
        isMusicOn=!isMusicOn;
        Singleton<SoundController>.Instance.SetMusic(isMusicOn);
        music.sprite = isMusicOn ? on : off;
    }

    public void SetSound() {
        isSoundOn = !isSoundOn;
        Singleton<SoundController>.Instance.SetSounds(isSoundOn);
        sound.sprite = isSoundOn ? on : off;
    }

    /// <summary>
    /// The toggles are already applied, so confirming only calls PlayerInfo.GAEndSession and
    /// closes.
    /// </summary>
    public void onOk() {
        Singleton<PlayerInfo>.Instance.GAEndSession();
        base.Close();
    }

    /// <summary>
    /// Writes the values cached at Open back to SoundController, undoing any toggles made since.
    /// </summary>
    public void onCancell() {
        Singleton<SoundController>.Instance.SetMusic(cachedMusic);
        Singleton<SoundController>.Instance.SetSounds(cachedSound);
        base.Close();
    }


}
