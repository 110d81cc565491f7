/// <summary>
/// Names the pointer events an effect can react to.
/// </summary>
public enum P_EventType
{
    OnClick,
    OnDown,
    OnEnter,
    OnExit,
    OnUp
}
