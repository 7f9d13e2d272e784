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

    private bool cachedM;
    private bool cachedS;

    private bool isMusicOn = true;
    private bool isSoundOn = true;

    public override bool Open() {
        isMusicOn=Singleton<SoundController>.Instance.isMusic();
        isSoundOn=Singleton<SoundController>.Instance.isSounds();
        isMusicOn = !isMusicOn;
        isSoundOn = !isSoundOn;
        SetMusic();
        SetSound();
        cachedM = isMusicOn;
        cachedS = isSoundOn;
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

    public void onOk() {
        Singleton<PlayerInfo>.Instance.GAEndSession();
        base.Close();
    }

    public void onCancell() {
        Singleton<SoundController>.Instance.SetMusic(cachedM);
        Singleton<SoundController>.Instance.SetSounds(cachedS);
        base.Close();
    }


}
