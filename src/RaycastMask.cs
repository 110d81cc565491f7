/*
 * Limits which points of an Image accept clicks by testing each hit against a shape chosen by
 * clickType and sized by validAreaPercent.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Image))]
public class RaycastMask : MonoBehaviour, ICanvasRaycastFilter {
	public enum ClickAreaType {
		Circle,
		Hexa,
		Cross,
		Remove45Triangle,
	}

	[Range(0f, 1f)]
	public float validAreaPercent;
	public ClickAreaType clickType;

	public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) {
		RectTransform rtrans = (RectTransform)transform;
		Vector2 pos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, sp, eventCamera, out pos);
		// Maps the local point to 0–1 coordinates over the rect whatever the pivot: with width 100
		// and pivot 0.5, local x 0 gives 0.5.
		Vector2 uv = new Vector2((pos.x + rtrans.pivot.x * rtrans.rect.width) / rtrans.rect.width,
			           (pos.y + rtrans.pivot.y * rtrans.rect.height) / rtrans.rect.height);
		switch (clickType) {
		case ClickAreaType.Hexa:
			if (validAreaPercent > 0)
				uv = (uv - new Vector2(0.5f, 0.5f)) / validAreaPercent + new Vector2(0.5f, 0.5f);
			else
				return false;
			if (uv.y > 1 || uv.y < 0 ||
				uv.x < 0.25f && uv.y > 2 * uv.x + 0.5f ||
				uv.y < -2 * uv.x + 0.5f ||
				uv.x > 0.75f && uv.y > -2 * uv.x + 2.5f ||
				uv.y < 2 * uv.x - 1.5f
			) {
				return false;
			}
			break;
		case ClickAreaType.Circle:
			// Circle centered in the rect with a diameter of validAreaPercent of it; 1 gives the
			// inscribed circle.
			if ((uv.x - 0.5f) * (uv.x - 0.5f) + (uv.y - 0.5f) * (uv.y - 0.5f) > validAreaPercent * validAreaPercent / 4)
				return false;
			break;
		case ClickAreaType.Cross:
			// Two bands of width validAreaPercent, one centered on each axis; a point in either
			// band passes.
			float x1 = (1 - validAreaPercent) / 2;
			float x2 = x1 + validAreaPercent;
			if ((uv.x > x1 && uv.x < x2) || (uv.y > x1 && uv.y < x2))
				return true;
			return false;
		case ClickAreaType.Remove45Triangle:
			// Keeps points within validAreaPercent, measured vertically, of both diagonals, which
			// leaves a diamond around the center.
			if (uv.y < -uv.x + 1 - validAreaPercent || uv.y > -uv.x + 1 + validAreaPercent ||
				uv.y > uv.x + validAreaPercent || uv.y < uv.x - validAreaPercent) {
				return false;
			}
			break;
		}
		return true;
	}
}
