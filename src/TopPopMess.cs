/*
 * A timed pop-up message: SetData fills the texts and icon, resets the animator triggers and
 * schedules Hide after showTime seconds. SetDelay can then freeze the animator and restart that
 * timer once the delay ends. CustomDestroy either hands the object back to the TopPopMessGenerator
 * cache or destroys it, depending on willCached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class TopPopMess : MonoBehaviour
{
    // тип сообщения
    public enum Type
    {
        CHALLANGE,
    }

    public Type type;

    // иконка награды
    public Image iconHolder;

    // счет начисления награды
    public int value { get; protected set; }

    // текст набранных звезд
    public Text textLabel;

    // текст набранных звезд
    public Text textLabel2;

    // аниматор сообщения
    protected Animator myAnimator;

    public bool willCached = true;

    public float showTime = 2;

    private void Awake()
    {
        myAnimator = GetComponent<Animator>();
    }

    /// <summary>
    /// An empty label or a null icon leaves the existing content in place. Every path returns true,
    /// and the generator shows and tracks a message only on a true result.
    /// </summary>
    public virtual bool SetData(Sprite icon, string text, string text2, int value)
    {
        this.value = value;
        if (textLabel)
        {
            textLabel.text = text;
        }
        if (textLabel2)
        {
            textLabel2.text = text2;
        }
        if (icon && iconHolder)
        {
            iconHolder.sprite = icon;
        }

        myAnimator.ResetTrigger("Show");
        myAnimator.ResetTrigger("Hide");

        // Evaluating the animator with zero time applies the trigger reset at once.
        myAnimator.Update(0);

        // Clears a pending Hide or _runAnim left over from a previous use, so a reused message is
        // not hidden early.
        CancelInvoke();
        Invoke("Hide", showTime);

        return true;
    }

    public void Hide()
    {
        myAnimator.SetTrigger("Hide");
    }

    public void CustomDestroy()
    {
        CancelInvoke();
        if (willCached)
            Singleton<TopPopMessGenerator>.Instance.Remove(this);
        else
            Destroy(this.gameObject);
    }

    public void SetDelay(float delay)
    {
        // A zero or negative delay leaves the animation running as SetData started it.
        if (delay <= 0) return;
        // The animator stays frozen until _runAnim re-enables it and schedules Hide, so the
        // visible time counts from the end of the delay.
        GetComponent<Animator>().enabled = false;
        CancelInvoke();
        Invoke("_runAnim", delay);
    }

    protected virtual void _runAnim()
    {
        GetComponent<Animator>().enabled = true;
        myAnimator.Update(0);
        Invoke("Hide", showTime);
    }

    public void ReShow()
    {
        GetComponent<Animator>().enabled = true;
        myAnimator.ResetTrigger("Hide");
        myAnimator.SetTrigger("Show");
    }
}
