/*
 * Shows and hides a UI bar with a short animation. Open slides the bar from an offset back to the
 * position it had at Awake, and in Origin mode also fades it in through a CanvasGroup. Close plays
 * the reverse after an optional delay and then deactivates the bar. A single coroutine field
 * tracks the pending close, so Open, Close and CloseNow each stop it before acting. isAnimComplete
 * stays false from Open until the bar is hidden again.
 */
using RalbeVex.Public;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PromptBar : MonoBehaviour {
	enum AnimType {
		Origin,
		Position,
	}
	[SerializeField]
	private Vector2 m_MoveFrom = new Vector2(0, 50);
	[SerializeField]
	private bool m_AutoClose = false;
	[SerializeField]
	private float m_OpenDuration = 0.3f;
	[SerializeField]
	private float m_CloseDuration = 0.2f;
	[SerializeField]
	private float m_AutoCloseDelay = 0.1f;
	[SerializeField]
	private AnimType m_AnimType = AnimType.Origin;


	private Coroutine coroutine = null;
	private Vector2 origPos;
	/// <summary>
	/// Resting position, read once at Awake; later moves of the bar are not picked up.
	/// </summary>
	private Vector2 startPos;
	public bool isAnimComplete = true; 

	void Awake() {
		startPos = transform.localPosition;
	}

	/// <summary>
	/// The tween calls this by name when the open tween ends; the null check skips auto close when
	/// a close is already pending.
	/// </summary>
	void OnOpenComplete() {
		if (m_AutoClose && coroutine == null) {
			coroutine = StartCoroutine(CloseBar(m_AutoCloseDelay));
		}
	}

	public bool Open() {
		if (coroutine != null) {
			// Stops a pending close so that a reopened bar is not hidden by an earlier Close.
			StopCoroutine(coroutine);
			coroutine = null;
		}
		isAnimComplete = false;
		gameObject.SetActive(true);
		origPos = startPos;
		transform.localPosition = new Vector2(origPos.x + m_MoveFrom.x, origPos.y + m_MoveFrom.y);
		if (m_AnimType == AnimType.Origin) {
			AY_Tween.MoveTo(gameObject, AY_Tween.Hash("x", origPos.x, "y", origPos.y, "time", m_OpenDuration,"islocal",true, "easetype", AY_Tween.EaseType.easeOutSine));
			CanvasGroup cg = gameObject.GetComponent<CanvasGroup>();

			if (cg == null) {
				cg = gameObject.AddComponent<CanvasGroup>();
			}
			cg.alpha = 0;
			AY_Tween.UGUIFadeTo(gameObject, AY_Tween.Hash("alpha", 1, "time", m_OpenDuration, "easetype", AY_Tween.EaseType.easeOutSine ,"oncomplete", "OnOpenComplete"	));

		} else if (m_AnimType == AnimType.Position) {
			AY_Tween.MoveTo(gameObject, AY_Tween.Hash("x", origPos.x, "y", origPos.y, "time", m_OpenDuration,"islocal",true, "easetype", AY_Tween.EaseType.easeOutSine ,"oncomplete", "OnOpenComplete"));
		}

		return true;
	}

	public void Close() {
		if (gameObject.activeSelf == true) {
			if (coroutine != null) {
				StopCoroutine(coroutine);
			}
			coroutine = StartCoroutine(CloseBar(0));
		}

	}

	public void CloseNow() {
		if (coroutine != null) {
			StopCoroutine(coroutine);
			coroutine = null;
		}
		transform.localPosition = origPos;
		gameObject.SetActive(false);
		isAnimComplete = true;
	}

	IEnumerator CloseBar(float delay) {
		yield return new WaitForSeconds(delay);
		// Skips hiding when the bar was deactivated during the delay.
		if (gameObject.activeSelf == true) {

			if (m_AnimType == AnimType.Origin) {
				AY_Tween.UGUIFadeTo(gameObject, AY_Tween.Hash("alpha", 0, "time", m_CloseDuration, "easetype", AY_Tween.EaseType.easeInSine));

			} else if (m_AnimType == AnimType.Position) {
				AY_Tween.MoveTo(gameObject, AY_Tween.Hash("x", origPos.x + m_MoveFrom.x, "y", origPos.y + m_MoveFrom.y, "time", m_CloseDuration,"islocal",true, "easetype", AY_Tween.EaseType.easeOutSine));

			}

			// Waits for the tween to finish before deactivating, since deactivating earlier would
			// cut the animation short.
			yield return new WaitForSeconds(m_CloseDuration);

			transform.localPosition = origPos;
			gameObject.SetActive(false);
			isAnimComplete = true;
		}
		coroutine = null;
	}
}
