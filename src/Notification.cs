/*
 * Schedules and clears local notifications through an Android Java plugin object that is created
 * once during singleton init; a failed creation is swallowed and leaves nativeObj null. Each Build
 * method forwards its arguments to a static method on that object's Java class.
 */
using System;
using UnityEngine;

public class Notification : Singleton<Notification>
{
    AndroidJavaObject nativeObj = null;

    /// <summary>
    /// Milliseconds in one day: 24 × 60 × 60 × 1000.
    /// </summary>
    public static readonly int day = 86400000;

    public override void AfterInitInstance()
    {
        try
        {
            if (nativeObj == null)
            {
                nativeObj = new AndroidJavaObject("com.torritix.notificationplugin.Notification");
            }
        }
        catch (Exception)
        {
        }
    }

    public void RequestForLocalNotify()
    {
        try
        {
            Debug.Log("RequestForLocalNotify");
        }
        catch (Exception)
        {
        }
    }

    void Awake()
    {
        InitInstance();
    }

    void Start()
    {
    }

    void IOSNotify(string name, string title, string label, int millisecond, int notifyID)
    {
    }

    public void BuildLocalNotification(string name, string title, string label, int millisecond, int notifyID)
    {
        // A negative delay schedules nothing; zero is passed through.
        if (millisecond < 0)
        {
            return;
        }
        nativeObj.CallStatic("SheduleNotification", name, title, label, millisecond, notifyID);
    }

    public void BuildUnCancelLocalNotification(string name, string title, string label, int millisecond)
    {
        // Passes -1 as the notification ID.
        BuildLocalNotification(name, title, label, millisecond, -1);
    }

    public void BuildOnLockLocalNotification(string name, string title, string[] labels, int[] delays, int millisecond, int notifyID)
    {
        // The Java method takes millisecond before delays, unlike this method's parameter order.
        nativeObj.CallStatic("SheduleOnLockNotification", name, title, labels, millisecond, delays, notifyID);
    }

    public void BuildOnLockLocalNotificationForever(string name, string title, string[] labels, int delay, int millisecond, int notifyID)
    {
        // The single delay is wrapped in a one-element array so the same Java method can be used.
        int[] delays = new int[] { delay };
        nativeObj.CallStatic("SheduleOnLockNotification", name, title, labels, millisecond, delays, notifyID);
    }

    public void ClearNotification()
    {
        // Only this call swallows plugin exceptions; exceptions from the Build methods reach the
        // caller.
        try
        {
            nativeObj.CallStatic("ClearNotification");
        }
        catch (Exception)
        {
        }
    }
}
