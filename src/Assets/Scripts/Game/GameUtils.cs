/*
 * Static helpers: two schedulers that run a callback after a number of frames or seconds by
 * starting a coroutine on GameApp.Instance, a whole-calendar-day difference, and a pair of
 * conversions between non-negative integers and strings in a custom 32-symbol alphabet that
 * round-trip through each other.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class GameUtils
{
    public static void WaitForFramesDo(int frameCount = 1, Action callback = null)
    {
        GameApp.Instance.StartCoroutine(ToWaitForFramesDo(frameCount, callback));
    }
    public static void WaitForSecondsDo(float seconds = 1f, Action callback = null)
    {
        GameApp.Instance.StartCoroutine(ToWaitForSecondsDo(seconds, callback));
    }
    private static IEnumerator ToWaitForSecondsDo(float seconds, Action callback)
    {
        yield return new WaitForSeconds(seconds);
        if (callback != null)
        {
            callback();
        }
    }
    private static IEnumerator ToWaitForFramesDo(int frameCount, Action callback)
    {
        // Post-decrement yields exactly frameCount times; with 0 or a negative count there is no
        // yield, so the callback runs inside the StartCoroutine call itself.
        while (frameCount-- > 0)
        {
            yield return null;
        }
        if (callback != null)
        {
            callback();
        }
    }

    public static int DateDiff(DateTime dateStart, DateTime dateEnd)
    {
        TimeSpan dateSpan;
        // Round-tripping through the short date string drops the time of day, so 23:59 one day to
        // 00:01 the next gives 1, not 0.
        DateTime tempDateStart = Convert.ToDateTime(dateStart.ToShortDateString());
        DateTime tempDateEnd = Convert.ToDateTime(dateEnd.ToShortDateString());
        dateSpan = tempDateEnd.Subtract(tempDateStart);
        return dateSpan.Days;
    }

    const string createPuzzleBase32Code = "6B4ALXQ8CJYSNPTEUD73GMK9F5RWHZIV";

    public static string Base10To32(int n)
    {
        if (n <= 0)
        {
            // Zero and negative inputs both give the alphabet's first symbol, which Base32To10
            // reads back as 0.
            return createPuzzleBase32Code[0].ToString();
        }
        string temp = string.Empty;
        int cur = 0;
        while (n > 0)
        {
            cur = n % 32;
            // Digits are prepended, most significant first: 33 gives remainder 1 and then quotient
            // 1, so two copies of the symbol at index 1.
            temp = createPuzzleBase32Code[cur] + temp;
            n /= 32;
        }
        return temp;
    }

    public static int Base32To10(string n)
    {
        int temp = 0;
        int power = 1, cur = 0;
        for (int i = n.Length - 1; i >= 0; i--)
        {
            cur = createPuzzleBase32Code.IndexOf(n[i]);
            // Index 0 adds nothing and only advances power; any character outside the alphabet
            // makes the whole result -1.
            if (cur > 0)
            {
                temp += cur * power;
            }
            else if (cur < 0)
            {
                return -1;
            }
            power *= 32;
        }
        return temp;
    }
}
