using UnityEngine;

public class SelfRotation : MonoBehaviour
{
    public int Speed;
    // Update is called once per frame
    void Update()
    {
        // Speed is in degrees per second around z, independent of frame rate.
        gameObject.transform.Rotate(Vector3.forward, Speed * Time.deltaTime);
    }
}
