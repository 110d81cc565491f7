/*
 * Spins a target around its z axis by m_Speed degrees each frame while rotating is set. At a full
 * turn the angle wraps to 0, and the spin then stops, keeps going, or pauses for m_LoopInterval
 * seconds until Next restarts it.
 */
using UnityEngine;
using System.Collections;

public class RotationAnim : MonoBehaviour {
	enum Orientation {
		CCW,
		CW
	}
	[SerializeField]
	private GameObject m_Target;
	[SerializeField]
	private Orientation m_Orientation = Orientation.CW;
	[SerializeField]
	private float m_Speed = 5;
	[SerializeField]
	private bool m_Loop = false;
	[SerializeField]
	private float m_LoopInterval = 0;

	private bool rotating = false;
	Vector3 currAngle = Vector3.zero;

	Coroutine nextCoroutine;

	void Start() {
		currAngle = m_Target.transform.localEulerAngles;
	}

	IEnumerator Next(float delay) {
		yield return new WaitForSeconds(delay);
		currAngle.z = 0;
		m_Target.transform.localEulerAngles = currAngle;
		rotating = true;
	}

	void Update() {


		if (rotating == true) {
			// The step is per frame, so speed depends on frame rate: 5 degrees takes 72 frames per
			// turn. CCW adds the step and CW subtracts it.
			currAngle.z = m_Orientation == Orientation.CCW ? currAngle.z + m_Speed : currAngle.z - m_Speed;


			if (currAngle.z >= 360 || currAngle.z <= -360) {
				currAngle.z = 0;

				if (m_Loop == false) {
					rotating = false;
				} else if (m_LoopInterval > 0) {
					rotating = false;
					nextCoroutine = StartCoroutine(Next(m_LoopInterval));
				}
			}
			m_Target.transform.localEulerAngles = currAngle;
		}
	}


	public void StartRotate() {
		rotating = true;
	}

	/// <summary>
	/// Also cancels a pending restart; reset puts z back to 0.
	/// </summary>
	public void StopRotate(bool reset = true) {
		rotating = false;
		if (nextCoroutine != null) {
			StopCoroutine(nextCoroutine);
		}
		if (reset) {
			currAngle.z = 0;
			m_Target.transform.localEulerAngles = currAngle;
		}
	}
}
