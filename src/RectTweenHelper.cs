/*
 * Static helpers that animate one RectTransform property at a time through AY_Tween. Tween reads
 * the property's current value and builds a hash with from, to, time, delay and a value callback,
 * which it hands to ValueTo. On each update the tween passes the interpolated value to a closure
 * from the Update* factories, and that closure writes it back to the RectTransform. LocalScale
 * goes through ScaleTo instead. SetPivotStayY and SetPivotY change the pivot directly, without a
 * tween.
 */
using RalbeVex.Public;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
public class RectTweenHelper {
	/// <summary>
	/// Used whenever a caller passes a negative time, as the default arguments do.
	/// </summary>
	public static float default_time = 0.2f;
	public static AY_Tween.EaseType normal;
	public static AY_Tween.EaseType special;
	/// <summary>
	/// Shared scratch value that carries the start value from the switch to the hash; Vector2 is a
	/// struct, so the hash receives its own boxed copy.
	/// </summary>
	public static Vector2 vector2_temp = Vector2.zero;

	/// <summary>
	/// Tween the specified parameters.
	/// </summary>
	public static void Tween(RectTransform tran, Vector2 to, RectTweenType type,
		float time = -1, AY_Tween.EaseType easetype = AY_Tween.EaseType.linear, float delay = -1,
		string oncomplete_callback = null, GameObject oncomplete_target = null) {

		// Scale goes to ScaleTween, which takes only easetype and time, so delay and the
		// completion arguments are not applied to it.
		if (type == RectTweenType.LocalScale) {
			ScaleTween(tran, to, easetype, time);
			return;
		}

		System.Action<object> update_value = null;

		switch (type) {
		case RectTweenType.SizeDelta:
			update_value = UpdateSizedelta(tran);
			vector2_temp = tran.sizeDelta;
			break;
		case RectTweenType.AnchorPos:
			update_value = UpdateAnchorPos(tran);
			vector2_temp = tran.anchoredPosition;
			break;
		case RectTweenType.AnchorMax:
			update_value = UpdateAnchorMax(tran);
			vector2_temp = tran.anchorMax;
			break;
		case RectTweenType.AnchorMin:
			update_value = UpdateAnchorMin(tran);
			vector2_temp = tran.anchorMin;
			break;
		case RectTweenType.Pivot:
			update_value = UpdatePivot(tran);
			vector2_temp = tran.pivot;
			break;
		default:
			break;
		}

		// A delay of zero or less becomes 0; oncomplete names the method called when the tween
		// ends, and oncompletetarget, when given, is the object it is called on.
		System.Collections.Hashtable hash = 
			AY_Tween.Hash(new object []{
				"easetype", easetype, 
				"from",  vector2_temp ,
				"to",  to ,
				"time", time >=0? time : default_time ,
				"valuecallback", update_value,
				"delay", delay > 0? delay : 0f });

		if (!string.IsNullOrEmpty(oncomplete_callback)) {
			hash.Add("oncomplete", oncomplete_callback);
		}

		if (oncomplete_target != null) {
			hash.Add("oncompletetarget", oncomplete_target);
		}
		AY_Tween.ValueTo(tran.gameObject, hash);
	}

	/// <summary>
	/// Works like the Vector2 overload but on one axis: is_x picks x or y, which is animated from
	/// that component's current value to the float to, while the other component keeps whatever it
	/// holds on each update.
	/// </summary>
	public static void Tween(RectTransform tran, bool is_x, float to, RectTweenType type,
		float time = -1, AY_Tween.EaseType easetype = AY_Tween.EaseType.linear, float delay = -1,
		string oncomplete_callback = null, GameObject oncomplete_target = null) {

		if (type == RectTweenType.LocalScale) {
			ScaleTween(tran, is_x, to, easetype,  time);
			return;
		}


		System.Action<object> update_value = null;
		switch (type) {
		case RectTweenType.SizeDelta:
			update_value = is_x ? UpdateSizedeltaX(tran) : UpdateSizedeltaY(tran);
			vector2_temp = tran.sizeDelta;
			break;
		case RectTweenType.AnchorPos:
			update_value = is_x ? UpdateAnchorPosX(tran) : UpdateAnchorPosY(tran);
			vector2_temp = tran.anchoredPosition;
			break;
		case RectTweenType.AnchorMax:
			update_value = is_x ? UpdateAnchorMaxX(tran) : UpdateAnchorMaxY(tran);
			vector2_temp = tran.anchorMax;
			break;
		case RectTweenType.AnchorMin:
			update_value = is_x ? UpdateAnchorMinX(tran) : UpdateAnchorMinY(tran);
			vector2_temp = tran.anchorMin;
			break;
		case RectTweenType.Pivot:
			update_value = is_x ? UpdatePivotX(tran) : UpdatePivotY(tran);
			vector2_temp = tran.pivot;
			break;
		default:
			break;
		}

		System.Collections.Hashtable hash = AY_Tween.Hash(
			                                    new object []{
				"easetype", easetype, 
				"from", is_x ? vector2_temp.x : vector2_temp.y,  
				"to",  to ,
				"time", time >=0? time : default_time ,
				"valuecallback", update_value,
				"delay", delay > 0? delay : 0f });
		if (!string.IsNullOrEmpty(oncomplete_callback)) {
			hash.Add("oncomplete", oncomplete_callback);
		}
		if (oncomplete_target != null) {
			hash.Add("oncompletetarget", oncomplete_target);
		}
		AY_Tween.ValueTo(tran.gameObject, hash);
	}


	/// <summary>
	/// Waits one frame through GameUtils before starting ScaleTo, and keeps the current z scale.
	/// </summary>
	static void ScaleTween(RectTransform tran, Vector2 to, AY_Tween.EaseType easetype = AY_Tween.EaseType.linear, float time = -1) {
		GameUtils.WaitForFramesDo(1,
			() => AY_Tween.ScaleTo(tran.gameObject, AY_Tween.Hash("easetype", easetype, "scale", new Vector3(to.x, to.y, tran.localScale.z), "time", time >= 0 ? time : default_time))
		);
	}

	/// <summary>
	/// Unlike the Vector2 form, starts at once; the untouched axis and z keep the values they had
	/// at call time.
	/// </summary>
	static void ScaleTween(RectTransform tran, bool is_x, float to, AY_Tween.EaseType easetype = AY_Tween.EaseType.linear, float time = -1) {
		AY_Tween.ScaleTo(tran.gameObject, AY_Tween.Hash("easetype", easetype, 
			"scale", is_x ? new Vector3(to, tran.localScale.y, tran.localScale.z): new Vector3(tran.localScale.x, to, tran.localScale.z),
			"time", time >= 0 ? time : default_time));

	}


	/// <summary>
	/// Each factory captures target and returns a closure that unboxes the tween's value and writes
	/// it. The Vector2 forms expect a boxed Vector2 and the X and Y forms a boxed float, matching
	/// the from and to types that Tween sets.
	/// </summary>
	static System.Action<object> UpdateSizedelta(RectTransform target) {
		return (object a) => {
			Vector2 value = (Vector2)a;
			target.sizeDelta = new Vector2(value.x, value.y);
		};
	}

	/// <summary>
	/// Reads the current y on every call, so a separate tween running on y is not overwritten.
	/// </summary>
	static System.Action<object> UpdateSizedeltaX(RectTransform target) {
		return (object a) => {
			float value = (float)a;
			target.sizeDelta = new Vector2(value, target.sizeDelta.y);
		};
	}

	static System.Action<object> UpdateSizedeltaY(RectTransform target) {
		return (object a) => {
			float value = (float)a;
			target.sizeDelta = new Vector2(target.sizeDelta.x, value);
		};
	}

	static System.Action<object> UpdateAnchorPos(RectTransform target) {
		return (object a) => {
			Vector2 value = (Vector2)a;
			target.anchoredPosition = new Vector2(value.x, value.y);
		};
	}

	static System.Action<object> UpdateAnchorPosX(RectTransform target) {
		return (object a) => {
			float value = (float)a;
			target.anchoredPosition = new Vector2(value, target.anchoredPosition.y);
		};
	}

	static System.Action<object> UpdateAnchorPosY(RectTransform target) {
		return (object a) => {
			float value = (float)a;
			target.anchoredPosition = new Vector2(target.anchoredPosition.x, value);
		};
	}

	static System.Action<object> UpdateAnchorMax(RectTransform target) {
		return (object a) => {
			Vector2 value = (Vector2)a;
			target.anchorMax = new Vector2(value.x, value.y);
		};
	}

	static System.Action<object> UpdateAnchorMaxX(RectTransform target) {
		return (object a) => {
			float value = (float)a;
			target.anchorMax = new Vector2(value, target.anchorMax.y);
		};
	}

	static System.Action<object> UpdateAnchorMaxY(RectTransform target) {
		return (object a) => {
			float value = (float)a;
			target.anchorMax = new Vector2(target.anchorMax.x, value);
		};
	}

	static System.Action<object> UpdateAnchorMin(RectTransform target) {
		return (object a) => {
			Vector2 value = (Vector2)a;
			target.anchorMin = new Vector2(value.x, value.y);
		};
	}

	static System.Action<object> UpdateAnchorMinX(RectTransform target) {
		return (object a) => {
			float value = (float)a;
			target.anchorMin = new Vector2(value, target.anchorMin.y);
		};
	}

	static System.Action<object> UpdateAnchorMinY(RectTransform target) {
		return (object a) => {
			float value = (float)a;
			target.anchorMin = new Vector2(target.anchorMin.x, value);
		};
	}

	static System.Action<object> UpdatePivot(RectTransform target) {
		return (object a) => {
			Vector2 value = (Vector2)a;
			target.pivot = new Vector2(value.x, value.y);
		};
	}

	static System.Action<object> UpdatePivotX(RectTransform target) {
		return (object a) => {
			float value = (float)a;
			target.pivot = new Vector2(value, target.pivot.y);
		};
	}

	static System.Action<object> UpdatePivotY(RectTransform target) {
		return (object a) => {
			float value = (float)a;
			target.pivot = new Vector2(target.pivot.x, value);
		};
	}

	/// <summary>
	/// Moves the pivot while keeping the rect where it is on screen, by shifting anchoredPosition
	/// by height × pivot change: with height 100, a pivot change from 0 to 1 adds 100 to y. This
	/// takes sizeDelta.y as the height, which holds when the two vertical anchors are equal.
	/// </summary>
	public static void SetPivotStayY(RectTransform tran, float to_pivot_y) {
		float origin_pivot_y = tran.pivot.y;
		tran.pivot = new Vector2(tran.pivot.x, to_pivot_y);
		tran.anchoredPosition += new Vector2(0f, tran.sizeDelta.y * (to_pivot_y - origin_pivot_y));
	}

	/// <summary>
	/// Changes only the pivot, so the rect moves visually.
	/// </summary>
	public static void SetPivotY(RectTransform tran, float to_pivot_y) {
		tran.pivot = new Vector2(tran.pivot.x, to_pivot_y);
	}
}
