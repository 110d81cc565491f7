/*
 * A loading overlay that two buttons can cancel. The stop button cancels only once cancel_time
 * seconds have passed since OnLoad. The Android back button cancels at once when allowed, and
 * otherwise follows the same timeout rule. Cancelling sets the flag returned by IsCancelled, hides
 * the hud and re-enables the main view manager.
 */
using SYVORIX.UIFrame;
using System.Collections.Generic;
using UnityEngine;

public class LoadingHud : AY_HudView
{
    private bool _cancelled;
    private float start_loading_time;
    private float cancel_time = 8f;
    private bool allow_android_back_directly = true;

    public override void OnInit()
    {
        base.OnInit();
        AY_ViewUtil.TransformFullParent(rectTransform);

        BtnActions.Add("btn_StopLoading", TimeoutStopLoading);
        BtnActions.Add("btn_AndroidBack", ForAndroidBackStopLoading);
    }

    public override void OnLoad(object args)
    {
        base.OnLoad(args);
        // args must be a Dictionary holding a boxed float under "cancel_time" and a bool under
        // "allow_android_back_directly". Any other shape makes these casts throw.
        Dictionary<string, object> dt = (Dictionary<string, object>)args;
        cancel_time = (float)dt["cancel_time"];
        allow_android_back_directly = (bool)dt["allow_android_back_directly"];
        start_loading_time = Time.time;

        // The flag is reset on every load, so a cancel from an earlier load does not carry over.
        _cancelled = false;
    }

    public bool IsCancelled()
    {
        return _cancelled;
    }

    void TimeoutStopLoading()
    {
        // A cancel_time of 0 turns off timeout cancelling. Example: with cancel_time 8 and loading
        // started at 10 s, a press at 15 s (5 < 8) is ignored and a press at 18.5 s cancels.
        if (cancel_time == 0 || Time.time - start_loading_time < cancel_time)
            return;

        CancelLoading();
    }

    void ForAndroidBackStopLoading()
    {
        if (!allow_android_back_directly)
        {
            TimeoutStopLoading();
            return;
        }

        CancelLoading();
    }

    void CancelLoading()
    {
        _cancelled = true;
        AY_ViewManager.SetLoadingHud(false);

        AY_ViewManager.main.SetEnable();
    }
}
