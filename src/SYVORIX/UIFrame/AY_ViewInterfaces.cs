namespace SYVORIX.UIFrame
{
    public interface IAY_MessageView
    {
    }

    // a logic component on a view's root that receives the view's life cycle as messages (OnViewInit, OnViewLoad, ...)
    public interface IAY_ViewAttachment
    {
    }

    // a named animation a view or AY_ViewAnim plays on its parts
    public interface IAY_AnimClip
    {
        void Play(string animName);
    }
}
