namespace SYVORIX.UIFrame
{
    public enum AY_ViewType
    {
        None,
        Screen,
        Dialog,
        Hud,
        Loading,
        Message
    }

    // the view change effects; Slide* move the views across the canvas in the named direction
    public enum AY_EffectType
    {
        None,
        Fade,
        SlideLeft,
        SlideRight,
        SlideUp,
        SlideDown
    }

    // which side of a transition plays: Start = the view that enters, End = the view that leaves
    public enum AY_EffectFlags
    {
        Start = 1,
        End = 2
    }
}
