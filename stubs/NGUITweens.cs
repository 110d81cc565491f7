// Stand-in for NGUI's tween scripts on uGUI objects: UITweener, TweenPosition, TweenAlpha, TweenScale, SpringPosition.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }

    // enabled tweens and springs on live objects; the Once ones and the springs keep EngineLoop.Busy
    internal static HashSet<MonoBehaviour> s_Live = new HashSet<MonoBehaviour>();

    internal static bool Running
    {
        get
        {
            foreach (MonoBehaviour b in s_Live)
            {
                UITweener t = b as UITweener;
                if (t == null || t.style == Style.Once) return true;
            }
            return false;
        }
    }

    public AnimationCurve animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public Style style = Style.Once;
    public float delay;
    public float duration = 1f;

    bool mStarted;
    float mStartTime;
    float mDuration;
    float mAmountPerDelta = 1000f;
    float mFactor;

    float amountPerDelta
    {
        get
        {
            if (duration <= 0f) return 1000f;
            if (mDuration != duration)
            {
                mDuration = duration;
                mAmountPerDelta = Mathf.Abs(1f / duration) * Mathf.Sign(mAmountPerDelta);
            }
            return mAmountPerDelta;
        }
    }

    protected virtual void Start() { Update(); }

    protected virtual void OnEnable() { s_Live.Add(this); }

    protected virtual void OnDisable() { s_Live.Remove(this); }

    void Update()
    {
        // Always uses scaled Time.deltaTime and Time.time here; NGUI's UITweener has an
        // ignoreTimeScale field, true by default, that makes it run on unscaled real time instead.
        float delta = Time.deltaTime;
        if (!mStarted)
        {
            delta = 0f;
            mStarted = true;
            mStartTime = Time.time + delay;
        }
        if (Time.time < mStartTime) return;
        mFactor += duration == 0f ? Mathf.Sign(mAmountPerDelta) : amountPerDelta * delta;
        if (style == Style.Loop)
        {
            if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f)
            {
                mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
                mAmountPerDelta = -mAmountPerDelta;
            }
            else if (mFactor < 0f)
            {
                mFactor = -mFactor;
                mFactor -= Mathf.Floor(mFactor);
                mAmountPerDelta = -mAmountPerDelta;
            }
        }
        if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            // A finished Once tween here only samples its end value and disables itself; NGUI's
            // UITweener also runs its onFinished delegates at this point.
            enabled = false;
        }
        else
        {
            Sample(mFactor, false);
        }
    }

    public void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
    }

    public void PlayForward() { Play(true); }

    public void PlayReverse() { Play(false); }

    public void Play(bool forward)
    {
        mAmountPerDelta = Mathf.Abs(amountPerDelta);
        if (!forward) mAmountPerDelta = -mAmountPerDelta;
        if (!enabled)
        {
            enabled = true;
            mStarted = false;
        }
        Update();
    }

    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = amountPerDelta < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }

    public virtual void SetStartToCurrentValue() { }

    protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

    public override void SetStartToCurrentValue() { from = value; }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

    public override void SetStartToCurrentValue() { from = value; }
}

// alpha of the CanvasGroup on the object, or else of its Graphic
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    public float value
    {
        get
        {
            CanvasGroup g = GetComponent<CanvasGroup>();
            if (g != null) return g.alpha;
            Graphic gr = GetComponent<Graphic>();
            return gr != null ? gr.color.a : 1f;
        }
        set
        {
            CanvasGroup g = GetComponent<CanvasGroup>();
            if (g != null)
            {
                g.alpha = value;
                return;
            }
            Graphic gr = GetComponent<Graphic>();
            if (gr == null) return;
            Color c = gr.color;
            c.a = value;
            gr.color = c;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

    public override void SetStartToCurrentValue() { from = value; }
}

// moves its localPosition toward target, then disables itself
public class SpringPosition : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    void OnEnable() { UITweener.s_Live.Add(this); }

    void OnDisable() { UITweener.s_Live.Remove(this); }

    void Update()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = Vector3.Lerp(p, target, SpringLerp(strength, Time.deltaTime));
        if ((target - transform.localPosition).sqrMagnitude < 0.01f)
        {
            transform.localPosition = target;
            enabled = false;
        }
    }

    static float SpringLerp(float strength, float deltaTime)
    {
        int ms = Mathf.RoundToInt(Mathf.Min(deltaTime, 1f) * 1000f);
        float step = 0.001f * strength, cumulative = 0f;
        for (int i = 0; i < ms; i++) cumulative = Mathf.Lerp(cumulative, 1f, step);
        return cumulative;
    }
}
