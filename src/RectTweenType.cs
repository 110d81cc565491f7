/// <summary>
/// Lists the RectTransform properties a rect tween can animate.
/// </summary>
public enum RectTweenType {
	SizeDelta,
	AnchorPos,
	AnchorMin,
	AnchorMax,
	Pivot,
	LocalScale
}
