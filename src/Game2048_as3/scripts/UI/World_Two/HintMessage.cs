/*
 * A message view that shows text in a bar and plays mEffect forward. It holds for delay seconds,
 * plays the effect in reverse, then reports completion with viewName through onAnimComplete. The
 * bar stays hidden from init until Show is called.
 */
using SYVORIX.UIFrame;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HintMessage : AY_MessageView
{
    public GameObject MessageBar;

    public Text Message;

    public TweenPosition mEffect;

    public float delay = 2f;

    public override void OnInit()
    {
        // Base Rect
        AY_ViewUtil.TransformFullParent(rectTransform);

        base.OnInit();

        MessageBar.SetActive(false);
    }

    public override void Show(string msg, string title = null, object args = null)
    {
        MessageBar.SetActive(true);
        Message.text = msg;

        // Each Show starts its own coroutine, and any coroutine already running keeps going.
        StartCoroutine(DoEffect());
    }

    /// <summary>
    /// With the default delay of 2, the sequence lasts 0.6 + 2 + 0.2 = 2.8 s before completion is
    /// reported.
    /// </summary>
    IEnumerator DoEffect()
    {
        // Note: 确保View显示合法
        yield return new WaitForSeconds(0.6f);

        mEffect.PlayForward();
        yield return new WaitForSeconds(delay);
        mEffect.PlayReverse();

        // Note: 延迟ReverseAnim的时间，确保动画完整
        yield return new WaitForSeconds(0.2f);

        // Note: 最后需要通过回调通知Manager关闭自身
        onAnimComplete.Invoke(viewName);
    }
}
