/*
 * Base class whose virtual methods do nothing until a subclass overrides them.
 */
using UnityEngine;

public class ITitleAnim : MonoBehaviour {
    public virtual void Play(string animName)
    {

    }

    public virtual void AnimWithSize()
    {

    }
}
