/*
 * Replaces this object's Text with a fixed two-line notice when the object starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewVerTextUpdater : MonoBehaviour
{
    void Start()
    {
        GetComponent<Text>().text = "SOME OPTIMIZATIONS\nDONE.";
    }
}
