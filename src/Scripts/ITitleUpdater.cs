/*
 * A MonoBehaviour base whose virtual UpdateDisplay does nothing until a subclass overrides it.
 */
using UnityEngine;

public class ITitleUpdater : MonoBehaviour
{
  public virtual void UpdateDisplay()
  {

  }
}
