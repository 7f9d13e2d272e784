/*
 * A countdown popup. While it is open, Update subtracts frame time from time, shows the whole
 * seconds left, plays the attached audio whenever that number changes, and closes once under one
 * second remains. The isClose flag turns repeated Open or Close calls into no-ops.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimerPopUp : PopUp {

    [SerializeField]
    private Text text;
    private AudioSource maudio;
    private bool isClose=true;
    public float time=5f;

    public int prevIntTime;

    private void Awake()
    {
        maudio = GetComponent<AudioSource>();
    }

    public override bool Open()
    {
        // Setting this to -1 makes the first frame after opening count as a change, so the sound
        // plays at once.
        prevIntTime = -1;
        if(!isClose) return true;
        isClose = false;
        return base.Open();
    }

    public override bool Close()
    {
        if(isClose) return true;
        isClose = true;
        return base.Close();
    }

    void Update () {
        if(isClose) return;
        if(time>=0f) time-=Time.deltaTime;
        if(time<1f) Close();
        if(time<0f) time=0f;
        int intTime=(int)time;
        if(prevIntTime!=intTime) maudio.Play();
        prevIntTime=intTime;
        text.text=intTime.ToString();
	}
}
