/*
 * Each time more than Interval seconds have passed since the last step, turns the object by angle
 * degrees about its z axis.
 */
using UnityEngine;

public class SelfStepRotation : MonoBehaviour {
    private float mTime;
    public float angle;
    public float Interval;
    // Update is called once per frame
    void Update()
    {
        if ((Time.time - mTime) > Interval)
        {
            mTime = Time.time;
            gameObject.transform.Rotate(Vector3.forward, angle);
        }
    }
}
